namespace Dratefen.ActiveTrader.WPF.ATP.Modules.Misc.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of the send-log-files dialog, read from Resources.resx (embedded under the
    /// name Dratefen.ActiveTrader.WPF.ATP.Modules.Misc.Properties.Resources).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Dratefen.ActiveTrader.WPF.ATP.Modules.Misc.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Application_Title { get { return ResourceManager.GetString("Application_Title", Culture); } }

        internal static string Empty_AuthCode { get { return ResourceManager.GetString("Empty_AuthCode", Culture); } }

        internal static string InValid_AuthCode { get { return ResourceManager.GetString("InValid_AuthCode", Culture); } }

        internal static string Success_Message { get { return ResourceManager.GetString("Success_Message", Culture); } }

        internal static string Failure_Message { get { return ResourceManager.GetString("Failure_Message", Culture); } }
    }
}
