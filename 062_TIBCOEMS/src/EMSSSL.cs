/*
 * Manages process-wide TLS client settings for the messaging client and gives small helpers for
 * certificates, file encodings, time, byte order and Adler-32 checksums. Public setters write
 * straight into one shared SSLParams, _default. initialize runs once per process under _sslLock:
 * it collects a few values from Tibemsx into a table and applies them through initFromEnvironment.
 * Property tables are read through _getDual, so each setting can use either the ssl. prefix or the
 * naming.ssl_ prefix. Utilities is a separate static helper class with no shared mutable state.
 */
using System;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

namespace TIBCO.EMS
{
    /// <summary>
    /// All members are static and work on the single shared _default instance, so a setting changed
    /// here applies to every caller that reads _default.
    /// </summary>
    public class EMSSSL
    {
        /// Property names for the SSL configuration
        public const String TRACE                   = "TIBCO.EMS.ssl.trace";
        public const String CLIENT_TRACER           = "TIBCO.EMS.ssl.client_tracer";
        public const String AUTH_ONLY               = "TIBCO.EMS.ssl.auth_only";
        public const String TRUSTED_CERTIFICATES    = "TIBCO.EMS.ssl.trusted_certs";
        public const String TARGET_HOST_NAME        = "TIBCO.EMS.ssl.target_host_name";
        public const String HOST_NAME_VERIFIER      = "TIBCO.EMS.ssl.hostname_verifier";
        public const String IDENTITY                = "TIBCO.EMS.ssl.identity";
        public const String PASSWORD                = "TIBCO.EMS.ssl.password";
        public const String CERT_NAME               = "TIBCO.EMS.ssl.cert_name";
        public const String STORE_TYPE              = "TIBCO.EMS.ssl.store_type";
        public const String STORE_INFO              = "TIBCO.EMS.ssl.store_info";

        /// Public file encoding types.
        public const int ENCODING_AUTO		= 0x0;
        public const int ENCODING_PEM		= 0x1;
        public const int ENCODING_DER		= 0x2;
        /// <summary>
        /// Encoding values are bit flags meant to be combined with OR. For example PKCS7 with BER
        /// is 0x10 | 0x4 = 0x14. BER is internal and is only produced in such combinations by
        /// encodingNameToInt.
        /// </summary>
        internal const int ENCODING_BER		= 0x4;
        public const int ENCODING_PKCS7		= 0x10;
        public const int ENCODING_PKCS8		= 0x20;
        public const int ENCODING_PKCS12		= 0x40;
        public const int ENCODING_PFX		= 0x100;

        private const String _noinit = "Security is not initialized";


        // We have both these names (naming JNDI properties and file names) in a hash table
        // and treat them as the same.
        private const String _NAMING_SSL_PREFIX     = "TIBCO.EMS.naming.ssl_";
        /// <summary>
        /// _getDual uses these two prefixes to swap one form of a key for the other. A key made of
        /// the ssl. prefix plus the suffix trace is also looked up as the naming.ssl_ prefix plus
        /// trace, and the reverse.
        /// </summary>
        private const String _TIBJMS_SSL_PREFIX     = "TIBCO.EMS.ssl.";

        public static void Initialize()
        {
            // initialize takes the same lock again. C# locks are reentrant, so the nested lock on
            // the same thread does not deadlock.
            lock (_sslLock)
            {
                initialize(_default);
            }
        }

        /// <summary>
        /// Like the other setters below, this writes _default without taking _sslLock.
        /// </summary>
        public static void SetAuthOnly(Boolean b)
        {
            _default.auth_only = b;
        }

        public static Boolean GetAuthOnly()
        {
            return _default.auth_only;
        }

        public static void SetClientTracer(StreamWriter tracer)
        {
            _default.tracer = tracer;
        }

        public static StreamWriter GetClientTracer()
        {
            return _default.tracer;
        }

