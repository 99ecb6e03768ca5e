using System;
using System.IO;
using System.Reflection;

namespace Integration
{
    /// <summary>
    /// Appends one line per call to a daily log file in the Log folder beside the assembly
    /// </summary>
    public static class ABLogger
    {
        private static readonly object m_lock = new object();

        /// <summary>
        /// Logs an information message to the file named by the fileName prefix and the date
        /// </summary>
        public static void LogInfo(MethodBase method, string message, string fileName)
        {
            Write(method, message, null, fileName);
        }

        /// <summary>
        /// Logs an exception, which may be null, with its message
        /// </summary>
        public static void LogException(MethodBase method, Exception ex, string message, string fileName)
        {
            Write(method, message, ex, fileName);
        }

        private static void Write(MethodBase method, string message, Exception ex, string fileName)
        {
            try
            {
                string methodName = method == null ? "" : (method.DeclaringType == null ? "" : method.DeclaringType.Name + ".") + method.Name;
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + methodName + "\t" + message
                    + (ex == null ? "" : "\t" + ex.GetType().Name + ": " + ex.Message);
                string file = Path.Combine(IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Log), fileName + DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (m_lock)
                {
                    File.AppendAllText(file, line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging never stops the caller.
            }
        }
    }
}
