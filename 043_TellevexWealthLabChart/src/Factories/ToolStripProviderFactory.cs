using System.Windows;
using Tellevex.WealthLab.Chart.ChartPanes;
using Tellevex.WealthLab.Chart.ChartPanes.PriceStyles;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.ViewModels;

namespace Tellevex.WealthLab.Chart.Factories
{
}
