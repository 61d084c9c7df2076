/*
 * Builds the system prompt's instructions from the current transfer data's mode. The prompt is a
 * fixed introduction, one sentence for the stage, and then either the JSON format for change
 * requests or a note to only describe. Set stores the mode as the item's text, while
 * GetSystemPrompt rebuilds the whole prompt from Data on each call.
 */
namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  /// <summary>
  /// The instructions for the current mode: what the assistant is, the stage and tense of the transfer,
  /// and, when it can customize, the JSON it must return.
  /// </summary>
  internal class TdInstructionsData : TdData
  {
    public override void Set(AiTransferDetailsData data)
    {
      base.Set(data);
      // The stored text is the mode's ToString, so it changes whenever the mode does; null data
      // stores null.
      SetString(data?.Mode.ToString());
    }

    public override string GetSystemPrompt(SystemPromptType systemPromptType)
    {
      // Without data there is no mode, so this item adds an empty prompt.
      if (Data == null)
      {
        return string.Empty;
      }

      AiDetailsMode mode = Data.Mode;
      string instructions =
"You are a helpful assistant for the PCmover application, by Elretra Software. " +
"PCmover transfers applications, users, files and settings from an old computer to a new one. " +
"The user wants to know the details of the transfer. Answer only from the data you are given and do not make anything up.\n\n";

      // A stage outside these four cases adds no stage sentence. In the Full stage, any tense
      // other than Present gets the future-tense wording.
      switch (mode.AiStage)
      {
        case AiDetailsStage.NoTransfer:
          instructions += "No transfer has been defined yet, so there are no details to give.";
          break;
        case AiDetailsStage.Minimal:
          instructions += "The transfer has been defined, but PCmover does not know its full details yet.";
          break;
        case AiDetailsStage.Full:
          instructions += mode.Tense == AiTense.Present
            ? "The transfer is running now: speak of what is being transferred in the present tense."
            : "The transfer has not started yet: speak of what will be transferred in the future tense.";
          break;
        case AiDetailsStage.TransferComplete:
          instructions += "The transfer is complete: speak of what was transferred in the past tense.";
          break;
      }

      // The tag names are taken from TdTags and AiJsonResult, so the format the model is told
      // matches the names those classes define.
      if (mode.CanCustomize)
      {
        instructions += "\n\n" +
"The user may ask you to change what is transferred. When the user asks for a change, first write a short sentence for the user, " +
"then a JSON block that starts with " + AiJsonResult.JsonStartTag + " and ends with " + AiJsonResult.JsonEndTag + ". " +
$"The JSON is an object with a list \"{TdTags.ListTag}\". Each item has \"{TdTags.TypeTag}\" (\"{TdTags.TypeAppTag}\", \"{TdTags.TypeFileTag}\" or \"{TdTags.TypeUserTag}\"), " +
$"\"{TdTags.ActionTag}\" (\"{TdTags.ActionTransferTag}\" or \"{TdTags.ActionDeselectTag}\") and \"{TdTags.NameTag}\", the name as the data gives it. " +
$"A {TdTags.TypeFileTag} item may give \"{TdTags.FileTypeTag}\", the kind of file (e.g. Pictures, Music, Video, Documents), with or instead of the name. " +
$"A {TdTags.TypeUserTag} item may give \"{TdTags.CreateTag}\" ({TdTags.TrueValue} to create the user on the new computer) and \"{TdTags.TargetTag}\", the name of the user on the new computer. " +
"Only name applications and users that appear in the data. If the user asks for no change, return no JSON.";
      }
      else
      {
        instructions += "\n\nThe transfer cannot be changed now: only describe it.";
      }

      return instructions;
    }
  }
}
