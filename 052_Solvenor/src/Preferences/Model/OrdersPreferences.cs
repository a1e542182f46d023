/*
 * Keeps the orders list view settings in an OrdersPreferencesData object and pairs them with a
 * serializer that turns that object into XML text and back. The preferences class has no data
 * contract. The serializer writes only PreferenceData, not Name or Version, and reading replaces
 * PreferenceData with the parsed object. Both serializer methods catch and log every exception
 * instead of throwing. A failed write returns whatever text was built, and a failed read leaves
 * the existing data in place.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Solvenor.Commons.Enums;
using System.Xml.Serialization;
using System.Xml;
using Solvenor.Infrastructure.Preferences;
using Solvenor.Infrastructure.Logger;

namespace Preferences.Model
{
    public class OrdersPreferences : Preferences, IOrdersPreferences
    {
        public OrdersPreferences(ILogger logger)
        {
            this.logger = logger;
            this.Name = "ORDERS";
            this.Version = 1.0; //default preferences version
            // The new data object starts with ShowVerifiedCanceledOrders true, LockedColumnCount
            // 1, and empty column and sort lists.
            LoadDefaultPreferenceData();
            this.IsDirty = false;
        }

        private void LoadDefaultPreferenceData()
        {
            this.prefData = new Solvenor.Infrastructure.Preferences.OrdersPreferencesData();
        }

        private Solvenor.Infrastructure.Preferences.OrdersPreferencesData prefData;
        public Solvenor.Infrastructure.Preferences.OrdersPreferencesData PreferenceData
        {
            get
            {
                return prefData;
            }
            // Replaces the whole data object; the reference is stored as given and IsDirty is
            // unchanged.
            set
            {
                this.prefData = value;
            }
        }



        public void SetIsDirty()
        {
            this.IsDirty = true;
        }

        private readonly ILogger logger;

        private static PropertyChangedEventArgs PreferenceDataChangedEventArgs = new PropertyChangedEventArgs("PreferenceData");
    }

    public class OrdersPreferencesSerializer : IPreferenceDataSerializer
    {
        private readonly ILogger logger;

        public OrdersPreferencesSerializer(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// One static XmlSerializer is shared by all serializer instances, so the type's
        /// serialization setup is built only once.
        /// </summary>
        static XmlSerializer ordersSerializer = new XmlSerializer(typeof(OrdersPreferencesData));

        public string GetSerializedText(IPreferences prefData)
        {
            StringBuilder data = new StringBuilder();

            try
            {
                // A preferences object that is not IOrdersPreferences makes this cast throw. The
                // exception is caught below and an empty string is returned.
                IOrdersPreferences ordersPrefData = (IOrdersPreferences)prefData;
                using (StringWriter sw = new StringWriter(data))
                {
                    // Writes a single XML document with no declaration and no indentation.
                    // CheckCharacters makes characters not allowed in XML fail the write instead
                    // of producing text that cannot be read back.
                    using (XmlWriter wr = XmlWriter.Create(sw, new XmlWriterSettings() { CheckCharacters = true, CloseOutput = true, ConformanceLevel = ConformanceLevel.Document, Indent = false, OmitXmlDeclaration = true }))
                    {
                        ordersSerializer.Serialize(wr, ordersPrefData.PreferenceData);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Exception while persisting orders preference data.");
                logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }

            // Read only after both writers are disposed, so all buffered output has been flushed
            // into the builder.
            return data.ToString();
        }

        public void UpdateFromSerializedText(IPreferences prefData, string serializedText)
        {
            try
            {
                IOrdersPreferences ordersPrefData = (IOrdersPreferences)prefData;

                // Null, empty or whitespace-only text leaves the current data, such as the
                // constructor default, untouched.
                if (!string.IsNullOrWhiteSpace(serializedText))
                {
                    using (StringReader rdr = new StringReader(serializedText))
                    {
                        using (XmlReader xr = XmlReader.Create(rdr))
                        {
                            // Replaces the whole data object. XML whose root is not
                            // ordersPreferences makes Deserialize throw, and the previous data
                            // stays.
                            ordersPrefData.PreferenceData = (OrdersPreferencesData)ordersSerializer.Deserialize(xr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Exception while updating orders preference data.");
                
                // XmlSerializer wraps parse errors in an InvalidOperationException with the detail
                // in InnerException, so each exception in the chain is logged in turn.
                for (Exception ie = ex; ie != null; ie = ie.InnerException)
                    logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ie);
            }
        }
    }
}
