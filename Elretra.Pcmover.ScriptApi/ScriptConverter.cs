/*
 * Base for turning C# values into script source text and script results back into C# values, with
 * one subclass per ScriptLanguage picked by Create. Numbers, enums and dates are parsed with
 * Convert and Enum.Parse, while objects go through the JSON methods inherited from
 * ScriptObjectConverter. Subclasses supply the language-specific pieces (boolean parsing and text,
 * the null literal and enum text), which ArrayToScript combines with StringToScript to render each
 * element.
 */
using Newtonsoft.Json.Converters;
using System;

namespace Elretra.Pcmover.ScriptApi
{
    public abstract class ScriptConverter : ScriptObjectConverter
    {
        public ScriptLanguage Language { get; }

        public ScriptConverter(ScriptLanguage language)
        {
            Language = language;
            // Registered in the constructor so that every inherited JSON call reads and writes
            // System.Version as a string such as "1.2.3".
            AddConverter(new VersionConverter());
        }

        public abstract bool ScriptToBool(string scriptResult);

        public virtual int ScriptToInt(string scriptResult)
        {
            // Convert.ToInt32 returns 0 for a null string and throws on non-numeric or
            // out-of-range text; the unsigned variants below behave the same way.
            return Convert.ToInt32(scriptResult);
        }

        public virtual uint ScriptToUint(string scriptResult)
        {
            return Convert.ToUInt32(scriptResult);
        }

        public virtual ulong ScriptToUlong(string scriptResult)
        {
            return Convert.ToUInt64(scriptResult);
        }

        public virtual T ScriptToEnum<T>(string scriptResult) where T : System.Enum
        {
            // Enum.Parse is case-sensitive, accepts member names, numeric strings or
            // comma-separated flag names, and throws on anything unknown.
            return (T)Enum.Parse(typeof(T), scriptResult);
        }

        public virtual DateTime ScriptToDateTime(string scriptResult)
        {
            return Convert.ToDateTime(scriptResult);
        }

        public abstract string EnumToScript<T>(T e) where T : Enum;
        public abstract string BoolToScript(bool b);

        public virtual string StringToScript(string s)
        {
            var r = s ?? string.Empty; // No nulls allowed
            // Backslashes are escaped first, so the backslashes added for quotes and line breaks
            // are not doubled: a"b followed by a newline becomes "a\"b\n".
            r = r?.Replace("\\", "\\\\");
            r = r?.Replace("\"", "\\\"");
            r = r?.Replace("\r", "\\r");
            r = r?.Replace("\n", "\\n");
            r = "\"" + r + "\"";
            return r;
        }

        /// <summary>
        /// A null array gives null. Each element is rendered by its runtime type, and types not
        /// listed fall back to ToString, which formats numbers under the current culture.
        /// </summary>
        public virtual string[] ArrayToScript(object[] array)
        {
            if (array == null)
            {
                return null;
            }

            var converted = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                var item = array[i];
                string newItem = null;
                if (item == null)
                {
                    newItem = NullScript;
                }
                else if (item is string sitem)
                {
                    newItem = StringToScript(sitem);
                }
                else if (item is Enum eitem)
                {
                    newItem = EnumToScript(eitem);
                }
                else if (item is bool bitem)
                {
                    newItem = BoolToScript(bitem);
                }
                else
                {
                    newItem = item.ToString();
                }

                converted[i] = newItem;
            }

            return converted;
        }

        public abstract string NullScript { get; }

        /// <summary>
        /// Only CSCS and Python have converters; None or any other value throws ArgumentException
        /// with the language name passed as the parameter name.
        /// </summary>
        public static ScriptConverter Create(ScriptLanguage language)
        {
            switch (language)
            {
                case ScriptLanguage.CSCS:
                    return new CscsScriptConverter();
                case ScriptLanguage.Python:
                    return new PythonScriptConverter();
                default:
                    throw new ArgumentException("Invalid language", language.ToString());
            }
        }
    }
}
