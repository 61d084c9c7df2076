using PCmover.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace AiModule.AiClasses.Assistants.TransferDetails.Functions
{
  /// <summary>
  /// get_group_info's reply: the size and number of files of a whole group.
  /// </summary>
  public class AiGroupInfo
  {
    public AiGroupInfo(GroupInfo groupInfo)
    {
      Group = groupInfo.Name;
      // A group without folders gives an empty list, so the reply still carries an empty
      // RootFolders array.
      RootFolders = groupInfo.Folders?.Select(f => f.FullPath).ToList() ?? new List<string>();
      Size = groupInfo.Size;
      FileCount = groupInfo.FileCount;
    }

    public string Group { get; }
    public List<string> RootFolders { get; }
    public long Size { get; }
    public int FileCount { get; }
  }

  /// <summary>
  /// get_folder_info's reply: what the path names under each root folder of the group.
  /// </summary>
  public class AiFileSystemReply
  {
    public List<AiFolderDetail> Folders { get; set; }
    public List<AiFileDetailFullPath> Files { get; set; }
  }

  /// <summary>
  /// A folder with its size and, once completed, its top level contents.
  /// </summary>
  public class AiFolderDetail
  {
    /// <summary>
    /// Kept so that CompleteAsync can read the contents later.
    /// </summary>
    private readonly FolderDetail _folder;

    public AiFolderDetail(FolderDetail folder)
    {
      _folder = folder;
      FullPath = folder.FullPath;
      Size = folder.Size;
      FileCount = folder.FileCount;
    }

    public string FullPath { get; }
    public long Size { get; }
    public int FileCount { get; }
    /// <summary>
    /// Both lists stay null until CompleteAsync runs, so the null-skipping serializer leaves them
    /// out of the reply.
    /// </summary>
    public List<AiFileDetail> Folders { get; private set; }
    public List<AiFileDetail> Files { get; private set; }

    /// <summary>
    /// Fills the folder's top level contents.
    /// </summary>
    public Task CompleteAsync(CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      Folders = _folder.Folders.Select(f => new AiFileDetail { Name = f.Name, Size = f.Size, FileCount = f.FileCount }).ToList();
      Files = _folder.Files.Select(f => new AiFileDetail { Name = f.Name, Size = f.Size }).ToList();
      return Task.CompletedTask;
    }
  }

  public class AiFileDetail
  {
    public string Name { get; set; }
    public long Size { get; set; }
    /// <summary>
    /// Null for files, so only folder entries carry a file count in the JSON.
    /// </summary>
    public int? FileCount { get; set; }
  }

  public class AiFileDetailFullPath
  {
    public AiFileDetailFullPath(FileDetail file)
    {
      FullPath = file.FullPath;
      Size = file.Size;
    }

    public string FullPath { get; }
    public long Size { get; }
  }
}
