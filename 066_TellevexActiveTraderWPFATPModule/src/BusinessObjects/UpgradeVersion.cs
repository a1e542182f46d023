/*
 * Holds one version entry as three string parts plus a URL or an action, and compares two entries
 * part by part. Setting a non-empty Url marks the entry Current and setting a non-empty Action
 * marks it Upgrade, so whichever was set last decides Type; ToString joins the parts as
 * Major.Minor.Snap.
 */
using System;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.BusinessObjects
{
    public class UpgradeVersion
    {
        private string _urlField;
        private string _actionField;
        /// <summary>
        /// Keeps the enum's default value until Url or Action receives a non-empty string.
        /// </summary>
        private VersionType _typeField;

        public string Major
        {
            get;
            set;
        }

        public string Minor
        {
            get;
            set;
        }

        public string Snap
        {
            get;
            set;
        }

        public string Url
        {
            get
            {
                return _urlField;
            }
            set
            {
                // Null or empty input is ignored, so both the stored URL and Type stay as they
                // were.
                if (!string.IsNullOrEmpty(value))
                {
                    _urlField = value;
                    _typeField = VersionType.Current;
                }
            }
        }

        public string Action
        {
            get
            {
                return _actionField;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _actionField = value;
                    _typeField = VersionType.Upgrade;
                }
            }
        }

        public VersionType Type
        {
            get { return _typeField; }
        }

        /// <summary>
        /// Returns true when this entry is at or above compareToVersion, deciding at the first part
        /// that differs; gmajor holds this entry's part and gminor the other's. A '*' in the other
        /// entry's Minor or Snap yields false, and any other part that fails to parse yields true.
        /// Example: 2.3.5 against 2.3.4 reaches Snap and returns true, 2.1.9 against 2.3.0 stops at
        /// Minor with 3 &lt; 1 false, and 2.3.0 against 2.3.* returns false.
        /// </summary>
        public bool EqualOrGreater(UpgradeVersion compareToVersion)
        {
            Int32 gmajor, gminor, gsnap;

            if (!(Int32.TryParse(Major, out gmajor) && Int32.TryParse(compareToVersion.Major, out gminor)))
            {
                return true;
            }
            if (gminor != gmajor)
            {
                return gminor < gmajor;
            }

            if (!Int32.TryParse(Minor, out gmajor))
            {
                return true;
            }
            if (compareToVersion.Minor == "*")
            {
                return false;
            }
            if (!Int32.TryParse(compareToVersion.Minor, out gminor))
            {
                return true;
            }

            if (gminor != gmajor)
            {
                return gminor < gmajor;
            }

            if (!Int32.TryParse(Snap, out gmajor))
            {
                return true;
            }
            if (compareToVersion.Snap == "*")
            {
                return false;
            }
            if (!Int32.TryParse(compareToVersion.Snap, out gminor))
            {
                return true;
            }
            return gminor == gmajor || gminor < gmajor;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Snap);
        }
    }
}
