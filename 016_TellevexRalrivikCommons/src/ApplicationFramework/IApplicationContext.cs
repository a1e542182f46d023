using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.ApplicationFramework
{
    /// <summary>
    /// describes a class that stores and accesses common application data
    /// </summary>
    public interface IApplicationContext
    {
        /// <summary>
        /// Gets or sets the initialization params of the current application.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> ApplicationInitParams { get; set; }
        
        /// <summary>
        /// Gets or sets the command line arguments.
        /// </summary>
        /// <value>The command line.</value>
        System.Collections.Generic.Dictionary<string, object> CommandLine { get; set; }
    }
}
