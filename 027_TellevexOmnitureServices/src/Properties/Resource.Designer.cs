namespace Tellevex.Omniture.Properties {
    // Strongly typed access to Resource.resx (the beacon server and its query template), in the
    // form the StronglyTypedResourceBuilder writes.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tellevex.Omniture.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to http://127.0.0.1/.
        /// </summary>
        internal static string DefaultServer {
            get {
                return ResourceManager.GetString("DefaultServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ?log={0}&amp;version={1}&amp;page={2}&amp;module={3}&amp;description={4}&amp;event={5}&amp;bricklet={6}&amp;channel={7}&amp;vid={8}.
        /// </summary>
        internal static string OmnitureTemplate {
            get {
                return ResourceManager.GetString("OmnitureTemplate", resourceCulture);
            }
        }
    }
}