        public static void SetTargetHostName(String hostname)
        {
            // A null host name is refused, so _default.target_hostname only becomes null if it
            // started that way.
            if (hostname == null)
                throw new ArgumentNullException("target hostname cannot be null");
            _default.target_hostname = hostname;
        }

        public static String GetTargetHostName()
        {
            return _default.target_hostname;
        }

        public static void SetHostNameVerifier(EMSSSLHostNameVerifier verifier)
        {
            _default.verifier = verifier;
        }

        public static EMSSSLHostNameVerifier GetHostNameVerifier()
        {
            return _default.verifier;
        }

        public static void SetCertificateStoreType(EMSSSLStoreType type, Object storeInfo)
        {
            // Each store type must come with its matching store-info class. A null storeInfo fails
            // the is test and throws. Both fields are assigned only after the check passes, so a
            // rejected call leaves _default unchanged.
            if (type == EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE)
            {
                if (!(storeInfo is EMSSSLFileStoreInfo))
                    throw new EMSException("invalid store info for store type file");
            }
            else if (type == EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM)
            {
                if (!(storeInfo is EMSSSLSystemStoreInfo))
                    throw new EMSException("invalid store info for store type system");
            }
            else
            {
                throw new EMSException("unknown store type " + type);
            }
            _default.storeType = type;
            _default.storeInfo = storeInfo;
        }

        internal static Object GetCertificateStore()
        {
            // Returns the store info object, not the store type.
            return _default.storeInfo;
        }

        internal static void initialize(SSLParams parms)
        {
            try
            {
                // This builds a trace writer on standard output with AutoFlush on, but only when
                // no tracer has been set and the Tibemsx trace switch is on. It writes to
                // _default, not to parms, and any failure here is swallowed so tracing can never
                // stop initialization.
                if (_default.tracer == null && Tibemsx.sslTrace)
                {
                    StreamWriter tracer = new StreamWriter(
                        Console.OpenStandardOutput(), Console.Out.Encoding);
                    tracer.AutoFlush = true;
                    _default.tracer = tracer;
                }
            }
            catch (Exception) { /*ignore any error*/ }

            // trc is taken before the environment is applied below. A tracer installed by
            // initFromEnvironment on this call is therefore not the one used for the version line.
            StreamWriter trc = _getTracer(parms);

            lock (_sslLock)
            {
                // Only the first successful call does the work. The flag is set last, so if
                // initFromEnvironment throws, the flag stays false and a later call tries again.
                if (_sslInitialized)
                    return;
                
                // put_if skips null and empty strings. When none of the three values is present,
                // Count stays 0 and the environment step is skipped entirely.
                Hashtable ssl_props = Hashtable.Synchronized( new Hashtable());
                put_if(ssl_props, TRACE,               Tibemsx.ssl_trace);
                put_if(ssl_props, TARGET_HOST_NAME,    Tibemsx.ssl_target_hostname);
                put_if(ssl_props, AUTH_ONLY,           Tibemsx.ssl_auth_only);

                if (ssl_props.Count > 0)
                {
                    try
                    {
                        // The settings are applied to _default, not to the parms argument. Any
                        // failure is rethrown as SecurityException carrying only the message.
                        initFromEnvironment(ssl_props, _default);
                    }
                    catch (Exception e)
                    {
                        throw new SecurityException(e.Message);
                    }
                }

                if (trc != null)
                    _sslTrace(trc, "client version " 
                        + Tibemsx.ProviderMajorVersion 
                        + "." + Tibemsx.ProviderMinorVersion + Tibemsx.ProviderUpdateVersion, null);
                
                _sslInitialized = true;
            }
        }

        internal static StreamWriter _getTracer(SSLParams parms)
        {
            // A tracer on the given parameters takes priority over the process-wide one. With
            // parms null, the _default tracer is used.
            if (parms != null && parms.tracer != null)
                return parms.tracer;
            return _default.tracer;
        }

