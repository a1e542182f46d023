/*
 * Declares the two-valued OAColumnsType enumeration, PLCalc then ProbCalc, so PLCalc has
 * underlying value 0.
 */
using System.Xml.Serialization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    public enum OAColumnsType
    {
        PLCalc,
        ProbCalc
    }

}
