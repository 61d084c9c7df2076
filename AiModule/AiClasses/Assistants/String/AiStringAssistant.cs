/*
 * Assistant whose replies are all treated as plain text; each reply is wrapped in an
 * AiStringResult.
 */
namespace AiModule.AiClasses.Assistants.String
{
  public class AiStringAssistant : AiAssistantBase
  {
    public AiStringAssistant(AiAssistantType assistantType, AiModuleData aiModuleData) : base(assistantType, aiModuleData)
    {
    }

    public override IAiResult CreateResult(string content, IAiSession session)
    {
      return new AiStringResult(content, session);
    }
  }
}
