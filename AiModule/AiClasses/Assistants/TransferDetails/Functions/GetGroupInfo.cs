/*
 * Model-callable function that summarizes a whole group of folders. The constructor declares a
 * schema with a single required group argument, and ExecuteAsync resolves the group through the
 * base class and returns its AiGroupInfo serialized to JSON as a completed task.
 */
using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace AiModule.AiClasses.Assistants.TransferDetails.Functions
{
  internal class GetGroupInfo : TdFunctionBase
  {
    public GetGroupInfo(IPCmoverEngine engine, Elretra.Tools.Helpers.LlTraceSource ts) : base("get_group_info", engine, ts)
    {
      Description = "Get general info, such as the size and number of files, about an entire group of folders in the file system";
#pragma warning disable IDE0037 // Use inferred member name
      Parameters = ToBinaryData(new
      {
        type = "object",
        properties = new
        {
          group = new { type = "string", @enum = TdFunctionBase.GroupsArray, description = "The section of the file system to examine, which could contain different root folders for each user" },
        },
        required = new[] { GroupArgumentName },
      });
#pragma warning restore IDE0037 // Use inferred member name
    }

    /// <summary>
    /// The work is synchronous and wrapped with Task.FromResult; an unresolved group or a thrown
    /// exception returns a null task rather than a task holding null.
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

        AiGroupInfo aiGroupInfo = new AiGroupInfo(groupInfo);

        return Task.FromResult(ToFunctionResultJson(aiGroupInfo));
      }
      catch (Exception ex)
      {
        Ts.TraceException(ex);
        return null;
      }
    }
  }
}
