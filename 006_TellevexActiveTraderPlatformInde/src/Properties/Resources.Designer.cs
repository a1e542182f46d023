namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Alerts.Properties
{
    using System.IO;

    /// <summary>
    /// The alert sounds (Properties/Resources.resx) PopupService and AlertSettingsViewModel play.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Tellevex.ActiveTrader.WPF.ATP.Modules.Alerts.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static UnmanagedMemoryStream Buzzer
        {
            get { return ResourceManager.GetStream("Buzzer", resourceCulture); }
        }

        internal static UnmanagedMemoryStream Chimes
        {
            get { return ResourceManager.GetStream("Chimes", resourceCulture); }
        }

        internal static UnmanagedMemoryStream Ding
        {
            get { return ResourceManager.GetStream("Ding", resourceCulture); }
        }

        internal static UnmanagedMemoryStream Gong
        {
            get { return ResourceManager.GetStream("Gong", resourceCulture); }
        }

        internal static UnmanagedMemoryStream Whistle
        {
            get { return ResourceManager.GetStream("Whistle", resourceCulture); }
        }
    }
}
