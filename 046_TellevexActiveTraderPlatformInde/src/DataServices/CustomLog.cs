namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Reflection;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.Kali.Common.Util;

    /// <summary>
    /// The custom log.
    /// </summary>
    public class CustomLog
    {
        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        /// <value>
        /// The mask.
        /// </value>
        public TraceMasks Mask { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the method information.
        /// </summary>
        /// <value>
        /// The method information.
        /// </value>
        public MethodBase MethodInfo { get; set; }

        /// <summary>
        /// Gets or sets the configuration logger.
        /// </summary>
        /// <value>
        /// The configuration logger.
        /// </value>
        [Import]
        public IConfigLog ConfigLogger { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLog"/> class.
        /// </summary>
        /// <param name="mask">The mask.</param>
        public CustomLog(TraceMasks mask)
        {
            // The mask is set before imports are satisfied, so it is in place even if composition
            // throws for a missing IConfigLog export.
            this.Mask = mask;
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
                        // Returns an empty string when no IConfigLog was composed or the mask is
                        // None, so callers can test the result for emptiness before writing.
                        if (null != this.ConfigLogger && TraceMasks.None != this.Mask)
            {
                // Every bit of a combined mask must be enabled in configuration; one missing bit
                // suppresses the line.
                if ((ConfigLogger.Masks & Mask) == Mask && !string.IsNullOrWhiteSpace(this.Message))
                {
                    // Without a method the line is "Mask : text"; with one it is "Mask :
                    // Type.Method() - text".
                    if (this.MethodInfo == null)
                    {
                        this.Message = string.Format(
                            "{0} : {1}",
                            Enum.GetName(typeof(TraceMasks), this.Mask),
                            this.Message);
                    }
                    else
                    {
                        // Message is overwritten with the formatted text, so each further ToString
                        // call adds the prefix again.
                        this.Message = string.Format(
                            "{0} : {1}{2}() - {3}",
                            Enum.GetName(typeof(TraceMasks), this.Mask),
                            null != this.MethodInfo.DeclaringType ? this.MethodInfo.DeclaringType.Name + "." : "",
                            this.MethodInfo.Name,
                            this.Message);
                    }

                    return this.Message;
                }
            }

            return string.Empty;
        }
    }
}
