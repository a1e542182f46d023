namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// Format Styles usable by the FilterColumnFormattingBehavior
    /// </summary>
    public enum FilterColumnFormatStyles
    {
        /// <summary>
        /// Display the selected column as-is
        /// </summary>
        None,

        /// <summary>
        /// Do not display commas, round to 2 decimal places
        /// </summary>
        NoComma2DecimalPlaces,

        /// <summary>
        /// Do not display commas or decimals
        /// </summary>
        NoCommaNoDecimalPlaces,

        /// <summary>
        /// Display commas with no decimal places
        /// </summary>
        CommaAndNoDecimalPlaces,

        /// <summary>
        /// Display commas with 2 decimal places
        /// </summary>
        CommaAnd2DecimalPlaces
    }
}
