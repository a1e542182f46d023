using System;
using System.Collections;

namespace TIBCO.EMS
{
    /// <summary> NamingUtil class that holds static utility functions for naming services</summary>
    internal class NamingUtil
    {
        // -------------------------------------------------------------------

        /// <summary> returns the url of the naming service without the portion of adminstrative
        /// object name.
        /// 
        /// <p/>  get the context name of the naming server </summary>
        internal static System.String GetReferenceURLBase(System.Collections.Hashtable env)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("tibjmsnaming://");

            sb.Append(NamingUtil.GetServer(env));
            sb.Append(":");
            sb.Append(NamingUtil.GetPort(env, null));

            return sb.ToString();
        }


        // -------------------------------------------------------------------
        internal static System.String GetServer(System.Collections.Hashtable env)
        {
            // The cast throws InvalidCastException if the entry exists but is not a string.
            System.String server = (System.String) env["TIBCO.EMS.server"];
            if ((server == null) || (server.Length < 1) || server.Equals(System.String.Empty))
            {
                return null;
            }
            return server;

        }


        // -------------------------------------------------------------------
        // GetPort retrieves proper port from user provided environment.
        // ----------
        internal static int GetPort(System.Collections.Hashtable env, System.String ptl)
        {
            int DEFAULT_PORT = 7222;

            System.String port = (System.String) env["TIBCO.EMS.port"];
            
            if ((port == null) || (port.Length < 1))
                return DEFAULT_PORT;

            int val = 0;
                try
                {
                    val = Int32.Parse(port);
                }
                catch (System.FormatException)
                {
                    // A non-numeric value throws rather than falling back to the default, unlike a
                    // missing or empty value.
                    throw new ConfigurationException("Invalid server port in configuration");
                }
                catch (System.OverflowException)
                {
                    throw new ConfigurationException("Invalid server port in configuration");
                }
            
            // A parsed value outside 1..65534 falls back to 7222. For example "0" or "70000" both
            // give 7222.
            if ((val <= 0) || (val >= 65535))
                val = DEFAULT_PORT;
           
            return val;

        }


        // -------------------------------------------------------------------
        // Naming utilities
        // ----------------
        internal static System.String Formalize(System.String str)
        {
            System.String deststr = str;
            if (deststr == null)
            {
                deststr = "";
            }
            else
            {
                if (deststr.StartsWith("$topics.") || deststr.StartsWith("$queues."))
                {
                    // replace . with :
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(deststr);
                    // Index 7 is the character right after "$topics" or "$queues", so only that
                    // first dot changes. For example "$queues.a.b" becomes "$queues:a.b".
                    sb.Replace(".", ":", 7, 1);
                    deststr = sb.ToString();
                }

                deststr = EscapeNameChars(deststr);
            }
            
            return deststr;
        }


        // -------------------------------------------------------------------
        private static System.String EscapeNameChars(System.String str)
        {
            System.String deststr = str;
            int sIndex = 0;

            // sIndex skips the prefix and its colon, so the separator colon itself is never
            // escaped.
            if (deststr.StartsWith("$topics:"))
            {
                sIndex = "$topics".Length + 1;
            }
            else if (deststr.StartsWith("$queues:"))
            {
                sIndex = "$queues".Length + 1;
            }
            else if (deststr.StartsWith("$factories:"))
            {
                sIndex = "$factories".Length + 1;
            }

            // Backslashes must be escaped before colons. In the other order, the backslashes just
            // added in front of colons would be doubled.
            deststr = EscapeString(deststr, "\\", "\\", sIndex);
            deststr = EscapeString(deststr, ":", "\\", sIndex);

            return deststr;
        }


        // -------------------------------------------------------------------
        /* escape escaping character(escape)
        * every occurrence of special characters(toEsc) after sIndex must be 
        * prefixed with an escaping character (esc).
        */

        private static System.String EscapeString(System.String str, System.String toEsc, System.String esc, int sIndex)
        {
            // find out the first occurrence of special char in the given string
            int pos = str.Substring(sIndex).IndexOf(toEsc);
            
            // return immediately, if no ocurrence
            if (pos < 0)
            {
                return str;
            }
            
            // escape any occurremce of the toEsc char (e.g, '\', ':') after the pos position with preceding '\','\'.
            int escSize = toEsc.Length;

            // The prefix before sIndex is copied unchanged.
            System.Text.StringBuilder tsb = new System.Text.StringBuilder(str.Substring(0, (sIndex) - (0)));
            System.String substr = str.Substring(sIndex);
            
            do
            {
                tsb.Append(substr.Substring(0, (pos) - (0)));
                tsb.Append(esc + toEsc);
                // Skipping escSize characters moves past the matched text, so the search cannot
                // find the same occurrence again. For example "a:b" with toEsc ":" gives "a\:b".
                substr = substr.Substring(pos + escSize);
                pos = substr.IndexOf(toEsc);
            }
            while (pos >= 0);
            
            tsb.Append(substr);
            
            return tsb.ToString();
        }
    }
}
