/*
 * Gives texts in the current language from a tab-separated table read on the first Translate, and
 * switches currentLang when a button named in buttonLangs is pressed. Listen must run once for
 * presses to be heard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;

namespace LorleLia
{
    /// <summary>
    /// Texts of the current language from the string table Data/strings.tsv (id, then a column a
    /// language); the language buttons switch currentLang.
    /// </summary>
    public class Localization
    {
        public string currentLang = "en";

        /// <summary>
        /// Static, so the table is read once per process and shared by every Localization,
        /// including those of later scenes.
        /// </summary>
        static string[] langs;
        static Dictionary<string, string[]> table;

        static readonly Dictionary<string, string> buttonLangs = new Dictionary<string, string>
        {
            { "ButtonEnglish", "en" }, { "ButtonHungarian", "hu" }, { "ButtonGerman", "de" }
        };

        public void Listen()
        {
            au.bus.Receive<ButtonPressedEvent>()
                .Where(evt => buttonLangs.ContainsKey(evt.button.name))
                .Subscribe(evt => currentLang = buttonLangs[evt.button.name]);
        }

        public string Translate(string id)
        {
            if (table == null)
            {
                var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", "strings.tsv")).Select(l => l.Split('\t')).ToList();
                langs = lines[0];
                table = lines.Skip(1).ToDictionary(l => l[0]);
            }
            int column = Array.IndexOf(langs, currentLang);
            // Column 0 holds the id, hence column > 0. For example, with a header of id, en, hu,
            // de, currentLang de gives column 3. The id itself comes back when the id is unknown,
            // the language is not in the header (IndexOf gives -1), the row is too short, or the
            // cell is empty.
            return table.TryGetValue(id, out var row) && column > 0 && column < row.Length && row[column] != "" ? row[column] : id;
        }
    }
}
