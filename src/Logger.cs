/*
 * Appends timestamped entries to a text log under the user's APPDATA folder, or under the temp
 * folder when the write-permission check on the APPDATA folder fails. Logging errors are
 * swallowed, so a call to WriteToLog never throws. The shared lock makes writes from different
 * threads in this process happen one after another.
 */
using System;
using System.IO;

namespace AlsaBex
{
    internal class Logger
    {
        /// <summary>
        /// Shared by every call so that concurrent entries are appended one at a time rather than
        /// interleaved.
        /// </summary>
        public static readonly object LogWriteLock = new object();

        /// <summary>
        /// To write an entry in log file. The order of the paths it tries to write is appdata, then temp dir
        /// </summary>
        /// <param name="textToWrite"></param>
        public static void WriteToLog(string textToWrite)
        {
            try
            {
                String loggingFilePath = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "Cadence\\DratatiaTrialInstall\\"), "cdsDratatiaTrialInstalllog.txt");
                bool bIsExists = System.IO.Directory.Exists(DrataTiaLiteUtil.GetDirectoryFromFilePath(loggingFilePath));
                if (!bIsExists)
                {
                    Directory.CreateDirectory(DrataTiaLiteUtil.GetDirectoryFromFilePath(loggingFilePath));    
                }
                bool bIsSuccess = DrataTiaLiteUtil.CheckIfUserHasWritePermissions(DrataTiaLiteUtil.GetDirectoryFromFilePath(loggingFilePath));
                if (!bIsSuccess)
                {
                    // The temp folder fallback is created if needed but not checked for write
                    // permission; if writing there also fails, the catch below drops the entry.
                    loggingFilePath = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("temp"), "Cadence\\DratatiaTrialInstall\\"), "cdsDratatiaTrialInstalllog.txt");
                    bIsExists = Directory.Exists(DrataTiaLiteUtil.GetDirectoryFromFilePath(loggingFilePath));
                    if (!bIsExists)
                    {
                        Directory.CreateDirectory(DrataTiaLiteUtil.GetDirectoryFromFilePath(loggingFilePath));
                    }
                }
                lock (LogWriteLock)
                {
                    using (StreamWriter sw = File.AppendText(loggingFilePath))
                    {
                        // Each entry begins with a line break and then the time, the date and the
                        // text, so the first line of the file is empty.
                        sw.Write("\r\n{0} {1} : {2}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString(), textToWrite);
                        sw.Flush();
                    }
                }
            }
            catch (Exception)
            {
            }
                
        }
        /// <summary>
        /// To dump XML in log file.
        /// </summary>
        /// <param name="xmlFilePath"></param>
        public static void DumpXMLToLogFile(string xmlFilePath)
        {
            // Unlike WriteToLog, exceptions from opening or reading the file are not caught here
            // and reach the caller.
            using (StreamReader reader = new StreamReader(xmlFilePath))
            {
                // The whole file is read into memory and logged as one entry between two separator
                // lines.
                string text = reader.ReadToEnd();
                WriteToLog("XML Content is as follows: ");
                WriteToLog("===================================================================================================");
                WriteToLog(text);
                WriteToLog("===================================================================================================");
            }
        }
    }
}
