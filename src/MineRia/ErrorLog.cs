using System;
using System.IO;

namespace MineRia
{
    public enum ErrorLogType
    {
        Normal,
        Warning,
        Error
    }

    public class ErrorLog
    {
        public static string LogFile = "ErrorLog.txt";

        private static object m_objLock = new object();

        public static void Log(string strMessage)
        {
            Log(ErrorLogType.Normal, strMessage);
        }

        /// <summary>
        /// Appends one dated line with its type to the log file in the data folder. Logging never
        /// throws to its caller.
        /// </summary>
        public static void Log(ErrorLogType eType, string strMessage)
        {
            try
            {
                string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + eType.ToString() + "] " + strMessage;
                lock (m_objLock)
                {
                    File.AppendAllText(Utils.SystemDataFolder() + LogFile, strLine + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
