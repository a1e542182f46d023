/*
 * Builds XmlAttributeOverrides that mark the ScA, ScR, ScG and ScB properties of Color as ignored.
 * XmlSerializer then writes and reads colors only through the remaining public properties.
 */
using System.Windows.Media;
using System.Xml.Serialization;

namespace Tellevex.AdvancedChart.Extensions
{
    public static class ColorExtensions
    {
        public static XmlAttributeOverrides CreateSerializationOverrides()
        {
            var overrides = new XmlAttributeOverrides();
            // One XmlAttributes instance is shared by all four override entries.
            var attributes = new XmlAttributes() { XmlIgnore = true };
            overrides.Add(typeof(Color), "ScA", attributes);
            overrides.Add(typeof(Color), "ScR", attributes);
            overrides.Add(typeof(Color), "ScG", attributes);
            overrides.Add(typeof(Color), "ScB", attributes);

            return overrides;
        }
    }
}
