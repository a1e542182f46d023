/*
 * Maps a column-layout XML element onto a list of column ids and widths using
 * DataContractSerializer. If reading fails for any reason, Load falls back to a layout with only
 * the Symbol column.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [DataContract(Name="columnDefinitions", Namespace="")]
    public class ColumnDefinitions
    {
        private const string SymbolColumnID = "Symbol";
        public ColumnDefinitions()
        {
        }

        /// <summary>
        /// One serializer is shared by all Load calls, since it depends only on the type.
        /// </summary>
        static DataContractSerializer serializer = new DataContractSerializer(typeof(ColumnDefinitions));

        [DataMember(Name="columns")]
        public List<ColumnDefinition> Columns { get; set; }

        public static ColumnDefinitions Load(XElement xmlElem)
        {
            ColumnDefinitions result;
            try
            {
                using (var reader = xmlElem.CreateReader())
                {
                    result = (ColumnDefinitions)serializer.ReadObject(reader);
                }
            }
            catch
            {
                result = new ColumnDefinitions { Columns = new List<ColumnDefinition>() };
                result.Columns.Add(new ColumnDefinition() { ID = SymbolColumnID});
            }
            return result; 
        }
    }

    [DataContract(Name="column", Namespace="")]
    public class ColumnDefinition
    {
        [DataMember(Name="id")]
        public string ID { get; set; }

        /// <summary>
        /// When the width element is absent, the property keeps its default of 0.
        /// </summary>
        [DataMember(Name="width", IsRequired=false)]
        public double Width { get; set; }
    }
}
