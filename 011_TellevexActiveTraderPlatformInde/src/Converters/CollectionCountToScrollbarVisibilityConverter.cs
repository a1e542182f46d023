/*
 * Decides whether a scroll bar is shown by comparing a collection's Count with a condition passed
 * as the converter parameter, such as ">0" or "<= 5". The parameter is trimmed, its leading
 * operator selects a ParameterOperand, and the rest is parsed as an integer. A met comparison
 * gives Visible. A missing collection, a blank or unrecognised parameter, or an unparsable number
 * each give Hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class CollectionCountToScrollbarVisibilityConverter : IValueConverter
    {
        private enum ParameterOperand
        {
            Equals,
            LessThen,
            LessEqualThen,
            GreaterThan,
            GreaterEqualThen
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only ICollection values expose Count here; null or a value that is not an
            // ICollection gives Hidden.
            ICollection collection = value as ICollection;
            if (collection == null)
            {
                return ScrollBarVisibility.Hidden;
            }
            string collectionCountConditional = parameter as string;
            if (string.IsNullOrWhiteSpace(collectionCountConditional))
            {
                return ScrollBarVisibility.Hidden;
            }

            collectionCountConditional = collectionCountConditional.Trim();

            ParameterOperand operand;

            // The two-character operators are tested before their one-character prefixes, so "<=5"
            // is not read as "<" followed by "=5".
            if (collectionCountConditional.IndexOf("=") == 0 || collectionCountConditional.IndexOf("==") == 0)
            {
                operand = ParameterOperand.Equals;
            }
            else if (collectionCountConditional.IndexOf("<=") == 0)
            {
                operand = ParameterOperand.LessEqualThen;
            }
            else if (collectionCountConditional.IndexOf("<") == 0)
            {
                operand = ParameterOperand.LessThen;
            }
            else if (collectionCountConditional.IndexOf(">=") == 0)
            {
                operand = ParameterOperand.GreaterEqualThen;
            }
            else if (collectionCountConditional.IndexOf(">") == 0)
            {
                operand = ParameterOperand.GreaterThan;
            }
            else 
            {
                return ScrollBarVisibility.Hidden;
            }


            int conditionalCount;

            // Only <= and >= span two characters; every other operator strips one.
            int operandLength = (operand == ParameterOperand.GreaterEqualThen || operand == ParameterOperand.LessEqualThen)
                        ? 2 : 1;

            try
            {
                // remove prefixed (1 or 2 chars) and trim whitespace, conver to integer
                collectionCountConditional = collectionCountConditional.Substring(operandLength, collectionCountConditional.Length - operandLength).Trim();
                // For ">= 2" and a collection of 3 items, the remainder " 2" trims to "2" and 3 >=
                // 2 gives Visible; a non-numeric or overflowing remainder throws into the catch.
                conditionalCount = int.Parse(collectionCountConditional);
            }
            catch
            {
                // any parsing error, return Hidden
                return ScrollBarVisibility.Hidden;
            }


            int collectionCount = collection.Count;

            // Every operand has a case below, so this default is always overwritten.
            bool conditionMet = false;

            switch (operand)
            {
                case ParameterOperand.Equals:
                    conditionMet = (collectionCount == conditionalCount);
                    break;
                case ParameterOperand.GreaterThan:
                    conditionMet = (collectionCount > conditionalCount);
                    break;
                case ParameterOperand.GreaterEqualThen:
                    conditionMet = (collectionCount >= conditionalCount);
                    break;
                case ParameterOperand.LessThen:
                    conditionMet = (collectionCount < conditionalCount);
                    break;
                case ParameterOperand.LessEqualThen:
                    conditionMet = (collectionCount <= conditionalCount);
                    break;
            }

            if (conditionMet)
            {

                // Visible shows the bar even when the content fits.
                return ScrollBarVisibility.Visible;
            }

            return ScrollBarVisibility.Hidden;
        }


        /// <summary>
        /// One-way only: nothing is written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
