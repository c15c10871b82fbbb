// Stand-in for the maker's utility library: reads the chassis type from the raw SMBIOS table.
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public static class SmbInfoFactory
    {
        // 'RSMB' as the firmware table provider signature.
        private const uint RsmbSignature = 0x52534D42;
        // RawSMBIOSData: Used20CallingMethod, MajorVersion, MinorVersion, DmiRevision, Length.
        private const int RawHeaderSize = 8;
        private const byte SystemEnclosureType = 3;
        private const byte EndOfTableType = 127;
        private const int ChassisTypeOffset = 5;

        [DllImport("kernel32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableId, byte[] firmwareTableBuffer, uint bufferSize);

        /// <summary>
        /// Reads the SMBIOS table once and returns its chassis type. Never throws; the type is
        /// Unknown when the table or a System Enclosure structure is not found.
        /// </summary>
        public static ISmbInfo GenerateSmbInfo()
        {
            EnclosureType type = EnclosureType.Unknown;
            try
            {
                byte[] table = ReadRawTable();
                if (table != null)
                {
                    type = FindEnclosureType(table);
                }
            }
            catch
            {
                type = EnclosureType.Unknown;
            }

            return new SmbInfo(type);
        }

        private static byte[] ReadRawTable()
        {
            uint size = GetSystemFirmwareTable(RsmbSignature, 0, null, 0);
            if (size == 0)
            {
                return null;
            }

            byte[] buffer = new byte[size];
            uint written = GetSystemFirmwareTable(RsmbSignature, 0, buffer, size);
            if (written == 0 || written > size)
            {
                return null;
            }

            if (written < size)
            {
                Array.Resize(ref buffer, (int)written);
            }

            return buffer;
        }

        private static EnclosureType FindEnclosureType(byte[] raw)
        {
            if (raw.Length < RawHeaderSize)
            {
                return EnclosureType.Unknown;
            }

            long tableLength = BitConverter.ToUInt32(raw, 4);
            long end = Math.Min((long)raw.Length, RawHeaderSize + tableLength);
            int offset = RawHeaderSize;

            // Each structure: formatted area (type, length, handle, ...) then a string-set ended
            // by a double NUL.
            while (offset + 4 <= end)
            {
                byte structType = raw[offset];
                byte structLength = raw[offset + 1];
                if (structLength < 4 || offset + structLength > end)
                {
                    break;
                }

                if (structType == SystemEnclosureType)
                {
                    if (structLength > ChassisTypeOffset)
                    {
                        int chassis = raw[offset + ChassisTypeOffset] & 0x7F;
                        if (Enum.IsDefined(typeof(EnclosureType), chassis))
                        {
                            return (EnclosureType)chassis;
                        }
                    }

                    return EnclosureType.Unknown;
                }

                if (structType == EndOfTableType)
                {
                    break;
                }

                int next = offset + structLength;
                while (next + 1 < end && !(raw[next] == 0 && raw[next + 1] == 0))
                {
                    next++;
                }

                offset = next + 2;
            }

            return EnclosureType.Unknown;
        }

        private sealed class SmbInfo : ISmbInfo
        {
            public SmbInfo(EnclosureType enclosureType)
            {
                EvritraEnclosureType = enclosureType;
            }

            public EnclosureType EvritraEnclosureType { get; }
        }
    }
}
