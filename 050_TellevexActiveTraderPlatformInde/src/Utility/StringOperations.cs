using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// String helpers for the news panel: splitting, query-string building, "($name$)" template
    /// filling and search-phrase parsing.
    /// </summary>
    public static class StringOperations
    {
        #region attributes

        /// <summary>
        /// Default delimiters for the one-argument Split: space, comma, period and semicolon.
        /// </summary>
        private static char[] commonDelims = new char[] { ' ', ',', '.', ';' };
        #endregion attributes

        #region public methods

        /// Splits the original string using default set of delimiters.
        /// <param name="origString">string to be split.</param>
        /// <returns>string[] of split strings.</returns>
        public static string[] Split(string origString)
        {
            return Split(origString, commonDelims);
        }

        /// Splits the original string using the given of delimiters.
        /// <param name="origString">string to be split.</param>
        /// <param name="delims">string delimiters to use for splitting.</param>
        /// <returns>string[] of split strings.</returns>
        public static string[] Split(string origString, char[] delims)
        {
            // Null, not an empty array, comes back for null or empty input, so callers must check
            // before iterating.
            string[] retArr = null;

            try
            {
                if (!string.IsNullOrEmpty(origString))
                {
                    // RemoveEmtpyEntries removes null entries.
                    retArr = origString.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (ArgumentException)
            {
                retArr = null;
            }

            return retArr;
        }

        /// Splits the original string using the given of delimiters.
        /// <param name="origString">string to be split.</param>
        /// <param name="delim">char delimiters to use for splitting.</param>
        /// <returns>string[] of split strings.</returns>
        public static string[] Split(string origString, char delim)
        {
            string[] retArr = null;

            try
            {
                if (!string.IsNullOrEmpty(origString))
                {
                    // Unlike the char[] overload, empty entries are kept here, so "a,,b" gives
                    // three items including "".
                    retArr = origString.Split(new char[] { delim });
                }
            }
            catch (ArgumentException)
            {
                throw;
            }

            return retArr;
        }

        /// Appends new strings to the original with the given delimiter.
        /// <param name="origString">original string.</param>
        /// <param name="newString">new string to append.</param>
        /// <param name="delimeter">delimiter to use for appending.</param>
        /// <returns>Returns the appended string.</returns>
        public static string AppendString(string origString, string newString, char delimeter)
        {
            // A null origString gives an empty builder, so the result is just newString with no
            // leading delimiter.
            System.Text.StringBuilder sbuf = new StringBuilder(origString);

            if (!string.IsNullOrEmpty(origString))
                sbuf.Append(delimeter);

            sbuf.Append(newString);

            return sbuf.ToString();
        }

        /// Converts the 4 part official RV service subject name to its
        /// 2 part format.
        /// <param name="origString">orignal 4 part service subject name.</param>
        /// <returns>returns 2 part service subject name.</returns>        
        public static string RVSubject4PartTo2Part(string origString)
        {
            return RVSubject4PartTo2Part(origString, false);
        }

        /// Converts the 4 part official RV service subject name to its
        /// 2 part format.
        /// <param name="origString">orignal 4 part service subject name.</param>
        /// <param name="isInternational">boolean which tells whether or not the subject is for Domestic or International.</param>
        /// <returns>returns 2 part service subject name.</returns>
        public static string RVSubject4PartTo2Part(string origString, bool isInternational)
        {
            string retString = origString;

            if (!string.IsNullOrEmpty(origString))
            {
                string[] subjectParts = null;
                // Needs at least four parts after splitting on space, comma, period or semicolon;
                // fewer makes subjectParts[2] or subjectParts[3] throw, and empty parts are dropped before
                // counting.
                subjectParts = StringOperations.Split(origString); // the default delimeter will be used.

                // For example "A.B.C.D" gives "/C.D", or "/C" when isInternational is true.
                if (isInternational)//for Default the delimiter needs to be single, for international it needs to be double for a two part subject.
                    retString = string.Format("/{0}", subjectParts[2]);
                else
                    retString = string.Format("/{0}.{1}", subjectParts[2], subjectParts[3]);
            }

            return retString;
        }

        /// <summary>
        /// Formats a localized string provided according to the arguments
        /// </summary>
        /// <param name="format">Culture formattable string</param>
        /// <param name="args">Object array for the arguments</param>
        /// <returns>Formatted string</returns>
        public static string StringFormat(string format, params object[] args)
        {
            string localizedString = null;
            try
            {
                // On a bad format or null argument the exception message is returned in place of
                // the formatted text, so callers never see an exception from here.
                localizedString = string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (ArgumentNullException expArgNull)
            {
                localizedString = expArgNull.Message;
            }
            catch (FormatException expFormat)
            {
                localizedString = expFormat.Message;
            }
            return localizedString;
        }

        /// <summary>
        /// Resolves the query string.
        /// </summary>
        /// <param name="parameters">query string params</param>
        /// <param name="args">Dictionary of name/value pairs of elements</param>
        /// <returns>Returns resolved querystring</returns>
        public static string StringResolve(string parameters, Dictionary<string, string> args)
        {
            // Builds "name=value&..." from a comma list; a "!" prefix emits only the looked-up
            // value, an "@" prefix emits the name alone with no value.
            string newparams = "";
            string tokenVal;
            try
            {
                if (!string.IsNullOrEmpty(parameters) && null != args && args.Count > 0)
                {
                    foreach (string token in StringOperations.Split(parameters, ','))
                    {
                        bool noReplace = false;
                        bool blankQueryParam = false;
                        string actualParam = token;
                        // An empty token would throw on token[0], but the outer catch turns any
                        // exception into a null result.
                        if (token[0] == '!')
                        {
                            actualParam = token.Substring(1);
                            noReplace = true;
                        }
                        else if (token[0] == '@')
                        {
                            actualParam = token.Substring(1);
                            blankQueryParam = true;
                        }

                        if (blankQueryParam)
                        {
                            newparams += string.Format(CultureInfo.InvariantCulture, "{0}&", actualParam);
                        }
                        else if (args.TryGetValue(actualParam, out tokenVal) && noReplace == true)
                        {
                            newparams += string.Format(CultureInfo.InvariantCulture, "{0}&", tokenVal);
                        }
                        else
                        {
                            // When the name is missing from args, tokenVal is left from an earlier
                            // lookup or null, so this can emit "name=" or a stale value.
                            newparams += string.Format(CultureInfo.InvariantCulture, "{0}={1}&", actualParam, tokenVal);
                        }
                    }
                    // Drops the single trailing separator, e.g. "a=1&b&" becomes "a=1&b".
                    if (newparams.EndsWith("&"))
                    {
                        newparams = newparams.Substring(0, newparams.Length - 1);
                    }
                }
                else if (!string.IsNullOrEmpty(parameters))
                {
                    // With no args, only "@" tokens are emitted and all others are dropped.
                    foreach (string token in StringOperations.Split(parameters, ','))
                    {
                        bool blankQueryParam = false;
                        string actualParam = token;
                        if (token[0] == '@')
                        {
                            actualParam = token.Substring(1);
                            blankQueryParam = true;
                        }

                        if (blankQueryParam)
                        {
                            newparams += string.Format(CultureInfo.InvariantCulture, "{0}&", actualParam);
                        }
                    }
                    if (newparams.EndsWith("&"))
                    {
                        newparams = newparams.Substring(0, newparams.Length - 1);
                    }
                }
                else
                {
                    // Null, not "", signals that there were no parameters.
                    newparams = null;
                }
            }
            catch (Exception)
            {
                newparams = null;
            }

            return newparams;
        }

        /// <summary>
        /// Replaces tokens in a format "($tokenName$)" in a text template with the values returned by the given function.
        /// </summary>
        /// <param name="template">The string containing "tokens" in the format "($tokenName$)" to be replaced.</param>
        /// <param name="valueForName">A function returning the value for a token name.</param>
        /// <returns>The template with all tokens replaced.</returns>
        public static string ParseAsTemplate(this string template, Func<string, string> valueForName)
        {
            Ensure.NotNull(template);
            Ensure.NotNull(valueForName);

            var linkBuilder = new StringBuilder();
            var curIndex = 0;

            // Text between tokens is copied verbatim; each "($name$)" is replaced by
            // valueForName(name), and curIndex marks the end of the last token.
            foreach (Match tokenMatch in tokenRegex.Matches(template))
            {
                linkBuilder.Append(template.Substring(curIndex, tokenMatch.Index - curIndex));
                linkBuilder.Append(valueForName(tokenMatch.Groups[1].Value));
                curIndex = tokenMatch.Index + tokenMatch.Length;
            }

            // Appends the tail after the last token, or the whole template when nothing matched.
            linkBuilder.Append(template.Substring(curIndex, template.Length - curIndex));

            return linkBuilder.ToString();
        }

        /// <summary>
        /// Replaces tokens in a format "($tokenPropertyName$)" in a text template with corresponding values from a specified data context.
        /// Nested property names must be delimited with period ".".
        /// </summary>
        /// <example>
        /// var result = "My name is ($User.Name$).".ParseAsTemplate(this);
        /// 
        /// In example above "($User.Name$)" token is replaced with the value returned by a nested public property "Name" 
        /// of the public property "User" of "this" object.
        /// </example>
        /// <param name="template">The string containing "tokens" in the format "($tokenName$)" to be replaced with corresponding property value.</param>
        /// <param name="dataContext">An object containing property values to be used as a data source for tokenization.</param>
        /// <returns>The template with all tokens replaced.</returns>
        public static string ParseAsTemplate(this string template, object dataContext)
        {
            Ensure.NotNull(dataContext);

            return template.ParseAsTemplate((name) =>
            {
                object currentValue = dataContext;
                // Each dotted segment is resolved case-insensitively against public properties;
                // Single throws when no property or more than one matches, and a null intermediate
                // value throws on GetType.
                foreach (string token in name.Split('.'))
                {
                    var prop = currentValue.GetType().GetProperties().Where(p => p.Name.Equals(token, StringComparison.InvariantCultureIgnoreCase)).Single();
                    currentValue = prop.GetValue(currentValue, null);
                }
                // Concatenating with string.Empty turns a null final value into "" rather than
                // throwing.
                return string.Empty + currentValue;
            });
        }

        /// <summary>
        /// Joins distinct non-empty strings with commas, e.g. {"a","b","a",""} gives "a,b"; returns
        /// null when nothing remains.
        /// </summary>
        public static string ToCommaSeperated(this List<string> dataContext)
        {
            Ensure.NotNull(dataContext);

            StringBuilder joined = new StringBuilder();
            string retString = null;
            if (dataContext != null && dataContext.Count > 0)
            {
                IEnumerable<string> distinctStrings = dataContext.Distinct();
                foreach (var distinctString in distinctStrings)
                {
                    if (!string.IsNullOrEmpty(distinctString))
                    {
                        joined.Append(distinctString);
                        joined.Append(",");
                    }
                }
                if (joined.Length > 0)
                {
                    retString = joined.ToString().Substring(0, joined.Length - 1);
                }
            }
            return retString;
        }

        /// <summary>
        /// Checks for the string.Contains of a input string using the string comparision
        /// </summary>
        /// <param name="original">source string</param>
        /// <param name="value">target string</param>
        /// <param name="comparisionType">comparision type</param>
        /// <returns>true if it Contains and false otherwise</returns>
        public static bool Contains(this string original, string value, StringComparison comparisionType)
        {
            return original.IndexOf(value, comparisionType) >= 0;
        }

        /// <summary>
        /// Extracts the fractional component of a string
        /// </summary>
        /// <param name="original">source string</param>
        /// <returns>fractional part of the input string</returns>
        public static string GetFractional(this string original)
        {
            // With no "." in the string, IndexOf returns -1 and the whole string comes back.
            return original.Substring(original.IndexOf(".") + 1);
        }

        /// <summary>
        /// Converts the passed in string to lowercase
        /// </summary>
        /// <param name="original">string to be converted</param>
        /// <returns>the lowercased string</returns>        
        public static string DisplayProperCase(this string original)
        {
            string modString = original;
            if (!string.IsNullOrEmpty(modString))
            {
                // 1. Make the string all fully lowercase.
                modString = modString.ToLower();
            }
            return modString;
        }

        public static bool HasAlphaNumeric(this String original)
        {
            // True when the string contains at least one word character (letter, digit or
            // underscore).
            return Regex.IsMatch(original, @".*\w+.*");
        }

        /// <summary>
        /// Returns search terms: plain words, "quoted phrases" kept with their quotes, and
        /// "+(...)"/"-(...)" groups listed last; only terms with a word character are returned.
        /// </summary>
        public static string[] NewsSearchSplit(this String original, char[] seperators)
        {
            const char quote = '"';
            const char keyGroupSeparator = '|';

            // Null when a quote is a separator and the text has "|", since the two cannot be split
            // together.
            if (String.IsNullOrEmpty(original) || (seperators.Contains(quote) && original.Contains(keyGroupSeparator)))
            {
                return null;
            }

            var splitted = new List<string>();
            var keyGroups = new List<string>();
            var keyGroupPatten = new Regex(@"[+-]\([^+-]+\)");
            // remove all occurences of this regex from the original string & insert them into a seperate list
            for (var subMatch = keyGroupPatten.Match(original); subMatch.Success; subMatch = subMatch.NextMatch())
            {
                var match = subMatch.Groups[0].Value.Trim();
                keyGroups.Add(match);
                // Every occurrence of the group text is removed, so a repeated group is recorded
                // once per match but the text is gone after the first removal.
                original = original.Replace(match, String.Empty);
            }
            if (original.Contains(quote))
            {
                int quoteCount = original.ToCharArray().Where(character => character.Equals(quote)).Count();
                // if odd number of quotes remove the last quote
                if (quoteCount % 2 == 1)
                {
                    // Dropping the last quote of an odd count makes every remaining quote part of
                    // a pair, so closeQuoteIndex below is always found.
                    original = original.Remove(original.LastIndexOf(quote), 1);
                }
                while (original.Contains(quote))
                {
                    int openQuoteIndex = original.IndexOf(quote);
                    int closeQuoteIndex = original.IndexOf(quote, openQuoteIndex + 1);
                    string token = original.Substring(openQuoteIndex, closeQuoteIndex - openQuoteIndex + 1);

                    splitted.AddRange(original.Substring(0, openQuoteIndex).Split(seperators, StringSplitOptions.RemoveEmptyEntries));
                    // An empty pair "" is dropped instead of becoming a term.
                    if (token != "\"\"")
                    {
                        splitted.Add(token);
                    }
                    original = original.Remove(0, closeQuoteIndex + 1);
                }
            }
            splitted.AddRange(original.Split(seperators, StringSplitOptions.RemoveEmptyEntries));
            // REMOVE OCCURENCES OF SPECIAL CHARACTERS SHOULD BE NON-ALPHANUMERIC
            var terms = new List<string>();
            foreach (var item in splitted)
            {
                if (item.HasAlphaNumeric())
                {
                    terms.Add(item);
                }
            }

            foreach (var item in keyGroups)
            {
                if (item.HasAlphaNumeric())
                {
                    terms.Add(item);
                }
            }
            return terms.ToArray();
        }

        /// <summary>
        /// Replace all occurrences of a whole word in a word-delimited string.
        /// <remarks>A string's word delimiter is defined by the wordDelimeter parameter.</remarks>
        /// </summary>
        /// <param name="str">The string to replace.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="wordDelimeters">Word delimiters.</param>
        /// <param name="comparison">The comparison type.</param>
        /// <returns>A new string which has all occurrences of the specified word replaced with the new value.</returns>
        public static string ReplaceWord(this string str, string oldValue, string newValue, char[] wordDelimeters, StringComparison comparison)
        {
            StringBuilder sbNew = new StringBuilder();

            if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(oldValue))
            {
                if (str.Equals(oldValue, comparison))
                    sbNew.Append(newValue);
                else
                {
                    int copiedUpTo = 0; // track how far along we are with replacements
                    int matchIndex = str.IndexOf(oldValue, comparison);
                    while (matchIndex != -1)
                    {
                        // look at the character before the start and after the end of the match
                        // if it's in the wordDelimeters array, it's a clean 'word' to replace
                        char before = matchIndex > 0 ? str[matchIndex - 1] : 'a';
                        char after = matchIndex + oldValue.Length < str.Length ? str[matchIndex + oldValue.Length] : 'a';
                        bool beforeOk = matchIndex == 0;
                        bool afterOk = matchIndex + oldValue.Length == str.Length;
                        foreach (char delimiter in wordDelimeters)
                        {
                            if (before == delimiter) beforeOk = true;
                            if (after == delimiter) afterOk = true;
                        }
                        bool isWord = beforeOk && afterOk;

                        if (isWord)
                        {
                            // append the part of the old str up till here, append new value
                            sbNew.Append(str.Substring(copiedUpTo, matchIndex - copiedUpTo));
                            sbNew.Append(newValue);
                        }
                        else
                            // append the part of the old str up to the end of the match
                            sbNew.Append(str.Substring(copiedUpTo, matchIndex + oldValue.Length - copiedUpTo));
                        // Searching resumes after the match, so overlapping matches are never
                        // considered.
                        matchIndex += oldValue.Length;
                        copiedUpTo = matchIndex;
                        matchIndex = str.IndexOf(oldValue, matchIndex, comparison);
                    }
                    sbNew.Append(str.Substring(copiedUpTo));
                }
            }
            return sbNew.ToString();
        }

        static readonly Regex tokenRegex = new Regex(@"\(\$([A-Za-z\.]+)\$\)");
        #endregion public methods
    }
}
