/*
 * Result for plain-text replies: processing only trims the raw text and reports Success, even for
 * an empty reply.
 */
namespace AiModule.AiClasses.Assistants.String
{
  public class AiStringResult : AiResultBase
  {
    public AiStringResult(string content, IAiSession session) : base(content, session)
    {
    }

    public override AiRequestStatus ProcessContent()
    {
      TextContent = RawContent?.Trim();
      return AiRequestStatus.Success;
    }
  }
}
