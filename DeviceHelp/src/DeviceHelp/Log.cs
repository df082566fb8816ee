/*
 * Appends timestamped, tab-separated lines to log.txt beside the program while IsLog is set, and
 * silently drops any write failure.
 */
using System;
using System.IO;

namespace DeviceHelp
{
    public class Log
    {
        public static bool IsLog = false;
        public static string LogPath = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
        public static void WriteLog(string txt)
        {
            try
            {
                if (IsLog)
                {
                    File.AppendAllText(LogPath, string.Format("{0}\t{1}\r\n", DateTime.Now, txt));
                }
            }
            catch { }
        }
    }
}
