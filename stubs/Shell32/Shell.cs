// Stand-in for the Windows shell (Shell32's Shell), which has no COM server here: a Folder is a
// directory and a link is a symbolic link.
using System.IO;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            // This stub accepts only a path string, whereas Shell32's NameSpace also takes
            // special-folder numbers; for a folder that does not exist it still returns a Folder,
            // where Shell32 returns null.
            return new clsFolder(new DirectoryInfo((string)vDir));
        }

        class clsFolder : Folder
        {
            DirectoryInfo _Dir;

            public clsFolder(DirectoryInfo dir)
            {
                _Dir = dir;
            }

            public string Title
            {
                get { return _Dir.Name; }
            }

            public FolderItem ParseName(string bName)
            {
                FileInfo info = new FileInfo(Path.Combine(_Dir.FullName, bName));
                if (!info.Exists && info.LinkTarget == null)
                    return null;
                return new clsFolderItem(info);
            }
        }

        class clsFolderItem : FolderItem, ShellLinkObject
        {
            FileInfo _Info;

            public clsFolderItem(FileInfo info)
            {
                _Info = info;
            }

            public string Name
            {
                get { return _Info.Name; }
                set { _Info.MoveTo(System.IO.Path.Combine(_Info.DirectoryName, value)); }
            }

            public object GetLink
            {
                get { return this; }
            }

            public bool IsLink
            {
                get { return _Info.LinkTarget != null; }
            }

            public string Path
            {
                get { return _Info.ResolveLinkTarget(false).FullName; }
            }
        }
    }
}
