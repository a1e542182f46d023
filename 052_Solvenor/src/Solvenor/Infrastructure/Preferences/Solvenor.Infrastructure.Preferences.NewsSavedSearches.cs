using System;
using System.Runtime.Serialization;
using Solvenor.Infrastructure.BusinessObject;

namespace Solvenor.Infrastructure.Preferences
{
    /// <summary>
    /// Class for holding users saved news search items
    /// </summary>
    [DataContract]
    [KnownType(typeof(ProfileRequest))]
    public class NewsSavedSearches
    {
        /// <summary>
        /// Constructor for NewsSavedSearches
        /// </summary>
        /// <param name="searchName">Name of the search to make it saved</param>
        /// <param name="profileRequest">Profile request given by the search</param>
        public NewsSavedSearches(string searchName, ProfileRequest profileRequest)
        {
            this.Name = searchName;
            this.Profile = profileRequest;
        }

        private string _searchName;

        /// <summary>
        /// Getter and setter for user saved search name
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return _searchName;
            }
            set
            {
                _searchName = value;
            }
        }

        private ProfileRequest _profileRequest;
        /// <summary>
        /// Getter and setter for profile request given by search
        /// </summary>
        [DataMember]
        public ProfileRequest Profile
        {
            get
            {
                return this._profileRequest;
            }
            set
            {
                _profileRequest = value;
            }
        }

        /// <summary>
        /// Overriding the value of Equals to compare the saved search names
        /// </summary>
        /// <param name="obj">Object to be compared with</param>
        /// <returns>Returns whether object or not</returns>
        public override bool Equals(object obj)
        {
            // Two saved searches are equal when their names match, whatever their profiles.
            if (obj is NewsSavedSearches)
            {
                NewsSavedSearches otherSearch = obj as NewsSavedSearches;
                // A null Name here throws NullReferenceException.
                return Name.Equals(otherSearch.Name);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Overriding the getting hashcode implementation for NewsSavedSearches class
        /// </summary>
        /// <returns>Returns the hash code of NewsSavedSearches object</returns>
        public override int GetHashCode() 
        { 
             // Hash uses the name to agree with Equals; a null Name throws, and changing Name
             // after adding to a hashed set loses the item.
             return Name.GetHashCode(); 
        }


    }
}
