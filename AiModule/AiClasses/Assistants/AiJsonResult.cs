/*
 * Parses a model reply that should hold JSON, either bare or inside a ```json fence, and passes
 * each array element to the subclass's AddProperty, keyed by the element's Type string.
 * ProcessContent keeps any text before the fence as TextContent. ParseData walks either a root
 * array or the array under ListTag. The returned status separates plain-text replies, malformed
 * JSON and failures while handling elements.
 */
using System;
using System.Text.Json;
using Elretra.Tools.Helpers;


namespace AiModule.AiClasses.Assistants
{
  public abstract class AiJsonResult : AiResultBase
  {
    internal const string TypeTag = "Type";

    internal const string JsonStartTag = "```json";
    internal const string JsonEndTag = "```";

    /// <summary>
    /// Names the property that holds the array when the root is an object; subclasses replace it in
    /// their constructor.
    /// </summary>
    protected string ListTag { get; set; } = "List";

    public AiJsonResult(string content, IAiSession session) : base(content, session)
    {
    }

    public override AiRequestStatus ProcessContent()
    {
      var content = RawContent?.Trim();

      if (string.IsNullOrEmpty(content))
      {
        ErrorMessage = "Empty content";
        return AiRequestStatus.NoResponse;
      }

      int start = content.IndexOf(JsonStartTag);
      if (start == -1)
      {
        // Didn't find JSON start block marker - assume the entire response is JSON and process it
        AiRequestStatus status = ParseData(content);
        if (status == AiRequestStatus.NotFormatted)
        {
          // AI sent back plain text instead of JSON; display it
          TextContent = content;
          return status;
        }

        // Known JSON-formatted AI-generated instruction, should never appear in the user interface
        TextContent = string.Empty;
        return status;
      }

      // Text before the fence is what the user sees; for example, a reply of "Here you go"
      // followed by a fenced block shows "Here you go".
      TextContent = content.Substring(0, start).Trim();
      start += JsonStartTag.Length;

      // The search for the closing tag begins after the opening tag, because the opening tag
      // itself starts with the same three backticks.
      int end = content.IndexOf(JsonEndTag, start);
      if (end == -1)
      {
        ErrorMessage = "No end JSON tag found";
        return AiRequestStatus.ParsingError;
      }

      var json = content.Substring(start, end - start);

      // The content was trimmed, so only real trailing text reaches here; it is traced and
      // dropped.
      var postJson = content.Substring(end + JsonEndTag.Length);
      if (!string.IsNullOrEmpty(postJson))
      {
        Ts.TraceError("AiJsonResult.ProcessContent: Unexpected text after JSON, ignoring: " + postJson);
      }

      return ParseData(json);
    }

    private bool FixJsonFormatting(string notJson, out string json)
    {
      json = notJson?.Trim();

      if (string.IsNullOrEmpty(json))
      {
        ErrorMessage = "Empty content";
        return false;
      }

      // If the entire string starts with the JSON start tag and ends with the JSON end tag,
      // remove the tags and whitespace
      if (json.StartsWith(JsonStartTag) && json.EndsWith(JsonEndTag))
      {
        json = json.Substring(JsonStartTag.Length, json.Length - JsonStartTag.Length - JsonEndTag.Length).Trim();
      }

      return true;
    }

    /// <summary>
    /// A missing property gives empty and a JSON null gives null. A non-string value makes
    /// GetString throw, which ParseData reports as Exception.
    /// </summary>
    internal static string GetPropertyString(JsonElement element, string tag)
    {
      string str = string.Empty;
      if (element.TryGetProperty(tag, out JsonElement p))
      {
        str = p.GetString();
      }

      return str;
    }

    /// <summary>
    /// Accepts JSON true or false, or any string bool.TryParse accepts, such as "True"; numbers and
    /// other kinds fail.
    /// </summary>
    protected bool TryGetBool(JsonElement prop, out bool val)
    {
      switch (prop.ValueKind)

      {
        case JsonValueKind.True:
          val = true;
          return true;
        case JsonValueKind.False:
          val = false;
          return true;
        case JsonValueKind.String:
          return bool.TryParse(prop.GetString(), out val);
        default:
          val = false; // to supress warning
          return false;
      }
    }
    protected abstract AiRequestStatus AddProperty(string key, JsonElement element);

    /// <summary>
    /// Stops at the first element whose handler does not return Success and returns that status; an
    /// empty array gives Success. jsonParsed splits JsonException into two cases: text that was not
    /// JSON at all (NotFormatted) and a failure after parsing (ParsingError).
    /// </summary>
    private AiRequestStatus ParseData(string json)
    {
      var status = AiRequestStatus.Success;
      bool jsonParsed = false;

      try
      {
        using (var doc = JsonDocument.Parse(json))
        {
          jsonParsed = true;
          var root = doc.RootElement;
          // An object root without ListTag makes GetProperty throw KeyNotFoundException, and a
          // non-array value makes EnumerateArray throw; both end as Exception.
          var dataList = root.ValueKind == JsonValueKind.Array ? root : root.GetProperty(ListTag);
          foreach (JsonElement element in dataList.EnumerateArray())
          {          
            var groupType = GetPropertyString(element, TypeTag);
            status = AddProperty(groupType, element);
            if (status != AiRequestStatus.Success)
            {
              break;
            }
          }
        }
      }
      catch (JsonException je) // invalid Json
      {
        if (jsonParsed)
        {
          Ts.TraceException(je, LlTraceSource.ExceptionDetails.MessageOnly);
          status = AiRequestStatus.ParsingError;
          ErrorMessage = je.Message;
          return status;
        }
        // Didn't get Json
        Ts.TraceVerbose("Not JSON formatted");
        status = AiRequestStatus.NotFormatted;
      }
      catch (System.Exception ex) // unexpected errors while traversing Json data
      {
        Ts.TraceException(ex);
        status = AiRequestStatus.Exception;
        ErrorMessage = ex.Message;
      }

      return status;
    }
  }
}
