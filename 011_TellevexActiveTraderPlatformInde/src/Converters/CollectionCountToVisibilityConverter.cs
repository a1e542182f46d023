/*
 * Decides an element's Visibility by comparing a collection's Count with a condition passed as the
 * converter parameter, such as ">0" or "<= 5". The parameter is trimmed, and its leading operator
 * selects a ParameterOperand. The remaining text is parsed as an integer, and a met comparison
 * gives Visible. A missing collection, a blank or unrecognised parameter, or an unparsable number
 * each give Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class CollectionCountToVisibilityConverter : IValueConverter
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
            // ICollection gives Collapsed.
            ICollection collection = value as ICollection;
            if (collection == null)
            {
                return Visibility.Collapsed;
            }
            string collectionCountConditional = parameter as string;
            if (string.IsNullOrWhiteSpace(collectionCountConditional))
            {
                return Visibility.Collapsed;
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
                return Visibility.Collapsed;
            }


            int conditionalCount;

            // Only <= and >= span two characters; every other operator strips one.
            int operandLength = (operand == ParameterOperand.GreaterEqualThen || operand == ParameterOperand.LessEqualThen)
                        ? 2 : 1;

            try
            {
                // remove prefixed (1 or 2 chars) and trim whitespace, conver to integer
                collectionCountConditional = collectionCountConditional.Substring(operandLength, collectionCountConditional.Length - operandLength).Trim();
                // For "< 3" and an empty collection, the remainder " 3" trims to "3" and 0 < 3
                // gives Visible; a non-numeric or overflowing remainder throws into the catch.
                conditionalCount = int.Parse(collectionCountConditional);
            }
            catch
            {
                // any parsing error, return collapsed
                return Visibility.Collapsed;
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

                return Visibility.Visible;
            }

            // Collapsed also removes the element from layout, so it takes no space.
            return Visibility.Collapsed;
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