        /// <summary>
        /// Turns a trace setting into a writer. A StreamWriter value is used as is. The strings
        /// "out" and "err" (any case) pick stdout or stderr. Other strings go through
        /// Convert.ToBoolean, where "true" picks stderr, "false" keeps the default, and anything
        /// else throws FormatException. A Boolean true picks stderr, false keeps the default. Any
        /// other type throws. Unlike the writer built in initialize, these writers keep AutoFlush
        /// off.
        /// </summary>
        private static StreamWriter _tracerValue(Hashtable env, String name, StreamWriter defaultValue)
        {
            Object val = _getDual(env, name);
            if (val != null)
            {
                if (val is StreamWriter)
                {
                    return (StreamWriter)val;
                }
                else if (val is String)
                {
                    String valueText = (String)val;
                    String lowerText = valueText.ToLower();
                    if (lowerText.Equals("out"))
                    {
                        return new StreamWriter(
                            Console.OpenStandardOutput(), Console.Out.Encoding);
                    }
                    else if (lowerText.Equals("err"))
                    {
                        return new StreamWriter(
                            Console.OpenStandardError(), Console.Error.Encoding);
                    }
                    else
                    {
                        Boolean enabled = Convert.ToBoolean(valueText);
                        if (enabled)
                        {
                            return new StreamWriter(
                            Console.OpenStandardError(), Console.Error.Encoding);
                        }
                        return defaultValue;
                    }
                }
                else if (!(val is Boolean))
                {
                    throw new SecurityException("Invalid value of " + name );
                }
                else if (val is Boolean && (Boolean)val)
                {
                    return new StreamWriter(
                            Console.OpenStandardError(), Console.Error.Encoding);
                }
            }
            return defaultValue;
        }

        internal static void initFromEnvironment(Hashtable env, SSLParams p)
        {
            // A null table is rejected before the lock is taken. An empty table leaves every field
            // at its current value.
            if (env == null) throw new ArgumentException("null parameter");

            lock (_sslLock)
            {
                // Each read passes the current field as the default, so a key missing from env
                // keeps the value already in p.
                p.tracer = _tracerValue(env, TRACE, p.tracer);
                p.target_hostname = _getEnvString(env, TARGET_HOST_NAME, p.target_hostname);
                p.auth_only = _getEnvBool(env, AUTH_ONLY, p.auth_only);
                // The number is cast straight to EMSSSLStoreType. Unlike SetCertificateStoreType,
                // it is not checked against the known types or against storeInfo.
                p.storeType = (EMSSSLStoreType)_getEnvLong(env, STORE_TYPE, (long)p.storeType);
                Object storeInfo = _getDual(env, STORE_INFO);
                if (storeInfo != null)
                    p.storeInfo = storeInfo;

                // Store info falls back to the current value, like the store type above. A store
                // type given in the table without any store info is rejected.
                if (p.storeInfo == null && _getDual(env, STORE_TYPE) != null)
                {
                    throw new SecurityException("store info cannot be null");
                }

                // The store-info object reads its own keys from the same table and also receives
                // p.
                if (p.storeInfo is EMSSSLSystemStoreInfo)
                {
                    ((EMSSSLSystemStoreInfo)p.storeInfo).initializeFromEnvironment(env, p);
                }
                else if (p.storeInfo is EMSSSLFileStoreInfo)
                {
                    ((EMSSSLFileStoreInfo)p.storeInfo).initializeFromEnvironment(env, p);
                }

                // A verifier can only be given as an object of the verifier type; strings are not
                // accepted.
                Object verifierValue = _getDual(env, HOST_NAME_VERIFIER);
                if (verifierValue != null)
                {
                    if (!(verifierValue is EMSSSLHostNameVerifier))
                    {
                        throw new SecurityException("Invalid value of 'TIBCO.EMS.ssl.hostname_verifier': must be " +
                                      "instance of class " + typeof(EMSSSLHostNameVerifier).FullName);
                    }
                    p.verifier = (EMSSSLHostNameVerifier)verifierValue;
                }
            }
        }

