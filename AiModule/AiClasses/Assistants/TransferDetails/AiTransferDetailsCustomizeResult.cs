/*
 * Turns a JSON customization reply into typed items for applications, files and users, and formats
 * those items back into confirmation and rejection text. TdOASessionState owns the per-session
 * TdDataManager, seeds it from the previous session and builds system prompts from it.
 * AiTransferDetailsCustomizeResult reads the array under "Customizations"; for each element,
 * AddProperty checks Type, Action and Name and appends an item to AiCustomizeData. The first
 * invalid element stops parsing with ParsingError. The item classes pick resource templates by
 * action, and for files and users also by which optional fields are filled.
 */
using AiModule.AiClasses.Assistants.TransferDetails.Data;
using AiModule.AiClasses.Libraries.OpenAi;
using AiModule.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;


namespace AiModule.AiClasses.Assistants.TransferDetails
{
  internal class TdOASessionState : OpenAiSessionState, ITdSessionState
  {
    public TdDataManager DataManager { get; }

    public TdOASessionState(IAiSession session) : base(session)
    {
      DataManager = new TdDataManager(session.Assistant.ModuleData);
    }

    /// <summary>
    /// Data is carried over only from a previous state of the same kind; any other previous state
    /// leaves the manager without transfer data until it is set.
    /// </summary>
    public override void InitSessionState(IAiSessionState prevSessionState)
    {
      if (prevSessionState is ITdSessionState prevTdSessionState)
      {
        DataManager.Set(prevTdSessionState.DataManager.Data);
      }

      Temperature = 0;

      base.InitSessionState(prevSessionState);
    }

    public override string GetSystemPrompt(SystemPromptType systemPromptType)
    {
      return DataManager.GetSystemPrompt(systemPromptType);
    }
  }

  /// <summary>
  /// Key and value strings of the customization JSON; TypeTag equals AiJsonResult.TypeTag, which is
  /// the key ParseData reads.
  /// </summary>
  internal class TdTags
  {
    internal const string ListTag = "Customizations";
    internal const string TypeTag = "Type";

    internal const string TypeAppTag = "App";
    internal const string TypeFileTag = "File";
    internal const string TypeUserTag = "User";
    internal const string TypeUndeterminedTag = "Undetermined";
    internal const string TypeInvalidTag = "Invalid";

    internal const string ActionTag = "Action";
    internal const string ActionDeselectTag = "Deselect";
    internal const string ActionTransferTag = "Transfer";

    internal const string NameTag = "Name";
    internal const string FileTypeTag = "FileType";

    internal const string DescriptionTag = "Description";

    internal const string CreateTag = "Create";
    internal const string TargetTag = "Target";

    internal const string TrueValue = "true";
  }

  public class AiCustomizeData
  {
    public bool HasCustomizations => CustomizedApps.Any() || CustomizedFiles.Any() || CustomizedUsers.Any();

    public List<AiCustomizedApp> CustomizedApps { get; } = new List<AiCustomizedApp>();
    public List<AiCustomizedFile> CustomizedFiles { get; } = new List<AiCustomizedFile>();
    public List<AiCustomizedUser> CustomizedUsers { get; } = new List<AiCustomizedUser>();

    /// <summary>
    /// Builds one bullet per item, in app, file and user order; with no items only the heading line
    /// remains.
    /// </summary>
    public override string ToString()
    {
      string str = "I will tell PCmover to apply these options to your transfer:\n\n";

      foreach (var c in CustomizedApps)
      {
        str += $"• {c}\n";
      }

      foreach (var c in CustomizedFiles)
      {
        str += $"• {c}\n";
      }

      foreach (var c in CustomizedUsers)
      {
        str += $"• {c}\n";
      }

      return str;
    }
  }

  /// <summary>
  /// Common part of each customization; Name may be empty for file items that give only a file
  /// type.
  /// </summary>
  public class AiCustomizedItem
  {
    public AiCustomizedType Type { get; }
    public AiCustomizedAction Action { get; }

    public string Name { get; }

    public AiCustomizedItem(AiCustomizedType type, AiCustomizedAction action, string name)
    {
      Type = type;
      Action = action;
      Name = name;
    }

    /// <summary>
    /// Fallback text, for example Deselect Application "Notes", used when a subclass has no
    /// template for the action.
    /// </summary>
    public override string ToString()
    {
      return $"{Action} {Type} \"{Name}\".";
    }

