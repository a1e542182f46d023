using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
	public static class StringOperations
    {
        /// <summary>
        /// Default delimiters are space, comma, period and semicolon.
        /// </summary>
        private static char[] commonDelims = new char[] { ' ', ',', '.', ';' };
        /// <summary>
        /// Returns null for null or empty input. Empty pieces are dropped, so "a,,b" gives two
        /// items.
        /// </summary>
        public static string[] Split(string origString)
        {
            return Split(origString, commonDelims);
        }

        public static string[] Split(string origString, char[] delims)
        {
            string[] splitString = null;
            try
            {
                if (!string.IsNullOrEmpty(origString))
                {
                    // Repeated delimiters next to each other produce no empty entries.
                    splitString = origString.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (ArgumentException)
            {
                splitString = null;
            }

            return splitString;
        }

        /// <summary>
        /// Unlike the array overload, this keeps empty entries: "a,,b" gives "a", "", "b". Null or
        /// empty input still gives null.
        /// </summary>
        public static string[] Split(string origString, char delim)
        {
            string[] splitString = null;
            try
            {
                if (!string.IsNullOrEmpty(origString))
                {
                    splitString = origString.Split(delim);
                }
            }
            catch (ArgumentException)
            {
                throw;
            }

            return splitString;
        }

        public static string AppendString(string origString, string newString, char delimeter)
        {
            // The delimiter goes in only when the original has text, so appending "x" to "" gives
            // "x" and appending it to "a" with ',' gives "a,x".
            StringBuilder b = new StringBuilder(origString);
            if (!string.IsNullOrEmpty(origString))
            {
                b.Append(delimeter);
            }
            b.Append(newString);

            return b.ToString();
        }

        public static string RVSubject4PartTo2Part(string origString)
        {
            return RVSubject4PartTo2Part(origString, false);
        }

        /// <summary>
        /// Splits on the default delimiters and keeps the third part, plus the fourth unless
        /// international. For example, "a.b.c.d" becomes "/c.d", or "/c" when international. Input
        /// with fewer parts throws IndexOutOfRangeException.
        /// </summary>
        public static string RVSubject4PartTo2Part(string origString, bool isInternational)
        {
            string reutersSubject = origString;
            if (!String.IsNullOrEmpty(origString))
            {
                string[] RVParts = null;
                RVParts = Split(origString);
                if (isInternational)
                {
                    reutersSubject = string.Format("/{0}", RVParts[2]);
                }
                else
                {
                    reutersSubject = string.Format("/{0}.{1}", RVParts[2], RVParts[3]);
                }
            }
            return reutersSubject;
        }


        /// <summary>
        /// Format errors are not thrown; the exception message is returned in place of the text.
        /// </summary>
        public static string StringFormat(string format, params object[] args)
        {
            string msg = null;
            try
            {
                msg = string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (ArgumentNullException argNull)
            {
                msg = argNull.Message;
            }
            catch (FormatException fmtException)
            {
                msg = fmtException.Message;
            }

            return msg;
        }

        /// <summary>
        /// Resolves a string like "newslanguage,!newsLanguage" according to the values in the
        /// dictionary args.
        /// </summary>
        /// <param name="parameters">Comma separated list of string corresponding to keys or 
        /// their aliases in the dictionary "args".</param>
        /// <param name="args">A dictionary of key-value pairs where the values may replace the keys or their
        /// aliases in the parameters argument.</param>
        public static string StringResolve(string parameters, Dictionary<string, string> args)
        {
            // Each comma-separated item becomes one &-joined piece: "!key" gives only its value,
            // "@name" gives the name as it is, and any other item gives key=value. Any exception
            // makes the whole result null.
            string finalStr = "";
            try
            {
                if (!string.IsNullOrEmpty(parameters) && args != null && args.Count > 0)
                {
                    #region IF Both exist
                    foreach (string str in Split(parameters, ','))
                    {
                        bool hasEq = false;
                        bool isURL = false;
                        string key = str;
                        // An empty item, as in "a,,b", makes str[0] throw, which the outer catch
                        // turns into null.
                        if (str[0] == '!')
                        {
                            key = str.Substring(1);
                            hasEq = true;
                        }
                        else if (str[0] == '@')
                        {
                            key = str.Substring(1);
                            isURL = true;
                        }

                        string val;
                        if (isURL)
                        {
                            //Add the url param name and remove the '@' from URL param name
                            finalStr += string.Format(CultureInfo.InvariantCulture, "{0}&", key);
                        }
                        else if (args.TryGetValue(key, out val) && hasEq == true)
                        {
                            //Add the value only, no param name
                            finalStr += string.Format(CultureInfo.InvariantCulture, "{0}&", val);
                        }
                        else
                        {
                            //Add the param name and the value in the parameter form
                            finalStr += string.Format(CultureInfo.InvariantCulture, "{0}={1}&", key, val);
                        }
                    }

                    //Remove any extra '&' at the end
                    if (finalStr.EndsWith("&"))
                    {
                        // Removes only the single trailing separator.
                        finalStr = finalStr.Substring(0, finalStr.Length - 1);
                    }

                    #endregion
                }
                else if (!string.IsNullOrEmpty(parameters))
                {
                    #region IF Only URL parameters Exist
                    // Without args, only "@" items are emitted; every other item is dropped.
                    foreach (string str in Split(parameters, ','))
                    {
                        bool isSpecialParam = false;
                        string key = str;
                        if (str[0] == '@')
                        {
                            key = str.Substring(1);
                            isSpecialParam = true;
                        }

                        if (isSpecialParam)
                        {
                            //Add the url param name and remove the '@' from URL param name
                            finalStr += string.Format(CultureInfo.InvariantCulture, "{0}&", key);
                        }
                    }
                    //Remove any extra '&' at the end
                    if (finalStr.EndsWith("&"))
                    {
                        finalStr = finalStr.Substring(0, finalStr.Length - 1);
                    }

                    #endregion
                }
                else
                {
                    // Null or empty parameters give null, not an empty string.
                    finalStr = null;
                }
            }
            catch (Exception)
            {
                finalStr = null;
            }

            return finalStr;
        }

        /// <summary>
        /// Matches ($name$) tokens; a name has only letters and dots, so ($a_b$) or ($a1$) is left
        /// as literal text.
        /// </summary>
        private static readonly Regex tokenRegex = new Regex(@"\(\$([A-Za-z\.]+)\$\)");

        /// <summary> Parses a template and substitutes the values returned by the function for their corresponding names.
        /// Tokens are of the form ($token$), nested names are delimited with periods.
        /// </summary>
        /// <returns>The template with all tokens substituted with their corresponding values.</returns>
        public static string ParseAsTemplate(this string template, Func<string, string> valueForName)
        {
            Ensure.NotNull(template);
            Ensure.NotNull(valueForName);
            StringBuilder tempString = new StringBuilder();
            int startIndex = 0;
            // Text between matches is copied unchanged, and each token is replaced by whatever the
            // callback returns. For example, "x ($a$) y" with a→"1" gives "x 1 y".
            foreach (Match match in tokenRegex.Matches(template))
            {
                tempString.Append(template.Substring(startIndex, match.Index - startIndex));
                tempString.Append(valueForName(match.Groups[1].Value));
                startIndex = match.Index + match.Length;
            }
            tempString.Append(template.Substring(startIndex, template.Length - startIndex));
            return tempString.ToString();
        }

        /// <summary>
        /// Parses a template and substitutes the values returned from the names for their corresponding name.
        /// Tokens are of the form ($token$), nested names are delimited with periods.
        /// </summary>
        public static string ParseAsTemplate(this string template, object dataContext)
        {
            Ensure.NotNull(dataContext);

            // Properties are read from the runtime type so that properties added in derived
            // classes resolve.
            var type = dataContext.GetType(); // get the run time type (hint: derived classes might have more properties)
            var properties = type.GetProperties();
            return ParseAsTemplate(template, name =>
                                  {
                                      object result = dataContext;
                                      var names = name.Split('.');
                                      for (int i = 0; i < names.Length; i++)
                                      {
                                          var token = names[i];
                                          // Names match case-insensitively. Single throws if no
                                          // property matches, or if more than one does, for
                                          // example two names that differ only in case.
                                          var property = (i == 0 ? properties : result.GetType().GetProperties()).Where(p => p.Name.Equals(token, StringComparison.InvariantCultureIgnoreCase)).Single();
                                          // A null value partway along a dotted path makes the
                                          // next step throw.
                                          result = property.GetValue(result, null);
                                      }
                                      // Concat turns a null result into an empty string instead of
                                      // throwing.
                                      return string.Concat(string.Empty, result);
                                                                  });
        }

        /// <summary>
        /// take a string and output a comma seperated list - used to take news keywords and output to news call
        /// </summary>
        public static string ToCommaSeperated(this List<string> dataContext)
        {
            // Duplicates and null or empty items are skipped, and first-seen order is kept. The
            // result is null if nothing remains; for example, {"a","","a","b"} gives "a,b".
            Ensure.NotNull(dataContext);
            StringBuilder builder = new StringBuilder();
            string outPut = null;

            if (dataContext != null && dataContext.Count > 0)
            {
                var values = dataContext.Distinct();
                foreach (var item in values)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        builder.Append(item);
                        builder.Append(",");
                    }
                }

                if (builder.Length > 0)
                {
                    outPut = builder.ToString().Substring(0, builder.Length - 1);
                }
            }
            return outPut;
        }

        public static bool Contains(this string original, string value, StringComparison comparisionType)
        {
            // A null original throws; an empty value always matches.
            return original.IndexOf(value, comparisionType) >= 0;
        }

        public static string GetFractional(this string original)
        {
            // With no "." the whole string is returned, because IndexOf gives -1 and +1 makes 0.
            // For example, "12.5" gives "5".
            string retVal = original.Substring(original.IndexOf(".") + 1);
            return retVal;
        }

        /// <summary>
        /// Despite the name, this only lowercases the text, using the current culture.
        /// </summary>
        public static string DisplayProperCase(this string original)
        {

            string proper = original;
            if (!string.IsNullOrEmpty(proper))
            {
                proper = proper.ToLower();
            }

            return proper;

        }


        /// <summary>
        /// Checks whether the string contains at least one word character.
        /// </summary>
        public static bool HasAlphaNumeric(this string original)
        {
            // True if there is any word character: letter, digit or underscore.
            return System.Text.RegularExpressions.Regex.IsMatch(original, @".*\w+.*");
        }

        /// <summary>
        /// Split the string by white space. Exception for alpha numeric strings starting with "+"/"-" sign 
        /// and text inside ""
        /// </summary>
        public static string[] NewsSearchSplit(this string original, char[] seperators)
        {
            // Returns null for empty input, and also when the separators include a quote and the
            // text contains a pipe, so multi-keyword text is not split here.
            if (!string.IsNullOrEmpty(original))
            {
                char quote = '"';
                char pipe = '|';


                if (!seperators.Contains(quote) || !original.Contains(pipe)) //this condition is just to skip the below logic that is just to split multi-keyword text.
                {

                    List<string> splitArray = new List<string>();
                    List<string> exclusionList = new List<string>();

                    // Groups like +(...) or -(...) with no + or - inside are taken out first and
                    // added back at the end of the result, after the normal terms.
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[+-]\([^+-]+\)");
                    System.Text.RegularExpressions.Match match = regex.Match(original);
                    while (match.Success)
                    {
                        string temp = match.Groups[0].Value.Trim();
                        exclusionList.Add(temp);
                        original = original.Replace(temp, string.Empty);
                        match = match.NextMatch();
                    }

                    if (original.Contains(quote))
                    {

                        //this is to make sure that quotes are balanced.
                        int num = original.ToCharArray().Where(character => character.Equals(quote)).Count();
                        // An odd count of quotes drops the last one, so every remaining quote has
                        // a partner.
                        if (num % 2 == 1)
                            original = original.Remove(original.LastIndexOf(quote), 1);

                        while (original.Contains(quote))
                        {
                            int firstIndex = original.IndexOf(quote);
                            int lastIndex = original.IndexOf(quote, firstIndex + 1);
                            // The quoted phrase keeps its quote marks; text before it is split on
                            // the separators as usual.
                            string inQuotes = original.Substring(firstIndex, lastIndex - firstIndex + 1);

                            splitArray.AddRange(original.Substring(0, firstIndex).Split(seperators, StringSplitOptions.RemoveEmptyEntries));

                            if (inQuotes != "\"\"") //add only if the string inside quotes is not empty.
                                splitArray.Add(inQuotes);

                            // Cuts up to the closing quote, so the loop always moves forward.
                            original = original.Remove(0, lastIndex + 1);
                        }
                    }

                    splitArray.AddRange(original.Split(seperators, StringSplitOptions.RemoveEmptyEntries));

                    List<string> toBeReturned = new List<string>();

                    // Terms made only of punctuation are dropped.
                    foreach (string splitterm in splitArray)
                        if (splitterm.HasAlphaNumeric()) // only strings with alpha numeric characters are added
                            toBeReturned.Add(splitterm);

                    foreach (string exclusionterm in exclusionList)
                        if (exclusionterm.HasAlphaNumeric()) // only strings with alpha numeric characters are added
                            toBeReturned.Add(exclusionterm);

                    return toBeReturned.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces a substring within a string, like String.Replace, but takes into account
        /// word delimeters.
        /// </summary>
        /// <param name="str">the text to be modified</param>
        /// <param name="oldValue">the name to be replace if and only if in the form of a word</param>
        /// <param name="newValue">the text that will replace the oldValue</param>
        /// <param name="wordDelimeters">an array of characters that when found before and/or
        /// after the oldValue will constitute a full word at that position</param>
        /// <param name="comparison">word comparison conventions</param>
        /// <returns>the modified text</returns>
        public static string ReplaceWord(string str, string oldValue, string newValue, char[] wordDelimeters, StringComparison comparison)
        {
            StringBuilder textBuilder = new StringBuilder();

            if (!String.IsNullOrEmpty(str) && !String.IsNullOrEmpty(oldValue))
            {
                // When the whole string equals oldValue, it is replaced outright, delimiters or
                // not.
                if (str.Equals(oldValue, comparison))
                {
                    // If we are trying to replace the ENTIRE contents of str, then let's just return the newValue.
                    textBuilder.Append(newValue);
                }
                else // str and oldValue are unequal, so we cannot return newValue by itself.
                {
                    int startIndex = 0;

                    for (int i = str.IndexOf(oldValue, comparison); i != -1; i = str.IndexOf(oldValue, i, comparison))
                    {
                        // We should see if the name we are trying to replace is being used as a complete word.
                        // In that case surrounding name there should be spaces or some other non-letter character.
                        char preceedingChar = (i > 0) ? str[i - 1] : 'a';
                        char followingChar = ((i + oldValue.Length) < str.Length) ? str[i + oldValue.Length] : 'a';
                        bool delimeterBefore = (i == 0);
                        bool delimeterAfter = ((i + oldValue.Length) == str.Length);
                        foreach (char delimChar in wordDelimeters)
                        {
                            // Both sides must be a delimiter or the end of the text, so "xcat "
                            // does not count as the word "cat".
                            if (preceedingChar == delimChar)
                            {
                                delimeterBefore = true;
                            }
                            if (followingChar == delimChar)
                            {
                                delimeterAfter = true;
                            }
                        }

                        if (delimeterBefore && delimeterAfter)
                        {
                            // Signifies that we found a full word, as opposed to only a subset of a word
                            // So do the replacement
                            textBuilder.Append(str.Substring(startIndex, i - startIndex));
                            textBuilder.Append(newValue);
                        }
                        else
                        {
                            // There is no delimeter so we don't need to replace.
                            textBuilder.Append(str.Substring(startIndex, i + oldValue.Length - startIndex));
                        }

                        // Searching again from the end of the match keeps matches from
                        // overlapping.
                        i += oldValue.Length;

                        startIndex = i;
                    }

                    // Append the end of the string
                    textBuilder.Append(str.Substring(startIndex));
                }
            }

            // Null or empty str or oldValue gives "", not the input.
            return textBuilder.ToString();
        }
    }
}
