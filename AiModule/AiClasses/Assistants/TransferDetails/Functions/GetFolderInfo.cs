/*
 * Model-callable function that reports what sits directly inside one folder under each root folder
 * of a chosen group. The constructor declares a JSON schema that requires group and path.
 * ExecuteAsync resolves the group through the base class. GetFolderInfoAsync then maps the path
 * onto each root with GetRelativePath, looks it up, and gathers the folders and files it finds
 * into one reply serialized as JSON.
 */
using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using lt = Elretra.Tools.Helpers;


namespace AiModule.AiClasses.Assistants.TransferDetails.Functions
{
  internal class GetFolderInfo : TdFunctionBase
  {
    public GetFolderInfo(IPCmoverEngine pcmoverEngine, lt.LlTraceSource ts) : base("get_folder_info", pcmoverEngine, ts)
    {
      Description = "Get info about the top level contents of a specific folder relative to each root folder in the group. For info about all the files in the group, use get_group_info.";
#pragma warning disable IDE0037 // Use inferred member name
      Parameters = ToBinaryData(new
      {
        type = "object",
        properties = new
        {
          group = new { type = "string", @enum = TdFunctionBase.GroupsArray, description = "The section of the file system to examine, which could contain different root folders for each user" },
          path = new { type = "string", description = "Relative path within the group, with backslashes between names, or absolute path within the Other group" },
        },
        required = new[] { GroupArgumentName, PathArgumentName },
      });
#pragma warning restore IDE0037 // Use inferred member name
    }

    /// <summary>
    /// Returns a null task, not a task holding null, when the group is not resolved or something
    /// throws before the lookup starts; exceptions inside GetFolderInfoAsync surface through the
    /// returned task instead.
    /// </summary>
    public override Task<string> ExecuteAsync(Dictionary<string, string> arguments, IAiSession session, CancellationToken cancellationToken = default)
    {
      try
      {
        var groupInfo = GetGroup(arguments, GroupArgumentName);
        if (groupInfo == null)
        {
          return null;
        }

        // For this function, "path" is required, but apparently GPT doesn't provide it sometimes
        if (!arguments.TryGetValue(PathArgumentName, out var path))
        {
          path = "";
        }

        return GetFolderInfoAsync(groupInfo, path, cancellationToken);
      }
      catch (Exception ex)
      {
        Ts.TraceException(ex);
        return null;
      }
    }

    private async Task<string> GetFolderInfoAsync(GroupInfo groupInfo, string path, CancellationToken cancellationToken = default)
    {
      // Each list stays null until something of that kind is found, and a root where the path is
      // absent adds nothing.
      AiFileSystemReply reply = new AiFileSystemReply();

      if (groupInfo.Folders != null)
      {
        foreach (var folder in groupInfo.Folders)
        {
          string relativePath = GetRelativePath(folder.FullPath, path);

          var found = await folder.FindFolderOrFileAsync(relativePath, cancellationToken);
          if (found != null)
          {
            if (found.File == null)
            {
              if (reply.Folders == null)
              {
                reply.Folders = new List<AiFolderDetail>();
              }

              var aiFolder = new AiFolderDetail(found.Folder);
              await aiFolder.CompleteAsync(cancellationToken);
              
              reply.Folders.Add(aiFolder);
            }
            else
            {
              if (reply.Files == null)
              {
                reply.Files = new List<AiFileDetailFullPath>();
              }

              reply.Files.Add(new AiFileDetailFullPath(found.File));
            }
          }
        }
      }

      return ToFunctionResultJson(reply);
    }


    /// <summary>
    /// Makes the requested path relative to one root. An absolute path under the root loses the
    /// root prefix, and any other absolute path is returned unchanged. A relative path is matched
    /// against shorter and shorter tails of the root; for root C:\Data\Docs and path Docs\Work, the
    /// tails tried are C:\Data\Docs, Data\Docs and Docs, which matches and gives Work.
    /// </summary>
    private string GetRelativePath(string folderFullPath, string path)
    {
      if (string.IsNullOrEmpty(path)) // Trivial case
      {
        return path;
      }

      int len = folderFullPath.Length;

      // A drive letter followed by a colon marks an absolute path.
      if (path.Length > 1 && path[1] == ':') // Checking for valid absolute path "c:\"
      {
        // Starts with folder path
        if (path.StartsWith(folderFullPath, StringComparison.InvariantCultureIgnoreCase))
        {
          if (path.Length == len)
          {
            // Full match
            return string.Empty;
          }

          // Requiring a separator after the root keeps C:\Data from matching C:\DataOld\x, which
          // falls through and is returned unchanged.
          if (path[len] == '\\')
          {
            // Strip off folder portion of path
            return path.Substring(len + 1);
          }
        }

        // Not under this folder, return unchanged
        return path;
      }

      // Leading backslashes are dropped, so \Docs\Work is matched like Docs\Work, and a path made
      // only of backslashes means the root itself.
      path = path.TrimStart('\\');
      if (string.IsNullOrEmpty(path))
      {
        return path;
      }

      // Test combinations of the final elements of the full path to see if it matches the start of the path given
      int offset = -1;
      bool more = true;
      while (more)
      {
        int start = offset + 1;
        var subsetOfPath = folderFullPath.Substring(start);
        offset = folderFullPath.IndexOf('\\', start);
        if (offset == -1)
        {
          more = false;
        }

        int subsetLength = subsetOfPath.Length;
        if (path.StartsWith(subsetOfPath, StringComparison.InvariantCultureIgnoreCase))
        {
          if (path.Length == subsetLength)
          {
            return string.Empty;
          }

          if (path[subsetLength] == '\\')
          {
            return path.Substring(subsetLength + 1);
          }
        }
      }

      // No tail matched, so the trimmed path is used as is, relative to the root.
      return path;
    }
  }
}
