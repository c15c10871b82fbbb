// Stand-in for the maker's utility library: reads the chassis type from the raw SMBIOS table.
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public static class SmbInfoFactory
    {
        private const uint Rsmb = 0x52534D42;

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemFirmwareTable(uint provider, uint id, byte[] buffer, uint size);

        // Chassis type of the first System Enclosure (type 3) structure; Unknown on any failure.
        public static ISmbInfo GenerateSmbInfo()
        {
            EnclosureType type = EnclosureType.Unknown;
            try
            {
                uint size = GetSystemFirmwareTable(Rsmb, 0, null, 0);
                byte[] t = new byte[size];
                uint n = GetSystemFirmwareTable(Rsmb, 0, t, size);
                // After the 8-byte header, each structure is its formatted area then strings ended by a double NUL.
                for (int i = 8; i + 5 < n; i += 2)
                {
                    if (t[i] == 3)
                    {
                        int chassis = t[i + 5] & 0x7F;
                        type = Enum.IsDefined(typeof(EnclosureType), chassis) ? (EnclosureType)chassis : type;
                        break;
                    }

                    for (i += t[i + 1]; i + 1 < n && (t[i] | t[i + 1]) != 0; i++)
                    {
                    }
                }
            }
            catch
            {
            }

            return new SmbInfo { EvritraEnclosureType = type };
        }

        private sealed class SmbInfo : ISmbInfo
        {
            public EnclosureType EvritraEnclosureType { get; init; }
        }
    }
}