        /// <summary>
        /// Repeats only the store-info step, passing a null table to the store-info object's
        /// initializeFromEnvironment. The other fields of p are left alone.
        /// </summary>
        internal static void initFromEnvironment(SSLParams p)
        {
            Hashtable env = null;

            lock (_sslLock)
            {
                if (p.storeInfo is EMSSSLSystemStoreInfo)
                {
                    ((EMSSSLSystemStoreInfo)p.storeInfo).initializeFromEnvironment(env, p);
                }
                else if (p.storeInfo is EMSSSLFileStoreInfo)
                {
                    ((EMSSSLFileStoreInfo)p.storeInfo).initializeFromEnvironment(env, p);
                }
            }
        }

        internal static void put_if(Hashtable h, String name, String val)
        {
            // Only non-empty strings are stored, so an absent or blank setting never reaches
            // initFromEnvironment.
            if (val != null && val.Length > 0)
                h[name] = val;
        }

        internal static SSLParams getDefaultParameters()
        {
            // This is the shared instance itself, not a copy, so changes made through it affect
            // every later reader.
            return _default;
        }

        /// <summary>
        /// get a 'dual name' environment entry, i.e. try to locate both list
        /// of names associated with a given SSL property; return first non-null
        /// match or null
        /// </summary>
        /// <param name="env"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static Object _getDual(Hashtable env, String name)
        {
            // The exact name is tried first. The swapped-prefix form is consulted only when that
            // lookup yields null, and a key stored with a null value counts as absent. A name with
            // neither prefix gets no second lookup.
            if (name == null || name.Length == 0) return null;

            Object val = env[name];
            if (val == null) 
            {
                if (name.StartsWith(_NAMING_SSL_PREFIX)) 
                    name = _TIBJMS_SSL_PREFIX + name.Substring(_NAMING_SSL_PREFIX.Length);
                else if (name.StartsWith(_TIBJMS_SSL_PREFIX)) 
                    name = _NAMING_SSL_PREFIX + name.Substring(_TIBJMS_SSL_PREFIX.Length);
                else 
                    name = null;

                if (name != null) 
                    val = env[name];
            }

            return val;
        }

        /**
         * Return a boolean value in the environment, or the default value if
         * the value was never set.
         */
        internal static Boolean _getEnvBool(Hashtable env, String name, Boolean defaultValue)
        {
            Boolean ret = defaultValue;
            Object val = _getDual(env, name);

            if (val != null)
            {
                // A string counts as true only if its upper-case form equals "TRUE". So "yes", "1"
                // or " true" give false rather than an error.
                if (val is String)
                    return ((String)val).ToUpper().Equals("TRUE");
                else if (!(val is Boolean))
                {
                    throw new EMSException("Invalid value of '" + name + "': " +
                                  "must be Boolean value or String representing a Boolean");
                }
                ret = (Boolean)val;
            }
            return ret;
        }


        /**
         * Return a String value in the environment, or the default value if
         * the value was never set.
         */
        internal static String _getEnvString(Hashtable env, String name, String defaultValue)
        {
            String ret = defaultValue;
            Object val = _getDual(env, name);

            if (val != null)
            {
                // Any non-string value throws. An empty string is accepted and replaces the
                // default.
                if (!(val is String))
                {
                    throw new EMSException("Invalid value of '" + name + "': " +
                                  "must be String value");
                }
                ret = (String)val;
            }

            return ret;
        }

