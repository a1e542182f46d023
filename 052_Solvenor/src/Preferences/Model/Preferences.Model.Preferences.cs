/*
 * Base class for every preference section, holding Name, Version, IsDefault, IsDirty, RawData and
 * a shared lock object. Only Name and Version are data members, so IsDefault, IsDirty and RawData
 * are not carried through DataContractSerializer. PadLock returns one static object shared by all
 * instances of all subclasses.
 */
using System;
using System.Runtime.Serialization;
using Solvenor.Infrastructure.BusinessObject;
using Solvenor.Infrastructure.Preferences;

namespace Preferences.Model
{
    [DataContract]
    public class Preferences : IPreferences
    {
        /// <summary>
        /// Created once in the static constructor and never replaced.
        /// </summary>
        private static object padLock;
        static Preferences()
        {
            padLock = new object();
        }
        public Preferences()
        {
            // A new instance counts as default until a reader sets IsDefault otherwise.
            _Default = true;
            _Version = 1.0;//default preferences version
        }

        private string _Name;
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        private double _Version;
        [DataMember]
        public double Version
        {
            get
            {
                return _Version;
            }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                }
            }
        }

        private string _RawData;
        public string RawData
        {
            get
            {
                return _RawData;
            }
            set
            {
                if (_RawData != value)
                {
                    _RawData = value;
                }
            }
        }

        private bool _Default;
        public bool IsDefault
        {
            get
            {
                return _Default;
            }
            set
            {
                if (_Default != value)
                {
                    _Default = value;
                }
            }
        }

        private bool _IsDirty;
        /// <summary>
        /// Virtual so subclasses can override it; the base setter writes only when the value
        /// changes.
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _IsDirty;
            }
            set
            {
                if (value != this._IsDirty)
                {
                    _IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Locking on this serializes work across every preference section at once, not only one
        /// instance.
        /// </summary>
        public object PadLock
        {
            get
            {
                return padLock;
            }
        }
    }
}
