// Stand-in for the PCmover engine's view of the old computer's file system (PCmover.Infrastructure):
// groups of root folders (e.g. each user's Documents), with their files, sub-folders and sizes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PCmover.Infrastructure
{
    public class GroupInfo
    {
        public string Name { get; set; }
        public List<FolderDetail> Folders { get; set; } = new List<FolderDetail>();

        [JsonIgnore] public long Size => Folders.Sum(f => f.Size);
        [JsonIgnore] public int FileCount => Folders.Sum(f => f.FileCount);
    }

    public class FolderDetail
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public List<FolderDetail> Folders { get; set; } = new List<FolderDetail>();
        public List<FileDetail> Files { get; set; } = new List<FileDetail>();

        /// <summary>Bytes of all files below the folder.</summary>
        [JsonIgnore] public long Size => Files.Sum(f => f.Size) + Folders.Sum(f => f.Size);
        /// <summary>Number of all files below the folder.</summary>
        [JsonIgnore] public int FileCount => Files.Count + Folders.Sum(f => f.FileCount);

        /// <summary>Sets the full paths below the folder from its own.</summary>
        public void SetPaths()
        {
            Name = Name ?? FullPath.Substring(FullPath.LastIndexOf('\\') + 1);
            foreach (var file in Files)
                file.FullPath = FullPath + "\\" + file.Name;
            foreach (var folder in Folders)
            {
                folder.FullPath = FullPath + "\\" + folder.Name;
                folder.SetPaths();
            }
        }

        /// <summary>The folder or file at a path relative to this folder ("" is the folder itself), or null.</summary>
        public Task<FileSystemItem> FindFolderOrFileAsync(string relativePath, CancellationToken cancellationToken = default)
        {
            var folder = this;
            var names = (relativePath ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var next = folder.Folders.FirstOrDefault(f => string.Equals(f.Name, names[i], StringComparison.OrdinalIgnoreCase));
                if (next == null)
                {
                    var file = i == names.Length - 1 ? folder.Files.FirstOrDefault(f => string.Equals(f.Name, names[i], StringComparison.OrdinalIgnoreCase)) : null;
                    return Task.FromResult(file == null ? null : new FileSystemItem { File = file });
                }
                folder = next;
            }
            return Task.FromResult(new FileSystemItem { Folder = folder });
        }
    }

    public class FileDetail
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string FullPath { get; set; }
    }

    /// <summary>A folder, or a file when File is set.</summary>
    public class FileSystemItem
    {
        public FolderDetail Folder { get; set; }
        public FileDetail File { get; set; }
    }
}
