using System.Collections;
using System.ComponentModel.Composition;
using System.Text;
using Tellevex.Kali.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.Kali.Common.Util
{
    /// <summary>
    /// This is a very simple template engine that looks for <c>@key@</c> markers in a template and 
    /// replaces them with an entry in provided argument dictionary. If the value in the dictionary
    /// is <c>null</c> then a empty strings will be substituted for the template marker.
    /// </summary>
    /// <remarks>
    /// <para>This enginge will also take one level of subproperties or array type indexing from a dictionary entry value.</para>
    /// <para>The format <c>@key.subprop}@</c> will output the subProperty value if one exists otherwise it will output an empty string.</para>
    /// <para>The format <c>@key[idx]@</c> will output the n-th 0 based indexed property from entry value where <c>idx</c> 
    /// is an integer index number. 	 If one does not exist it will output an empty string.</para>
    /// <para>The format <c>@key[idx].subprop@</c> will take the indexed property and ouput its
    /// indexed sub property value.</para>
    /// </remarks>
    [Export("Tellevex.Kali.Common.Util.SimpleTemplateEngine", typeof(ITemplateEngine))]
    public class SimpleTemplateEngine : ITemplateEngine
    {
        #region ITemplateEngine Members

        /// <summary>
        /// Text between pairs of '@' is treated as a key. An unclosed key at the end of the
        /// template is dropped. A key not found in arguments outputs nothing, and "@@" looks up the
        /// empty key.
        /// </summary>
        public string ProcessTemplate(string template, Dictionary<string, object> arguments)
        {
            StringBuilder keySb = null;
            StringBuilder buffer = new StringBuilder();
            foreach (char ch in template)
            {
                if (ch != '@' && keySb == null)
                {
                    // No keys being parsed keep adding to console result string.
                    buffer.Append(ch);
                }
                else if (ch == '@' && keySb != null)
                {
                    // We are processing a key - need to replace.
                    string keyData = keySb.ToString();
                    string key = parseKey(keyData);
                    int? index = parseIndex(keyData);
                    string property = parseProperty(keyData);

                    Object arg;

                    // A null value appends nothing, so it shows as empty. An index or property
                    // that is not resolved keeps the whole argument value.
                    if (arguments.TryGetValue(key, out arg))
                    {
                        if (index != null || property != null)
                        {
                            if (index != null)
                            {
                                if (arg is object[])
                                {
                                    object[] elements = arg as object[];
                                    // An index outside the array throws; it is not turned into
                                    // empty text.
                                    arg = elements[(int)index];
                                }
                                else
                                {
                                    ICollection collection = arg as ICollection;
                                    if (collection != null)
                                    {
                                        object[] array = new object[collection.Count];
                                        collection.CopyTo(array, 0);

                                        arg = array[(int)index];
                                    }
                                }
                            }

                            if(property != null)
                            {
                                // Throws if the argument, or the element selected by the index, is
                                // null.
                                System.Reflection.PropertyInfo propertyInfo = arg.GetType().GetProperty(property);
                                if (propertyInfo != null)
                                {
                                    arg = propertyInfo.GetValue(arg, null);
                                }
                            }
                        }
                        buffer.Append(arg);
                    }
                    keySb = null;
                }
                else if (ch == '@' && keySb == null)
                {
                    keySb = new StringBuilder();
                }
                else
                {
                    keySb.Append(ch);
                }
            }
            return buffer.ToString();
        }

        /// <summary>
        /// The key ends at the first '[' or, when there is none, at the first '.'. For example,
        /// "a[2].b" gives "a".
        /// </summary>
        private static String parseKey(String name)
        {
            string key = name;
            int bIndex = name.IndexOf('[');
            if (bIndex != -1)
            {
                key = name.Substring(0, bIndex);
            }
            else if ((bIndex = name.IndexOf('.')) != -1)
            {
                key = name.Substring(0, bIndex);
            }

            return key;
        }

        /// <summary>
        /// Returns null when the brackets are missing or empty, or when the text between them is
        /// not an integer. For example, "a[x]" has no index.
        /// </summary>
        private static int? parseIndex(String name)
        {
            int? index = null;
            int bIndex = name.IndexOf('[');
            if (bIndex != -1)
            {
                bIndex++; // skip over '['
                int eIndex = name.IndexOf(']');
                int parsed;
                if (eIndex != -1 && eIndex > bIndex)
                {
                    if (int.TryParse(name.Substring(bIndex, eIndex - bIndex), out parsed))
                    {
                        index = parsed;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Everything after the first '.' is the property name. For example, "a[2].b.c" yields
        /// "b.c", which GetProperty will not find.
        /// </summary>
        private static string parseProperty(String name)
        {
            string property = null;
            int dot = name.IndexOf('.');
            if (dot != -1)
            {
                property = name.Substring(dot + 1);
            }
            return property;
        }

        #endregion
    }
}
