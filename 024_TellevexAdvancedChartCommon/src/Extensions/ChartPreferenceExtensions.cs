/*
 * Converts chart preferences to and from XML strings and reads tab names or saved view names out
 * of serialized text. Two static XmlSerializers are used, one for a single ChartPreference and one
 * for a list of them. Both are built with the ColorExtensions overrides, so the Sc channel
 * properties of Color are skipped. The methods that parse text return null or an empty list for
 * empty input or any deserialization exception, rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Extensions;

namespace Tellevex.AdvancedChart.Common.Extensions
{
    public static class ChartPreferenceExtensions
    {
        /// <summary>
        /// The serializers are built once, when the type is initialized. Keeping them static avoids
        /// creating a new serializer on every call, which is costly for the constructor that takes
        /// overrides.
        /// </summary>
        static readonly XmlSerializer _chartPreferenceSerializer = new XmlSerializer(typeof(ChartPreference), ColorExtensions.CreateSerializationOverrides());
        static readonly XmlSerializer _chartViewsSerializer = new XmlSerializer(typeof(List<ChartPreference>), ColorExtensions.CreateSerializationOverrides());

        public static string Serialize(this ChartPreference preference)
        {
            using (TextWriter textWriter = new StringWriter())
            {
                // Turning off indentation and newline handling produces the XML as a single line
                // of text.
                _chartPreferenceSerializer.Serialize(
                    XmlWriter.Create(textWriter, new XmlWriterSettings { NewLineHandling = NewLineHandling.None, Indent = false }),
                    preference);
                return textWriter.ToString();
            }
        }

        public static ChartPreference Deserialize(this string preference)
        {
            // Null or empty text returns null before any parsing is attempted.
            if (string.IsNullOrEmpty(preference))
            {
                return null;
            }

            using (StringReader textReader = new StringReader(preference))
            {
                try
                {                    
                    // The as cast gives null when the root element is another type. Malformed XML
                    // throws, and the catch below turns that into null.
                    return _chartPreferenceSerializer.Deserialize(textReader) as ChartPreference;                    
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static List<string> GetTabNames(this ChartPreference preference)
        {
            if (preference == null || preference.Preferences == null)
            {
                return new List<string>();
            }

            // One name is returned per tab in list order. Null names are kept in the list.
            return preference.Preferences.Select(tab => tab.Name).ToList();
        }

        public static List<string> GetTabNames(this string preference)
        {
            if (string.IsNullOrEmpty(preference))
            {
                return new List<string>();
            }

            // Deserialize already returns null on bad input, so only a null check is needed here.
            var chartPreference = preference.Deserialize();

            if (chartPreference != null)
            {
                return chartPreference.GetTabNames();
            }

            return new List<string>();
        }

        public static List<string> GetSavedChartNames(this string chartViewsPreference)
        {
            if (string.IsNullOrEmpty(chartViewsPreference))
            {
                return new List<string>();
            }

            using (StringReader textReader = new StringReader(chartViewsPreference))
            {
                try
                {
                    // A null result makes Select throw. That exception, like any parse error, ends
                    // in the catch, which returns an empty list.
                    var charts = _chartViewsSerializer.Deserialize(XmlReader.Create(textReader, new XmlReaderSettings())) as List<ChartPreference>;
                    return charts.Select(preference => preference.ViewName).ToList();
                }
                catch (Exception)
                {
                    return new List<string>();
                }
            }
        }
    }
}
