/*
 * Converts values to and from CSCS script text. Boolean results come back as "0" or "1", while
 * outgoing booleans are written as true or false, enums as quoted member names, and null as the
 * word null.
 */
using System;
using Newtonsoft.Json;

namespace Elretra.Pcmover.ScriptApi
{
    public class CscsScriptConverter : ScriptConverter
    {
        public CscsScriptConverter() : base(ScriptLanguage.CSCS)
        {
        }

        /// <summary>
        /// Only the exact strings "0" and "1" are accepted. Null throws ArgumentNullException, and
        /// any other text, even "true", throws FormatException.
        /// </summary>
        public override bool ScriptToBool(string scriptResult)
        {
            if (scriptResult == "0")
            {
                return false;
            }

            if (scriptResult == "1")
            {
                return true;
            }

            if (scriptResult == null)
            {
                throw new ArgumentNullException("value");
            }

            throw new FormatException("Invalid boolean: " + scriptResult);
        }

        public override string NullScript
        {
            get
            {
                return "null";
            }
        }

        public override string EnumToScript<T>(T e)
        {
            return EnumToScriptAsString(e);
        }

        private string EnumToScriptAsString<T>(T e) where T : Enum
        {
            // Enum.GetName returns null for a value with no named member, and the concatenation
            // then yields an empty quoted string.
            var name = Enum.GetName(e.GetType(), e);
            return "\"" + name + "\"";
        }

        private string EnumToScriptAsInt<T>(T e) where T : Enum
        {
            return System.Convert.ChangeType(e, e.GetTypeCode()).ToString();
        }

        public override string BoolToScript(bool b)
        {
            return b ? "true": "false";
        }
    }
}
