using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

using lt = Elretra.Tools.Helpers;


namespace AiModule.AiClasses.Assistants.TransferDetails.Functions
{
  /// <summary>
  /// The base of the transfer details functions that look at the engine's file system groups.
  /// </summary>
  internal abstract class TdFunctionBase : AiFunction
  {
    internal const string GroupArgumentName = "group";
    internal const string PathArgumentName = "path";

    /// <summary>
    /// The names of the file system groups that the functions accept.
    /// </summary>
    internal static readonly string[] GroupsArray = { "Documents", "Pictures", "Music", "Videos", "Desktop", "Downloads", "Other" };

    /// <summary>
    /// Null members are left out of every function result, so an unset list never shows up in a
    /// reply.
    /// </summary>
    private static readonly JsonSerializerOptions ResultOptions = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    protected IPCmoverEngine Engine { get; }
    protected lt.LlTraceSource Ts { get; }

    protected TdFunctionBase(string name, IPCmoverEngine engine, lt.LlTraceSource ts) : base(name)
    {
      Engine = engine;
      Ts = ts;
    }

    /// <summary>
    /// The engine's group named by the argument, or null.
    /// </summary>
    protected GroupInfo GetGroup(Dictionary<string, string> arguments, string name)
    {
      // A null argument dictionary is treated the same as a missing argument.
      if (arguments == null || !arguments.TryGetValue(name, out string groupName))
      {
        Ts.TraceError($"{Name}: no {name} argument");
        return null;
      }

      // A null Groups collection gives null here, just as an unknown name does.
      GroupInfo group = Engine.Groups?.FirstOrDefault(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase));
      if (group == null)
      {
        Ts.TraceError($"{Name}: unknown group \"{groupName}\"");
      }

      return group;
    }

    protected static BinaryData ToBinaryData(object definition) => BinaryData.FromObjectAsJson(definition);

    /// <summary>
    /// Serializing by the runtime type writes every property of the reply object. The reply must
    /// not be null.
    /// </summary>
    protected static string ToFunctionResultJson(object reply) => JsonSerializer.Serialize(reply, reply.GetType(), ResultOptions);
  }
}
