using System.Collections.Generic;
using System.Linq;

namespace AiModule.AiClasses.Assistants.TransferDetails.Data
{
  /// <summary>
  /// The customizations that the user rejected, told to the model so that it does not propose them again.
  /// </summary>
  internal class TdRejectedData : TdData
  {
    private readonly List<AiCustomizedItem> _rejected = new List<AiCustomizedItem>();

    /// <summary>
    /// Every rejection is kept, duplicates included. The whole list is rebuilt as one line per
    /// item: action, type, quoted name, then the reject text.
    /// </summary>
    public void Reject(AiCustomizedItem item)
    {
      _rejected.Add(item);
      SetString(string.Join("\n", _rejected.Select(i => $"{i.Action} {i.Type} \"{i.Name}\": {i.GetRejectString()}")));
    }

    protected override string GetSystemPromptExplanation(SystemPromptType systemPromptType)
    {
      return "The user rejected these changes that you proposed. Do not propose them again.";
    }
  }
}
