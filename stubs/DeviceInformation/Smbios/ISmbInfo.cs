// Stand-in for the maker's utility library: the SMBIOS information interface.
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public interface ISmbInfo
    {
        /// <summary>
        /// Chassis type of the first System Enclosure structure; Unknown when it cannot be read.
        /// </summary>
        EnclosureType EvritraEnclosureType { get; }
    }
}
