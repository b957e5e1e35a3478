/*
 * Appends timestamped lines to a log file in the application's base directory through one shared,
 * lazily created instance. GetInstance builds the writer under a mutex and writes an initial line;
 * logMessage prefixes each message with the local time and flushes it at once.
 */
using System;
using System.IO;
using System.Threading;

namespace DeviceService
{
    public class Logger
    {
        private static Logger _instance = null;
        private static Mutex _mut = new Mutex();
        private StreamWriter sw;
        private Logger()
        {
            var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DeviceDataTransferDLL.log");
            // true opens the file in append mode, so lines from earlier runs are kept.
            sw = new StreamWriter(path, true);
        }

        public static Logger GetInstance()
        {
            if (null == _instance)
            {
                _mut.WaitOne();
                try
                {
                    if (null == _instance)
                    {
                        _instance = new Logger();
                        _instance.logMessage("Logger Initilized");
                    }
                }
                finally
                {
                    _mut.ReleaseMutex();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Writes are taken one at a time, so callers on different threads never interleave lines.
        /// </summary>
        public void logMessage(string msg)
        {
            if (sw != null)
            {
                // Holds hours, minutes, seconds and milliseconds only, e.g. 14:03:07.125; no date
                // is written.
                string time = System.DateTime.Now.ToString("HH:mm:ss.fff");
                
                lock (sw)
                {
                    sw.WriteLine(time+" " + msg);
                    // Flushing each line keeps the file current, at the cost of a disk write per
                    // message.
                    sw.Flush();
                }
            }
        }
    }
}
