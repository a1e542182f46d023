using System;

namespace Tellevex.Ralrivik.Commons.Services.Omniture
{
    /// <summary>
    /// Defines the common omniture tracking record contents.
    /// </summary>
    public class OmnitureRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OmnitureRecord" /> class.
        /// </summary>
        public OmnitureRecord()
        {
           // Defaults are applied so every string field starts as empty instead of null, which
           // keeps Equals and serialization free of null checks.
           Initialize(); 
        }

        /// <summary>
        /// Gets or sets the url of the s.pageURL.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the page of the s.pageName.
        /// </summary>
        public string Page { get; set; }

        /// <summary>
        /// Gets or sets the module of the s.pageName.
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// Gets or sets the description of the s.eVar61.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the channel of the s.eVar5.
        /// </summary>
        public string Channel { get; set; } 

        /// <summary>
        /// Gets or sets the SecSub of the s.eVar6.
        /// </summary>
        public string SecSub { get; set; }

        /// <summary>
        /// Gets or sets the Purp of the s.eVar9.
        /// </summary>
        public string Purp { get; set; }

        /// <summary>
        /// Gets or sets the Prod of the s.eVar12.
        /// </summary>
        public string Prod { get; set; }

        /// <summary>
        /// Gets or sets the Event to log.
        /// </summary>
        public OmnitureEventType Event { get; set; }

        /// <summary>
        /// Gets or sets the Bricklet.
        /// </summary>
        public string Bricklet { get; set; }

        /// <summary>
        /// Gets or sets the Version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the Vid.
        /// </summary>
        public string Vid { get; set; }

        /// <summary>
        /// Gets or sets the Log.
        /// </summary>
        public string Log { get; set; }

        /// <summary>
        /// Gets or sets the User Tag.
        /// </summary>
        public string UserTag { get; set; }

        /// <summary>
        /// Gets or sets the User Data.
        /// </summary>
        public string UserData { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Version, Log and Vid get fixed non-empty values, so two new records compare equal
            // until changed.
            Version = "VS01.01";
            Log = "1";
            Vid = "0.417306609180433";
            Page = string.Empty;
            Module = string.Empty;
            Description = string.Empty;
            Channel = string.Empty;
            SecSub = string.Empty;
            Purp = string.Empty;
            Prod = string.Empty;
            Page = string.Empty;
            Bricklet = string.Empty;
            UserTag = string.Empty;
            UserData = string.Empty;
            Url = string.Empty;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var objAsRecord = obj as OmnitureRecord;
            if (objAsRecord == null)
            {
                return false;
            }

            // The null and type check comes first, so a record of another type is never equal.
            if (ReferenceEquals(objAsRecord, this))
            {
                return true;
            }

            // Equals is overridden without GetHashCode, so equal records may hash differently in
            // hash-based collections.
            return objAsRecord.Channel == Channel
                && objAsRecord.Bricklet == Bricklet
                && objAsRecord.Description == Description
                && objAsRecord.Event == Event
                && objAsRecord.Log == Log
                && objAsRecord.Module == Module
                && objAsRecord.Page == Page
                && objAsRecord.Prod == Prod
                && objAsRecord.Purp == Purp
                && objAsRecord.SecSub == SecSub
                && objAsRecord.Url == Url
                && objAsRecord.UserData == UserData
                && objAsRecord.UserTag == UserTag
                && objAsRecord.Version == Version
                && objAsRecord.Vid == Vid;
        }
    }
}
