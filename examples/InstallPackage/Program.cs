/*
 * Installs one product package from the command line. It checks the six arguments, Revit's add-in
 * folder and the zip, then builds an InstallVersionInfo from ValidProductInfo and the arguments.
 * Installations already found through add-in manifests are added to that object before
 * InstallVersions runs. Success is then judged by finding the version again through the manifests,
 * and its root, version and server addresses are printed; exit code 1 marks any earlier failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorsaRen;

namespace InstallPackage
{
    class Program
    {
        static int Main(string[] args)
        {
            int productId = 0;
            // TryParse runs before the lookup, so an unparsable id never reaches ContainsKey; the
            // id must be a key of ValidProductInfo.
            if (args.Length != 6 || !int.TryParse(args[0], out productId) || !HWInstallTool.ValidProductInfo.ContainsKey(productId))
            {
                Console.Error.WriteLine("Usage: InstallPackage <productId> <package.zip> <versionName> <minRevitYear> <maxRevitYear> <installFolder>");
                return 1;
            }
            if (!HWInstallTool.IsHaveAddinDirectory())
            {
                Console.Error.WriteLine("Revit's add-in folder is missing: is Revit installed?");
                return 1;
            }

            if (!File.Exists(args[1]))
            {
                Console.Error.WriteLine("Package not found: " + args[1]);
                return 1;
            }

            InstallVersionInfo info = new InstallVersionInfo();
            info._iProductId = productId;
            info._newVersion = new NewVersionInfo();
            info._newVersion._productName = HWInstallTool.ValidProductInfo[productId].Item1;
            info._newVersion._downloadZipLocalPath = args[1];
            info._newVersion._versionName = args[2];
            info._newVersion._minRevitVersion = int.Parse(args[3]);
            info._newVersion._maxRevitVersion = int.Parse(args[4]);
            // Collected before installing so the old versions can be replaced.
            HWInstallTool.CheckLocalOldVersion_ByAddinFile(productId, info._localVersions);
            HWInstallTool.InstallVersions(args[5], new List<InstallVersionInfo> { info });

            ClientVersionInfo installed = HWInstallTool.GetLocalValidVersionByAddin(productId, HWInstallTool.ValidProductInfo[productId].Item2);
            if (installed == null)
            {
                Console.WriteLine("Not installed: " + info._newVersion._productName);
                return 1;
            }
            Console.WriteLine("Installed: " + installed._rootPath);
            Console.WriteLine("Version: " + installed._version);
            Console.WriteLine("Common server: " + installed._commonServer);
            Console.WriteLine("Domain server: " + installed._domainServer);
            return 0;
        }
    }
}
