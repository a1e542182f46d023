/*
 * Base for mock alert scenarios. Execute asks the scenario for input through
 * GetScenarioInformation; the default confirms at once. When the answer is true, Execute runs
 * Generate on a new thread and shows an error window if it throws. ProcessAlert loads a named XML
 * template from the application's resources, lets ModifyDocument change it, and sends the
 * resulting text through the imported MockAdapter.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    using System;
    using System.Windows;
    using System.Xml;
    using System.Xml.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

    public abstract class MockAlertScenario : IMockAlertScenario
    {
        /// <summary>
        /// Relative resource path; ProcessAlert appends the template file name to it.
        /// </summary>
        private const string XmlURL = "/Tellevex.ActiveTrader.Core;component/Mocks/Scenarios/Data/";
        /// <summary>
        /// The adapter that sends the alert.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        public IMockAlertAdapter MockAdapter { get; set; }

        /// <summary>
        /// Gets or sets the scenario name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Generates the scenario's alerts.
        /// </summary>
        public abstract void Generate();

        /// <summary>
        /// Executes the scenario.
        /// </summary>
        public void Execute()
        {
            this.GetScenarioInformation(ok =>
                {
                    if (ok)
                    {
                        // Generate runs on a separate thread, so Execute and the dialog callback
                        // return without waiting for the alert to be built and sent.
                        var thread = new System.Threading.Thread(() =>
                            {
                                try
                                {
                                    this.Generate();
                                }
                                catch (Exception)
                                {
                                    // The exception details are discarded and only a generic
                                    // message is shown, with the window created through
                                    // UISync.Send instead of on this worker thread.
                                    Tellevex.Kali.Common.Util.UISync.Send(() =>
                                        {
                                            var messageWindow = new ATMessageWindow(
                                                "ERROR",
                                                "Error processing alert",
                                                MessageButtonType.OK,
                                                MessageIconType.Error);
                                            messageWindow.ShowDialog();
                                        });
                                }
                            });
                        thread.Start();
                    }
                });
        }

        public virtual void GetScenarioInformation(Action<bool> onClosed)
        {
            // The default confirms synchronously, so Execute goes straight to generating without
            // asking for input.
            onClosed(true);
        }

        protected void ProcessAlert(string alertXmlFileName)
        {
            var url = new Uri(XmlURL + alertXmlFileName, UriKind.Relative);
            var xmlFileStream = Application.GetResourceStream(url);

            // DTDs are prohibited, and comments, processing instructions and whitespace are
            // dropped. CloseInput lets disposing the reader close the resource stream as well.
            var xmlSettings = new XmlReaderSettings()
                {
                    CheckCharacters = true,
                    CloseInput = true,
                    ConformanceLevel = ConformanceLevel.Document,
                    DtdProcessing = DtdProcessing.Prohibit,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true
                };

            XDocument xmlDoc;
            using (XmlReader reader = XmlReader.Create(xmlFileStream.Stream, xmlSettings))
            {
                xmlDoc = XDocument.Load(reader);
            }

            this.ModifyDocument(xmlDoc);

            // XDocument.ToString produces the XML text without its declaration, and that text is
            // what the adapter sends.
            this.MockAdapter.SendAlert(xmlDoc.ToString());
        }

        /// <summary>
        /// The default leaves the template unchanged, so a scenario that does not override this
        /// sends the resource as it is.
        /// </summary>
        protected virtual void ModifyDocument(XDocument xmlDoc)
        {
        }
    }
}
