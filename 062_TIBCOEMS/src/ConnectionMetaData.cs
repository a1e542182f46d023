using System;
using System.Collections;

using TIBCO.EMS;

namespace TIBCO.EMS
{
    /// <summary>
    /// Provides connection meta data.
    /// </summary>
    /// 
    public class ConnectionMetaData
    {
        /// <summary>
        /// Fixed list of JMSX property names, built once for all instances.
        /// </summary>
        static private ArrayList _tibjmsProps;

        static ConnectionMetaData()
        {
            _tibjmsProps = null;
            _tibjmsProps = new ArrayList();
            _tibjmsProps.Add("JMSXGroupID");
            _tibjmsProps.Add("JMSXGroupSeq");
        }


        /// <summary>
        /// Parent object.
        /// </summary>
        Connection _conn = null;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal ConnectionMetaData(Connection conn)
        {
            _conn = conn;
        }


        /// <summary>
        /// Gets the client version.
        /// </summary>
        public string Version
        {
            get
            {
                return "1.0";
            }
        }


        /// <summary>
        /// Gets the client major version.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return 1;
            }
        }


        /// <summary>
        /// Gets the client minor version.
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// Gets the TIBCO EMS provider name.
        /// </summary>
        public string ProviderName
        {
            get
            {
                return "TIBCO Software Inc.";
            }
        }


        /// <summary>
        /// Gets the TIBCO EMS provider version.
        /// </summary>
        public string ProviderVersion
        {
            get
            {
                string version;
                // Server part comes from the connection, client part from the library constants.
                version = "Server=[" + _conn.ServerVersion +
                    "] Client=[" +
                    Tibemsx.ProviderMajorVersion + "." +
                    Tibemsx.ProviderMinorVersion + "." +
                    Tibemsx.ProviderUpdateVersion + "]";
                return version;
            }
        }


        /// <summary>
        /// Gets the TIBCO EMS provider major version.
        /// </summary>
        public int ProviderMajorVersion
        {
            get
            {
                // A major version of 0 or less is taken as no server version known, and the client
                // library's version is used.
                if (_conn.ServerVersionMajor > 0)
                {
                    return _conn.ServerVersionMajor;
                }
                else
                {
                    return Tibemsx.ProviderMajorVersion;
                }
            }
        }


        /// <summary>
        /// Gets the TIBCO EMS provider minor version.
        /// </summary>
        public int ProviderMinorVersion
        {
            get
            {
                // Tests the major version, not the minor, so both properties pick the same source.
                if (_conn.ServerVersionMajor > 0)
                {
                    return _conn.ServerVersionMinor;
                }
                else
                {
                    return Tibemsx.ProviderMinorVersion;
                }
            }
        }


        /// <summary>
        /// Gets the TIBCO EMS defined JMSX properties.
        /// </summary>
        public IEnumerator JMSXPropertyNames
        {
            get
            {
                // Each call returns a fresh enumerator over the shared list.
                return _tibjmsProps.GetEnumerator();
            }
        }
    }
}
