/*
 * Binds each option-chain cell's Opacity to a filtered flag on its row data through
 * CellFilterOpacityConverter. The static constructor builds shared property paths and a
 * strategy-to-flag map that is used only for strike columns. Execute chooses a path from the
 * column's unique name and skips MLO and Docked columns, as well as every multi-leg strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class SetCellOpacityBindingCommand : BaseCommand
    {
        private IOptionChainViewModel _viewModel;
        /// <summary>
        /// Gives the row property that strike cells bind to: Calls use StrikeFiltered, while Puts
        /// and Supershares share IsPrimaryOptionFiltered.
        /// </summary>
        private static Dictionary<OptionStrategy, string> _strategyToFilteredColumnMap = new Dictionary<OptionStrategy, string>();
        /// <summary>
        /// Built once and reused by every binding made for primary-option and secondary-option
        /// cells.
        /// </summary>
        private static PropertyPath _primaryPropertyPath;
        private static PropertyPath _secondaryPropertyPath;

        public SetCellOpacityBindingCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        static SetCellOpacityBindingCommand() 
        {
            // Only these three strategies have entries, so the strike lookup in Execute throws
            // KeyNotFoundException for any other strategy that reaches it.
            _strategyToFilteredColumnMap.Add(OptionStrategy.Calls, "StrikeFiltered");
            _strategyToFilteredColumnMap.Add(OptionStrategy.Puts, "IsPrimaryOptionFiltered");
            _strategyToFilteredColumnMap.Add(OptionStrategy.Supershares, "IsPrimaryOptionFiltered");
            _primaryPropertyPath = new PropertyPath("IsPrimaryOptionFiltered");
            _secondaryPropertyPath = new PropertyPath("IsSecondaryOptionFiltered");
        }

        public override bool CanExecute(object parameter)
        {
            CellEventArgs args = parameter as CellEventArgs;
            return args != null;
        }

        public override void Execute(object parameter)
        {
            CellEventArgs args = parameter as CellEventArgs;
            GridViewRow gridViewRow = args.Cell.ParentRow as GridViewRow;
            // Cells whose parent is not a GridViewRow are left without a binding.
            if (gridViewRow == null)
            {
                return;
            }
            GridViewCell gridViewCell = args.Cell as GridViewCell;
            if(gridViewCell.Column.UniqueName.StartsWith("MLO") ||
               gridViewCell.Column.UniqueName.StartsWith("Docked") ||
               _viewModel.CurrentStrategy.IsMultiLegOptionStrategy())
               return;

            Binding binding = new Binding();
            // The name checks run in this order, so a column starting with PrimaryOption. uses the
            // primary path even if its name also contains Strike.
            if(gridViewCell.Column.UniqueName.StartsWith("PrimaryOption."))
            {
                binding.Path = _primaryPropertyPath;
            }
            else if(gridViewCell.Column.UniqueName.StartsWith("SecondaryOption."))
            {
                binding.Path = _secondaryPropertyPath;
            }
            else if(gridViewCell.Column.UniqueName.Contains("Strike"))
            {
                binding.Path = new PropertyPath(_strategyToFilteredColumnMap[_viewModel.CurrentStrategy]);
            }
            // A column matching none of the three name patterns still gets a binding, but with no
            // path, so it binds to the cell's data context itself.
            binding.Converter = new CellFilterOpacityConverter();
            // OneWay means the flag only flows into Opacity; nothing is ever written back to the
            // row data.
            binding.Mode = BindingMode.OneWay;
            gridViewCell.SetBinding(FrameworkElement.OpacityProperty, binding);
        }
    }
}
