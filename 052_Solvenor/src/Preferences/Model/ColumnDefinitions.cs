/*
 * Maps a column layout stored as XML, such as <columnDefinitions lockedCount="2"><columns><column
 * id="Symbol" width="80"/></columns></columnDefinitions>, onto objects through one shared
 * XmlSerializer. Load reads a whole document, and the watch-list preferences turn each column into
 * a column preference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Solvenor.Infrastructure.Logger;

namespace Preferences.Model
{
    [XmlRoot("columnDefinitions")]
    public class ColumnDefinitions
    {
        #region Constructors

        public ColumnDefinitions()
        {
            // Columns has no setter, so XmlSerializer adds each <column> element to this existing
            // list during Load.
            columns = new List<ColumnDefinition>();
            // Stays 1 when the lockedCount attribute is absent from the XML.
            LockedColumnCount = 1;
        }

        #endregion //Constructors

        #region Methods

        public static ColumnDefinitions Load(XmlReader xmlReader)
        {
            return (ColumnDefinitions)columnSerializer.Deserialize(xmlReader);
        }

        #endregion //Methods

        #region Internal Data

        List<ColumnDefinition> columns;
        private static XmlSerializer columnSerializer = new XmlSerializer(typeof(ColumnDefinitions));

        #endregion //Internal Data

        #region Properties

        [XmlArray("columns"), XmlArrayItem("column")]
        public List<ColumnDefinition> Columns
        {
            get { return columns; }
        }

        [XmlAttribute("lockedCount")]
        public int LockedColumnCount { get; set; }

        #endregion //Properties
    }

    public class ColumnDefinition
    {
        #region Properties

        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("width")]
        public double Width { get; set; }

        #endregion //Properties
    }
}
