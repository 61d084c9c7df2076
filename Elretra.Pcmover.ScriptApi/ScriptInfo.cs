/*
 * Pairs a ScriptLanguage with the lowercase name that stands for it as a URI parameter, and can be
 * built from either side. LangToParameter maps None to null. ParameterToLang matches
 * case-insensitively and maps null or unknown text to None. The string constructor stores the
 * parameter exactly as passed, so UriParameter may differ in case from the constants.
 */
using System;

namespace Elretra.Pcmover.ScriptApi
{
    public class ScriptInfo
    {
        public ScriptLanguage Language { get; }
        public string UriParameter { get; }

        public ScriptInfo(ScriptLanguage lang)
        {
            Language = lang;
            UriParameter = LangToParameter(lang);
        }

        public ScriptInfo(string parameter)
        {
            UriParameter = parameter;
            Language = ParameterToLang(parameter);
        }

        public const string CscsParameter = "cscs";
        public const string PythonParameter = "python";

        public static string LangToParameter(ScriptLanguage lang)
        {
            switch (lang)
            {
                case ScriptLanguage.CSCS:
                    return CscsParameter;
                case ScriptLanguage.Python:
                    return PythonParameter;
                default:
                    return null;
            }
        }

        public static ScriptLanguage ParameterToLang(string parameter)
        {
            // For example, "Python" lowers to "python" and gives ScriptLanguage.Python; ToLower
            // uses the current culture.
            switch (parameter?.ToLower())
            {
                case CscsParameter:
                    return ScriptLanguage.CSCS;
                case PythonParameter:
                    return ScriptLanguage.Python;
                default:
                    return ScriptLanguage.None;
            }
        }
    }
}
