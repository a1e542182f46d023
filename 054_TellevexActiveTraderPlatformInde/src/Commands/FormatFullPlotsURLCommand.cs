/*
 * Builds the full-plots page address for the selected option-chain item and stores it in the view
 * model's FullPlotsUrl, which LaunchFullPlotsWindowCommand later opens. The call or put side, bid
 * or ask, the strategy and the buy ratio all come from the view model. A single-leg strategy sends
 * one contract with fixed leg fields. A multi-leg strategy sends every leg's contract plus a
 * subtype. The values go into a dictionary keyed by the names in the protected input list, and
 * StringOperations.StringResolve turns them into the query part.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class FormatFullPlotsURLCommand : BaseCommand
    {
        IOptionChainViewModel _viewModel;

        public FormatFullPlotsURLCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel != null;
        }

        public override void Execute(object parameter)
        {
            string fullPlotsURLPattern = "https://researchtools.example/options/optionDetails";
            // The key names that StringResolve receives along with the dictionary filled below.
            string protectedInputString = "symbols,ulsymbol,strategy,symtype,quantities,legCount,plotType,subtype";

            if (string.IsNullOrEmpty(fullPlotsURLPattern) || string.IsNullOrEmpty(protectedInputString))
                return;

            Dictionary<string, string> protectedInput = new Dictionary<string, string>();
            string symbolsString = String.Empty;
            string quantitiesString = string.Empty;
            string legCountString = string.Empty;
            string subtypeString = string.Empty;
            string strategyString = string.Empty;
            string symTypeString = string.Empty;
            string plotType = _viewModel.DrawerRequestIsBid ? "Bid" : "Ask";
            quantitiesString = _viewModel.DrawerRequestBuyRatio;
            // Set here from the strategy, and overwritten with "O" on the single-leg path.
            symTypeString = _viewModel.CurrentStrategy.GetSymType();

            if (_viewModel.CurrentStrategy.IsSingleLegOptionStrategy())
            {
                // Takes only the first leg of the chosen side and strips any leading '-'
                // characters from its contract.
                symbolsString = _viewModel.DrawerRequestIsCall
                        ? _viewModel.SelectedItem.GetCallSide().Legs[0].Contract
                        : _viewModel.SelectedItem.GetPutSide().Legs[0].Contract;

                symbolsString = symbolsString.TrimStart(new char[] { '-' });
                strategyString = _viewModel.DrawerRequestIsCall ? "Call" : "Put";
                // The single-leg path adds no "subtype" key to the dictionary.
                legCountString = "1";
                symTypeString = "O";
            }
            else
            {
                var side = _viewModel.DrawerRequestIsCall ? _viewModel.SelectedItem.GetCallSide() : _viewModel.SelectedItem.GetPutSide();
                // Joins every leg's contract with commas, stripping leading '-' from each, and
                // sends the count of legs.
                symbolsString = string.Join(",", side.Legs.Select(leg => leg.Contract.TrimStart(new char[] { '-' })));
                legCountString = side.Legs.Count.ToString();
                subtypeString = _viewModel.DrawerRequestIsCall ? "Call" : "Put";
                // The strategy maps the "Call" or "Put" text to the subtype value that is sent.
                subtypeString = _viewModel.CurrentStrategy.GetSubType(subtypeString);
                strategyString = _viewModel.CurrentStrategy.GetStringValue();

                //Doing this because of its pattern
                if (_viewModel.CurrentStrategy == OptionStrategy.VerticalSpread)
                    symbolsString += string.Format(",{0}", _viewModel.DisplaySymbol);

                protectedInput.Add("subtype", subtypeString);
            }

            // Dictionary.Add throws on a duplicate key, and each key here is added once on either
            // path.
            protectedInput.Add("ulsymbol", _viewModel.DisplaySymbol);
            protectedInput.Add("symbols", symbolsString);
            protectedInput.Add("strategy", strategyString);
            protectedInput.Add("symtype", symTypeString);
            protectedInput.Add("quantities", quantitiesString);
            protectedInput.Add("legCount", legCountString);
            protectedInput.Add("plotType", plotType);

            string url = string.Format("{0}?{1}", fullPlotsURLPattern, StringOperations.StringResolve(protectedInputString, protectedInput));
            // The Uri constructor throws if the composed text is not a valid absolute address.
            _viewModel.FullPlotsUrl = new Uri(url, UriKind.Absolute);
        }
    }
}
