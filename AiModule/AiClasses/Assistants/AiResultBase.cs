/*
 * Base for results built from a raw model reply: the constructor stores the text, the session and
 * the session's trace source, and a subclass's ProcessContent fills TextContent, which falls back
 * to RawContent until it is set.
 */
using Elretra.Tools.Helpers;


namespace AiModule.AiClasses.Assistants
{
  public abstract class AiResultBase : IAiResult
  {
    protected string _textContent;

    public abstract AiRequestStatus ProcessContent();

    public AiRequestStatus Status { get; set; }

    public string ErrorMessage { get; set; }

    public string RawContent { get; }
    public string TextContent
    {
      get => _textContent ?? RawContent;
      protected set => _textContent = value;
    }

    protected IAiSession Session { get; }
    protected LlTraceSource Ts { get; }

    protected AiResultBase(string content, IAiSession session)
    {
      RawContent = content;
      Session = session;
      Ts = session.Assistant.ModuleData.Ts;
    }
  }
}
