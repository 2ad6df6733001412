// Stand-in for the Windows Script Host shell objects (COM, IWshRuntimeLibrary), which this machine lacks.
// A shortcut is saved as a small text file, one Name=value line each, so that it can be read back.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string _fullName;

            public WshShortcut(string fullName)
            {
                _fullName = fullName;
            }

            public string TargetPath { get; set; } = "";
            public string Arguments { get; set; } = "";
            public string WorkingDirectory { get; set; } = "";
            public string IconLocation { get; set; } = "";
            public int WindowStyle { get; set; }

            public void Save()
            {
                File.WriteAllLines(_fullName, new[]
                {
                    "TargetPath=" + TargetPath,
                    "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory,
                    "IconLocation=" + IconLocation,
                    "WindowStyle=" + WindowStyle
                });
            }
        }
    }
}
