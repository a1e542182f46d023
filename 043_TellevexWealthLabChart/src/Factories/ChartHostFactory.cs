using System.Windows;
using Tellevex.WealthLab.Chart.ChartPanes.PricePanes;
using Tellevex.WealthLab.Chart.ChartStyles;
using Tellevex.WealthLab.Chart.ChartPanes;

namespace Tellevex.WealthLab.Chart.Factories
{
}
