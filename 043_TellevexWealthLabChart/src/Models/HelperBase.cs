using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// A base class for all helpers.
    /// </summary>
    public abstract class HelperBase : IComparable
    {
        /// <summary>
        /// Filled by Detokenize and read by the GetToken methods; stays from the previous call when
        /// a null string is passed.
        /// </summary>
        protected String[] _tokens;
        protected static readonly char TokenSplit = '|';

        // ------------------------------------------------------------------
        // Abstracts
        // ------------------------------------------------------------------

        /// <summary>
        /// The Friendly Name of the Drawing Object.
        /// </summary>
        public abstract String FriendlyName { get; }

        /// <summary>
        /// Array detailing the parameter values for the drawing object.
        /// For example, FibRetracement has a Color, Line Style, Line Width and Snap to Price parameter.
        /// </summary>
        public abstract ParameterType[] ParameterTypes { get; }

        /// <summary>
        /// Array of the parameter labels.
        /// </summary>
        public abstract String[] ParameterLabels { get; }

        /// <summary>
        /// Default values for the tokens.
        /// </summary>
        public abstract Object[] ParamDefaults { get; }

        /// <summary>
        /// The Chart pointer.
        /// </summary>
        public UserControls.Chart Chart { get; set; }

        /// <summary>
        /// Returns true if the Helper has a DataSeries parameter.
        /// </summary>
        public Boolean HasDataSeriesParameter
        {
            get
            {
                foreach (var p in ParameterTypes)
                {
                    if (p == ParameterType.DataSeries) return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Implemented.
        /// </summary>
        public int CompareTo(Object obj)
        {
            // Non-helpers compare as equal, so a sort by FriendlyName only orders helpers among
            // themselves.
            if (obj is HelperBase)
            {
                var h = (HelperBase)obj;
                return FriendlyName.CompareTo(h.FriendlyName);
            }

            return 0;
        }

        /// <summary>
        /// Returns the Color for the indDesc based on this helper.
        /// </summary>
        public virtual Color GetColor(IndicatorDescriptor indDesc) { return (Color)indDesc.Parameters[0]; }

        /// <summary>
        /// Returns a List of colors associated with the indDesc. Uses helper-specific logic to do this.
        /// </summary>
        public virtual List<Color> GetSubItemColorList(IndicatorDescriptor indDesc) { return new List<Color>(); }

        /// <summary>
        /// Returns a SettingsDialog for this Helper.
        /// </summary>
        public SettingsDialog GetSettingsDialog(HelperBase helper, IndicatorDescriptor indDesc = null, IndicatorManager mgr = null)
        {
            var sd = new SettingsDialog();
            sd.CreateUserInterface(helper, indDesc, mgr);
            return sd;
        }
        
        // ------------------------------------------------------------------
        // Implemented
        // ------------------------------------------------------------------

        /// <summary>
        /// String representation is FriendlyName.
        /// </summary>
        public override String ToString()
        {
            return FriendlyName;
        }

        // ------------------------------------------------------------------
        // Encoders
        // ------------------------------------------------------------------

        /// <summary>
        /// Given an object, builds the token.
        /// </summary>
        public static String Tokenize(params Object[] tokens)
        {
            // Each token ends with '|'; colors become "A,R,G,B" and dates become tick counts.
            var sb = new StringBuilder();

            foreach (var token in tokens)
            {
                if (token is Color)
                {
                    var c = (Color)token;
                    sb.Append(c.A.ToString());
                    sb.Append(",");
                    sb.Append(c.R.ToString());
                    sb.Append(",");
                    sb.Append(c.G.ToString());
                    sb.Append(",");
                    sb.Append(c.B.ToString());
                    sb.Append("|");
                }
                else if (token is DateTime)
                {
                    var dt = (DateTime)token;
                    sb.Append(dt.Ticks.ToString());
                    sb.Append("|");
                }
                else if (token is IndicatorReference)
                {
                    var ir = token as IndicatorReference;
                    // "V2" marks the newer reference format so GetTokenIndicatorReference can tell
                    // it from the old "index,index" form.
                    sb.Append("V2");
                    if (ir.Descriptor != null) sb.Append(ir.Descriptor.UniqueID);
                    else sb.Append("?");
                    sb.Append(",");
                    sb.Append(ir.Index.ToString());
                    sb.Append("|");
                }
                else if (token != null)
                {
                    // Null tokens are skipped entirely, which shifts every later position by one.
                    sb.Append(token.ToString());
                    sb.Append("|");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fills the _token array.
        /// </summary>
        public virtual void Detokenize(String s, int version = 1)
        {
            if (s == null) return;
            // One trailing separator is dropped so Split does not yield an empty last token.
            if (s.EndsWith(TokenSplit.ToString())) s = s.Remove(s.Length - 1, 1);
            var tokens = s.Split(TokenSplit);

            // Figure out if this is old data. If it is, we have to do a little work. See below.
            // Then, using the defaults above, perform the tokenize to create a valid string like the above.
            // Now, detokenize the string, just like you would with new data.

            if (IsOldData(tokens))
            {
                DetokenizeOldData(tokens);
                return;
            }

            _tokens = tokens;
        }

        // ------------------------------------------------------------------
        // Old Data
        // ------------------------------------------------------------------

        /// <summary>
        /// Helper method to detokenize old data.
        /// </summary>
        private void DetokenizeOldData(String[] tokens)
        {
            // Create the _tokens array first.

            InitTokensFromDefaults();

            // Old data had just the value that was being changed. A LineStyle was encoded
            // as the LineWidth+LineStyleType enum. The Width isn't needed anymore.

            int pIdx = 0;
            // Old data had no separate LineStyle slot, so that slot keeps its default and the old
            // value shifts one past it. For [color, style, width] the old tokens fill slots 0, 2
            // and 3.
            for (int j = 0; j < tokens.Length; j++)
            {
                if (ParameterTypes[pIdx] == ParameterType.LineStyle) pIdx++;
                _tokens[pIdx] = tokens[j];
                pIdx++;
            }
        }

        /// <summary>
        /// Creates the _tokens array.
        /// </summary>
        private void InitTokensFromDefaults()
        {
            var d = Tokenize(ParamDefaults);
            // Drops the trailing '|' before splitting, so the array has one entry per non-null
            // default.
            _tokens = (d.Remove(d.Length - 1)).Split(TokenSplit);
        }

        /// <summary>
        /// Figures out if this data is old.
        /// </summary>
        private Boolean IsOldData(String[] tokens)
        {
            // Compares against ParamDefaults, not ParameterTypes, so both must stay the same
            // length.
            return tokens.Length < ParamDefaults.Length;
        }

        // ------------------------------------------------------------------
        // Decoders
        // ------------------------------------------------------------------

        public Int32 GetTokenInt(Int32 idx)
        {
            return Int32.Parse(_tokens[idx]);
        }

        public Double GetTokenDouble(Int32 idx)
        {
            return Double.Parse(_tokens[idx]);
        }

        public String GetTokenString(Int32 idx)
        {
            return _tokens[idx];
        }

        public Boolean GetTokenBool(Int32 idx)
        {
            return Boolean.Parse(_tokens[idx]);
        }

        public DateTime GetTokenDateTime(Int32 idx)
        {
            // Dates are stored as raw ticks, so the DateTimeKind is not kept.
            var ticks = Int64.Parse(_tokens[idx]);
            return new DateTime(ticks);
        }

        public Color GetTokenColor(Int32 idx)
        {
            var s = _tokens[idx];
            // Expects exactly four comma-separated byte values in A, R, G, B order; anything else
            // throws.
            var ss = s.Split(',');
            var a = Byte.Parse(ss[0]);
            var r = Byte.Parse(ss[1]);
            var g = Byte.Parse(ss[2]);
            var b = Byte.Parse(ss[3]);

            return Color.FromArgb(a, r, g, b);
        }

        public LineStyleType GetTokenLineStyle(Int32 idx)
        {
            var s = _tokens[idx];
            // Case-insensitive, and also accepts a numeric string as the enum value.
            return (LineStyleType)Enum.Parse(typeof(LineStyleType), s, true);
        }

        public IndicatorReference GetTokenIndicatorReference(Int32 idx)
        {
            var ir = new IndicatorReference();
            var ss = _tokens[idx];

            // Version 2 stores the descriptor's unique ID; the older form stores a descriptor
            // index instead.
            if (ss.StartsWith("V2"))
            {
                ss = ss.Substring(2);
                ir.Version = 2;
                var sss = ss.Split(',');
                ir.DescriptorString = sss[0];
                ir.Index = Int32.Parse(sss[1]);
                ir.Version = 2;
            }
            else
            {
                var sss = ss.Split(',');
                ir.DescriptorIndex = Int32.Parse(sss[0]);
                ir.Index = Int32.Parse(sss[1]);
            }

            return ir;
        }

        // ------------------------------------------------------------------
        // Settings UserControl Related
        // ------------------------------------------------------------------

        public virtual UserControl GetSettingsPart(Object parameter, IndicatorDescriptor indDesc) { return null; }

        /// <summary>
        /// Default method that returns INT32.MaxValue and 1.
        /// </summary>
        public virtual void GetIntParameterRange(int n, out int max, out int min)
        {
            // Every int parameter is limited to 1 or more unless a helper overrides this.
            max = Int32.MaxValue;
            min = 1;
        }

        // ------------------------------------------------------------------
        // Setting a line style on a DrawingObject.
        // The base class supports all
        // ------------------------------------------------------------------

        public virtual Boolean IsLineStyleAppliable(LineStyleType lineStyle)
        {
            return true;
        }
    }
}
