/*
 * Converts a watch list's PreferenceData to and from XML text with one shared XmlSerializer,
 * implementing IPreferenceDataSerializer. Both methods catch any exception from their work and log
 * it instead of rethrowing. This includes a preferences object that is not an
 * IWatchListPreferences.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Solvenor.Infrastructure.Preferences;
using Solvenor.Infrastructure.Logger;

namespace Preferences.Model
{
    public class WatchListPreferencesSerializer : IPreferenceDataSerializer
    {
        #region MemberVariables

        private static XmlSerializer watchListSerializer = new XmlSerializer(typeof(WatchListPreferencesData));
        private readonly ILogger logger;

        #endregion //MemberVariables

        #region Constructors

        public WatchListPreferencesSerializer(ILogger logger)
        {
            this.logger = logger;
        }

        #endregion

        #region Methods

        public string GetSerializedText(IPreferences prefData)
        {
            var outputText = new StringBuilder();
            try
            {
                var pref = (IWatchListPreferences)prefData;
                using (var output = new StringWriter(outputText))
                {
                    // The output has no XML declaration and no indentation, so the whole document
                    // comes back as one line of markup.
                    XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings
                    {
                        //defaults
                        CheckCharacters = true,
                        CloseOutput = true,
                        ConformanceLevel = ConformanceLevel.Document,
                        Indent = false,

                        //overrides
                        OmitXmlDeclaration = true,
                    });
                    // CloseOutput is true, so disposing the writer also closes the StringWriter;
                    // outputText keeps its contents, which are read after both are disposed.
                    using (writer)
                    {
                        watchListSerializer.Serialize(writer, pref.PreferenceData);
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Error(MethodInfo.GetCurrentMethod(), "Exception while persisting watch list preference data.");
                logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }
            // On failure this returns whatever was written before the failure, which is empty when
            // the cast fails.
            return outputText.ToString();
        }

        public void UpdateFromSerializedText(IPreferences prefData, string serializedText)
        {
            try
            {
                var pref = (IWatchListPreferences)prefData;
                // Null or empty text leaves the existing PreferenceData untouched.
                if (!string.IsNullOrEmpty(serializedText))
                {
                    using (var sr = new StringReader(serializedText))
                    {
                        using (var reader = System.Xml.XmlReader.Create(sr))
                        {
                            // Assigned only after Deserialize returns, so malformed text leaves
                            // the previous data in place.
                            pref.PreferenceData = (WatchListPreferencesData)watchListSerializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(MethodInfo.GetCurrentMethod(), "Exception while updating watch list preference data.");
                // XmlSerializer wraps parse errors in an InvalidOperationException, so walking
                // InnerException also logs the underlying cause, outermost first.
                for (Exception exc = ex; exc != null; exc = exc.InnerException)
                {
                    logger.Error(MethodInfo.GetCurrentMethod(), exc);
                }
            }
        }

        #endregion //Methods
    }
}
