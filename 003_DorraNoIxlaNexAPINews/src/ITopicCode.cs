using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Information on the subject code
    /// </summary>
    public interface ITopicCode
    {
        /// <summary>
        /// identifier of the subject code
        /// </summary>
        string Code { get; }

        /// <summary>
        /// description of the code
        /// </summary>
        string Description { get; }

        /// <summary>
        /// HasChildren is true if the subject codes has children
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        /// retrieval of all children
        /// </summary>
        List<ITopicCode> Children { get; }

        /// <summary>
        /// create a deep copy
        /// </summary>
        ITopicCode Clone();

        // user-define data (not used by the lib) 
        object Tag { get; set;}
    }
}
