using System;
using System.ComponentModel.Composition;

namespace Tellevex.Ralrivik.Commons.Composition.Attributes
{
    /// <summary>
    /// Exports a model under its contract type, so a plain [Import] of that type finds it. The
    /// Name is carried as export metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ExportModelAttribute : ExportAttribute
    {
        public ExportModelAttribute(Type contractType)
            : base(contractType)
        {
        }

        /// <summary>
        /// Gets or sets the name of this implementation, e.g. "Default".
        /// </summary>
        public string Name { get; set; }
    }
}
