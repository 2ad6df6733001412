/*
 * Reads server addresses from version.ini in an installation root, returning an empty string when
 * the file or key is missing.
 */
using System.IO;

namespace HWCommonTool.PathTool
{
    public static class HWPathUtility
    {
        public static string GetCommonServerDomainAddress(string rootPath)
        {
            return IniTool.IniTool.GetPrivateProfileString("ServerInfo", "CommonServer", Path.Combine(rootPath, "version.ini"));
        }

        public static string GetServerDomainAddress(string rootPath, int productId)
        {
            // For product 1 the key is DomainServer1.
            return IniTool.IniTool.GetPrivateProfileString("ServerInfo", "DomainServer" + productId, Path.Combine(rootPath, "version.ini"));
        }
    }
}
