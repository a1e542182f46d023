using System.Windows;
using Tellevex.WealthLab.Chart.ChartStyles;

namespace Tellevex.WealthLab.Chart.Factories
{
}
