/*
 * Returns the subkey names under HKLM SOFTWARE\Autodesk\Revit, such as "Autodesk Revit 2020", or
 * an empty list when that key is absent.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace HWCommonTool.Autodesk.RevitAddIns
{
    public static class RevitProductUtility
    {
        public static List<string> GetAllInstalledRevitProducts()
        {
            using (RegistryKey revitKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk\Revit"))
            {
                if (revitKey == null)
                    return new List<string>();
                return new List<string>(revitKey.GetSubKeyNames());
            }
        }
    }
}
