using System.Collections.Generic;

namespace Tellevex.Kali.CommonUI.Services 
{
    /// <summary>
    /// Turns the layout list into a file and back. Failure is reported through the return value
    /// rather than by throwing.
    /// </summary>
    public interface ILayoutStorage
    {
        /// <summary>
        /// Loads the layouts from file based on location
        /// </summary>
        /// <param name="location">The file location</param>
        /// <param name="layouts">The loaded set of layout properties</param>
        /// <returns>Success of deserialization</returns>
        bool LoadLayouts(string location, out List<LayoutProperties> layouts);

        /// <summary>
        /// Saves the layouts to a file.
        /// </summary>
        /// <param name="location">The file location</param>
        /// <param name="layouts">The set of layout properties</param>
        /// <returns>Success of serialization</returns>
        bool SaveLayouts(string location, List<LayoutProperties> layouts);
    }
    

}
