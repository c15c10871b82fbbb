/*
 * Writes and reads named values under a subkey of HKEY_CURRENT_USER, opening the key per call and
 * closing it in finally. Write failures are logged, and read failures are swallowed.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Linq;

namespace GarneVel.CleanYourDevice.Utilities
{
    public class RegistryTools
    {
        /// <summary>
        /// Opens path for writing, creating it when absent, then writes each record with its own
        /// RegistryValueKind. An exception stops the remaining writes and is logged. An empty
        /// valueName array still creates the key.
        /// </summary>
        public static void RecordData(string path, params Constants.RegistryKeyVlaue[] valueName)
        {
            RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path, true);
                }

                foreach (var item in valueName)
                {
                    key?.SetValue(item.ValueName, item.Value, item.DataType);
                }
            }
            catch (Exception ex)
            {
                App.Log("Exception at getting RecordData setting - " + ex.Message, Logger.Level.Error);

            }
            finally
            {
                key?.Close();
            }
        }

        /// <summary>
        /// Returns one slot per requested name, in the same order; a missing key leaves every slot
        /// null, and a missing value leaves its slot null. vlaueName must not be null, because
        /// Count runs before the try.
        /// </summary>
        public static object[] ReadData(string path, params string[] vlaueName)
        {
            RegistryKey key = null;
            object[] result = new object[vlaueName.Count()];

            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, false);

                if (key != null)
                {
                    for (int i = 0; i < vlaueName.Length; i++)
                    {
                        result[i] = key.GetValue(vlaueName[i]);

                    }
                }
            }
            catch
            {
                // The slots read before the failure stay; the key is closed in finally.
            }
            finally
            {
                key?.Close();
            }
            return result;
        }
    }
}
