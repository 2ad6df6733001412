/*
 * Installs, locates and removes add-ins for Revit, and their shortcuts, on the local machine.
 * InstallVersions drives each product through a fixed sequence: remove old folders, extract the
 * new zip into a fresh folder, swap the .addin registrations, write an install.task file, then
 * create shortcuts. Existing installs are found by scanning the per-version folders under
 * CommonApplicationData\Autodesk\Revit\Addins. Each .addin's AddInId is matched against the
 * product table, and its Assembly path is followed back to a root folder holding version.ini. All
 * .addin reads and writes go through GetAddInAttributeValue and SetAddInAttrValue. Most steps log
 * or swallow exceptions so that one failure does not stop the remaining products.
 */
using HWCommonTool.Autodesk.RevitAddIns;
using HWCommonTool.LogTool;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace DorsaRen
{
    /// <summary>
    /// All members are static, so the only shared state is the product table and the cached year
    /// string. Every method can be called without an instance.
    /// </summary>
    public class HWInstallTool
    {
        /// <summary>
        /// Product table keyed by product id. Each entry holds a display name (used for shortcut
        /// and Start-menu folder names), the AddInId GUID that identifies the product's .addin
        /// files, and an entry DLL name. Ids are not contiguous. Id 6 gets special paths, shortcuts
        /// and process handling throughout this class. Any id missing here makes the indexers in
        /// DeleteDesktopShortCut and DeleteProgramMenu throw, which their catch blocks then absorb.
        /// </summary>
        public static Dictionary<int, Tuple<string, string, string>> ValidProductInfo = new Dictionary<int, Tuple<string, string, string>>()
        {
            {1,new Tuple<string,string, string>("族库大师","dc5dd146-915a-4469-9d92-366994cdba98","HWFamilyLibMaster.dll") },
            {2,new Tuple<string,string, string>("建模大师（建筑）","dc5dd146-915a-4469-9d92-366994cdba11","TransMasterEntry.dll") },
            {3,new Tuple<string,string, string>("建模大师（机电）","dc5dd146-915a-4469-9d92-366994cdba61","TransMasterEntry4E.dll") },
            {5,new Tuple<string,string, string>("建模大师（施工）","dc5dd146-915a-4469-9d92-366994cdba81","TransMasterEntry4S.dll") },
            {8,new Tuple<string,string, string>("建模大师（PC）","dc5dd146-915a-4469-9d92-255883cdee22","TransMasterEntry4PC.dll") },
            {9,new Tuple<string,string, string>("建模大师（通用）","76786337-98a6-4caf-ad54-dada6667f9f7","TransMasterEntry4CC.dll") },
            {13,new Tuple<string,string, string>("建模大师（精装）","438584A2-07DA-4D9D-A04F-BF3A9139AAFC","ModelingMasterEntry4DEC.dll") },
            {15,new Tuple<string,string, string>("建模大师（钢构）","d2e57e13-7a84-47d8-b55e-b11de5eca066","ModelingMasterEntry4ST.dll") },
            {6,new Tuple<string,string, string>("建模大师（客户端）","dc5dd146-915a-4469-9d92-366994cdee11","HWCommonPlugin.dll") }
        };

        /// <summary>
        /// Computed once, when the class is first used, from the _maxRevitVersion of a freshly
        /// constructed NewVersionInfo. It names the client's year-suffixed shortcut, for example a
        /// value of 2024 gives "...2024.lnk".
        /// </summary>
        private static string strCurrentYear = new NewVersionInfo()._maxRevitVersion.ToString();

        /// <summary>
        /// Appends one ClientVersionInfo per distinct install root whose .addin files carry this
        /// product's AddInId, across every Revit version folder. Unknown product ids return without
        /// touching the list. Roots already in oldVersions, including ones added earlier in this
        /// same scan, are skipped, so one install registered for 2019 and 2020 yields a single
        /// entry. Unlike GetLocalValidVersionByAddin, it does not check that the entry DLL exists.
        /// </summary>
        public static void CheckLocalOldVersion_ByAddinFile(int iProductId, List<ClientVersionInfo> oldVersions)
        {
            // An id absent from the table would make the indexer on the next line throw, so this
            // check has to come first.
            if (!ValidProductInfo.ContainsKey(iProductId))
                return;
            string addinId = ValidProductInfo[iProductId].Item2;
            string addinDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\Revit\\Addins\\";
            // Throws DirectoryNotFoundException when the Addins folder is absent;
            // IsHaveAddinDirectory can be used to check first.
            string[] versionDirs = Directory.GetDirectories(addinDir);
            foreach (var versionDir in versionDirs)
            {
                DirectoryInfo versionDirInfo = new DirectoryInfo(versionDir);
                foreach (FileInfo addinFile in versionDirInfo.GetFiles("*.addin"))
                {
                    // The comparison is case-insensitive because the table mixes upper- and
                    // lower-case GUIDs. GetAddInAttributeValue returns "" rather than null on any
                    // failure, so ToLower is never called on null.
                    if (GetAddInAttributeValue(addinFile.FullName, "AddInId").ToLower() == addinId.ToLower())
                    {
                        ClientVersionInfo clientVersionInfo = new ClientVersionInfo();
                        clientVersionInfo._productId = iProductId;
                        clientVersionInfo._addInId = addinId;
                        clientVersionInfo._entryDllPath = GetAddInAttributeValue(addinFile.FullName, "Assembly");
                        clientVersionInfo._rootPath = GetRootPathFromEntryDllPath(clientVersionInfo._entryDllPath);
                        clientVersionInfo._version = GetProductVersion(clientVersionInfo._rootPath);
                        // Deduplication uses exact, case-sensitive string equality on the root
                        // path.
                        bool bSameRootPath = false;
                        foreach (var info in oldVersions)
                        {
                            if (info._rootPath == clientVersionInfo._rootPath)
                            {
                                bSameRootPath = true;
                                break;
                            }
                        }
                        if (!bSameRootPath)
                            oldVersions.Add(clientVersionInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Reads BigVersion from the [VersionInfo] section of rootPath\version.ini. It falls back
        /// to "1.0.0" when the file is missing or the value is empty, so callers always get a
        /// non-empty version string.
        /// </summary>
        public static string GetProductVersion(string rootPath)
        {
            string iniPath = Path.Combine(rootPath, "version.ini");
            if (File.Exists(iniPath))
            {
                string ver = HWCommonTool.IniTool.IniTool.GetPrivateProfileString("VersionInfo", "BigVersion", iniPath);
                if (!String.IsNullOrEmpty(ver))
                    return ver;
            }
            return "1.0.0";
        }

        /// <summary>
        /// Maps an entry DLL path to the product's install root. When the DLL sits in a folder
        /// whose name sorts between "2014" and "2030", that folder is treated as a per-Revit-year
        /// subfolder and skipped. Example: X\ToolV3.2\2019\Entry.dll gives X\ToolV3.2, while
        /// X\ToolV3.2\Entry.dll gives X\ToolV3.2 directly. The comparison is by string order, not
        /// by parsing a number.
        /// </summary>
        public static string GetRootPathFromEntryDllPath(string entryDllPath)
        {
            DirectoryInfo parentInfo = Directory.GetParent(entryDllPath);
            // String.Compare here is a culture-sensitive ordinal-free comparison, and it matches
            // the same year test used in AddNewAddinFile.
            if (String.Compare(parentInfo.Name, "2014") >= 0 && String.Compare(parentInfo.Name, "2030") <= 0)
                return Directory.GetParent(parentInfo.FullName).FullName;
            else
                return parentInfo.FullName;
        }

        /// <summary>
        /// Returns the first installed copy found in the order Directory.GetDirectories yields the
        /// version folders, or null when none matches. Like the scan above, it throws if the Addins
        /// folder does not exist.
        /// </summary>
        public static ClientVersionInfo GetLocalValidVersionByAddin(int productId, string addinId)
        {
            string addinDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\Revit\\Addins\\";
            string[] versionDirs = Directory.GetDirectories(addinDir);
            foreach (var versiondir in versionDirs)
            {
                var localVersion = GetLocalValidVersionByAddin(productId, addinId, versiondir);
                if (localVersion != null)
                    return localVersion;
            }
            return null;
        }

        /// <summary>
        /// Scans one Revit version's add-in folder. It returns the first .addin with a matching
        /// AddInId whose Assembly file actually exists on disk. Matches pointing at a missing DLL
        /// are passed over, and the scan continues with the next .addin. The returned object also
        /// carries server addresses resolved from the install root.
        /// </summary>
        public static ClientVersionInfo GetLocalValidVersionByAddin(int productId, string addinId, string revitAddinVersionPath)
        {
            DirectoryInfo di = new DirectoryInfo(revitAddinVersionPath);
            foreach (FileInfo addinFile in di.GetFiles("*.addin"))
            {
                if (GetAddInAttributeValue(addinFile.FullName, "AddInId").ToLower() == addinId.ToLower())
                {
                    ClientVersionInfo clientVersionInfo = new ClientVersionInfo();
                    clientVersionInfo._productId = productId;
                    clientVersionInfo._addInId = addinId;
                    clientVersionInfo._entryDllPath = GetAddInAttributeValue(addinFile.FullName, "Assembly");

                    // This existence check is what makes the result a "valid" install: stale
                    // .addin files left after a manual folder deletion are ignored.
                    if (File.Exists(clientVersionInfo._entryDllPath))
                    {
                        clientVersionInfo._rootPath = GetRootPathFromEntryDllPath(clientVersionInfo._entryDllPath);
                        clientVersionInfo._version = GetProductVersion(clientVersionInfo._rootPath);
                        clientVersionInfo._commonServer = HWCommonTool.PathTool.HWPathUtility.GetCommonServerDomainAddress(clientVersionInfo._rootPath);
                        clientVersionInfo._domainServer = HWCommonTool.PathTool.HWPathUtility.GetServerDomainAddress(clientVersionInfo._rootPath, clientVersionInfo._productId);
                        return clientVersionInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs InstallVersions on a thread-pool thread so a UI caller is not blocked. Exceptions
        /// that escape InstallVersions surface when the task is awaited.
        /// </summary>
        public static async Task<bool> InstallVersionsAsync(string destPathDic, List<InstallVersionInfo> allInstallInfos, bool bDeleteOldVersion = true, bool fromBuildingMaster = false)
        {
            return await Task.Run(() =>
            {
                return InstallVersions(destPathDic, allInstallInfos, bDeleteOldVersion, fromBuildingMaster);
            });
        }

        /// <summary>
        /// Returns true only if every entry reached the end of the loop. An empty list returns
        /// true, since 0 equals 0. For each product, old folders are removed before the new zip is
        /// extracted. Old .addin registrations are removed before the new ones are written. So if
        /// AddNewAddinFile then fails, the product is left with no registration. fromBuildingMaster
        /// marks a run started from the client itself (product 6). In that case the client process
        /// is not killed and its old folders are not deleted.
        /// </summary>
        public static bool InstallVersions(string destPathDic, List<InstallVersionInfo> allInstallInfos, bool bDeleteOldVersion = true, bool fromBuildingMaster = false)
        {
            int installSuccessCnt = 0;


            // Stops the running client before its files are replaced, unless the caller is that
            // client.
            if (!fromBuildingMaster)
            {
                var bmInstallInfo = allInstallInfos.Find(p => p._iProductId == 6);
                if (bmInstallInfo != null)
                {
                    TryStopBuildMasterProcess();
                }
            }
            foreach (var info in allInstallInfos)
            {
                string strMainDicPath = destPathDic;
                // The client always installs under CommonApplicationData\GaltaRiaProgram, ignoring
                // destPathDic. Other products use the folder the caller chose.
                if (info._iProductId == 6)
                    strMainDicPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GaltaRiaProgram");

                try
                {
                    // Skipped for the client when the client itself is running the install, since
                    // its own folder may be in use.
                    if (!fromBuildingMaster || info._iProductId != 6)
                    {
                        if (bDeleteOldVersion)
                        {
                            // AttemptDeleteOld returns false without deleting anything while Revit
                            // runs. That result is not checked, so installation proceeds next to
                            // the old copy.
                            AttemptDeleteOld(info._localVersions);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                }


                try
                {
                    // A false result (missing zip or extraction failure) skips every later step
                    // for this product, and it is not counted as installed.
                    if (!InstallNewVersion(strMainDicPath, info._newVersion))
                        continue;
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                    continue;
                }

                try
                {
                    // Removes the .addin files for every AddInId recorded on the old versions, in
                    // all Revit version folders, before the new .addin is copied in.
                    foreach (ClientVersionInfo oldInfo in info._localVersions)
                        DeleteOldAddin(oldInfo._addInId);
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                }

                try
                {
                    // Failure here also skips the task file and shortcuts, and leaves the product
                    // out of the success count.
                    if (!AddNewAddinFile(info._newVersion))
                        continue;
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                    continue;
                }

                try
                {
                    // Writes install.task into the new folder, which records the old root for
                    // later removal. Failures are only logged.
                    CreateDeleteTaskFile(info);
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                }


                try
                {
                    CreateDesktopShortCut(info._iProductId, info._newVersion);
                    CreateProgramMenu(info._iProductId, info._newVersion);
                }
                catch (Exception ex)
                {
                    HwLogTool.WriteExceptionLog(ex.Message);
                }
                // Shortcut failures are logged inside the called methods, so a product still
                // counts as installed without its shortcuts.
                installSuccessCnt++;
            }

            // When the client is not part of this batch, the client's Start-menu folder and its
            // uninstall shortcut are still ensured. They are created only if missing, and they
            // point at the shared uninstall.exe with the argument "uninstall 6".
            if (allInstallInfos.Find(p => p._iProductId == 6) == null)
            {
                try
                {
                    string strProgramMenuDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\示例软件\\建模大师（客户端）";
                    if (!Directory.Exists(strProgramMenuDir))
                    {
                        Directory.CreateDirectory(strProgramMenuDir);
                    }
                    string strUninstallInProgramMenuLnkPath = strProgramMenuDir + "\\卸载.lnk";
                    if (!File.Exists(strUninstallInProgramMenuLnkPath))
                    {
                        string installDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\GaltaRiaProgram\\install";
                        string pathUninstallIn = Path.Combine(installDir, "uninstall.exe");
                        string argumentUnInstall = "uninstall 6";
                        string icoPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GaltaRiaProgram", "install", "卸载.ico");
                        CreateShortCut(strUninstallInProgramMenuLnkPath,
                                        icoPath,
                                        pathUninstallIn,
                                        argumentUnInstall,
                                        installDir);
                    }
                }
                catch (Exception ex)
                {

                }
            }

            return installSuccessCnt == allInstallInfos.Count;
        }

        /// <summary>
        /// Removes the client's desktop or menu shortcut for year 2018 and for strCurrentYear from
        /// the given folder, if present. This lets an older fixed-year link be replaced by the
        /// current one.
        /// </summary>
        private static void DelOldShortCut(string path)
        {
            new List<string> { "2018", strCurrentYear }.ForEach(p =>
                       {
                           string strLinkOfDesktopPath = Path.Combine(path, "建模大师" + p + ".lnk");
                           if (File.Exists(strLinkOfDesktopPath))
                           {
                               File.Delete(strLinkOfDesktopPath);
                           }
                       }
            );
        }
        /// <summary>
        /// Chooses shortcut work per product id. Id 1 gets a desktop link to a web address, with an
        /// icon from the install's Image folder. Id 6 replaces any year-named link with one to
        /// HWBuildingMaster.exe in the new install folder, keeping the default icon. Ids 2, 3 and 5
        /// only have any existing desktop link named after the product deleted, and none is
        /// recreated. Other ids are left untouched. Errors are logged, not thrown.
        /// </summary>
        public static void CreateDesktopShortCut(int iProductId, NewVersionInfo newVersionInfo)
        {
            try
            {

                string strDesktopDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                if (iProductId == 1)
                {
                    string strLinkOfDesktopPath = strDesktopDir + "\\族库大师（网页端）.lnk";
                    string icoPath = Path.Combine(newVersionInfo._installDestPath, "Image", "zuku.ico");
                    string targetPath = "http://www.familylibrary.example/";
                    string workingDirectory = newVersionInfo._installDestPath;
                    CreateShortCut(strLinkOfDesktopPath,
                        icoPath,
                        targetPath,
                        "",
                        workingDirectory);
                }
                else if (iProductId == 6)
                {
                    // Removing the old year links first means that upgrading from year 2018 leaves
                    // only the current-year shortcut.
                    DelOldShortCut(strDesktopDir);

                    string strLinkOfDesktopPath = strDesktopDir + "\\建模大师" + strCurrentYear + ".lnk";

                    string icoPath = "";
                    string targetPath = Path.Combine(newVersionInfo._installDestPath, "HWBuildingMaster.exe");
                    string workingDirectory = newVersionInfo._installDestPath;
                    CreateShortCut(strLinkOfDesktopPath,
                        icoPath,
                        targetPath,
                        "",
                        workingDirectory);
                }
                else if (iProductId == 2 || iProductId == 3 || iProductId == 5)
                {
                    //检查是否存在，如果存在则删除
                    string strProductName = ValidProductInfo[iProductId].Item1;
                    string strLinkOfDesktopPath = strDesktopDir + "\\" + strProductName + ".lnk";
                    if (File.Exists(strLinkOfDesktopPath))
                    {
                        File.Delete(strLinkOfDesktopPath);
                    }
                }
            }
            catch (Exception ex)
            {
                HwLogTool.WriteExceptionLog(ex.Message);
            }
        }



        /// <summary>
        /// Mirror of CreateDesktopShortCut for uninstall. Id 1 removes its web link and id 6 its
        /// year links. Any other id removes "&lt;product name&gt;.lnk". An id missing from the
        /// table throws on the indexer, and that exception is logged.
        /// </summary>
        public static void DeleteDesktopShortCut(int iProductId)
        {
            try
            {

                string strDesktopDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                if (iProductId == 1)
                {
                    string strLinkOfDesktopPath = strDesktopDir + "\\族库大师（网页端）.lnk";
                    if (File.Exists(strLinkOfDesktopPath))
                        File.Delete(strLinkOfDesktopPath);
                }
                else if (iProductId == 6)
                {
                    DelOldShortCut(strDesktopDir);
                }
                else
                {
                    string strProductName = ValidProductInfo[iProductId].Item1;
                    string strLinkOfDesktopPath = strDesktopDir + "\\" + strProductName + ".lnk";
                    if (File.Exists(strLinkOfDesktopPath))
                        File.Delete(strLinkOfDesktopPath);
                }
            }
            catch (Exception ex)
            {
                HwLogTool.WriteExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// Always deletes the existing Start-menu folder named after the product, with its
        /// contents. Only id 6 gets the folder recreated, holding a launcher link and an uninstall
        /// link. For other products the call just removes their folder. The folder name comes from
        /// newVersionInfo._productName, not from the product table.
        /// </summary>
        public static void CreateProgramMenu(int iProductId, NewVersionInfo newVersionInfo)
        {
            try
            {
                string strProgramMenuDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\示例软件\\" + newVersionInfo._productName;
                if (Directory.Exists(strProgramMenuDir))
                {
                    Directory.Delete(strProgramMenuDir, true);
                }
                if (iProductId == 6)
                {
                    Directory.CreateDirectory(strProgramMenuDir);

                    // The folder was just created empty, so this removes nothing here. It repeats
                    // the same cleanup that CreateDesktopShortCut applies to the desktop.
                    DelOldShortCut(strProgramMenuDir);

                    string strLinkOfProgramMenuPath = Path.Combine(strProgramMenuDir, "建模大师" + strCurrentYear + ".lnk");
                    string targetPath = Path.Combine(newVersionInfo._installDestPath, "HWBuildingMaster.exe");
                    string workingDirectory = newVersionInfo._installDestPath;
                    CreateShortCut(strLinkOfProgramMenuPath,
                        "",
                        targetPath,
                        "",
                        workingDirectory);


                    string strUninstallInProgramMenuLnkPath = strProgramMenuDir + "\\卸载.lnk";
                    string installDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\GaltaRiaProgram\\install";
                    string pathUninstallIn = Path.Combine(installDir, "uninstall.exe");
                    // The uninstall shortcut passes "uninstall <id>" to the shared uninstall.exe,
                    // for example "uninstall 6" for the client.
                    string argumentUnInstall = "uninstall " + iProductId.ToString();
                    string icoPath4UnInstall = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GaltaRiaProgram", "install", "卸载.ico");
                    CreateShortCut(strUninstallInProgramMenuLnkPath,
                                    icoPath4UnInstall,
                                    pathUninstallIn,
                                    argumentUnInstall,
                                    installDir);
                }
            }
            catch (Exception ex)
            {
                HwLogTool.WriteExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// Removes the product's Start-menu folder recursively, using the table's display name. Any
        /// error, including an unknown id, is swallowed without logging.
        /// </summary>
        public static void DeleteProgramMenu(int iProductId)
        {
            try
            {
                string strProgramsDic = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                string strProductName = ValidProductInfo[iProductId].Item1;
                string strProgramMenuDir = strProgramsDic + "\\示例软件\\" + strProductName;
                if (Directory.Exists(strProgramMenuDir))
                {
                    Directory.Delete(strProgramMenuDir, true);
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Creates or overwrites a .lnk file through the Windows Script Host COM object.
        /// WindowStyle 1 opens the target in a normal window. An empty icoPath leaves the target's
        /// default icon. COM errors propagate to the caller, and every caller here wraps this in a
        /// try block.
        /// </summary>
        private static void CreateShortCut(string linkPath, string icoPath, string targetPath, string arguments, string workingDirectory)
        {
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut iWshShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkPath);
            iWshShortcut.TargetPath = targetPath;
            iWshShortcut.Arguments = arguments;
            iWshShortcut.WorkingDirectory = workingDirectory;
            if(!string.IsNullOrEmpty(icoPath))
                iWshShortcut.IconLocation = icoPath;
            iWshShortcut.WindowStyle = 1;
            iWshShortcut.Save();
        }


        /// <summary>
        /// Extracts the downloaded zip into a new, uniquely named folder and stores that path in
        /// newVersionInfo._installDestPath, which every later step reads. It then installs the
        /// bundled runtimes, the material library and plugins. Returns false if the zip is missing
        /// or anything in the extraction block throws. The partly extracted folder is left in place
        /// in that case. Runtime installers catch their own errors, so they rarely cause a false
        /// result.
        /// </summary>
        public static bool InstallNewVersion(string installDicPath, NewVersionInfo newVersionInfo)
        {
            if (!File.Exists(newVersionInfo._downloadZipLocalPath))
                return false;
            if (!Directory.Exists(installDicPath))
            {
                CreateDirectoryWithFullControl(installDicPath);
            }
            // Example: version name "3.2.1" gives "3.2", so the folder becomes "<name>V3.2". A
            // name without exactly three parts gives "", which becomes "Big" on the next line.
            string strBigVersion = GetBigVersion(newVersionInfo._versionName);
            if (strBigVersion == "")
                strBigVersion = "Big";
            newVersionInfo._installDestPath = Path.Combine(installDicPath, newVersionInfo._productName + "V" + strBigVersion);

            // Never reuses an existing folder. If "<name>V3.2" exists, "<name>V3.2_1" is tried,
            // then "<name>V3.2_2", and so on until a free name is found. ExtractToDirectory
            // therefore never meets existing files.
            int series = 1;
            string strOriginPath = newVersionInfo._installDestPath;
            while (Directory.Exists(strOriginPath))
            {
                strOriginPath = newVersionInfo._installDestPath + "_" + series.ToString();
                series++;
            }
            newVersionInfo._installDestPath = strOriginPath;

            CreateDirectoryWithFullControl(newVersionInfo._installDestPath);
            try
            {
                ZipFile.ExtractToDirectory(newVersionInfo._downloadZipLocalPath, newVersionInfo._installDestPath);

                // The uninstall icon is copied once into the shared install folder that the
                // uninstall shortcuts reference, and later installs do not overwrite it.
                string strUninstallIcoPath = Path.Combine(newVersionInfo._installDestPath, "Image", "卸载.ico");
                if (File.Exists(strUninstallIcoPath))
                {
                    string platPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\GaltaRiaProgram\\install";
                    string strTargetPath = Path.Combine(platPath, "卸载.ico");
                    if (!File.Exists(strTargetPath))
                    {

                        if (!Directory.Exists(platPath))
                        {
                            CreateDirectoryWithFullControl(platPath);
                        }
                        File.Copy(strUninstallIcoPath, strTargetPath, true);
                    }
                }


                // Each runtime step skips itself when its installer is not in the package's
                // runtime folder, or when the machine already reports it installed.
                InstallVCRuntime2013(newVersionInfo);
                InstallVCRuntime2015(newVersionInfo);
                //安装SQLSysClrTypes

                InstallSQLSysClrTypes(newVersionInfo);

                //安装ReportViewer
                InstallReportViewer2013(newVersionInfo);

                InstallMaterialLibrary(newVersionInfo);
                InstallPlugins(newVersionInfo);

            }
            catch (Exception ex)
            {
                HwLogTool.WriteExceptionLog(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs, one at a time and hidden, every .exe under the package's plugins folder (searched
        /// recursively) whose path contains "HWClientInstall". Each gets the argument "install".
        /// WaitForExit has no timeout, so a plugin installer that never exits blocks the whole
        /// install. A failing plugin is logged and the rest still run.
        /// </summary>
        private static void InstallPlugins(NewVersionInfo newVersionInfo)
        {
            string strPluginsFolder = Path.Combine(newVersionInfo._installDestPath, "plugins");
            if (!Directory.Exists(strPluginsFolder))
                return;
            string strExtension = ".exe";
            DirectoryInfo pluginsDirInfo = new DirectoryInfo(strPluginsFolder);
            IEnumerable<FileInfo> pluginFiles = pluginsDirInfo.GetFiles("*" + strExtension, SearchOption.AllDirectories);
            if (pluginFiles.Count() > 0)
            {
                foreach (FileInfo pluginFile in pluginFiles)
                {
                    try
                    {
                        if (pluginFile.ToString().Contains("HWClientInstall"))
                        {
                            using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
                            {
                                proc.StartInfo.FileName = pluginFile.FullName;
                                proc.StartInfo.Arguments = "install";
                                proc.StartInfo.UseShellExecute = false;
                                proc.StartInfo.CreateNoWindow = true;
                                proc.Start();
                                proc.WaitForExit();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HwLogTool.WriteExceptionLog(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Empty handler with the Process.Exited signature.
        /// </summary>
        private static void Process_Exited(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Reads the Install value under the VC++ 14.0 RuntimeMinimum servicing key, through the
        /// 64-bit registry view and the Wow6432Node path. It returns true only when that value
        /// parses as the integer 1. A missing key or value, a non-numeric value, or any registry
        /// error returns false, which causes the installer to run.
        /// </summary>
        private static bool IsInstallVCRedist_2015And2017()
        {
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    string regKeyPath = @"SOFTWARE\Wow6432Node\Microsoft\DevDiv\vc\Servicing\14.0\RuntimeMinimum";
                    using (RegistryKey key = hklm.OpenSubKey(regKeyPath))
                    {
                        if (key != null)
                        {
                            object value1 = key.GetValue("Install");
                            if (value1 != null)
                            {
                                int value = -1;
                                if(int.TryParse(value1.ToString(), out value))
                                {
                                    return value == 1;
                                }
                               
                            }
                        }
                    }

                }
            }
            catch(Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Runs runtime\vcredist_2015_x64.exe quietly when it is bundled and the registry check
        /// reports the runtime missing.
        /// </summary>
        private static void InstallVCRuntime2015(NewVersionInfo newVersionInfo)
        {
            //安装vcredist_2015
            try
            {
                string strVCredist2015Path = Path.Combine(newVersionInfo._installDestPath, "runtime", "vcredist_2015_x64.exe");
                if (File.Exists(strVCredist2015Path))
                {
                    if (!IsInstallVCRedist_2015And2017())
                    {
                        var proc = System.Diagnostics.Process.Start(strVCredist2015Path, "/q");
                        if (proc != null)
                        {
                            // Polls every 100 ms and stops waiting once more than 10000 ms have
                            // passed, about 101 polls. The installer may still be running when
                            // installation moves on. Errors are swallowed.
                            int iTimeCost = 0;
                            while (!proc.HasExited)
                            {
                                System.Threading.Thread.Sleep(100);
                                iTimeCost += 100;
                                if (iTimeCost > 10000)
                                    break;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs runtime\vcredist_2013_x64.exe quietly when it is bundled and its uninstall key is
        /// absent. The presence of that one key is the sole installed test. The same 10-second
        /// polling wait as the 2015 runtime applies.
        /// </summary>
        private static void InstallVCRuntime2013(NewVersionInfo newVersionInfo)
        {
            //安装vcredist_2013
            try
            {
                string strVCredist2013Path = Path.Combine(newVersionInfo._installDestPath, "runtime", "vcredist_2013_x64.exe");
                if (File.Exists(strVCredist2013Path))
                {
                    var hklm = Registry.LocalMachine;
                    //验证注册表中的键值是否已经存在,exe安装包制作多大几十种键值验证，根据实际情况的key来验证
                    var regpath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1b103cea-f037-4504-81de-956057b442c3}";
                    // Registry.LocalMachine opens the registry view that matches the process
                    // bitness, unlike the explicit 64-bit view used for the 2015 check.
                    using (var key = hklm.OpenSubKey(regpath))
                    if (key == null)
                    {
                        var proc = System.Diagnostics.Process.Start(strVCredist2013Path, "/q");
                        if (proc != null)
                        {
                            int iTimeCost = 0;
                            while (!proc.HasExited)
                            {
                                System.Threading.Thread.Sleep(100);
                                iTimeCost += 100;
                                if (iTimeCost > 10000)
                                    break;
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Starts the bundled SQLSysClrTypes.msi with "/q" when its product key is absent under
        /// Installer\Products, then waits up to about 10 seconds. Process.Start here relies on the
        /// shell's file association to run an .msi, so a start failure is swallowed by the catch.
        /// </summary>
        private static void InstallSQLSysClrTypes(NewVersionInfo newVersionInfo)
        {
            //安装SQLSysClrTypes
            try
            {
                string strSQLSysClrTypesPath = Path.Combine(newVersionInfo._installDestPath, "runtime", "SQLSysClrTypes.msi");
                if (File.Exists(strSQLSysClrTypesPath))
                {
                    var hklm = Registry.LocalMachine;
                    //验证注册表中的键值是否已经存在,exe安装包制作多大几十种键值验证，根据实际情况的key来验证
                    var regpath = @"SOFTWARE\Classes\Installer\Products\4A16F17F04718464AB5F6118C84651B7";
                    using (var key = hklm.OpenSubKey(regpath))
                    if (key == null)
                    {
                        var proc = System.Diagnostics.Process.Start(strSQLSysClrTypesPath, "/q");
                        if (proc != null)
                        {
                            int iTimeCost = 0;
                            while (!proc.HasExited)
                            {
                                System.Threading.Thread.Sleep(100);
                                iTimeCost += 100;
                                if (iTimeCost > 10000)
                                    break;
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same pattern for the bundled ReportViewer.msi: it is started only when its
        /// Installer\Products key is absent, with a wait of up to about 10 seconds, and all errors
        /// are ignored.
        /// </summary>
        private static void InstallReportViewer2013(NewVersionInfo newVersionInfo)
        {
            //安装ReportViewer2013
            try
            {
                string strReportViewerPath = Path.Combine(newVersionInfo._installDestPath, "runtime", "ReportViewer.msi");
                if (File.Exists(strReportViewerPath))
                {
                    var hklm = Registry.LocalMachine;
                    //验证注册表中的键值是否已经存在,exe安装包制作多大几十种键值验证，根据实际情况的key来验证
                    var regpath = @"SOFTWARE\Classes\Installer\Products\CB87385CB7B0E47458C5D9205E7ED517";
                    using (var key = hklm.OpenSubKey(regpath))
                    if (key == null)
                    {
                        var proc = System.Diagnostics.Process.Start(strReportViewerPath, "/q");
                        if (proc != null)
                        {
                            int iTimeCost = 0;
                            while (!proc.HasExited)
                            {
                                System.Threading.Thread.Sleep(100);
                                iTimeCost += 100;
                                if (iTimeCost > 10000)
                                    break;
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Copies srcPath's top-level files into destPath, overwriting files of the same name. Each
        /// subfolder is created and then filled by CopyDir. The first exception at this level stops
        /// the remaining top-level entries silently. A failure inside CopyDir is caught there and
        /// does not stop this loop.
        /// </summary>
        public static void CopyDirectory(string srcPath, string destPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //获取目录下（不包含子目录）的文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        if (!Directory.Exists(destPath + "\\" + i.Name))
                        {
                            Directory.CreateDirectory(destPath + "\\" + i.Name);   //目标目录下不存在此文件夹即创建子文件夹
                        }
                        CopyDir(i.FullName, destPath + "\\" + i.Name);    //递归调用复制子文件夹
                    }
                    else
                    {
                        File.Copy(i.FullName, destPath + "\\" + i.Name, true);      //不是文件夹即复制文件，true表示可以覆盖同名文件
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Copies the package's MaterialLibrary folder into a fixed shared textures folder under
        /// Program Files (x86). This happens only when that destination already exists; the
        /// destination is never created here. All errors are ignored.
        /// </summary>
        private static void InstallMaterialLibrary(NewVersionInfo newVersionInfo)
        {
            try
            {
                string strMaterialLibraryFolder = Path.Combine(newVersionInfo._installDestPath, "MaterialLibrary");
                if(Directory.Exists(strMaterialLibraryFolder))
                {
                    string strDestPath = "C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\3\\Mats\\";
                    if(Directory.Exists(strDestPath))
                    {
                        CopyDirectory(strMaterialLibraryFolder, strDestPath);
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files, creating missing target folders with the
        /// extra access rule. Each level catches its own exceptions. A failure stops the rest of
        /// that folder's files and subfolders, but the caller's loop continues with its next entry.
        /// A missing source folder is a silent no-op.
        /// </summary>
        public static void CopyDir(string fromDir, string toDir)
        {
            try
            {
                if (!Directory.Exists(fromDir))
                    return;
                if (!Directory.Exists(toDir))
                {
                    CreateDirectoryWithFullControl(toDir);
                }

                string[] files = Directory.GetFiles(fromDir);
                foreach (string fromFileName in files)
                {
                    string fileName = Path.GetFileName(fromFileName);
                    string toFileName = Path.Combine(toDir, fileName);
                    File.Copy(fromFileName, toFileName, true);
                }

                string[] fromDirs = Directory.GetDirectories(fromDir);
                foreach (string fromDirName in fromDirs)
                {
                    string dirName = Path.GetFileName(fromDirName);
                    string toDirName = Path.Combine(toDir, dirName);
                    CopyDir(fromDirName, toDirName);
                }
            }
            catch(Exception ex)
            {

            }
        }


        private static string GetBigVersion(string strVersion)
        {
            string[] strVers = strVersion.Split('.');
            if (strVers.Length == 3)
                return strVers[0] + "." + strVers[1];
            return "";
        }



        /// <summary>
        /// Compares dotted versions part by part as integers. The result is 1 when version1 is
        /// greater, -1 when it is smaller, and 0 when equal. Missing parts count as 0, so "1.2"
        /// equals "1.2.0". Numeric comparison makes "1.10" greater than "1.9". Parts that fail
        /// int.TryParse also count as 0, so "1.a" equals "1.0".
        /// </summary>
        public static int VersionCompare(string version1, string version2)
        {
            string[] strV1 = version1.Split('.');
            string[] strV2 = version2.Split('.');
            int iV1Cnt = strV1.Count();
            int iV2Cnt = strV2.Count();
            int maxCnt = iV1Cnt >= iV2Cnt ? iV1Cnt : iV2Cnt;
            for (int i = 0; i < maxCnt; i++)
            {
                string strV1_N = "0";
                if (i < iV1Cnt)
                    strV1_N = strV1[i];
                int iV1_N = 0;
                int.TryParse(strV1_N, out iV1_N);

                string strV2_N = "0";
                if (i < iV2Cnt)
                    strV2_N = strV2[i];
                int iV2_N = 0;
                int.TryParse(strV2_N, out iV2_N);

                if (iV1_N > iV2_N)
                    return 1;
                if (iV1_N < iV2_N)
                    return -1;
            }
            return 0;
        }


        /// <summary>
        /// Deletes every .addin, in every Revit version folder, whose AddInId matches
        /// case-insensitively. A file that cannot be deleted triggers a modal message box naming
        /// its full path, asking for manual deletion as administrator. The scan then continues.
        /// </summary>
        public static void DeleteOldAddin(string productAddinId)
        {
            string addinDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\Revit\\Addins\\";
            string[] versionDirs = Directory.GetDirectories(addinDir);
            foreach (var versionDir in versionDirs)
            {
                DirectoryInfo versionDirInfo = new DirectoryInfo(versionDir);
                foreach (FileInfo addinFile in versionDirInfo.GetFiles("*.addin"))
                {
                    if (GetAddInAttributeValue(addinFile.FullName, "AddInId").ToLower() == productAddinId.ToLower())
                    {
                        try
                        {
                            File.Delete(addinFile.FullName);

                        }
                        catch (Exception EX)
                        {
                            MessageBox.Show("请以管理员身份，手动删除文件：\r\n" + addinFile.FullName);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Registers the newly extracted product with Revit. It takes the first .addin in the
        /// install root and reads its Assembly file name, then finds that DLL anywhere under the
        /// install folder. Each Revit year is mapped to a DLL path, and the .addin is copied into
        /// each matching Revit version folder with Assembly rewritten to the absolute path. It
        /// returns false when the .addin, the Assembly value or the DLL is missing, or when no year
        /// could be mapped. Otherwise it returns true, even if no installed Revit folder matched.
        /// </summary>
        public static bool AddNewAddinFile(NewVersionInfo newVersionInfo)
        {
            DirectoryInfo di = new DirectoryInfo(newVersionInfo._installDestPath);
            FileInfo[] fInfos = di.GetFiles("*.addin");
            if (fInfos.Length < 1)
                return false;
            string strAddinFile = fInfos[0].FullName;
            string strAddinFileName = Path.GetFileName(strAddinFile);
            string strEntryDllName = GetAddInAttributeValue(strAddinFile, "Assembly");
            strEntryDllName = Path.GetFileName(strEntryDllName);
            if (strEntryDllName == "")
                return false;
            FileInfo[] fileInfos = di.GetFiles(strEntryDllName, SearchOption.AllDirectories);
            if (fileInfos.Length < 1)
                return false;
            Dictionary<string, string> version2EntryPath = new Dictionary<string, string>();
            // A single DLL serves every year. For example, min 2019 and max 2021 map "2019",
            // "2020" and "2021" all to that one path.
            if (fileInfos.Length == 1)
            {
                for (int revitVersion = newVersionInfo._minRevitVersion; revitVersion <= newVersionInfo._maxRevitVersion; revitVersion++)
                {
                    version2EntryPath.Add(revitVersion.ToString(), fileInfos[0].FullName);
                }

            }
            else
            {
                // With several copies, each one is keyed by its parent folder name when that name
                // sorts between "2014" and "2030". Copies in other folders are ignored. Two copies
                // under folders with the same year name make Dictionary.Add throw, and that
                // exception reaches InstallVersions.
                foreach (var fileInfo in fileInfos)
                {
                    System.IO.DirectoryInfo parentInfo = Directory.GetParent(fileInfo.FullName);

                    if (String.Compare(parentInfo.Name, "2014") >= 0 && String.Compare(parentInfo.Name, "2030") <= 0)
                    {
                        if (parentInfo.Name != "" && fileInfo.FullName != "")
                        {
                            version2EntryPath.Add(parentInfo.Name, fileInfo.FullName);
                            int iRevitVersion = Int32.Parse(parentInfo.Name);
                            // A year folder outside the package's declared range only shows a
                            // warning box. It is still mapped and registered.
                            if (iRevitVersion < newVersionInfo._minRevitVersion || iRevitVersion > newVersionInfo._maxRevitVersion)
                            {
                                MessageBox.Show("升级包版本不匹配");
                            }
                        }


                    }

                }
            }
            if (version2EntryPath.Count < 1)
                return false;
            string addinDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\Revit\\Addins\\";
            string[] versionDirs = Directory.GetDirectories(addinDir);
            foreach (var versionDir in versionDirs)
            {
                string strRevitVersionPath = Path.GetFileName(versionDir);
                // Only Revit versions that already have an Addins subfolder are registered. Years
                // the package supports but the machine lacks are skipped.
                if (version2EntryPath.ContainsKey(strRevitVersionPath))
                {
                    string strentryPath = version2EntryPath[strRevitVersionPath];
                    if (strentryPath == "")
                        continue;
                    string pathInAddinDir = Path.Combine(versionDir, strAddinFileName);
                    File.Copy(strAddinFile, pathInAddinDir, true);
                    // If the Assembly element cannot be rewritten, the copied .addin is removed so
                    // it does not keep pointing at the template path.
                    if (!SetAddInAttrValue(pathInAddinDir, "Assembly", strentryPath))
                    {
                        File.Delete(pathInAddinDir);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when RevitProductUtility reports at least one installed Revit product.
        /// </summary>
        public static bool IsInstallRevit()
        {
            var revitVersions = RevitProductUtility.GetAllInstalledRevitProducts();
            if (revitVersions.Count < 1)
                return false;
            return true;
        }

        public static bool IsHaveAddinDirectory()
        {
            string addinDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\Revit\\Addins\\";
            if (!Directory.Exists(addinDir))
                return false;
            return true;
        }

        /// <summary>
        /// Case-insensitive match on process name "revit"; any running instance returns true.
        /// </summary>
        public static bool IsRevitRunning()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (var process in processes)
            {
                if (process.ProcessName.ToLower() == "revit")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Kills the first process named "hwbuildingmaster" (case-insensitive) and returns without
        /// waiting for it to exit. Any further instances keep running. A Kill failure propagates to
        /// the caller.
        /// </summary>
        public static void TryStopBuildMasterProcess()
        {
            string strModuleName = "hwbuildingmaster";
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (var process in processes)
            {
                if (process.ProcessName.ToLower().Equals(strModuleName))
                {
                    process.Kill();
                    return;
                }
            }
        }

        /// <summary>
        /// Kills every running process whose lower-cased name equals any of the three fixed names.
        /// Unlike TryStopBuildMasterProcess, it does not stop after the first match.
        /// </summary>
        public static void TryStopOldBuildMasterProcess()
        {
            string strModuleName1 = "hwbuildingmaster4jz";
            string strModuleName2 = "hwbuildingmaster4jd";
            string strModuleName3 = "hwbuildingmaster4sg";
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (var process in processes)
            {
                if (process.ProcessName.ToLower().Equals(strModuleName1))
                {
                    process.Kill();
                }
                //增加机电的建模大师进程强制关闭
                else if(process.ProcessName.ToLower().Equals(strModuleName2))
                {
                    process.Kill();
                }
                //增加施工的建模大师进程强制关闭
                else if (process.ProcessName.ToLower().Equals(strModuleName3))
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Returns false immediately, deleting nothing, while Revit is running, since loaded add-in
        /// DLLs would block deletion. Otherwise each old root whose path contains one of three
        /// fixed name fragments is deleted recursively. Roots without a fragment are left alone.
        /// Per-folder failures are logged, and the method still returns true.
        /// </summary>
        public static bool AttemptDeleteOld(List<ClientVersionInfo> oldVersions)
        {
            if (IsRevitRunning())
                return false;
            //删除之前的版本
            foreach (ClientVersionInfo info in oldVersions)
            {
                string oldDir = info._rootPath;
                if(oldDir.Contains("建模大师") || oldDir.Contains("翻模大师") || oldDir.Contains("族库大师"))
                {
                    var oldDicInfo = new DirectoryInfo(oldDir);
                    if (oldDicInfo.Exists)
                    {
                        try
                        {
                            oldDicInfo.Delete(true);
                        }
                        catch (Exception ex)
                        {
                            HwLogTool.WriteExceptionLog(ex.Message);
                        }

                    }
                }
                

            }
            return true;
        }

        /// <summary>
        /// Records the first old root in install.task inside the new install folder. Returns false
        /// when there are no old versions, or when the old root equals the new folder, ignoring
        /// case. Otherwise it returns true, even if the old folder no longer exists and nothing was
        /// written. The file holds a fixed prefix, the old path, and "$$$" as UTF-8. The bytes are
        /// written in reverse order, so a reader must reverse them before decoding.
        /// </summary>
        public static bool CreateDeleteTaskFile(InstallVersionInfo info)
        {
            string installPath = info._newVersion._installDestPath;
            if (info._localVersions.Count > 0)
            {
                string oldPath = info._localVersions[0]._rootPath;

                if (installPath.ToLower() == oldPath.ToLower())
                    return false;
                if (Directory.Exists(oldPath))
                {
                    string fileDataInstall = "删除=" + oldPath + "$$$";
                    FileStream fileStreamInstall = new FileStream(Path.Combine(info._newVersion._installDestPath, "install.task"), FileMode.Create, FileAccess.Write);

                    byte[] dataIn;
                    byte[] bytes;
                    bytes = System.Text.Encoding.UTF8.GetBytes(fileDataInstall);
                    dataIn = new byte[bytes.Length];
                    int k = 0;
                    // Example: bytes [A, B, C] are written as [C, B, A].
                    for (int i = bytes.Length - 1; i >= 0; i--)
                    {
                        dataIn[k++] = bytes[i];
                    }
                    fileStreamInstall.Write(dataIn, 0, dataIn.Length);
                    fileStreamInstall.Close();
                }
                return true;
            }

            return false;
        }



        /// <summary>
        /// Returns the inner text of the first element named attrName anywhere in the XML file,
        /// such as AddInId or Assembly. It returns "" for a missing file, a load or parse failure,
        /// or no such element, so callers can call string methods on the result without a null
        /// check. Setting XmlResolver to null stops the loader from fetching external DTDs or
        /// entities.
        /// </summary>
        public static string GetAddInAttributeValue(string fileFullName, string attrName)
        {
            if (!File.Exists(fileFullName))
                return "";
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileFullName);
            }
            catch (System.Exception ex)
            {
                return "";
            }
            System.Xml.XmlNode subAddinNode = doc.SelectSingleNode("//" + attrName);
            if (subAddinNode != null)
            {
                return subAddinNode.InnerText;
            }
            return "";
        }

        /// <summary>
        /// Counterpart to GetAddInAttributeValue. It replaces the inner text of the first element
        /// named attrName and saves the file in place. Returns false, leaving the file untouched,
        /// when the file is missing, does not parse, or lacks the element.
        /// </summary>
        public static bool SetAddInAttrValue(string fileFullName, string attrName, string value)
        {
            if (!File.Exists(fileFullName))
                return false;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileFullName);
            }
            catch (System.Exception ex)
            {
                return false;
            }
            System.Xml.XmlNode subAddinNode = doc.SelectSingleNode("//" + attrName);
            if (subAddinNode != null)
            {
                subAddinNode.InnerText = value;
                doc.Save(fileFullName);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Copies the running executable to the shared install folder as uninstall.exe, overwriting
        /// any existing copy. The uninstall shortcuts created above point at that file. Failures
        /// are logged, and a file locked by a running uninstaller is one such failure.
        /// </summary>
        public static void CopySelfToAppDirectory()
        {
            try
            {
                string destinationDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\GaltaRiaProgram\\install";
                if (!Directory.Exists(destinationDir))
                {
                    CreateDirectoryWithFullControl(destinationDir);
                }
                string destinationModulePath = Path.Combine(destinationDir, "uninstall.exe");
                File.Copy(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, destinationModulePath, true);
            }
            catch (Exception ex)
            {
                HwLogTool.WriteExceptionLog(ex.Message);
            }



        }

        /// <summary>
        /// Creates the folder and all its parents, then adds the access rule. The rule step
        /// swallows its own errors, so the folder exists even when the rule could not be applied.
        /// </summary>
        public static void CreateDirectoryWithFullControl(string dirPath)
        {
            Directory.CreateDirectory(dirPath);
            AddSecurityControll2Folder(dirPath);
        }

        /// <summary>
        /// Adds an allow rule granting the local "Users" group ReadAndExecute.
        /// ContainerInherit|ObjectInherit makes it apply to the folder, its subfolders and its
        /// files. ModifyAccessRule with Add merges the rule into any existing entry. Any failure,
        /// for example insufficient rights to change the ACL, is swallowed silently.
        /// </summary>
        public static void AddSecurityControll2Folder(string dirPath)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(dirPath);
                System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.All);


                System.Security.AccessControl.InheritanceFlags _accessControlInheritanceFlags = System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit;
                System.Security.AccessControl.FileSystemAccessRule _newFileSystemAccessRule = new System.Security.AccessControl.FileSystemAccessRule("Users", System.Security.AccessControl.FileSystemRights.ReadAndExecute, _accessControlInheritanceFlags, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);

                bool bModified = false;
                dSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, _newFileSystemAccessRule, out bModified);

                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
