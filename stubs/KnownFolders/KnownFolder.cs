// Stand-in for Syroot.Windows.IO.KnownFolder (package Syroot.Windows.IO.KnownFolders, not served):
// only the members PCmoverPopup calls. The Downloads folder is the one in the user's profile.
using System;

namespace Syroot.Windows.IO
{
    public enum KnownFolderType
    {
        Downloads
    }

    public class KnownFolder
    {
        public KnownFolder(KnownFolderType type)
        {
            Type = type;
        }

        public KnownFolderType Type { get; }

        public string Path => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Type.ToString());
    }
}