        /**
         * Return a Long value in the environment, or the default value if
         * the value was never set.
         */
        internal static long _getEnvLong(Hashtable env, String name, long defaultValue)
        {
            long ret = defaultValue;
            Object val = _getDual(env, name);

            if (val != null)
            {
                // A string such as "2" parses to 2. Only FormatException is mapped to
                // EMSException, so a number outside the long range surfaces as OverflowException.
                if (val is String)
                {
                    try
                    {
                        return Int64.Parse((String)val);
                    }
                    catch (FormatException)
                    {
                        throw new EMSException("Invalid value of '" + name
                                      + "': must be Number value or String representing a number");
                    }
                }
                else if (!(val is ValueType))
                {
                    throw new EMSException("Invalid value of '" + name
                                  + "': must be Number value or String representing a number");
                }
                // Any other value type goes through Convert.ToInt64, so an int 2 or an enum member
                // both yield their numeric value.
                ret = Convert.ToInt64((ValueType)val);
            }
            return ret;
        }

        internal static String getCertCN(X509Certificate cert)
        {
            if (cert == null) return null;
            // Takes the CN attribute from the certificate subject through getDNField. Null is
            // returned for a null certificate or a subject without CN.
            return EMSSSL.getDNField(cert.Subject, "CN");
        }

        internal static String getCertDescription(X509Certificate cert)
        {
            if (cert == null) return "null";
            // The labels read CertCN and IssuerCN, but the whole Subject and Issuer strings are
            // appended, not just their CN parts.
            String description = "CertCN=";
            if (cert.Subject == null) description += "[no subject]"; 
            else description += cert.Subject;

            description += ", IssuerCN=";
            if (cert.Issuer == null) description += "[no issuer]";
            else description += cert.Issuer;

            return description;
        }

        internal static String getDNField(String subject, String field)
        {
            if (subject == null) return null;

            // Matching is case-insensitive: the search runs on a lowercased copy, and the position
            // found is then used on the original string. The first occurrence of "cn=" anywhere
            // wins.
            String subj = subject.ToLower();
            String fld = field.ToLower();
            int idx = subj.IndexOf(fld + "=");
            if (idx < 0) return null;
            idx += field.Length + 1;

            // The value runs from just after '=' to the next comma, or to the end. For "O=Org,
            // CN=host", "cn=" is found at 7, the value starts at 10, and "host" is returned. An
            // '=' at the very end gives an empty string.
            if (idx >= subject.Length) return "";
            int idxend = subject.IndexOf(",", idx);
            if (idxend < 0) return subject.Substring(idx, subject.Length-idx);
            return subject.Substring(idx, idxend-idx);
        }

