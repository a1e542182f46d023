/*
 * Declares what a time-and-sales screen binds to: a nullable filter date, apply and clear
 * commands, response data, filter settings, trimmed text and an expanded flag.
 */
using System;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface ITimeAndSalesViewModel
    {
        DateTime? FilterSelectedDate { get; set; }
        ICommand ApplyFilterCommand { get; }
        ICommand ClearFilterCommand { get; }
        TimeAndSalesResponse TimeAndSalesResponseData { get; set; }
        string TrimmedText { get; set; }
        bool IsExpanded { get; set; }
        TimeAndSalesFilters TimeAndSalesFiltersData { get; set; }
    }
}
