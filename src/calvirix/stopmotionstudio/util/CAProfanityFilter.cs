using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace calvirix.stopmotionstudio.util
{
    /// <summary>
    /// Removes offensive words from user text such as a default movie name. Words match whole and
    /// without regard to case; what is left is trimmed, so a text of such words only becomes empty.
    /// </summary>
    public class CAProfanityFilter
    {
        private static readonly string[] words = { "fuck", "fucking", "shit", "bitch", "bastard", "asshole", "cunt", "dick" };

        private static readonly Regex pattern = new Regex(@"\b(" + string.Join("|", words.Select(Regex.Escape)) + @")\b", RegexOptions.IgnoreCase);

        public string FilterText(string text)
        {
            if (text == null)
            {
                return null;
            }
            string filtered = pattern.Replace(text, "");
            return Regex.Replace(filtered, @"\s{2,}", " ").Trim();
        }
    }
}
