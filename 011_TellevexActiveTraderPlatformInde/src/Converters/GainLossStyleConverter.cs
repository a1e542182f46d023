/*
 * Chooses a gain, loss or zero Style by the sign of a numeric value. When a base Style is passed
 * as the converter parameter, the chosen style is merged into a new style derived from it.
 * MergeStyleIntoBase creates the derived style, and MergeWithStyle copies setters and triggers
 * into it, walking the chosen style's BasedOn chain first.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class GainLossStyleConverter : IValueConverter
    {
        #region Properties 
        public Style GainStyle { get; set; }
        public Style LossStyle { get; set; }
        public Style ZeroStyle { get; set; }
        #endregion 
        #region Methods 
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Style returnStyle = null;
            try
            {
                // Null converts to 0 and gives ZeroStyle; a non-numeric string throws
                // FormatException, which is caught below and leaves the result null.
                double amount = System.Convert.ToDouble(value);
                Style baseStyle = parameter as Style;
                // Zero and NaN match neither comparison and keep ZeroStyle; -3.5 gives LossStyle
                // and 2 gives GainStyle.
                returnStyle = ZeroStyle;
                if (amount < 0) returnStyle = LossStyle;
                if (amount > 0) returnStyle = GainStyle;
                returnStyle = MergeStyleIntoBase(returnStyle, baseStyle);
            }
            catch (FormatException)
            {
            }

            return returnStyle;
        }
        /// <summary>
        /// With no base, the chosen style is returned as is; otherwise a new Style is built on
        /// every call, even for identical inputs.
        /// </summary>
        private Style MergeStyleIntoBase(Style style, Style baseStyle)
        {
            if (baseStyle == null)
            {
                return style;
            }
            Style returnStyle = new Style(baseStyle.TargetType, baseStyle);
            MergeWithStyle(returnStyle, style);
            return returnStyle;
        }
        private static void MergeWithStyle(Style style, Style mergeStyle)
        {
            if (mergeStyle == null) return;
            if (mergeStyle.BasedOn != null)
            {
                // Ancestors are copied first, so their setters come before those of the style
                // deriving from them.
                MergeWithStyle(style, mergeStyle.BasedOn);
            }
            foreach (SetterBase setterBase in mergeStyle.Setters)
            {
                // Only plain Setters are copied, as new objects built from property and value;
                // other setter kinds are skipped.
                if (setterBase is Setter)
                {
                    Setter setter = (Setter)setterBase;
                    Setter newSetter = new Setter(setter.Property, setter.Value);
                    style.Setters.Add(newSetter);
                }
            }
            foreach (TriggerBase triggerBase in mergeStyle.Triggers)
            {
                // Triggers are added as the same instances, not as copies.
                style.Triggers.Add(triggerBase);
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotSupportedException();
        }
        #endregion
    }
}
