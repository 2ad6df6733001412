/*
 * Appends a timestamped line to Exception.log in an HWLog folder under the temp path, creating the
 * folder on every call.
 */
using System;
using System.IO;

namespace HWCommonTool.LogTool
{
    public static class HwLogTool
    {
        public static void WriteExceptionLog(string message)
        {
            string logDir = Path.Combine(Path.GetTempPath(), "HWLog");
            Directory.CreateDirectory(logDir);
            File.AppendAllText(Path.Combine(logDir, "Exception.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
