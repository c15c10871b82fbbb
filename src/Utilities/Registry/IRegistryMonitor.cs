using System;

namespace GarneVel.CleanYourDevice.Utilities.Registry
{
    /// <summary>
    /// A background watcher on one registry value that raises RegistryChanged with the value read
    /// after a change.
    /// </summary>
    public interface IRegistryMonitor
    {
        event EventHandler<RegistryChangeEventArgs> RegistryChanged;

        void StartMonitor();

        void StopMonitor();
    }
}