    public virtual string GetRejectString()
    {
      // Action and type names are lower-cased into the template, for example deselect and
      // application.
      return string.Format(Resources.Response_RejectString, Action.ToString().ToLowerInvariant(), Type.ToString().ToLowerInvariant(), Name);
    }
  }

  public class AiCustomizedApp : AiCustomizedItem
  {
    public AiCustomizedApp(AiCustomizedAction action, string name) : base(AiCustomizedType.Application, action, name)
    {
    }

    public override string ToString()
    {
      if (Action == AiCustomizedAction.Transfer)
      {
        return string.Format(Resources.Response_SelectedApp, Name);
      }
      else if (Action == AiCustomizedAction.Deselect)
      {
        return string.Format(Resources.Response_DeselectedApp, Name);
      }
      else
      {
        return base.ToString();
      }
    }
  }

  public class AiCustomizedFile : AiCustomizedItem
  {
    public string FileType { get; }

    public AiCustomizedFile(AiCustomizedAction action, string name, string fileType) : base(AiCustomizedType.File, action, name)
    {
      FileType = fileType;
    }

    /// <summary>
    /// For Deselect, the template depends on which of Name and FileType is filled; AddProperty
    /// ensures at least one of them is. Other actions use the base text with the file type
    /// appended.
    /// </summary>
    public override string ToString()
    {
      if (Action == AiCustomizedAction.Deselect)
      {
        if (string.IsNullOrEmpty(Name))
        {
          // Just category provided
          return string.Format(Resources.Response_DeselectedFileTypes, FileType);
        }

        if (string.IsNullOrEmpty(FileType))
        {
          // Just folder name provided
          return string.Format(Resources.Response_DeselectedFileNames, Name);
        }

        return string.Format(Resources.Response_DeselectedFileNameAndType, FileType, Name);
      }

      return base.ToString() + " " + FileType;
    }

    /// <summary>
    /// Mirrors ToString's three Deselect cases; other actions use the name-only select template.
    /// </summary>
    public override string GetRejectString()
    {
      if (Action == AiCustomizedAction.Deselect)
      {
        if (string.IsNullOrEmpty(Name))
        {
          // Just category provided, use category alone
          return string.Format(Resources.Response_RejectFileType, FileType);
        }

        if (string.IsNullOrEmpty(FileType))
        {
          // Just folder name provided, use folder name
          return string.Format(Resources.Response_RejectFileName, Name);
        }

        return string.Format(Resources.Response_RejectFileTypeName, FileType, Name);
      }

      return string.Format(Resources.Response_RejectSelectName, Name);

    }
  }
  /// <summary>
  /// AddProperty fills Create and TargetUser after construction, from the optional Create and
  /// Target properties.
  /// </summary>
  public class AiCustomizedUser : AiCustomizedItem
  {
    public bool Create { get; internal set; }
    public string TargetUser { get; internal set; }

    public AiCustomizedUser(AiCustomizedAction action, string name) : base(AiCustomizedType.User, action, name)
    {
    }

    /// <summary>
    /// Transfer chooses among four templates, based on Create and on whether TargetUser is set; for
    /// example, Create true with a target uses the create-as-target template.
    /// </summary>
    public override string ToString()
    {
      if (Action == AiCustomizedAction.Transfer)
      {
        if (Create == true)
        {
          if (string.IsNullOrEmpty(TargetUser))
          {
            // Create without target
            return string.Format(Resources.Response_CreateNewUser, Name);
          }
          // Create with target
          return string.Format(Resources.Response_CreateUserAsTarget, Name, TargetUser);
        }
        else
        {
          if (string.IsNullOrEmpty(TargetUser))
          {
            // Transfer without target
            return string.Format(Resources.Response_SelectedUser, Name);
          }
          // Transfer with target
          return string.Format(Resources.Response_TransferUserAsTarget, Name, TargetUser);
        }
      }
      else if (Action == AiCustomizedAction.Deselect)
      {
        return string.Format(Resources.Response_DontTransferUser, Name);
      }
      else
      {
        return base.ToString();
      }
    }

    /// <summary>
    /// Mirrors ToString's four Transfer cases; Deselect and any other action fall back to the base
    /// template.
    /// </summary>
    public override string GetRejectString()
    {
      if (Action == AiCustomizedAction.Transfer)
      {
        if (Create == true)
        {
          if (string.IsNullOrEmpty(TargetUser))
          {
            // Create without target
            return string.Format(Resources.Response_RejectCreateUserName, Name);
          }
          // Create with target
          return string.Format(Resources.Response_RejectCreateUserNameTarget, Name, TargetUser);
        }
        else
        {
          if (string.IsNullOrEmpty(TargetUser))
          {
            // Transfer without target
            return string.Format(Resources.Response_RejectTransferUserName, Name);
          }

          return string.Format(Resources.Response_RejectTransferUserNameTarget, Name, TargetUser);
        }
      }

      return base.GetRejectString();
    }
  }

