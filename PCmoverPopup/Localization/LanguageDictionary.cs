/*
 * Looks up the popup's strings by uid and property for the current culture's two-letter language
 * code. English is the fallback both for a language with no table and for a key a table lacks.
 * Current builds a new lookup each time it is read, so a culture set through LanguageContext
 * applies to the next read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PCmoverPopup.Localization
{
    // The popup's strings by language, uid and property: 1 the toast's title, 2 its message, 3-5 its links
    // (run or get PCmover, learn more, switch off), 6 the learn-more address. English stands in for what a language lacks.
    public class LanguageDictionary
    {
        /// <summary>
        /// Keys have the form "uid.Property"; adding a language means adding an inner dictionary
        /// under its two-letter code.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Strings = new Dictionary<string, Dictionary<string, string>>
        {
            ["en"] = new Dictionary<string, string>
            {
                ["1.Text"] = "Moving to a new PC?",
                ["2.Text"] = "PCmover moves your applications, files and settings from your old PC to your new one.",
                ["3.Text"] = "Start PCmover now",
                ["4.Text"] = "Learn more",
                ["5.Text"] = "Don't show this again",
                ["6.Text"] = "https://dl.example/lg/learn",
            },
            ["ja"] = new Dictionary<string, string>
            {
                ["1.Text"] = "新しいPCに移行しますか？",
                ["2.Text"] = "PCmoverは、古いPCから新しいPCへアプリケーション、ファイル、設定を移行します。",
                ["3.Text"] = "今すぐPCmoverを開始",
                ["4.Text"] = "詳細を見る",
                ["5.Text"] = "今後表示しない",
                ["6.Text"] = "https://dl.example/lg/learn/jpn",
            },
        };

        private readonly Dictionary<string, string> _strings;

        private LanguageDictionary(Dictionary<string, string> strings)
        {
            _strings = strings;
        }

        public static LanguageDictionary Current =>
            new LanguageDictionary(Strings.TryGetValue(LanguageContext.Instance.Culture.TwoLetterISOLanguageName, out var strings) ? strings : Strings["en"]);

        public T Translate<T>(string uid, string property)
        {
            string key = uid + "." + property;
            // The second lookup covers keys missing from the chosen table, and converting with the
            // invariant culture keeps non-string results independent of the user's locale. A key
            // missing from English too gives default(T), which is null for string.
            if (_strings.TryGetValue(key, out string value) || Strings["en"].TryGetValue(key, out value))
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return default(T);
        }
    }
}
