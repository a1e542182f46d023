/*
 * Builds the option chain's strategy filter menu and routes selections back through it. The
 * constructor fills RootItem with one StrategyFilterMenuItem per strategy, each holding the
 * owner's OnStrategyFilterChanged as its callback, and preselects the item for the user's stored
 * default strategy. A click, or a call to SelectStrategy, runs the item's OnClick, which tags the
 * strategy as single- or multi-leg and invokes that callback. The owner then moves SelectedItem to
 * the matching item and raises StrategyFilterChanged with the same arguments.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class StrategyFilterMenuItems : OptionChainMenuItems
    {
        /// <summary>
        /// Constructor - creates individual filter menus for Option Chain
        /// </summary>
        /// <param name="optionChainPreferences">Current users settings used by the option chain</param>
        public StrategyFilterMenuItems(IOptionChainPreferences optionChainPreferences, bool isCreateOnlySLOMenuItem = true)
        {
            // With no preferences the menu is left empty and SelectedItem is not set.
            if (optionChainPreferences == null)
            {
                return;
            }

            int strategy = optionChainPreferences.DefaultStrategy;

            // A stored value that is not a defined OptionStrategy, for example a number outside
            // the enum, falls back to Call.
            var defaultStrategy = Enum.IsDefined(typeof(OptionStrategy), strategy) ? (OptionStrategy)strategy : OptionStrategy.Call;

            // Call, Put and CallAndPut are always listed, and each item's Text comes from the
            // strategy's string value.
            RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.Call.GetStringValue(), MenuOptionStrategy = OptionStrategy.Call });
            RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.Put.GetStringValue(), MenuOptionStrategy = OptionStrategy.Put });
            RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.CallAndPut.GetStringValue(), MenuOptionStrategy = OptionStrategy.CallAndPut });

            // The twelve multi-leg strategies are added only when the caller passes false.
            if (!isCreateOnlySLOMenuItem)
            {            
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.CallSpread.GetStringValue(), MenuOptionStrategy = OptionStrategy.CallSpread });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.UpBackSpread.GetStringValue(), MenuOptionStrategy = OptionStrategy.UpBackSpread });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.PutSpread.GetStringValue(), MenuOptionStrategy = OptionStrategy.PutSpread });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.DownBackSpread.GetStringValue(), MenuOptionStrategy = OptionStrategy.DownBackSpread });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.RiskReversal.GetStringValue(), MenuOptionStrategy = OptionStrategy.RiskReversal });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.Straddle.GetStringValue(), MenuOptionStrategy = OptionStrategy.Straddle });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.Butterfly.GetStringValue(), MenuOptionStrategy = OptionStrategy.Butterfly });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.Box.GetStringValue(), MenuOptionStrategy = OptionStrategy.Box });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.StrangleComboLadder.GetStringValue(), MenuOptionStrategy = OptionStrategy.StrangleComboLadder });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.ConditionalSpread.GetStringValue(), MenuOptionStrategy = OptionStrategy.ConditionalSpread });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.CallLadder.GetStringValue(), MenuOptionStrategy = OptionStrategy.CallLadder });
                RootItem.Items.Add(new StrategyFilterMenuItem(OnStrategyFilterChanged) { Text = OptionStrategy.PutLadder.GetStringValue(), MenuOptionStrategy = OptionStrategy.PutLadder });
            }

            // If the default strategy has no item, as with a multi-leg default when only the three
            // single-leg items were built, FirstOrDefault yields null and nothing starts selected.
            SelectedItem = RootItem.Items.Where(strategyFilter => strategyFilter is StrategyFilterMenuItem && ((StrategyFilterMenuItem)strategyFilter).MenuOptionStrategy == defaultStrategy).FirstOrDefault();
        }

        /// <summary>
        /// Given an OptionStrategy, gets a StrategyFilterMenuItem and simluates a click
        /// </summary>
        /// <param name="strategy">The option strategy to select</param>
        public void SelectStrategy(OptionStrategy strategy)
        {
            // Goes through the item's click, so the multi-leg flag is computed and
            // StrategyFilterChanged fires exactly as for a user click.
            RootItem.Items.Where(strategyItem => strategyItem is StrategyFilterMenuItem && ((StrategyFilterMenuItem)strategyItem).MenuOptionStrategy == strategy).FirstOrDefault().OnClick();
        }

        /// <summary>
        /// Matches on the enum member name produced by ToString, so the text must equal it exactly,
        /// for example "CallSpread", not the menu's display text.
        /// </summary>
        public void SelectStrategy(string strategy)
        {
            RootItem.Items.Where(strategyItem => strategyItem is StrategyFilterMenuItem && ((StrategyFilterMenuItem)strategyItem).MenuOptionStrategy.ToString() == strategy).FirstOrDefault().OnClick();
        }

        public event EventHandler<StrategyFilterChangedEventArgs> StrategyFilterChanged;

        /// <summary>
        /// On the click action for individual menu items of the chain
        /// </summary>
        public void OnStrategyFilterChanged(StrategyFilterChangedEventArgs strategyFilterChangedEventArgs)
        {
            // The selection follows the strategy in the arguments. A strategy with no item leaves
            // SelectedItem null, and the event is still raised.
            SelectedItem = RootItem.Items.Where(strategyFilter => strategyFilter is StrategyFilterMenuItem && ((StrategyFilterMenuItem)strategyFilter).MenuOptionStrategy == strategyFilterChangedEventArgs.SelectedOptionStrategy).FirstOrDefault();

            if (StrategyFilterChanged != null)
            {
                StrategyFilterChanged(this, strategyFilterChangedEventArgs);
            }
        }
    }

    public class StrategyFilterMenuItem : MenuItemData
    {
        /// <summary>
        /// Callback supplied by the owning menu, normally its OnStrategyFilterChanged. It is the
        /// only route by which a click reaches the owner.
        /// </summary>
        private Action<StrategyFilterChangedEventArgs> selectStrategy;

        public OptionStrategy MenuOptionStrategy { get; set; }

        public StrategyFilterMenuItem(Action<StrategyFilterChangedEventArgs> selectStrategyAction)
        {
            selectStrategy = selectStrategyAction;
        }

        /// <summary>
        /// The click action for any menu item
        /// </summary>
        public override void OnClick()
        {
            bool isMultiLeg = false;
            // Every strategy other than Call, Put and CallAndPut is reported as multi-leg. For
            // example, Straddle gives isMultiLeg true.
            if (MenuOptionStrategy.Equals(OptionStrategy.Call) || MenuOptionStrategy.Equals(OptionStrategy.Put) || MenuOptionStrategy.Equals(OptionStrategy.CallAndPut))
            {
                isMultiLeg = false;
            }
            else
            {
                isMultiLeg = true;
            }
            selectStrategy(new StrategyFilterChangedEventArgs(MenuOptionStrategy, isMultiLeg));
        }
    }

    public class StrategyFilterChangedEventArgs : EventArgs
    {
        public StrategyFilterChangedEventArgs(OptionStrategy strategy, bool isMultiLegOptionStrategy)
        {
            SelectedOptionStrategy = strategy;
            IsMultiLegOptionStrategy = isMultiLegOptionStrategy;
        }

        public OptionStrategy SelectedOptionStrategy { get; private set; }

        /// <summary>
        /// Unlike SelectedOptionStrategy, this flag has a public setter, so a handler can change it
        /// after the event is raised.
        /// </summary>
        public bool IsMultiLegOptionStrategy { get; set; }
    }
}
