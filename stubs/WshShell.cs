// Stand-in for the IWshRuntimeLibrary interop assembly, which no package registry serves: just the
// members that Install.CreateShortcut calls, handed to Windows' own WScript.Shell object by its ProgID.
using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The interop's IWshShortcut also has Arguments, IconLocation, Hotkey, WindowStyle and more;
    /// this stub carries only these four members.
    /// </summary>
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        readonly dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public WshSpecialFolders SpecialFolders => new WshSpecialFolders(shell.SpecialFolders);

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(shell.CreateShortcut(pathLink));
        }
    }

    public class WshSpecialFolders
    {
        readonly dynamic folders;

        internal WshSpecialFolders(dynamic folders)
        {
            this.folders = folders;
        }

        public string this[string name] => (string)folders.Item(name);
    }

    class WshShortcut : IWshShortcut
    {
        readonly dynamic link;

        internal WshShortcut(dynamic link)
        {
            this.link = link;
        }

        public string Description { get => link.Description; set => link.Description = value; }
        public string WorkingDirectory { get => link.WorkingDirectory; set => link.WorkingDirectory = value; }
        public string TargetPath { get => link.TargetPath; set => link.TargetPath = value; }

        public void Save()
        {
            link.Save();
        }
    }
}