  public class AiTransferDetailsCustomizeResult : AiJsonResult
  {
    public AiCustomizeData Data { get; } = new AiCustomizeData();

    public AiTransferDetailsCustomizeResult(string content, IAiSession session) : base(content, session)
    {
      // Makes ParseData look for the array under Customizations when the root is an object.
      ListTag = TdTags.ListTag;
    }

    /// <summary>
    /// Exact, case-sensitive match. Anything else, including a missing Action (empty string),
    /// yields None with ErrorMessage set, and the caller turns None into ParsingError.
    /// </summary>
    private AiCustomizedAction ParseAction(string actionString, string key)
    {
      if (actionString == TdTags.ActionDeselectTag)
      {
        return AiCustomizedAction.Deselect;
      }

      if (actionString == TdTags.ActionTransferTag)
      {
        return AiCustomizedAction.Transfer;
      }

      ErrorMessage = "Invalid Action tag \"" + actionString + "\" in " + key + " customization property";
      return AiCustomizedAction.None;
    }

    /// <summary>
    /// Items added for earlier elements stay in Data when a later element fails.
    /// </summary>
    protected override AiRequestStatus AddProperty(string key, JsonElement element)
    {
      string actionString = GetPropertyString(element, TdTags.ActionTag);
      string name = GetPropertyString(element, TdTags.NameTag);
      // The action is parsed before the type is checked, so a missing name or an unknown type
      // overwrites the action's error message.
      AiCustomizedAction action = ParseAction(actionString, key);

      switch (key)
      {
        case TdTags.TypeAppTag:
          if (string.IsNullOrEmpty(name))
          {
            ErrorMessage = "Missing Name tag in "  + key + " customization property";
            return AiRequestStatus.ParsingError;
          }

          if (action == AiCustomizedAction.None)
          {
            return AiRequestStatus.ParsingError;
          }
          Data.CustomizedApps.Add(new AiCustomizedApp(action, name));
          break;
        case TdTags.TypeFileTag:
          var fileType = GetPropertyString(element, TdTags.FileTypeTag);
          // A file entry needs a name or a file type; for example, Type File, Action Deselect and
          // FileType Videos is accepted with an empty Name.
          if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(fileType))
          {
            ErrorMessage = "Missing Name or FileType tag in " + key + " customization property";
            return AiRequestStatus.ParsingError;
          }

          if (action == AiCustomizedAction.None)
          {
            return AiRequestStatus.ParsingError;
          }

          Data.CustomizedFiles.Add(new AiCustomizedFile(action, name, fileType));
          break;
        case TdTags.TypeUserTag:
          if (string.IsNullOrEmpty(name))
          {
            ErrorMessage = "Missing Name tag in " + key + " customization property";
            return AiRequestStatus.ParsingError;
          }

          if (action == AiCustomizedAction.None)
          {
            return AiRequestStatus.ParsingError;
          }

          var user = new AiCustomizedUser(action, name);
          // Create is optional, but when present it must be a JSON boolean or a string
          // bool.TryParse accepts, such as "true"; anything else fails the whole reply.
          if (element.TryGetProperty(TdTags.CreateTag, out var prop))
          {
            if (TryGetBool(prop, out var b))
            {
              user.Create = b;
            }
            else
            {
              ErrorMessage = $"Invalid {TdTags.CreateTag} value {prop} for {name}";
              return AiRequestStatus.ParsingError;
            }
          }

          var target = GetPropertyString(element, TdTags.TargetTag);
          // An empty or missing Target leaves TargetUser null, which selects the no-target
          // templates.
          if(!string.IsNullOrEmpty(target))
          {
            user.TargetUser = target;
          }

          Data.CustomizedUsers.Add(user);

          break;
        // A missing Type (empty string) lands here, as do Undetermined, Invalid and any other
        // value.
        default:
          ErrorMessage = "Unexpected AI customization property \"" +  key + "\", Action: \"" + actionString + "\"";
          return AiRequestStatus.ParsingError;
      }

      return AiRequestStatus.Success;
    }

    public override string ToString()
    {
      return Data.ToString();
    }
  }
}
