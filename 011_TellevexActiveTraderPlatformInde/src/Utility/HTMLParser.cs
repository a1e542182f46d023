using System.Net;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Methods to parse html
    /// </summary>
    public static class HTMLParser
    {
        /// <summary>
        /// Remove HTML tags from string using char array.
        /// </summary>
        /// <param name="source">Source string</param>
        /// <remarks>The resulting string is HTML decoded.</remarks>
        /// <returns>Tag less string</returns>
        public static string RemoveTags(string source)
        {
            if (!string.IsNullOrEmpty(source))
            {
                // Line breaks are turned into newlines before tags are stripped; otherwise they
                // would be dropped like any other tag.
                source = ReplaceBRWithNewline(source);
                char[] array = new char[source.Length];
                int arrayIndex = 0;
                bool inside = false;
                for (int i = 0; i < source.Length; i++)
                {
                    char let = source[i];
                    // Null characters count as spaces, so they are collapsed with the runs of
                    // spaces below.
                    if (let == '\0')
                        let = ' ';

                    // Only spaces already written are collapsed, so a space before a tag followed
                    // by one after it still counts as a pair.
                    if (arrayIndex > 0 && array[arrayIndex - 1] == ' ' && let == ' ')
                        continue;

                    if (let == '<')
                    {
                        inside = true;
                        continue;
                    }
                    if (let == '>')
                    {
                        inside = false;
                        continue;
                    }
                    // Text after an unclosed '<' is dropped up to the end, and a stray '>' is
                    // removed while the text around it is kept.
                    if (!inside)
                    {
                        array[arrayIndex] = let;
                        arrayIndex++;
                    }
                }

                string stripped = new string(array, 0, arrayIndex);
                // Decoding happens last, so an encoded &lt; yields a literal '<' and is not taken
                // for a tag.
                stripped = WebUtility.HtmlDecode(stripped);
                return stripped;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replace &lt;br&gt;, &lt;BR&gt; and &lt;br/&gt; with Environment.NewLine.
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>Replaced text.</returns>
        public static string ReplaceBRWithNewline(string text)
        {
            // Only these three exact spellings match; <br />, <Br> and <BR/> are left for tag
            // stripping and lose their line break.
            Regex pattern = new Regex("(<br>|<BR>|<br/>)");
            return pattern.Replace(text, System.Environment.NewLine);
        }
    }
}
