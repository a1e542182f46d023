// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the typed field values of a record (namespace ActivFinancial.Middleware.FieldTypes).
using System;
using System.Globalization;
using System.Text;

namespace ActivFinancial.Middleware.FieldTypes
{
    /// <summary>
    /// The kind of value a field holds.
    /// </summary>
    public enum FieldTypeEnum
    {
        RATIONAL,
        TRATIONAL,
        UINT,
        STRING,
        StringBinary,
        StringText,
        Date,
        Time
    }

    /// <summary>
    /// Direction of the last price move that a trend rational carries.
    /// </summary>
    public enum Tick
    {
        NoTick,
        UpTick,
        DownTick
    }

    /// <summary>
    /// Base of every field value; Type tells which subclass it is.
    /// </summary>
    public abstract class FieldType
    {
        public abstract FieldTypeEnum Type { get; }
    }

    /// <summary>
    /// An exact number: numerator over denominator. Prices come with a decimal denominator
    /// (12345 / 100 is 123.45); older fractional prices with another one (25 / 8 is 3 1/8).
    /// </summary>
    public class Rational : FieldType
    {
        private readonly long _numerator;
        private readonly long _denominator;

        public Rational(long numerator, long denominator)
        {
            if (denominator <= 0)
            {
                throw new ArgumentOutOfRangeException("denominator", "The denominator must be positive.");
            }
            _numerator = numerator;
            _denominator = denominator;
        }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.RATIONAL; }
        }

        public double Double
        {
            get { return (double)_numerator / _denominator; }
        }

        /// <summary>
        /// The exact value: with a decimal denominator, as many decimals as it has ("123.45",
        /// "12.3000"); otherwise whole part and fraction ("3 1/8", "-1/2").
        /// </summary>
        public override string ToString()
        {
            var decimals = 0;
            var denominator = _denominator;
            while (denominator % 10 == 0)
            {
                denominator /= 10;
                decimals++;
            }

            var sign = _numerator < 0 ? "-" : string.Empty;
            var magnitude = Math.Abs((decimal)_numerator);
            if (denominator == 1)
            {
                var text = (magnitude / _denominator).ToString("F" + decimals, CultureInfo.InvariantCulture);
                return sign + text;
            }

            var whole = decimal.Truncate(magnitude / _denominator);
            var remainder = magnitude - whole * _denominator;
            if (remainder == 0)
            {
                return sign + whole.ToString(CultureInfo.InvariantCulture);
            }
            var fraction = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", remainder, _denominator);
            return whole == 0 ? sign + fraction : string.Format(CultureInfo.InvariantCulture, "{0}{1} {2}", sign, whole, fraction);
        }
    }

    /// <summary>
    /// A rational with the direction of the move that led to it.
    /// </summary>
    public class TRational : FieldType
    {
        public TRational(Rational value, Tick tick)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            Value = value;
            Tick = tick;
        }

        public Rational Value { get; private set; }

        public Tick Tick { get; private set; }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.TRATIONAL; }
        }
    }

    public class UInt : FieldType
    {
        public UInt(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.UINT; }
        }
    }

    /// <summary>
    /// A short text, such as a symbol or a market participant.
    /// </summary>
    public class TextString : FieldType
    {
        private readonly string _text;

        public TextString(string text)
        {
            _text = text ?? string.Empty;
        }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.STRING; }
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// A longer text, such as a description.
    /// </summary>
    public class TextArray : FieldType
    {
        private readonly string _text;

        public TextArray(string text)
        {
            _text = text ?? string.Empty;
        }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.StringText; }
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// Raw bytes, such as condition codes; each byte is one character.
    /// </summary>
    public class BinaryString : FieldType
    {
        public BinaryString(byte[] data)
        {
            Data = data ?? new byte[0];
        }

        public byte[] Data { get; private set; }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.StringBinary; }
        }

        public override string ToString()
        {
            var text = new StringBuilder(Data.Length);
            foreach (var b in Data)
            {
                text.Append((char)b);
            }
            return text.ToString();
        }
    }

    public class Date : FieldType
    {
        public Date(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int Day { get; private set; }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.Date; }
        }
    }

    /// <summary>
    /// A time of day.
    /// </summary>
    public class Time : FieldType
    {
        public Time(int hour, int minute, int second, int millisecond)
        {
            Hour = hour;
            Minute = minute;
            Second = second;
            Millisecond = millisecond;
        }

        public int Hour { get; private set; }

        public int Minute { get; private set; }

        public int Second { get; private set; }

        public int Millisecond { get; private set; }

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.Time; }
        }
    }
}
