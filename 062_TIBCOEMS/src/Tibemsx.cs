/*
 * Holds the client library's process-wide settings and shared helpers. The static constructor runs
 * once, before any member is first used, and fills the tuning fields from Tibems.GetProperty and
 * from the application's appSettings, keeping each default when a value is missing or has the
 * wrong type. The rest of the library reads those fields and calls the helpers: thread-safe
 * counters for response, client and temporary IDs, version parts read from an assembly attribute,
 * a base64 encoder, a password masking routine, and a mapper that turns a server error reply into
 * a typed EMSException. DPQList, at the end, is a doubly linked list of DPQMember entries for one
 * priority of a DPQueue.
 */
using System;
using System.Configuration;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TIBCO.EMS
{
    internal class Tibemsx
    {
        /// <summary>
        /// This is the 64-character alphabet that base64Encode indexes with the 6-bit groups it
        /// cuts from each input block; every index is masked or built from at most six bits, so it
        /// always stays within 0..63.
        /// </summary>
        private const string base64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        /// <summary>
        /// This is built once during type initialization, so every reader of this field gets the
        /// same Message instance.
        /// </summary>
        internal static readonly Message Response_ok = new Message(10);

        /// <summary>
        /// It is exposed read-only through IntVersion, and nothing in this class changes it.
        /// </summary>
        private static int intVersion = 3; // communication protocol version

        /// Response message ID generator. This semaphore protects response message id generation.
        private static int responseID = 0;
        /// <summary>
        /// This lock guards responseID, so concurrent callers of ResponseID cannot both read the
        /// same counter value within one wrap cycle.
        /// </summary>
        private static Object responseLock = new Object();

        internal static bool AllowCallbackClose = false; //tibco.tibjms.close.in.callback

        internal static bool FTSwitchException = false;  //tibco.tibjms.ft.switch.exception

        /// Daemon dispatcher flag (tibco.tibjms.daemon.dispatcher).
        /// Internal only.
        internal static bool IsDaemonDispatcher = false;

        /// <summary>
        /// It keeps the raw string from Tibems.GetProperty; a property value that is not a string
        /// makes the cast throw, and the static constructor's catch then leaves this and every
        /// later setting at its default.
        /// </summary>
        internal static String ConnectAttempts = null; //tibco.tibjms.connect.attempts

        /// Like connect.attempts, but for reconnect to fault-tolerant servers.
        internal static String ReconnectAttempts = null; //tibco.tibjms.reconnect.attempts

        /// <summary>
        /// It stays 0 unless tibco.tibjms.socket.receive holds a boxed int, because _GetIntProperty
        /// ignores values of any other type.
        /// </summary>
        internal static int SocketReceiveSize = 0; // tibco.tibjms.socket.receive
        internal static int SocketSendSize = 0; // tibco.tibjms.socket.send

        internal static bool _Debug = false; // tibco.tibjms.debug

        /// <summary>
        /// Unlike DupsInterval and DupsLimit, the static constructor applies no range check to this
        /// value.
        /// </summary>
        internal static int PingInterval = 60; // tibco.tibjms.ping.interval
        internal static string _Encoding = null; //tibco.tibjms.message.encoding

        /// The amount of time in milliseconds the client should wait before
        /// sending a new low priority DUPS_OK ACK.
        internal static int DupsInterval = 250;

        /// The maximum number of messages to receive before sending a
        /// new low priority DUPS_OK ACK. If set to zero then server
        /// defaults are used.
        internal static int DupsLimit = 0;

        // XA flags, as the DTC enlistment passes them to its resource
        internal const int TMNOFLAGS = XAResource.TMNOFLAGS;
        /// <summary>
        /// Each of these copies an XAResource constant at compile time, so the values always match
        /// it.
        /// </summary>
        internal const int TMSUCCESS = XAResource.TMSUCCESS;
        internal const int TMFAIL = XAResource.TMFAIL;
        internal const int TMSTARTRSCAN = XAResource.TMSTARTRSCAN;
        internal const int TMENDRSCAN = XAResource.TMENDRSCAN;

        internal static bool MulticastEnabled = true; // tibco.tibjms.multicast.enabled
        internal static string MulticastDaemon = null; // tibco.tibjms.multicast.daemon

        /// <summary>
        /// This comes from the appSettings key ftDelay; a missing key gives 0, because
        /// Convert.ToInt32(null) returns 0.
        /// </summary>
        internal static int ftDelay = 0;		// FT switch delay (msec)

        /// <summary>
        /// With no property set this stays 0, since the static constructor passes the field's own
        /// value as the default.
        /// </summary>
        internal static int ConnectAttemptTimeout;	// Timeout in msec.
        internal static int ReconnectAttemptTimeout;	// Timeout in msec.

        /// <summary>
        /// A missing appSettings key gives false, because Convert.ToBoolean(null) returns false.
        /// </summary>
        internal static bool doNotUpdateLastActiveTime = false;

        /// <summary>
        /// This is the only appSettings value guarded by a null check, so a missing key keeps 500
        /// instead of becoming 0.
        /// </summary>
        internal static int MSDTCTxnWaitTimeout = 500;

        /// <summary>
        /// These failure marks are read from appSettings keys under tibco.ems.debug.failmark; any
        /// that are absent stay false, and failCount stays 0.
        /// </summary>
        internal static bool failBeforeXACommit = false;
        internal static bool failAfterXAStart = false;
        internal static bool failBeforeXAEnd = false;
        internal static bool failBeforeXAPrepare = false;
        internal static bool failBeforeXARollback = false;
        internal static int failCount = 0;

        internal static bool sslTrace = false;
        internal static bool sslDebugTrace = false;
        /// <summary>
        /// Nothing in this class assigns these SSL fields; they stay null unless other code sets
        /// them.
        /// </summary>
        internal static string ssl_vendor = null;
        internal static string ssl_trace = null;
        internal static string ssl_debug_trace = null;
        internal static string ssl_auth_only = null;
        internal static string ssl_trusted = null;
        internal static string ssl_trusted1 = null;
        internal static string ssl_trusted2 = null;
        internal static string ssl_trusted3 = null;
        internal static string ssl_target_hostname = null;
        internal static string ssl_verify_host = null;
        internal static string ssl_verify_hostname = null;
        internal static string ssl_identity = null;
        internal static string ssl_private_key = null;
        internal static string ssl_password = null;
        internal static string ssl_issuer = null;
        internal static string ssl_issuer1 = null;
        internal static string ssl_issuer2 = null;
        internal static string ssl_issuer3 = null;

        // Multicast event handler to be registered on EMSConnectionFactory._handleMCException
        static EMSMulticastExceptionHandler t = null;
        /// <summary>
        /// Add and remove are Synchronized, which for static accessors locks on the type, so
        /// concurrent subscribers combine their delegates into t without losing one another's
        /// changes.
        /// </summary>
        internal static event EMSMulticastExceptionHandler _handleMCException
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { t += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { t -= value; }
        }

        /// <summary>
        /// All reads share one try block, in order. A bad value anywhere, such as a non-numeric
        /// ftDelay, throws and skips every assignment after it, while fields already assigned keep
        /// their new values.
        /// </summary>
        static Tibemsx()
        {
            try
            {
                // Each int setting passes its own current value as the fallback, so a missing or
                // non-int property leaves the declared default in place.
                SocketReceiveSize = _GetIntProperty("tibco.tibjms.socket.receive",
                                                    SocketReceiveSize);
                SocketSendSize = _GetIntProperty("tibco.tibjms.socket.send",
                                                    SocketSendSize);

                ConnectAttempts =
                      (string)Tibems.GetProperty("tibco.tibjms.connect.attempts");

                ReconnectAttempts =
                      (string)Tibems.GetProperty("tibco.tibjms.reconnect.attempts");

                DupsInterval = _GetIntProperty("TIBCO.EMS.dups.interval",
                                                DupsInterval);
                // The accepted range is 1..1000; for example, 0 or 5000 prints the error and
                // restores 250, while 500 is kept and its acceptance is printed.
                if (DupsInterval < 1 || DupsInterval > 1000)
                {     // error check the property, repair if necessary
                    Console.WriteLine("TALMERO Property Error: TIBCO.EMS.dups.interval must " +
                                             "specify an integer between 1 and 1000. Reset to 250.");
                    DupsInterval = 250;
                }
                else if (DupsInterval != 250)
                { // inform that new value is in effect
                    Console.WriteLine("TEBJMS Property: accepted DUPS_OK interval of " +
                                          DupsInterval + " milliseconds");
                }

                DupsLimit = _GetIntProperty("TIBCO.EMS.dups.limit",
                                                DupsLimit);
                // Zero is valid here and means no limit is set on the client; for example, -1 or
                // 200000 resets the value to 0, and 50 is kept and reported.
                if (DupsLimit < 0 || DupsLimit > 100000)
                {     // error check the property, repair if necessary
                    Console.WriteLine("TALMERO Property Error: TIBCO.EMS.dups.limit must " +
                                             "specify an integer between 0 and 100000. Reset to 0.");
                    DupsLimit = 0;
                }
                else if (DupsLimit != 0)
                { // inform that newly set value is in effect
                    Console.WriteLine("TALMERO Property: accepted DUPS_OK limit of " +
                                          DupsLimit + " messages");
                }

                ConnectAttemptTimeout = _GetIntProperty("tibco.tibjms.connect.attempt.timeout",
                                                          ConnectAttemptTimeout);

                ReconnectAttemptTimeout =
                         _GetIntProperty("tibco.tibjms.reconnect.attempt.timeout",
                                           ReconnectAttemptTimeout);

                AllowCallbackClose = _GetBoolProperty("tibco.tibjms.close.in.callback",
                                                        AllowCallbackClose);
                FTSwitchException = _GetBoolProperty("tibco.tibjms.ft.switch.exception",
                                                       FTSwitchException);
                MulticastEnabled = _GetBoolProperty("tibco.tibjms.multicast.enabled",
                                                      MulticastEnabled);
                MulticastDaemon =
                      (string)Tibems.GetProperty("tibco.tibjms.multicast.daemon");

                IsDaemonDispatcher = _GetBoolProperty("tibco.tibjms.daemon.dispatcher",
                                                        IsDaemonDispatcher);
                _Debug = _GetBoolProperty("tibco.tibjms.debug",
                                                        _Debug);
                PingInterval = _GetIntProperty("tibco.tibjms.ping.interval",
                                                PingInterval);
                _Encoding = (string)Tibems.GetProperty("tibco.tibjms.message.encoding");

                // Read the application settings
                string strExeConfigName = ConfigurationManager.AppSettings["ftDelay"];
                // A missing key converts to 0, but a non-numeric string throws FormatException,
                // which the catch below swallows, abandoning the remaining appSettings reads.
                ftDelay = Convert.ToInt32(strExeConfigName);

                string strDoNotUpdateLastActiveTime = ConfigurationManager.AppSettings["doNotUpdateLastActiveTime"];
                doNotUpdateLastActiveTime = Convert.ToBoolean(strDoNotUpdateLastActiveTime);

                string strFailureMarkFromConfig = null;
                // The same variable is reused for each key; each value is converted right after it
                // is read, so no key's value reaches another key's field.
                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failbeforexacommit"];
                failBeforeXACommit = Convert.ToBoolean(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failafterxastart"];
                failAfterXAStart = Convert.ToBoolean(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failbeforexaend"];
                failBeforeXAEnd = Convert.ToBoolean(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failbeforexaprepare"];
                failBeforeXAPrepare = Convert.ToBoolean(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failbeforexarollback"];
                failBeforeXARollback = Convert.ToBoolean(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.debug.failmark.failcount"];
                failCount = Convert.ToInt32(strFailureMarkFromConfig);

                strFailureMarkFromConfig = ConfigurationManager.AppSettings["tibco.ems.msdtc.txn.wait.timeout"];
                // A present but non-numeric value throws here, as it would for the other keys,
                // leaving the 500 default unchanged.
                if (strFailureMarkFromConfig != null)
                    MSDTCTxnWaitTimeout = Convert.ToInt32(strFailureMarkFromConfig);
            }
            catch (Exception) { } // any problem, use default
        } // end of static

        /// <summary>
        /// Only a value whose runtime type is int is accepted; a string such as "500" or a long
        /// falls back to defaultValue.
        /// </summary>
        private static int _GetIntProperty(string name, int defaultValue)
        {
            object val = Tibems.GetProperty(name);
            if (val != null && val is int)
            {
                return (int)val;
            }
            return defaultValue;
        }

        /// <summary>
        /// This mirrors _GetIntProperty: only a boxed bool counts, so the string "true" is ignored
        /// and defaultValue is returned.
        /// </summary>
        private static bool _GetBoolProperty(string name, bool defaultValue)
        {
            object val = Tibems.GetProperty(name);
            if (val != null && val is bool)
            {
                return (bool)val;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        // Internal methods
        //---------------------------------------------------------------------
        internal static int IntVersion
        {
            get
            {
                return intVersion;
            }
        } // end of IntVersion property


        // This message ID generator for a new outbound request
        // It will be place in the messages' responseID property

        // Response ID is used to allow correct allocation of a response to a handling thread
        internal static int ResponseID
        {
            get
            {
                lock (responseLock)
                {
                    // The counter runs over 1..Int32.MaxValue-1 and never yields 0. When the
                    // stored value is Int32.MaxValue-2, the call returns Int32.MaxValue-1, and the
                    // next call wraps to 1.
                    if (responseID >= Int32.MaxValue - 1)
                    {
                        responseID = 1;
                    }
                    else
                    {
                        responseID++;
                    }
                    return responseID;
                }
            }
        }

        // client ID sequence.
        private static long clientIDSeq = 0;
        private static Object clientIDSeqLock = new Object();
        /// <summary> Get next sequence id.
        /// </summary>
        internal static long ClientIDSeq
        {
            get
            {
                lock (clientIDSeqLock)
                {
                    // The increment happens before the read, under the lock, so the first caller
                    // gets 1 and no two callers get the same value; a long makes wrapping
                    // impractical.
                    return ++clientIDSeq;
                }
            }
        }

        private static long tempIDSeq = 0;
        private static Object tempIDSeqLock = new Object();
        /// <summary> Get next sequence id.
        /// </summary>
        internal static long TempIDSeq
        {
            get
            {
                lock (tempIDSeqLock)
                {
                    // This works like ClientIDSeq but has its own counter and lock, so temporary
                    // IDs and client IDs advance independently.
                    return ++tempIDSeq;
                }
            }
        }

        /// <summary>retrieve version part
        /// </summary>
        internal static int ProviderMajorVersion
        {
            get
            {
                return GetVersionPart(0);
            }
        }

        /// <summary>retrieve version part
        /// </summary>
        internal static int ProviderMinorVersion
        {
            get
            {
                return GetVersionPart(1);
            }
        }

        /// <summary>retrieve version part
        /// </summary>
        internal static int ProviderUpdateVersion
        {
            get
            {
                return GetVersionPart(2);
            }
        }

        /// <summary>
        /// Reads the assembly's informational version each time it is called, splits it on dots and
        /// converts the requested part.
        /// </summary>
        private static int GetVersionPart(int index)
        {
            string version = null;
            char[] delim = { '.' };

            try
            {
                // If the attribute is absent, a is null, the cast yields null, and reading
                // InformationalVersion throws a NullReferenceException; the catch below then
                // supplies the fallback string.
                Attribute a = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                 typeof(AssemblyInformationalVersionAttribute));
                version = ((AssemblyInformationalVersionAttribute)a).InformationalVersion;
            }
            catch (Exception) { version = "5.0.0.0"; }

            // Split and Convert run outside the try, so a version with fewer than index+1 parts
            // throws IndexOutOfRangeException, and a non-numeric part such as "0-beta" throws
            // FormatException to the caller.
            string[] args = version.Split(delim);
            return Convert.ToInt32(args[index]);
        }

        /// <summary>
        /// Encodes each char as one byte, so only the low eight bits of each char reach the output.
        /// Every three chars become four alphabet characters, and the last one or two chars are
        /// padded with '='. A null input returns null.
        /// </summary>
        internal static string base64Encode(string str)
        {
            if (str == null) return null;

            int i = 0;
            int len = str.Length;

            // we use SB to avoid conversions and make this code faster
            StringBuilder sb = new StringBuilder();

            // The loop runs only while a full triple remains. For "Man" (0x4D 0x61 0x6E), the
            // indices are 19, 22, 5 and 46, which give "TWFu".
            for (i = 0; i < len - 2; i += 3)
            {
                sb.Append(base64[(str[i] >> 2) & 0x3F]);
                sb.Append(base64[((str[i] & 0x3) << 4) | ((str[i + 1] & 0xF0) >> 4)]);
                sb.Append(base64[((str[i + 1] & 0xF) << 2) | ((str[i + 2] & 0xC0) >> 6)]);
                sb.Append(base64[str[i + 2] & 0x3F]);
            } // end of for loop

            // At most two chars are left here; the one '=' appended after the branch gives "=="
            // for one leftover char and "=" for two.
            if (i < len)
            {
                sb.Append(base64[(str[i] >> 2) & 0x3F]);
                // For example, with len 4 the loop stops at i=3, so one char remains and is
                // encoded as two characters plus two '=' signs.
                if (i == (len - 1))
                {
                    sb.Append(base64[((str[i] & 0x3) << 4)]);
                    sb.Append('=');
                }
                else
                {
                    // With len 5 the loop stops at i=3 and two chars remain; they give three
                    // characters plus one '='.
                    sb.Append(base64[((str[i] & 0x3) << 4)
                             | ((str[i + 1] & 0xF0) >> 4)]);
                    sb.Append(base64[((str[i + 1] & 0xF) << 2)]);
                } // end of last else

                sb.Append('=');
            } // end of last if

            return sb.ToString();
        } // end of base64Encode


        /// <summary>
        /// This overload always uses the newer mask rule, by passing useOldVersion as false.
        /// </summary>
        internal static byte[] ManglePassword(String password)
        {
            return ManglePassword(password, false);
        }

        /// <summary>
        /// Returns a buffer with a 4-byte header followed by the UTF-8 password, padded to a
        /// multiple of 16. Every byte from index 4 on is XORed with a rotating one-byte mask,
        /// chosen by the parity of the index. The masks are random, so two calls with the same
        /// password give different bytes. A null password is treated as an empty one.
        /// </summary>
        internal static byte[] ManglePassword(String password, bool useOldVersion)
        {
            if (password == null) password = "";

            byte byte_mask, byte_mask_odd, byte_mask_even;
            int tmp, cc, i, padded_len;
            byte[] mangled;

            byte[] passwordBytes = null;
            try { passwordBytes = System.Text.Encoding.UTF8.GetBytes(password); }
            catch (ArgumentException)
            { passwordBytes = new byte[] { 0 }; }

            // Examples of the buffer length cc: 5 bytes gives 16+4=20, 16 bytes gives 20, and 17
            // bytes gives 32+4=36. padded_len itself stays the unpadded byte count.
            padded_len = passwordBytes.Length;
            if (padded_len % 16 != 0)
                cc = ((padded_len / 16 + 1) * 16) + 4;
            else cc = padded_len + 4;

            mangled = new byte[cc];

            // The generator is seeded from Utilities.GetCurrentTimeInMillis, cast to int.
            Random rand = new Random((int)Utilities.GetCurrentTimeInMillis());


            // The password starts at index 4, after the header; the padding bytes past it stay
            // zero, so after the XOR they hold the mask bytes themselves.
            Array.Copy(passwordBytes, 0, mangled, 4, passwordBytes.Length);

            // pad with random bytes
            for (i = 0; i < 4; i++) mangled[i] = (byte)rand.Next();

            // This redraws until tmp is nonzero, so the two mask bytes taken from it are not both
            // zero.
            do
            {
                tmp = rand.Next();
            } while (tmp == 0 || tmp == -1);

            // The low byte of tmp seeds the mask for even indices, and the next byte seeds the
            // mask for odd indices; both are also stored as header bytes 0 and 1.
            byte_mask_odd = (byte)(tmp);
            byte_mask_even = (byte)(tmp >> 8);

            mangled[0] = byte_mask_odd;
            mangled[1] = byte_mask_even;

            // Bytes 2 and 3 hold the low and high bytes of padded_len+7777, XORed with bytes 1 and
            // 0. XORing them with those header bytes again gives the length back; for example, a
            // length of 5 stores 7782 (0x1E66).
            mangled[2] = (byte)((padded_len + 7777) ^ mangled[1]);
            mangled[3] = (byte)(((padded_len + 7777) >> 8) ^ mangled[0]);

            // Each mask advances only on its own parity, so index 4 uses the first odd-index mask
            // and index 5 uses the first even-index mask, and each is rotated once before its next
            // use two bytes later.
            for (i = 4; i < cc; i++)
            {
                if ((i % 2) != 0) byte_mask = byte_mask_even; else byte_mask = byte_mask_odd;
                mangled[i] = (byte)(mangled[i] ^ byte_mask);
                // This rotates the mask right by one bit, carrying bit 0 into bit 7; for example,
                // 0x03 becomes 0x81 and 0x02 becomes 0x01.
                tmp = (byte_mask & 1); byte_mask >>= 1;
                if (tmp != 0) byte_mask |= 0x80;
                else { if (!useOldVersion) byte_mask &= 0x7F; }
                if ((i % 2) != 0) byte_mask_even = byte_mask;
                else byte_mask_odd = byte_mask;
            }


            return mangled;
        }  // end of ManglePassword



        //-------------------------------------------------------------------
        // exception builder
        //-------------------------------------------------------------------
        // This function creates an exception with a potential linked exception.
        internal static EMSException BuildException(String reason,
                                                      string errorCode,
                                                      System.Exception linkedException)
        {
            // The linked exception is attached only when one is given; otherwise LinkedException
            // is left untouched.
            EMSException jmse = new EMSException(reason, errorCode);
            if (linkedException != null)
            {
                jmse.LinkedException = linkedException;
            }
            return jmse;
        } // end of BuildException

        // This one takes a message and creates an exception
        internal static EMSException BuildException(Message response)
        {
            // A null reply is reported as the server ending the connection, rather than as a
            // missing error code.
            if (response == null)
            {
                return new EMSException("Connection has been terminated by the server");
            }

            // Only a message of type 11 is read as an error reply; any other type gives a generic
            // exception with no code.
            if (response.Type != 11)
            {
                return new EMSException("Invalid server response");
            }

            int errcode = -1;
            // This is a numeric error, which we'll assign
            // below.
            string description = "???";
            // This is a descriptive error message which will
            // typically be set based on the numeric error code.

            try
            {
                // If the err property cannot be read, the code stays -1; that matches none of the
                // statuses below, so the default branch reports code "-1".
                errcode = response.GetIntProperty("err");
            }
            catch (EMSException)
            {
                errcode = -1; // set error to a server error
            }

            try
            {
                description = response.GetStringProperty("desc");
            }
            catch (EMSException)
            {
                description = null; // make sure description is null
            }

            // The cast is unchecked, so any integer is allowed; codes that match none of the
            // tested statuses fall through to the generic EMSException.
            Status best_fit = (Status)errcode;
            // Best fit allows us to convert from the error number 
            // returned by the outcome of this request to the
            // matching exception type

            if (best_fit == Status.INVALID_DESTINATION)
            {
                // Each specific status substitutes its fixed text only when desc is null; an empty
                // desc is passed on as is, unlike in the default branch below.
                if (description == null)
                {
                    description = "Invalid destination.";
                }
                return new InvalidDestinationException(description, null);

            }

            if (best_fit == Status.SERVER_LIMIT)
            {
                if (description == null)
                {
                    description = "Server connection/hosts limit exceeded";
                }
                // SERVER_LIMIT, NO_MEMORY and the two limit-exceeded statuses all map to
                // ResourceAllocationException and differ only in their default text.
                return new ResourceAllocationException(description, null);

            }

            if (best_fit == Status.NO_MEMORY)
            {
                if (description == null)
                {
                    description = "Server is out of memory";
                }
                return new ResourceAllocationException(description, null);

            }

            if (best_fit == Status.QUEUE_LIMIT_EXCEEDED)
            {
                if (description == null)
                {
                    description = "Destination memory limit exceeded";
                }
                return new ResourceAllocationException(description, null);
            }
            if (best_fit == Status.MEM_LIMIT_EXCEEDED)
            {
                if (description == null)
                {
                    description = "Server memory limit exceeded";
                }
                return new ResourceAllocationException(description, null);

            }

            if (best_fit == Status.ILLEGAL_STATE)
            {
                if (description == null)
                {
                    description = "Illegal state.";
                }
                return new IllegalStateException(description, null);
            }

            if (best_fit == Status.INVALID_CLIENT_ID)
            {
                if (description == null)
                {
                    description = "Invalid or duplicate client id.";
                }
                return new InvalidClientIDException(description, null);
            }

            if (best_fit == Status.NOT_PERMITTED)
            {
                if (description == null)
                    description = "Not permitted.";
                return new SecurityException(description, null);
            }
            if (best_fit == Status.TRANSACTION_ROLLBACK)
            {
                if (description == null)
                {
                    description = "Transaction rolled back due to commit " +
                                       "failure or after the fault-tolerant switch";
                }
                return new TransactionRolledBackException(description, null);
            }
            // default exception and error description
            // if we don't have a description, set a default
            if (description == null || description.Length == 0)
            {
                description = "Operation failed";
            }

            // Only this default path keeps the numeric code, as a string such as "-1"; the typed
            // exceptions above are built without one.
            return new EMSException(description, errcode.ToString());

        } // end of BuildException

        /// <summary>
        /// Accepts only values that are named members of the enum, so an integer cast to
        /// FactoryLoadBalanceMetric with no matching member returns false; any exception from the
        /// check also returns false.
        /// </summary>
        internal static bool CheckLoadBalanceMetric(FactoryLoadBalanceMetric metric)
        {
            try
            {
                if (Enum.IsDefined(typeof(FactoryLoadBalanceMetric), metric))
                    return true;
            }
            catch (Exception) { }
            return false;
        }

        internal static bool CheckDeliveryMode(MessageDeliveryMode mode, object obj)
        {
            // Only the three listed modes are accepted; any other integer cast to
            // MessageDeliveryMode returns false.
            switch (mode)
            {
                case MessageDeliveryMode.Persistent:
                case MessageDeliveryMode.NonPersistent:
                case MessageDeliveryMode.ReliableDelivery:
                    return true;
                default: return false;
            }
        }

        internal static bool CheckAcknowledgeMode(SessionMode mode, object obj)
        {
            // The six listed session modes return true; any other value of SessionMode, named or
            // cast from an integer, returns false.
            switch (mode)
            {
                case SessionMode.DupsOkAcknowledge:
                case SessionMode.AutoAcknowledge:
                case SessionMode.ClientAcknowledge:
                case SessionMode.ExplicitClientAcknowledge:
                case SessionMode.ExplicitClientDupsOkAcknowledge:
                case SessionMode.NoAcknowledge:
                    return true;
                default: return false;
            }
        }

        internal static bool MulticastEventHandlerIsSet()
        {
            // Callers can test this before CallMulticastEventHandler, which invokes t without a
            // null check.
            return (t != null);
        }

        internal static void CallMulticastEventHandler(Connection connection, Session session, MessageConsumer consumer, String description, EMSException jmsex)
        {
            // Invoking t with no subscriber throws NullReferenceException. The connection is both
            // the sender and part of the event args.
            t(connection, new EMSMulticastExceptionEventArgs(connection, session, consumer, jmsex));
        } // end of CallMulticastEventHandler

        internal static void Print(String s)
        {
            // This writes to standard error, while the static constructor's property messages go
            // to standard output.
            Console.Error.WriteLine(s);
        }
    }

    // used to manage state
    internal class DPQList
    {
        // Pointers to start and end of the list
        private DPQMember head = null;
        /// <summary>
        /// head and tail are both null exactly when the list is empty; count tracks the number of
        /// linked members.
        /// </summary>
        private DPQMember tail = null;

        // Pointer to priority queue
        private DPQueue queue = null;

        // number of items in list
        private int count = 0;

        // priority of list
        private int priority = -1;

        /// <summary>
        /// The list starts empty; its priority and owning queue are fixed for the life of the list.
        /// </summary>
        public DPQList(DPQueue queue, int priority)
        {
            this.queue = queue;
            this.priority = priority;
        }

        public DPQueue _Queue
        {
            get { return queue; }
        }

        public int Priority
        {
            get { return priority; }
        }

        public int Size
        {
            get { return count; }
        }

        /// <summary>
        /// Appends in constant time and sets the member's List back-reference. The member must not
        /// be in any list when this is called, since Add overwrites its links without unlinking it
        /// first.
        /// </summary>
        public void Add(DPQMember member)
        {
            // we add at the end
            member.Next = null;
            member.List = this;

            // attach member to the tail
            if (tail != null)
            {
                member.Prev = tail;
                tail.Next = member;
            }
            else
            {
                // Adding to an empty list makes the member both head and tail, with no neighbours.
                head = member; member.Prev = null;
            }

            tail = member;
            count++;
        }

        // this method is used to reset this instance
        public void Clear()
        {
            // Each Remove advances head to the next member, so the loop ends when the list is
            // empty and count has dropped back to 0.
            while (head != null)
            {
                Remove(head);
            }
        }


        /// <summary>
        /// The member must be in this list, because its links are trusted without a check. Its own
        /// Prev and Next are left as they were; Add resets both when the member is reused.
        /// </summary>
        public void Remove(DPQMember member)
        {
            // detach member
            if (member.Prev == null)
            {
                head = member.Next;
            }
            else
            {
                member.Prev.Next = member.Next;
            }

            if (member.Next == null)
            {
                tail = member.Prev;
            }
            else
            {
                member.Next.Prev = member.Prev;
            }

            member.List = null;

            count--;
        }

        // used to move an item to the at end
        // to implement unconsumed lists
        public void MoveLast(DPQMember member)
        {
            // there must be more than one item in the list
            if (count > 1)
            {
                // remove first, then add
                Remove(member); Add(member);
            }

        }


        // this method returns the first item
        // in the list (the one to consume)
        public DPQMember Get()
        {
            // Returns the oldest member without removing it, or null when the list is empty.
            return head;
        }
    }
}
