using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace GarneVel.CleanYourDevice.View
{
    public partial class CleaningMode : UserControl
    {
        public CleaningMode()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Hides the child elements from UI automation so screen readers skip them
    /// </summary>
    public class SkipAutomationPeer : UserControlAutomationPeer
    {
        /// <summary>
        /// Attached through OnCreateAutomationPeer by the cleaning-mode layouts.
        /// </summary>
        public SkipAutomationPeer(UserControl owner) : base(owner)
        {
        }

        /// <summary>
        /// An empty list means automation clients see the owner as a leaf, so nothing inside it is
        /// announced or navigable.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            return new List<AutomationPeer>();
        }
    }
}
