/*
 * Parses two plain-text payloads by slicing strings. The option chain text is cut into expiration
 * blocks at each "}]", each block into rows at each "}", and each row into name:value fields at
 * commas and colons. The result is one OptionLayerElement per expiration, each holding its
 * OpChainRow list. Any failure inside the chain parse is logged and discards the whole result,
 * while the optionable text is simply split at commas.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;

    using Tellevex.OptionsCalculator.Common.Models;
    using Tellevex.OptionsCalculator.Common.Services;

    using Tellevex.Ralrivik.Commons.Services.Logging;

    public class TextDataExtractor
    {
        [Import(typeof(IApplicationLogger))]
        public static IApplicationLogger IsolatedStorageLogger { get; set; }

        public static List<OptionLayerElement> ParseMloOptionChainDataTxt(string OptionChainDataTxt)
        {
            List<OptionLayerElement> ExpirationDates = new List<OptionLayerElement>();
            // Every double quote is removed, so quoted keys and values appear bare below. A null
            // argument throws here, before the try block, so it is neither logged nor turned into
            // null.
            var cleanText = OptionChainDataTxt.Trim().Replace("\"", string.Empty);
            // Text that is empty after trimming returns an empty list, whereas a parse failure
            // returns null.
            if (!string.IsNullOrEmpty(cleanText))
            {
                try
                {
                    int textBegin = cleanText.IndexOf("[{");
                    int textEnd = cleanText.LastIndexOf("}]");
                    // Keeps everything from the first "[{" through the "}" of the last "}]",
                    // dropping the final "]". Splitting at "}]" then gives one block per
                    // expiration. Blocks may start with "," or "[{", and both prefixes are
                    // stripped below.
                    string cleanerText = cleanText.Substring(textBegin, textEnd + 1 - textBegin);
                    string[] ExpirationTexts = cleanerText.Split(new[] { "}]" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string ExpirationText in ExpirationTexts)
                    {
                        string ExpirationTxt = ExpirationText;
                        if (ExpirationTxt.StartsWith(","))
                        {
                            ExpirationTxt = ExpirationTxt.Substring(1);
                        }

                        if (ExpirationTxt.StartsWith("[{"))
                        {
                            ExpirationTxt = ExpirationTxt.Substring(2);
                        }

                        OptionLayerElement currentExpirationNode = new OptionLayerElement();
                        var colonLocation = ExpirationTxt.IndexOf(":");
                        // The label runs up to the first colon and must match MMM dd yyyy in the
                        // invariant culture, with three-letter English month names. Anything else
                        // throws and voids the whole parse, and a block with no colon fails at
                        // Substring.
                        string expirationDate = ExpirationTxt.Substring(0, colonLocation);
                        CultureInfo provider = CultureInfo.InvariantCulture;
                        var expiration = DateTime.ParseExact(expirationDate, "MMM dd yyyy", provider);
                        currentExpirationNode.Expiration = expiration;
                        currentExpirationNode.OpChainRowElement = new List<OpChainRow>();
                        // Skips the colon and the one character after it before the row text
                        // begins.
                        string rowCollection = ExpirationTxt.Substring(colonLocation + 2);
                        // Rows are separated at "}". Leftover "{" is removed by the brace
                        // replacement below, and a leading comma becomes an empty entry in the
                        // comma split, which is dropped.
                        string[] rows = rowCollection.Split(new[] { "}" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string row in rows)
                        {
                            string cleanerRow = row.Replace("{", string.Empty).Replace("}", string.Empty);
                            string[] rowVariablesPair = cleanerRow.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            OpChainRow currentRowObject = new OpChainRow();
                            char[] delimitor = { ':' };
                            foreach (string rowVariablePair in rowVariablesPair)
                            {
                                // Each field needs a colon, or index 1 is out of range and the
                                // whole parse fails. For a value that itself contains a colon,
                                // only the part before the second colon is kept.
                                string[] variableNamesAndValues = rowVariablePair.Split(delimitor);
                                string variableName = variableNamesAndValues[0].Trim();
                                string variableValue = variableNamesAndValues[1].Trim();
                                double numericValue = 0.0;
                                int integerValue = 0;
                                // Unrecognised names are ignored and missing ones leave the row's
                                // defaults, so a row with no known fields is still added.
                                switch (variableName)
                                {
                                    case "strike":
                                        // Numbers are parsed with the invariant culture, so a
                                        // dot is the decimal separator in every locale.
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.Strike = numericValue;
                                        break;
                                    case "callSymbol":
                                        currentRowObject.CallSymbol = variableValue;
                                        break;
                                    case "callBid":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.CallBid = numericValue;
                                        break;
                                    case "callAsk":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.CallAsk = numericValue;
                                        break;
                                    case "callLast":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.CallLast = numericValue;
                                        break;
                                    case "callVolume":
                                        // Volumes go through int.Parse without the invariant
                                        // provider, so they must be plain whole numbers; a value
                                        // such as 1.5 throws.
                                        integerValue = int.Parse(variableValue);
                                        currentRowObject.CallVolume = integerValue;
                                        break;
                                    case "putSymbol":
                                        currentRowObject.PutSymbol = variableValue;
                                        break;
                                    case "putBid":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.PutBid = numericValue;
                                        break;
                                    case "putAsk":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.PutAsk = numericValue;
                                        break;
                                    case "putLast":
                                        numericValue = double.Parse(variableValue, provider);
                                        currentRowObject.PutLast = numericValue;
                                        break;
                                    case "putVolume":
                                        integerValue = int.Parse(variableValue);
                                        currentRowObject.PutVolume = integerValue;
                                        break;
                                }
                            }

                            currentExpirationNode.OpChainRowElement.Add(currentRowObject);
                        }

                        ExpirationDates.Add(currentExpirationNode);
                    }
                }
                catch (Exception ex)
                {
                    IsolatedStorageLogger.Log(LogSeverity.Error, "TextDataExtractor.ParseMloOptionChainDataTxt", ex);
                    // Null rather than a partial list: expirations parsed before the failure are
                    // discarded.
                    return null;
                }
            }

            return ExpirationDates;
        }

        /// <summary>
        /// Splits at commas and drops empty entries, but does not trim, so "A, B" yields "A" and "
        /// B". Null, empty or whitespace-only input returns null rather than an empty list.
        /// </summary>
        public static List<string> ParseMloOptionableDataTxt(string OptionableTxt)
        {
            if ((!string.IsNullOrWhiteSpace(OptionableTxt)))
            {
                string[] commaDelim = { "," };
                string[] optionableCollection = OptionableTxt.Split(commaDelim, StringSplitOptions.RemoveEmptyEntries);
                return new List<string>(optionableCollection);
            }

            return null;
        }
    }
}
