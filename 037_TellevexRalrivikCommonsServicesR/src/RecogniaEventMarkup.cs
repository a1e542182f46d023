/*
 * Reads an event's markup element into three lists, one each for lines, ranges and regions.
 * ReadXml finds every descendant list element and uses its type attribute (line, range or region)
 * to pick a cached serializer that turns that list into typed objects. The lists start empty, so
 * markup without a section still yields an empty list rather than null. If a list fails to
 * deserialize, the error is swallowed and the list keeps its earlier value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaEventMarkup : IXmlSerializable
    {
        /// <summary>
        /// Built once and shared, because XmlSerializer instances created with an XmlRootAttribute
        /// are not cached by the framework; the root is "list" to match the markup's list elements.
        /// </summary>
        static XmlSerializer LineSerializer = new XmlSerializer(typeof(List<RecogniaEventMarkupLine>), new XmlRootAttribute("list"));
        static XmlSerializer RangeSerializer = new XmlSerializer(typeof(List<RecogniaEventMarkupRange>), new XmlRootAttribute("list"));
        static XmlSerializer RegionSerializer = new XmlSerializer(typeof(List<RecogniaEventMarkupRegion>), new XmlRootAttribute("list"));

        /// <summary>
        /// Initializes the lists so consumers never see null, even when the XML has no matching
        /// section.
        /// </summary>
        public RecogniaEventMarkup()
        {
            Lines = new List<RecogniaEventMarkupLine>();
            Ranges = new List<RecogniaEventMarkupRange>();
            Regions = new List<RecogniaEventMarkupRegion>();
        }

        /// <summary>
        /// Ignored by the serializer and filled by ReadXml, which replaces the whole list rather
        /// than adding to it.
        /// </summary>
        [XmlIgnore]
        public List<RecogniaEventMarkupLine> Lines { get; private set; }

        [XmlIgnore]
        public List<RecogniaEventMarkupRange> Ranges { get; private set; }

        [XmlIgnore]
        public List<RecogniaEventMarkupRegion> Regions { get; private set; }

        #region IXmlSerializable

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadOuterXml consumes the element together with its end tag, which leaves the outer
            // reader on the next sibling as the enclosing serializer expects.
            string outerXml = reader.ReadOuterXml();

            StringReader stringReader = new StringReader(outerXml);
            XDocument doc = XDocument.Load(stringReader);

            // Descendants matches list elements at any depth, and a later list of the same type
            // replaces an earlier one.
            List<XElement> decendants = doc.Descendants("list").ToList();
            decendants.ForEach((node) =>
            {
                XAttribute typeAttribute = node.Attribute("type");

                // Lists with no type attribute or no child elements are skipped, so those sections
                // keep their previous, initially empty, lists.
                if (typeAttribute != null && node.Elements().Count() > 0)
                {
                    if (typeAttribute.Value == "line")
                    {
                        try
                        {
                            // CreateReader starts on the list element, which matches the
                            // serializer's "list" root; child elements are mapped by their XmlType
                            // name, here line.
                            Lines = (List<RecogniaEventMarkupLine>)LineSerializer.Deserialize(node.CreateReader());
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (typeAttribute.Value == "range")
                    {
                        try
                        {
                            // Ranges use the same approach as lines; a failure here leaves the
                            // earlier Ranges list in place.
                            Ranges = (List<RecogniaEventMarkupRange>)RangeSerializer.Deserialize(node.CreateReader());
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (typeAttribute.Value == "region")
                    {
                        try
                        {
                            Regions = (List<RecogniaEventMarkupRegion>)RegionSerializer.Deserialize(node.CreateReader());
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }

        public void WriteXml(XmlWriter writer)
        {
        }

        #endregion
    }

    /// <summary>
    /// LineType is parsed from its XmlEnum codes, so an unknown type value makes the whole line
    /// list fail to deserialize and be skipped.
    /// </summary>
    [XmlType("line")]
    public class RecogniaEventMarkupLine
    {
        /// <summary>
        /// price, volume, macd, rsi, momentum
        /// </summary>
        [XmlAttribute("chart")]
        public string Chart { get; set; }

        /// <summary>
        /// pattern, trend, boundary
        /// </summary>
        [XmlAttribute("type")]
        public RecogniaEventMarkupLineType LineType { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("start")]
        public RecogniaEventMarkupPoint Start { get; set; }

        [XmlElement("end")]
        public RecogniaEventMarkupPoint End { get; set; }
    }

    /// <summary>
    /// A point carries one value beside its date: a price, a volume or a number. The fields are
    /// nullable so that absent elements stay null. The parameterless constructor is the one
    /// XmlSerializer uses.
    /// </summary>
    public class RecogniaEventMarkupPoint
    {
        public RecogniaEventMarkupPoint(DateTime date, double price)
        {
            Date = date;
            Price = price;
        }

        public RecogniaEventMarkupPoint(DateTime date, uint volume)
        {
            Date = date;
            Volume = volume;
        }
        public RecogniaEventMarkupPoint(DateTime date, int number)
        {
            Date = date;
            Number = number;
        }    
        public RecogniaEventMarkupPoint() { }

        [XmlElement("date")]
        public DateTime Date { get; set; }

        [XmlElement("price")]
        public double? Price { get; set; }

        [XmlElement("volume")]
        public uint? Volume { get; set; }

        [XmlElement("number")]
        public int? Number { get; set; }
    }

    [XmlType("range")]
    public class RecogniaEventMarkupRange
    {
        [XmlAttribute("type")]
        public RecogniaEventMarkupRangeType RangeType { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("start")]
        public RecogniaEventMarkupPoint Start { get; set; }

        [XmlElement("end")]
        public RecogniaEventMarkupPoint End { get; set; }
    }

    /// <summary>
    /// Keeps chart, padding and type as raw strings, so no value check happens while reading.
    /// </summary>
    [XmlType("region")]
    public class RecogniaEventMarkupRegion
    {
        [XmlAttribute("chart")]
        public string Chart { get; set; }

        [XmlAttribute("padding")]
        public string Padding { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("start")]
        public RecogniaEventMarkupPoint Start { get; set; }

        [XmlElement("end")]
        public RecogniaEventMarkupPoint End { get; set; }
    }
}
