using System;

namespace Elretra.Tools.Helpers
{
    public static class CodeHelper
    {
        /// <summary>
        /// Runs the action and ignores any exception it throws.
        /// </summary>
        public static void trycatch(Action action)
        {
            try
            {
                // Every exception is swallowed, so a caller sees a failure only through the state
                // the action left behind.
                action();
            }
            catch
            {
            }
        }
    }
}
