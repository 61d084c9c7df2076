/*
 * Collects data objects that each turn one piece of assistant data into a system-prompt section,
 * and tracks which sections have changed. The manager's Set hands one value to every registered
 * object. Subclasses of AiData render that value and call SetString, which raises IsChanged only
 * when the text really changes. GetSystemPrompt joins the chosen sections with blank lines and
 * clears the flag on each object it visits, so a later incremental prompt resends only sections
 * changed since then.
 */
using System.Collections.Generic;
using System.Linq;


namespace AiModule.AiClasses.Assistants
{
  internal class AiData<T>
  {
    public T Data { get; protected set; }

    protected string _dataString = null;

    public bool IsChanged { get; set; } = false;

    public virtual void Set(T data)
    {
      Data = data;
    }

    /// <summary>
    /// Returns true only when the text differs and at least one side is non-empty, so swapping null
    /// for an empty string is no change; this method raises IsChanged but never clears it.
    /// </summary>
    protected bool SetString(string newDataString)
    {
      var changed = false;
      if (_dataString != newDataString)
      {
        changed = !string.IsNullOrEmpty(_dataString) || !string.IsNullOrEmpty(newDataString);
        _dataString = newDataString;
        if (changed)
        {
          IsChanged = true;
        }
      }

      return changed;
    }

    public virtual string GetSystemPrompt(SystemPromptType systemPromptType)
    {
      if (string.IsNullOrEmpty(_dataString))
      {
        return string.Empty;
      }

      return GetSystemPromptExplanation(systemPromptType) + " " + AiAssistantBase.CreateDataPrompt(_dataString);
    }

    protected virtual string GetSystemPromptExplanation(SystemPromptType systemPromptType)
    {
      return string.Empty;
    }
  }

  internal class AiDataManager<TAssistantData, TDataObj> where TDataObj : AiData<TAssistantData>
  {
    protected List<TDataObj> _dataObjects = new List<TDataObj>();

    public bool AreAnyChanged
    {
      get => _dataObjects.Any(o => o.IsChanged);
    }

    public void Add(TDataObj dataObj)
    {
      if (dataObj != null)
      {
        _dataObjects.Add(dataObj);
      }
    }

    public void ResetChanged()
    {
      SetChanged(false);
    }

    public TAssistantData Data { get; private set; }


    public void SetChanged(bool changed = true)
    {
      foreach (var dataObj in _dataObjects)
      {
        dataObj.IsChanged = changed;
      }
    }

    public void Set(TAssistantData details)
    {
      Data = details;
      foreach (var dataObj in _dataObjects)
      {
        dataObj.Set(details);
      }
    }

    public virtual string GetSystemPrompt(SystemPromptType systemPromptType)
    {
      // && binds tighter than ||, so every object is used for Complete, or for
      // ReplacementAdditionalInstructions when any object has changed; otherwise only changed
      // objects are used.
      var alwaysInclude = systemPromptType == SystemPromptType.Complete || systemPromptType == SystemPromptType.ReplacementAdditionalInstructions && AreAnyChanged;
      string sys = string.Empty;
      foreach (var o in _dataObjects)
      {
        if (alwaysInclude || o.IsChanged)
        {
          var dataSys = o.GetSystemPrompt(systemPromptType);
          if (!string.IsNullOrEmpty(dataSys))
          {
            if (string.IsNullOrEmpty(sys))
            {
              sys = dataSys;
            }
            else
            {
              sys += "\n\n" + dataSys;
            }
          }

          // Cleared even when the object produced an empty section.
          o.IsChanged = false;
        }
      }

      return sys;
    }
  }
}
