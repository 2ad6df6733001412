/*
 * Looks up one key in an INI file by scanning its lines: section and key names match
 * case-insensitively after trimming, and the first match wins.
 */
using System;
using System.IO;

namespace HWCommonTool.IniTool
{
    public static class IniTool
    {
        public static string GetPrivateProfileString(string section, string key, string iniPath)
        {
            if (!File.Exists(iniPath))
                return "";
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // "[ ServerInfo ]" yields ServerInfo; any other header ends the section, and
                    // lines before the first header never match.
                    inSection = String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int iEqual = line.IndexOf('=');
                // iEqual > 0 skips lines that start with '='; "BigVersion = 2.1.0" yields 2.1.0.
                if (inSection && iEqual > 0 && String.Equals(line.Substring(0, iEqual).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(iEqual + 1).Trim();
            }
            return "";
        }
    }
}
