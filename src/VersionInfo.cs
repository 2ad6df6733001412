/*
 * Plain data holders for the installer: ClientVersionInfo describes one installation found through
 * a manifest, NewVersionInfo a package with its Revit year range, and InstallVersionInfo joins a
 * product id, the new version and the local versions it replaces.
 */
using System.Collections.Generic;

namespace DorsaRen
{
    public class ClientVersionInfo
    {
        public int _productId;
        public string _addInId = "";
        public string _entryDllPath = "";
        public string _rootPath = "";
        public string _version = "";
        public string _commonServer = "";
        public string _domainServer = "";
    }

    public class NewVersionInfo
    {
        public int _minRevitVersion;
        public int _maxRevitVersion = 2020;
        public string _productName = "";
        public string _versionName = "";
        public string _downloadZipLocalPath = "";
        public string _installDestPath = "";
    }

    public class InstallVersionInfo
    {
        public int _iProductId;
        public NewVersionInfo _newVersion;
        public List<ClientVersionInfo> _localVersions = new List<ClientVersionInfo>();
    }
}
