using System.Globalization;

namespace PCmoverPopup.Localization
{
    // The language of the popup's strings: the user's, or the one --lang forces.
    public class LanguageContext
    {
        public static LanguageContext Instance { get; } = new LanguageContext();

        private LanguageContext()
        {
        }

        /// <summary>
        /// The UI culture is captured when Instance is first used; later changes to the thread's
        /// culture are not followed.
        /// </summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
