/*
 * Exercises DorsaRen.HWInstallTool against the machine's real folders: Revit's 2019 and 2020
 * add-in folders under common application data, the desktop, the start menu and a temp work
 * folder. The constructor creates these folders before each test, and Dispose removes what the
 * installer may have written, so every test starts with an empty add-in tree. Helpers write
 * manifests, zip a one-product package and start dummy processes with chosen names. The tests then
 * assert on the files, manifests, shortcuts, registry keys and processes that the installer leaves
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DorsaRen;
using Microsoft.Win32;
using Xunit;

namespace HWInstallTool.Tests
{
    // One class, so that the tests, which share Revit's add-in folders, the desktop and the start menu, run one at a time.
    public class HWInstallToolTests : IDisposable
    {
        static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Revit's add-in tree, where each year folder holds that year's .addin manifests.
        /// </summary>
        static readonly string AddinDir = Path.Combine(CommonData, "Autodesk", "Revit", "Addins");
        static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        static readonly string StartMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\示例软件";
        /// <summary>
        /// Add-in id of product 1, used as the AddInId of every family manifest written here.
        /// </summary>
        static readonly string FamilyId = DorsaRen.HWInstallTool.ValidProductInfo[1].Item2;
        readonly string work = Path.Combine(Path.GetTempPath(), "HWInstallToolTests");

        public HWInstallToolTests()
        {
            Directory.CreateDirectory(Path.Combine(AddinDir, "2019"));
            Directory.CreateDirectory(Path.Combine(AddinDir, "2020"));
            Directory.CreateDirectory(Desktop);
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            // Deletes the whole Autodesk folder under common application data, the GaltaRiaProgram
            // folder and the start-menu folder, so manifests and copies from one test never reach
            // the next.
            foreach (string dir in new[] { work, Path.Combine(CommonData, "Autodesk"), Path.Combine(CommonData, "GaltaRiaProgram"), StartMenu })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            // File.Delete does nothing for a missing file, so this runs whether or not the test
            // made these shortcuts.
            foreach (string link in new[] { "建模大师2020.lnk", "族库大师（网页端）.lnk" })
                File.Delete(Path.Combine(Desktop, link));
        }

        /// <summary>
        /// Creates or reuses a named subfolder of the work folder and returns its full path.
        /// </summary>
        string Dir(string name)
        {
            return Directory.CreateDirectory(Path.Combine(work, name)).FullName;
        }

        /// <summary>
        /// Writes a minimal manifest with one Application add-in; GetAddInAttributeValue reads its
        /// Assembly element back in the tests below.
        /// </summary>
        static void WriteManifest(string path, string addinId, string assembly)
        {
            File.WriteAllText(path, "<RevitAddIns><AddIn Type=\"Application\"><Assembly>" + assembly + "</Assembly><AddInId>" + addinId + "</AddInId></AddIn></RevitAddIns>");
        }

        /// <summary>
        /// The zip holds a family manifest with a bare Assembly name and an empty entry dll; after
        /// installing, the manifest is expected to hold the installed dll's full path.
        /// </summary>
        string MakePackage()
        {
            string package = Dir("package");
            WriteManifest(Path.Combine(package, "Family.addin"), FamilyId, "HWFamilyLibMaster.dll");
            File.WriteAllText(Path.Combine(package, "HWFamilyLibMaster.dll"), "");
            string zip = Path.Combine(work, "package.zip");
            ZipFile.CreateFromDirectory(package, zip);
            return zip;
        }

        /// <summary>
        /// Product 1 for Revit 2020 only, so installing it writes a manifest only in the 2020
        /// folder.
        /// </summary>
        static InstallVersionInfo FamilyInstall(string zip, string versionName)
        {
            var version = new NewVersionInfo { _productName = "族库大师", _versionName = versionName, _downloadZipLocalPath = zip, _minRevitVersion = 2020, _maxRevitVersion = 2020 };
            return new InstallVersionInfo { _iProductId = 1, _newVersion = version };
        }

        /// <summary>
        /// Runs a copy of /bin/sleep under the given name for 30 seconds, so the installer's
        /// process checks can find it by that name.
        /// </summary>
        Process StartNamed(string name)
        {
            string path = Path.Combine(work, name);
            File.Copy("/bin/sleep", path, true);
            return Process.Start(new ProcessStartInfo(path, "30") { UseShellExecute = false });
        }

        [Fact]
        public void FindsOneVersionFromTheManifestsOfEachYear()
        {
            string root = Dir("族库大师V2.1");
            File.WriteAllText(Path.Combine(root, "HWFamilyLibMaster.dll"), "");
            // BigVersion supplies the version, and CommonServer and DomainServer1 supply product
            // 1's servers.
            File.WriteAllText(Path.Combine(root, "version.ini"), "[VersionInfo]\nBigVersion = 2.1.0\n[ServerInfo]\nCommonServer=http://common\nDomainServer1=http://domain1\n");
            foreach (string year in new[] { "2019", "2020" })
                WriteManifest(Path.Combine(AddinDir, year, "Family.addin"), FamilyId.ToUpper(), Path.Combine(root, "HWFamilyLibMaster.dll"));

            var found = new List<ClientVersionInfo>();
            DorsaRen.HWInstallTool.CheckLocalOldVersion_ByAddinFile(1, found);
            Assert.Equal(root, Assert.Single(found)._rootPath);
            Assert.Equal("2.1.0", found[0]._version);

            ClientVersionInfo valid = DorsaRen.HWInstallTool.GetLocalValidVersionByAddin(1, FamilyId);
            Assert.Equal(new[] { root, "2.1.0", "http://common", "http://domain1" }, new[] { valid._rootPath, valid._version, valid._commonServer, valid._domainServer });
        }

        [Fact]
        public void FindingVersions_YearFolderRootDefaultVersionMissingDllAndUnknownProduct()
        {
            string root = Dir("Root");
            string dll = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "2019")).FullName, "HWFamilyLibMaster.dll");
            // An entry dll inside a year folder such as 2019 maps to the folder above it as the
            // root.
            Assert.Equal(root, DorsaRen.HWInstallTool.GetRootPathFromEntryDllPath(dll));
            // With no version.ini the version defaults to 1.0.0.
            Assert.Equal("1.0.0", DorsaRen.HWInstallTool.GetProductVersion(root));

            WriteManifest(Path.Combine(AddinDir, "2019", "Family.addin"), FamilyId, dll);
            // The manifest names a dll that was never written, so no valid version is found.
            Assert.Null(DorsaRen.HWInstallTool.GetLocalValidVersionByAddin(1, FamilyId));
            var found = new List<ClientVersionInfo>();
            DorsaRen.HWInstallTool.CheckLocalOldVersion_ByAddinFile(4, found);
            Assert.Empty(found);
        }

        [Fact]
        public void InstallVersionsExtractsThePackageAndReplacesTheOldVersion()
        {
            string old = Dir("族库大师V1.0");
            File.WriteAllText(Path.Combine(old, "HWFamilyLibMaster.dll"), "");
            // An old installation registered only for 2019; it is collected into _localVersions
            // before installing.
            WriteManifest(Path.Combine(AddinDir, "2019", "Old.addin"), FamilyId, Path.Combine(old, "HWFamilyLibMaster.dll"));
            InstallVersionInfo info = FamilyInstall(MakePackage(), "1.2.0");
            DorsaRen.HWInstallTool.CheckLocalOldVersion_ByAddinFile(1, info._localVersions);

            // Version 1.2.0 is expected to land in a folder named 族库大师V1.2.
            Assert.True(DorsaRen.HWInstallTool.InstallVersions(Path.Combine(work, "dest"), new List<InstallVersionInfo> { info }));

            string dll = Path.Combine(work, "dest", "族库大师V1.2", "HWFamilyLibMaster.dll");
            Assert.True(File.Exists(dll));
            // The old root and its 2019 manifest are gone, leaving only the new 2020 manifest.
            Assert.False(Directory.Exists(old));
            Assert.Equal(new[] { Path.Combine(AddinDir, "2020", "Family.addin") }, Directory.GetFiles(AddinDir, "*.addin", SearchOption.AllDirectories));
            Assert.Equal(dll, DorsaRen.HWInstallTool.GetAddInAttributeValue(Path.Combine(AddinDir, "2020", "Family.addin"), "Assembly"));
        }

        [Fact]
        public async Task InstallingTheSameVersionAgainGoesBesideItAndAMissingZipInstallsNothing()
        {
            string dest = Dir("dest");
            // The target folder already exists, so the install is expected to go to the sibling
            // with the _1 suffix.
            Directory.CreateDirectory(Path.Combine(dest, "族库大师V1.2"));
            await DorsaRen.HWInstallTool.InstallVersionsAsync(dest, new List<InstallVersionInfo> { FamilyInstall(MakePackage(), "1.2.0") });
            Assert.True(File.Exists(Path.Combine(dest, "族库大师V1.2_1", "HWFamilyLibMaster.dll")));

            // A missing zip makes the call return false and creates no destination folder.
            Assert.False(await DorsaRen.HWInstallTool.InstallVersionsAsync(dest, new List<InstallVersionInfo> { FamilyInstall(Path.Combine(work, "missing.zip"), "1.3.0") }));
            Assert.False(Directory.Exists(Path.Combine(dest, "族库大师V1.3")));
        }

        [Fact]
        public void AddNewAddinFilePointsEachYearAtItsOwnEntryDll()
        {
            string dest = Dir("Client");
            // This Client.addin is expected to appear in each year's add-in folder, its Assembly
            // pointing at that year's own dll.
            WriteManifest(Path.Combine(dest, "Client.addin"), FamilyId, "HWFamilyLibMaster.dll");
            foreach (string year in new[] { "2019", "2020" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dest, year)).FullName, "HWFamilyLibMaster.dll"), "");

            // A minimum of 2019 with the default maximum of 2020 covers both year folders.
            Assert.True(DorsaRen.HWInstallTool.AddNewAddinFile(new NewVersionInfo { _installDestPath = dest, _minRevitVersion = 2019 }));
            foreach (string year in new[] { "2019", "2020" })
                Assert.Equal(Path.Combine(dest, year, "HWFamilyLibMaster.dll"), DorsaRen.HWInstallTool.GetAddInAttributeValue(Path.Combine(AddinDir, year, "Client.addin"), "Assembly"));
            // An install folder without a manifest makes the call return false.
            Assert.False(DorsaRen.HWInstallTool.AddNewAddinFile(new NewVersionInfo { _installDestPath = Dir("Empty") }));
        }

        [Fact]
        public void AManifestThatIsNotXmlGivesNothing()
        {
            string manifest = Path.Combine(work, "Broken.addin");
            // Unclosed XML: reading gives an empty string and writing returns false rather than
            // throwing.
            File.WriteAllText(manifest, "<RevitAddIns><Assembly>");
            Assert.Equal("", DorsaRen.HWInstallTool.GetAddInAttributeValue(manifest, "Assembly"));
            Assert.False(DorsaRen.HWInstallTool.SetAddInAttrValue(manifest, "Assembly", "x.dll"));
        }

        [Fact]
        public void DeleteOldAddinRemovesOnlyThatProductsManifests()
        {
            // The upper-cased id is removed too, while product 6's manifest survives.
            WriteManifest(Path.Combine(AddinDir, "2019", "A.addin"), FamilyId.ToUpper(), "a.dll");
            WriteManifest(Path.Combine(AddinDir, "2020", "B.addin"), FamilyId, "b.dll");
            WriteManifest(Path.Combine(AddinDir, "2020", "Other.addin"), DorsaRen.HWInstallTool.ValidProductInfo[6].Item2, "c.dll");
            DorsaRen.HWInstallTool.DeleteOldAddin(FamilyId);
            Assert.Equal(new[] { "Other.addin" }, Directory.GetFiles(AddinDir, "*.addin", SearchOption.AllDirectories).Select(Path.GetFileName));
        }

        [Fact]
        public void OnlyOldFoldersThatNameAProductAreDeletedAndTheRestGoIntoInstallTask()
        {
            string named = Dir("建模大师V1.0"), unnamed = Dir("Other");
            // Only a root whose folder name carries a product name, such as 建模大师V1.0, is deleted;
            // the other is left in place.
            var olds = new List<ClientVersionInfo> { new ClientVersionInfo { _rootPath = unnamed }, new ClientVersionInfo { _rootPath = named } };
            Assert.True(DorsaRen.HWInstallTool.AttemptDeleteOld(olds));
            Assert.False(Directory.Exists(named));
            Assert.True(Directory.Exists(unnamed));

            string installed = Dir("New");
            // olds still holds both roots, but only the one still on disk is expected in the task
            // file.
            Assert.True(DorsaRen.HWInstallTool.CreateDeleteTaskFile(new InstallVersionInfo { _newVersion = new NewVersionInfo { _installDestPath = installed }, _localVersions = olds }));
            byte[] task = File.ReadAllBytes(Path.Combine(installed, "install.task"));
            // install.task is stored byte-reversed; reversing it gives UTF-8 text with one 删除=path
            // entry ending in $$$.
            Array.Reverse(task);
            Assert.Equal("删除=" + unnamed + "$$$", Encoding.UTF8.GetString(task));
        }

        [Fact]
        public void DesktopShortcutsAreMadeAndDeleted()
        {
            var version = new NewVersionInfo { _installDestPath = Dir("建模大师V1.0") };
            // Product 6 gets a shortcut to HWBuildingMaster.exe in the install folder and product
            // 1 gets a web-address shortcut; both are read back as Name=value lines.
            DorsaRen.HWInstallTool.CreateDesktopShortCut(6, version);
            DorsaRen.HWInstallTool.CreateDesktopShortCut(1, version);
            Assert.Contains("TargetPath=" + Path.Combine(version._installDestPath, "HWBuildingMaster.exe"), File.ReadAllLines(Path.Combine(Desktop, "建模大师2020.lnk")));
            Assert.Contains("TargetPath=http://www.familylibrary.example/", File.ReadAllLines(Path.Combine(Desktop, "族库大师（网页端）.lnk")));

            DorsaRen.HWInstallTool.DeleteDesktopShortCut(6);
            DorsaRen.HWInstallTool.DeleteDesktopShortCut(1);
            // Deleting by product id removes both desktop shortcuts.
            Assert.Empty(Directory.GetFiles(Desktop, "*大师*.lnk"));
        }

        [Fact]
        public void StartMenuHoldsTheClientAndItsUninstallerUntilDeleted()
        {
            var version = new NewVersionInfo { _productName = DorsaRen.HWInstallTool.ValidProductInfo[6].Item1, _installDestPath = Dir("建模大师V1.0") };
            string menu = Path.Combine(StartMenu, version._productName);
            // The menu folder named after product 6 gets the client shortcut and an uninstaller
            // whose arguments are "uninstall 6".
            DorsaRen.HWInstallTool.CreateProgramMenu(6, version);
            Assert.Contains("TargetPath=" + Path.Combine(version._installDestPath, "HWBuildingMaster.exe"), File.ReadAllLines(Path.Combine(menu, "建模大师2020.lnk")));
            Assert.Contains("Arguments=uninstall 6", File.ReadAllLines(Path.Combine(menu, "卸载.lnk")));

            // Deleting removes the product's whole menu folder.
            DorsaRen.HWInstallTool.DeleteProgramMenu(6);
            Assert.False(Directory.Exists(menu));
        }

        [Fact]
        public void VersionCompareRules()
        {
            // Parts compare as numbers, not text, so 10 is greater than 9.
            Assert.Equal(1, DorsaRen.HWInstallTool.VersionCompare("1.10", "1.9"));
            Assert.Equal(-1, DorsaRen.HWInstallTool.VersionCompare("1.9", "1.10"));
            // Missing parts count as zero, and a non-numeric part compares equal to 0.
            Assert.Equal(0, DorsaRen.HWInstallTool.VersionCompare("1.2", "1.2.0"));
            Assert.Equal(0, DorsaRen.HWInstallTool.VersionCompare("1.x", "1.0"));
        }

        [Fact]
        public void MachineChecksReadTheRegistryTheAddinFolderAndTheProcesses()
        {
            // The constructor created the add-in folder, so this holds.
            Assert.True(DorsaRen.HWInstallTool.IsHaveAddinDirectory());
            // No Revit subkey exists until one is created below.
            Assert.False(DorsaRen.HWInstallTool.IsInstallRevit());
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Autodesk\Revit\Autodesk Revit 2020").Close();
            try
            {
                Assert.True(DorsaRen.HWInstallTool.IsInstallRevit());
            }
            finally
            {
                // Done in finally so that a failed assertion cannot leave a fake Revit entry for
                // other tests.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Autodesk");
            }

            Assert.False(DorsaRen.HWInstallTool.IsRevitRunning());
            // A process named Revit counts as Revit running.
            using (Process revit = StartNamed("Revit"))
            {
                Assert.True(DorsaRen.HWInstallTool.IsRevitRunning());
                // Killed inside the using block so the 30-second sleep does not outlive the test.
                revit.Kill();
            }
        }

        [Fact]
        public void RunningClientsAreStopped()
        {
            using (Process client = StartNamed("HWBuildingMaster"))
            using (Process old = StartNamed("HWBuildingMaster4JD"))
            {
                // The plain stop call is expected to end HWBuildingMaster but leave
                // HWBuildingMaster4JD running, which needs the old-process call.
                DorsaRen.HWInstallTool.TryStopBuildMasterProcess();
                Assert.True(client.WaitForExit(5000));
                Assert.False(old.HasExited);
                DorsaRen.HWInstallTool.TryStopOldBuildMasterProcess();
                Assert.True(old.WaitForExit(5000));
            }
        }

        [Fact]
        public void CopySelfToAppDirectoryKeepsTheRunningProgramAsTheUninstaller()
        {
            DorsaRen.HWInstallTool.CopySelfToAppDirectory();
            // Equal lengths show the running executable was copied as uninstall.exe under
            // GaltaRiaProgram/install in common application data.
            Assert.Equal(new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Length, new FileInfo(Path.Combine(CommonData, "GaltaRiaProgram", "install", "uninstall.exe")).Length);
        }

        [Fact]
        public void CopyDirectoryCopiesANestedTree()
        {
            string src = Dir("src");
            File.WriteAllText(Path.Combine(src, "top.txt"), "top");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(src, "a", "b")).FullName, "deep.txt"), "deep");
            string dest = Path.Combine(work, "copy");
            DorsaRen.HWInstallTool.CreateDirectoryWithFullControl(dest);

            // Files and subfolders are copied recursively, here two levels deep, into a
            // destination created beforehand.
            DorsaRen.HWInstallTool.CopyDirectory(src, dest);
            Assert.Equal("top", File.ReadAllText(Path.Combine(dest, "top.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(dest, "a", "b", "deep.txt")));
        }
    }
}