        internal static Boolean _hasSSLParams(Hashtable map)
        {
            if (map == null) return false;
            // Returns true as soon as any string key carries either prefix. Non-string keys are
            // ignored.
            foreach (Object k in map.Keys)
            {
                if (k != null && k is String)
                {
                    String key = (String)k;
                    if (key.StartsWith(_NAMING_SSL_PREFIX) || 
                        key.StartsWith(_TIBJMS_SSL_PREFIX))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// map encoding name to encoding value, e.g "pem" or "pkcs8" to their
        /// appropriate integers; 
        /// if the name is null or is not recognized, ENCODING_AUTO is returned.
        /// this is used for purpose of file name parsing: i.e a file name may have 
        /// a prefix of the form: 'encoding:' that indicates the encoding type, e.g
        /// pem:xxx.pem or pkcs7:ttt.p7
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns></returns>
        internal static int encodingNameToInt(String encoding)
        {
              // Comparison ignores case. For example "P7B" gives 0x10 | 0x4 = 0x14 and "pem" gives
              // 0x1, while an unknown or null name gives ENCODING_AUTO.
              if (encoding == null) return ENCODING_AUTO;
              else if (encoding.ToUpper().Equals("pem".ToUpper())) return ENCODING_PEM;
              else if (encoding.ToUpper().Equals("der".ToUpper())) return ENCODING_DER;
              else if (encoding.ToUpper().Equals("p7".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs7".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs#7".ToUpper())) 
                    return (ENCODING_PKCS7 | ENCODING_PEM);
              else if (encoding.ToUpper().Equals("p7b".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs7b".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs#7b".ToUpper())) 
                    return (ENCODING_PKCS7 | ENCODING_BER);
              else if (encoding.ToUpper().Equals("p8".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs8".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs#8".ToUpper())) 
                    return (ENCODING_PKCS8 | ENCODING_PEM);
              else if (encoding.ToUpper().Equals("p8b".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs8b".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs#8b".ToUpper())) 
                    return (ENCODING_PKCS8 | ENCODING_BER);
              else if (encoding.ToUpper().Equals("p12".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs12".ToUpper()) ||
                encoding.ToUpper().Equals("pkcs#12".ToUpper())) 
                    return ENCODING_PKCS12;
              else if (encoding.ToUpper().Equals("pfx".ToUpper())) 
                    return ENCODING_PFX;
              return ENCODING_AUTO;
        }

        /// <summary>
        /// remove encoding prefix from the file name, eg pem:xxx.pem is changed to xxx.pem
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal static String removeEncoding(String filename)
        {
            if (filename == null) return null;
            int cix = filename.IndexOf(":");
            // cix > 0 ignores a colon in the first position. A prefix is stripped only when it is
            // a known encoding name, so "pem:client.pem" becomes "client.pem" while a drive path
            // such as "C:\certs\x.pem" is kept whole.
            if (cix > 0) 
            {
                if (encodingNameToInt(filename.Substring(0, cix)) != ENCODING_AUTO)
                    return filename.Substring(cix+1, filename.Length-(cix+1));
            }
            return filename;
        }

        /// <summary>
        /// try to determine encoding from a filename, eg, if filename = "xxx.p7"
        /// then the encoding value that is returned includes ENCODING_PKCS7 and for "pem:client.pem"
        /// encoding returned is ENCODING_PEM. if a file has not recognizable 
        /// extentions, we return ENCODING_AUTO (which in our API means auto-detect the
        /// file encoding)
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal static int encodingFromFilename(String filename)
        {
            if (filename == null) return ENCODING_AUTO;
            int cix = filename.IndexOf(":");
            // A recognized prefix wins over the extension: "der:key.p12" gives ENCODING_DER, while
            // "key.p12" gives ENCODING_PKCS12.
            if (cix > 0) 
            {
                int val = encodingNameToInt(filename.Substring(0, cix));
                if (val != ENCODING_AUTO) return val;
            }
            // The last dot is used, so "a.b.pem" reads extension "pem". A name with no dot gives
            // ENCODING_AUTO.
            int ix = filename.LastIndexOf(".");
            if (ix >= 0) 
            {
                String ext = filename.Substring(ix+1, filename.Length-(ix+1));
                return encodingNameToInt(ext);
            }
            return ENCODING_AUTO;
        }

        /// <summary>
        /// SSL trace facility
        /// </summary>
        /// <param name="tracer"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        internal static void _sslTrace(StreamWriter tracer, String format, params Object []args)
        {
            // Adds the "[SSL] " tag and hands the writer, format and arguments on to Trace.Write.
            Trace.Write(tracer, "[SSL] " + format, args);
        }


        // --------------
        //   fields
        // --------------

        private static Boolean _sslInitialized = false;
        /// <summary>
        /// Guards the one-time initialization and every environment application, so settings from
        /// two tables are never merged at the same time.
        /// </summary>
        private static Object _sslLock = new Object();
        /// <summary>
        /// The process-wide parameter set that the public setters, initialize and
        /// getDefaultParameters all share.
        /// </summary>
        internal static SSLParams _default = new SSLParams();
    }

    /// <summary>
    /// Static helpers used across the client for identifier checks, millisecond time, byte-order
    /// reversal, table formatting and zlib/Adler-32 support.
    /// </summary>
    class Utilities
    {
        /// <summary>
        /// Tick count of midnight, January 1 1970, the zero point for millisecond timestamps. A
        /// DateTime tick is 100 ns, so 10000 ticks make one millisecond.
        /// </summary>
        internal static long   SHIFT_TIME = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks; 
        internal const long   MILLIS_TICKS_CONVERSION = 10000;

        internal static bool IsJavaIdentifierStart(char c)
        {
            // Digits are excluded at the start but allowed by IsJavaIdentifierPart. char.IsLetter
            // accepts any Unicode letter.
            return char.IsLetter(c) || c == '$' || c == '_';
        }

        internal static bool IsJavaIdentifierPart(char c)
        {
            return char.IsLetter(c) || char.IsDigit(c) || c == '$' || c == '_';
        }

        internal static long GetCurrentTimeInMillis()
        {
            // Milliseconds since the 1970 zero point, measured in UTC, with any sub-millisecond
            // part dropped by integer division.
            return (DateTime.UtcNow.Ticks - SHIFT_TIME) / MILLIS_TICKS_CONVERSION;
        }

        internal static DateTime MillisToDateTime(long msec)
        {
            // Inverse of GetCurrentTimeInMillis. For example, 1000 ms gives 10,000,000 ticks past
            // SHIFT_TIME, which is 00:00:01 on January 1 1970. The result's Kind is Unspecified.
            return new DateTime(msec * MILLIS_TICKS_CONVERSION + SHIFT_TIME);
        }

        /// <summary>
        /// The bytes are always reversed, whatever the machine's byte order. With makeCopy false
        /// the caller's array is reversed in place and returned.
        /// </summary>
        internal static byte[] HostToNet(byte[] val, bool makeCopy)
        {
            byte[] ret = null;
            if (makeCopy)
            {
                ret = new byte[val.Length];
                Array.Copy(val, 0, ret, 0, val.Length);
            }
            else
            {
                ret = val;
            }

            Array.Reverse(ret, 0, ret.Length);

            return ret;
        }

        /// <summary>
        /// Same reversal as HostToNet. With makeCopy false the caller's array is changed in place.
        /// </summary>
        internal static byte[] NetToHost(byte[] val, bool makeCopy)
        {
            byte[] ret = null ;
            if (makeCopy)
            {
                ret = new byte[val.Length];
                Array.Copy(val, 0, ret, 0, val.Length);
            }
            else
            {
                ret = val;
            }

            Array.Reverse(ret, 0, ret.Length);

            return ret;
        }
        /// <summary>
        /// Always copies length bytes starting at start into a new array, then reverses that copy.
        /// </summary>
        internal static byte[] NetToHost(byte[] val, int start, int length)
        {
            byte[] ret = new byte[length];
            Array.Copy(val, start, ret, 0, length);
            Array.Reverse(ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// Builds "{k1=v1,k2=v2}" in the table's enumeration order. A null table gives "{}".
        /// </summary>
        internal static String HashtableToString(Hashtable hash)
        {
            if (hash == null)
                return "{}";
            Boolean first = true;
            String description = "{";
            Object val = null;
            IDictionaryEnumerator etor = hash.GetEnumerator();

            while (etor.MoveNext())
            {
                if (!first)
                    description += ",";
                description += etor.Key + "=";
                val = etor.Value;
                // The value under the metric key is unboxed as FactoryLoadBalanceMetric so it
                // prints as that type; the cast requires the stored value to unbox to it.
                if (etor.Key.Equals("TIBCO.EMS.factory.metric"))
                    description += (FactoryLoadBalanceMetric)val;
                else
                    description += val;
                if (first)
                    first = false;
            }
            description += "}";
            return description;
        }

        // writeZLIBHeaders
        internal static void writeZLIBHeaders(MemoryStream s)
        {
            // Writes the two header bytes before deflate data. They match ZLIB_HEADER1 and
            // ZLIB_HEADER2 below.
            s.WriteByte(0x78);
            s.WriteByte(0x9C);
        }

        /** We need to compute Adler32 over a streaming input
         * because it's easier to compute while doing other
         * operations over the same stream. We handle all the
         * special cases regarding initial values and NMAX computations
        */
        internal static long computeAdler32CheckSum(long adler, byte[] buf, int offset, int len)
        {
            // The running checksum keeps the sum of bytes (a) in the low 16 bits and the sum of
            // those running sums (s2) in the high 16 bits. Chained calls continue one checksum
            // over several buffers, starting from 1. For example, adler 1 plus one byte 97 gives a
            // = 98 and s2 = 98, so the result is 0x00620062.
            long s2 = (adler >> 16) & 0xffff;
            adler &= 0xffff;

            if (len == 1)
            {
                adler += buf[offset];
                if (adler >= BASE)
                    adler -= BASE;
                s2 += adler;
                if (s2 >= BASE)
                    s2 -= BASE;
                return (adler | (s2 << 16));
            }
            else if (buf == null)
            {
                // With a null buffer the checksum's starting value 1 is returned.
                return 1;
            }
            else
            {
                int n;
                int bix = offset;
                // Fewer than 16 bytes add at most 15 × 255 to a value already below BASE, so one
                // subtraction brings a back under BASE. s2 can grow further and needs the full
                // modulo. When len is 0, both halves come back unchanged.
                if (len < 16)
                {
                    while (len-- != 0)
                    {
                        byte bval = buf[bix++];
                        adler += bval;
                        s2 += adler;
                    }
                    if (adler >= BASE)
                        adler -= BASE;
                    s2 %= BASE;
                    return (adler | (s2 << 16));
                }

                int bndx = offset;
                int bend = bndx + 16;
                // Bytes are summed in 16-byte blocks (bndx up to bend), 5552 / 16 = 347 blocks per
                // pass. Both sums are reduced after every NMAX bytes, which keeps them bounded
                // between reductions.
                while (len >= NMAX)
                {
                    len -= NMAX;
                    n = NMAX/16;
                    do
                    {
                        while (bndx < bend)
                        {
                            adler += buf[bndx];
                            s2 += adler;
                            bndx++;
                        }
                        bend += 16;

                    } while (--n != 0);

                    adler %= BASE;
                    s2 %= BASE;
                }

                //complete the last chunk
                if (len > 0)
                {
                    // Whole 16-byte blocks left after the NMAX passes are summed first; bndx then
                    // points at the remaining tail.
                    while (len >= 16)
                    {
                        len -= 16;
                        while (bndx < bend)
                        {
                            adler += buf[bndx];
                            s2 += adler;
                            bndx++;
                        }
                        bend += 16;
                    }

                    // The last len % 16 bytes are summed one at a time from where the block loop
                    // stopped, then both sums are reduced once.
                    int ix = bndx;
                    while (len-- != 0)
                    {
                        adler += buf[ix++];
                        s2 += adler;
                    }

                    adler %= BASE;
                    s2 %= BASE;
                }

                return (adler | (s2 << 16));
            }

        }


        /** Helper constants for zlib headers and Adler-32 computation */
        const byte ZLIB_HEADER_BIT3 = (1 << 2);
        const byte ZLIB_HEADER_BIT4 = (1 << 3);
        const byte ZLIB_HEADER_BIT5 = (1 << 4);
        const byte ZLIB_HEADER_BIT6 = (1 << 5);
        const byte ZLIB_HEADER_BIT7 = (1 << 6);
        const byte ZLIB_HEADER_BIT8 = (1 << 7);
        /// <summary>
        /// 120 and 156 equal 0x78 and 0x9C, the same bytes that writeZLIBHeaders writes as
        /// literals.
        /// </summary>
        const byte ZLIB_HEADER1 = 120;  //b8=0, b7=1, b6=1, b5=1, b4=1, b3=0, b2=0, b1=0
        const byte ZLIB_HEADER2 = 156;  //b8=1, b7=0, b6=0, b5=1, b4=1, b3=1, b2=0, b1=0
        const long BASE = 65521;        /* largest prime smaller than 65536 */
        /// <summary>
        /// The largest number of bytes summed between modulo reductions in computeAdler32CheckSum.
        /// </summary>
        const int NMAX = 5552;          /* original zlib's NMAX is 5552 */
    }
}
