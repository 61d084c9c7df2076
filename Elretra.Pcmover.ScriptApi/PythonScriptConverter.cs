/*
 * Converts values to and from Python script text: booleans are True and False, null is None, and
 * an enum becomes TypeName.Member, for example Mode.Copy for member Copy of an enum named Mode.
 */
using System;

namespace Elretra.Pcmover.ScriptApi
{
    public class PythonScriptConverter : ScriptConverter
    {
        public PythonScriptConverter() : base(ScriptLanguage.Python)
        {
        }

        public override bool ScriptToBool(string scriptResult)
        {
            // bool.Parse ignores case, so both "True" and "true" parse, and any other text throws.
            return bool.Parse(scriptResult);
        }

        public override string NullScript
        {
            get
            {
                return "None";
            }
        }

        public override string EnumToScript<T>(T e)
        {
            var enumType = e.GetType();
            var name = Enum.GetName(enumType, e);
            return enumType.Name + "." + name;
        }

        public override string BoolToScript(bool b)
        {
            return b ? "True": "False";
        }
    }
}
