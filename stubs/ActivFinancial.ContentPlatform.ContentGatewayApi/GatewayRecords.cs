// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the records the stand-in gateway serves, read from the records file that a tester writes (see
// ContentGatewayClient). The file is CSV, one field of one record a line:
//
//     symbol,field,value[,type]
//
// symbol is the record key as the program asks for it ("IBM", "VOD.L"); a record reached from
// symbol S through relationship R is written "S@R" ("IBM@8000"), and one of several records so
// reached is written "S@R/KEY", KEY being its own key ("IBM@139/IBM/270115C00150000.O", an option
// of IBM's chain), by which it is asked for too (an option also as "-IBM270115C150"); a record
// written exactly as asked comes first. field is the numeric field id; the word "table" instead
// sets the record's table number. type is one of rational, trational, trational:up, trational:down, uint, string,
// text, binary, date (yyyy-MM-dd), time
// (HH:mm:ss[.fff]); without it the value decides: digits only is a uint, a decimal number a
// rational, a date or time as written, anything else a string. An empty value gives the field
// without a value. A value holding a comma is written in double quotes. Blank lines and lines
// starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ActivFinancial.Middleware.FieldTypes;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Common
{
    internal class GatewayRecord
    {
        public GatewayRecord()
        {
            FieldIds = new List<int>();
            Values = new Dictionary<int, FieldType>();
            Written = new Dictionary<int, string>();
        }

        public int TableNumber { get; set; }

        /// <summary>
        /// The field ids in file order; a later line for the same id replaces the earlier one.
        /// </summary>
        public List<int> FieldIds { get; private set; }

        public Dictionary<int, FieldType> Values { get; private set; }

        /// <summary>
        /// Value and type as written, by which a reload tells a changed field.
        /// </summary>
        public Dictionary<int, string> Written { get; private set; }
    }

    internal static class GatewayRecords
    {
        /// <summary>
        /// Reads the records file; the key of the result is the record key, matched without regard
        /// to case. A line that cannot be read stops the load with a FormatException naming it.
        /// </summary>
        public static Dictionary<string, GatewayRecord> Load(string path)
        {
            var records = new Dictionary<string, GatewayRecord>(StringComparer.OrdinalIgnoreCase);
            string[] lines;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                lines = reader.ReadToEnd().Split('\n');
            }

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                var cells = SplitCsv(line);
                if (cells.Count < 3)
                {
                    throw new FormatException(string.Format("{0} line {1}: symbol,field,value[,type] expected.", path, i + 1));
                }

                var key = cells[0].Trim();
                GatewayRecord record;
                if (!records.TryGetValue(key, out record))
                {
                    record = new GatewayRecord();
                    records.Add(key, record);
                }

                var field = cells[1].Trim();
                if (string.Equals(field, "table", StringComparison.OrdinalIgnoreCase))
                {
                    record.TableNumber = int.Parse(cells[2].Trim(), CultureInfo.InvariantCulture);
                    continue;
                }

                int fieldId;
                if (!int.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out fieldId))
                {
                    throw new FormatException(string.Format("{0} line {1}: '{2}' is not a field id.", path, i + 1, field));
                }

                var text = cells[2];
                var type = cells.Count > 3 ? cells[3].Trim() : string.Empty;
                FieldType value;
                try
                {
                    value = Parse(text, type);
                }
                catch (FormatException)
                {
                    throw new FormatException(string.Format("{0} line {1}: '{2}' is not a {3} value.", path, i + 1, text, type.Length > 0 ? type : "field"));
                }

                record.FieldIds.Remove(fieldId);
                record.FieldIds.Add(fieldId);
                record.Values[fieldId] = value;
                record.Written[fieldId] = text.Trim() + "," + type.ToLowerInvariant();
            }
            return records;
        }

        /// <summary>
        /// The fields of a record as the gateway sends them: those listed, or all when the list is
        /// empty; a listed field the record lacks is left out.
        /// </summary>
        public static FieldData ToFieldData(GatewayRecord record, ICollection<int> fieldIds, Func<int, bool> include = null)
        {
            var data = new FieldData();
            foreach (var fieldId in record.FieldIds)
            {
                if ((fieldIds == null || fieldIds.Count == 0 || fieldIds.Contains(fieldId)) && (include == null || include(fieldId)))
                {
                    data.Add(fieldId, record.Values[fieldId]);
                }
            }
            return data;
        }

        private static FieldType Parse(string text, string type)
        {
            text = text.Trim();
            if (text.Length == 0)
            {
                return null;
            }

            switch (type.ToLowerInvariant())
            {
                case "rational":
                    return ParseRational(text);
                case "trational":
                    return new TRational(ParseRational(text), Tick.NoTick);
                case "trational:up":
                    return new TRational(ParseRational(text), Tick.UpTick);
                case "trational:down":
                    return new TRational(ParseRational(text), Tick.DownTick);
                case "uint":
                    return new UInt(uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture));
                case "string":
                    return new TextString(text);
                case "text":
                    return new TextArray(text);
                case "binary":
                    return new BinaryString(Encoding.GetEncoding("ISO-8859-1").GetBytes(text));
                case "date":
                    return ParseDate(text);
                case "time":
                    return ParseTime(text);
                case "":
                    break;
                default:
                    throw new FormatException();
            }

            uint number;
            if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return new UInt(number);
            }
            decimal unused;
            if (decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out unused))
            {
                return ParseRational(text);
            }
            DateTime moment;
            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out moment))
            {
                return ParseDate(text);
            }
            if (DateTime.TryParseExact(text, new[] { "HH:mm:ss", "HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out moment))
            {
                return ParseTime(text);
            }
            return new TextString(text);
        }

        /// <summary>
        /// "123.45" is 12345 / 100: the denominator keeps the decimals written.
        /// </summary>
        private static Rational ParseRational(string text)
        {
            decimal value = decimal.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            var point = text.IndexOf('.');
            var decimals = point < 0 ? 0 : text.Length - point - 1;
            long denominator = 1;
            for (var i = 0; i < decimals; i++)
            {
                denominator *= 10;
            }
            return new Rational((long)(value * denominator), denominator);
        }

        private static Date ParseDate(string text)
        {
            var date = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new Date(date.Year, date.Month, date.Day);
        }

        private static Time ParseTime(string text)
        {
            var time = DateTime.ParseExact(text, new[] { "HH:mm:ss", "HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return new Time(time.Hour, time.Minute, time.Second, time.Millisecond);
        }

        private static List<string> SplitCsv(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }
}
