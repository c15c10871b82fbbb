// Stand-in for the power-management driver (a device): answers as if the driver were absent.
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.PowerManagement
{
    public static class PowerManagementDriver
    {
        /// <summary>
        /// Logs the request and answers as an absent driver: output is 0 and the call fails.
        /// </summary>
        public static bool Invoke(int input, out uint output)
        {
            Logger.Log(Logger.Level.Debug, "Power-management driver stand-in: input " + input);
            output = 0;
            return false;
        }
    }
}
