using System;
using DeviceService;
using WebLogWrapper;

namespace DeviceDataTransfer.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes the message and the exception to the device layer's log.
        /// </summary>
        public static void WriteLog(string message, Exception ex)
        {
            Logger.GetInstance().logMessage(message + " " + ex);
        }

        /// <summary>
        /// Sends a usage report.
        /// </summary>
        public static void WriteWebLog(UserOperation operation, string info)
        {
            WebLog.Send(operation, info);
        }
    }
}
