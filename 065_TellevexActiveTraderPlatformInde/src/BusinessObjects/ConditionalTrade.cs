/*
 * Holds a conditional trade under construction: its type, conjunction, account and amount, plus
 * two observable lists of ConditionOrder rows, one for trigger conditions and one for orders.
 * AddCondition, AddOrder, RemoveCondition and RemoveOrder keep each row's Index equal to its
 * position, and removal calls CleanUp on the removed row. Static lists give the selectable trade
 * types and conjunctions with their one-letter codes and display text. CleanUp removes every row
 * from both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellevex.Kali.Common.PAL;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ConditionalTrade : ObservableObject
    {
        /// <summary>
        /// An alias has the same value as the member it names. Value comparisons such as
        /// IsContingent therefore treat SimpleTrigger and SingleContingent exactly like Contingent.
        /// For the same reason, an alias and its member cannot both be keys of one dictionary or
        /// labels in one switch.
        /// </summary>
        public enum ConditionalTradeType
        {
            Contingent,
            MultiContingent,
            OneCancelsOther,
            OneTriggersOther,
            OneTriggersOneCancelsOther,
            // The names callers use for the members above.
            OneCancelsTheOther = OneCancelsOther,
            OCO = OneCancelsOther,
            BracketTrigger = OneCancelsOther,
            OneTriggersTheOther = OneTriggersOther,
            OneTriggersOneCancelsTheOther = OneTriggersOneCancelsOther,
            SingleContingent = Contingent,
            SimpleTrigger = Contingent,
        }

        /// <summary>
        /// Ways of joining conditions. Each one has an item with a one-letter code in
        /// AllConjuctionTypes.
        /// </summary>
        public enum ConjunctionTypes
        {
            And,
            Or,
            Then
        }

        /// <summary>
        /// Shared by all instances through ConditionalTradeTypeList. It offers three types,
        /// Contingent, OCO and OTO, with codes C, O and T.
        /// </summary>
        private static List<ConditionalTradeTypeItem> _conditionalTradeTypeList = new List<ConditionalTradeTypeItem>
                                                                                      {
                                                                                          new ConditionalTradeTypeItem(
                                                                                              ConditionalTradeType.
                                                                                                  Contingent,
                                                                                              "C", "Contingent"),
                                                                                          new ConditionalTradeTypeItem(
                                                                                              ConditionalTradeType.
                                                                                                  OneCancelsOther,
                                                                                              "O",
                                                                                              "One Cancels the Other (OCO)"),
                                                                                          new ConditionalTradeTypeItem(
                                                                                              ConditionalTradeType.
                                                                                                  OneTriggersOther,
                                                                                              "T",
                                                                                              "One Triggers the Other (OTO)")
                                                                                      };

        public static List<ConditionalTradeTypeItem> AllConditionalTradeType { get; private set; }

        public static List<ConjunctionTypeItem> AllConjuctionTypes { get; private set; }

        public static Dictionary<string, string> AllIndices { get; private set; }

        public static Dictionary<ConditionalTradeType, string> AllConditionalTradeTypes { get; private set; }

        private ConditionalTradeType _tradeType;

        private ConjunctionTypeItem _conjunctionType;

        private ObservableCollection<ConditionOrder> _orderList;

        private ObservableCollection<ConditionOrder> _conditionList;

        private Account _accountData;

        private ConditionalTradeTypeItem _conditionalTradeType;

        private string _mFExchangeSymbol;

        private long? _amount;

        public List<ConditionalTradeTypeItem> ConditionalTradeTypeList
        {
            get { return _conditionalTradeTypeList; }
        }

        /// <summary>
        /// Runs once, before the type is first used, to fill the shared conjunction list and the
        /// type-code map.
        /// </summary>
        static ConditionalTrade()
        {
            AllConjuctionTypes = new List<ConjunctionTypeItem>()
                                     {
                                         new ConjunctionTypeItem(ConjunctionTypes.And, "A",
                                                                 "And at the same time"),
                                         new ConjunctionTypeItem(ConjunctionTypes.Or, "O",
                                                                 "Or"),
                                         new ConjunctionTypeItem(ConjunctionTypes.Then, "T",
                                                                 "Then")
                                     };

            // Contingent, MultiContingent and OneTriggersOneCancelsOther all map to "C",
            // OneCancelsOther maps to "O" and OneTriggersOther maps to "T".
            AllConditionalTradeTypes = new Dictionary<ConditionalTradeType, string>
                                           {
                                               {ConditionalTradeType.Contingent, "C"},
                                               {ConditionalTradeType.MultiContingent, "C"},
                                               {ConditionalTradeType.OneCancelsOther, "O"},
                                               {
                                                   ConditionalTradeType.OneTriggersOneCancelsOther,
                                                   "C"
                                               },
                                               {ConditionalTradeType.OneTriggersOther, "T"}
                                           };
        }

        public ConditionalTrade()
        {
            // Both lists start empty. Rows are added through AddCondition and AddOrder.
            ConditionList = new ObservableCollection<ConditionOrder>();
            OrderList = new ObservableCollection<ConditionOrder>();
        }

        #region Properties

        public ConditionalTradeType TradeType
        {
            get { return _tradeType; }
            set
            {
                // A change is raised on every assignment, even when the value is the same.
                _tradeType = value;
                RaisePropertyChanged("ConditionalTradeType");
            }
        }

        public ConjunctionTypeItem ConjunctionType
        {
            get { return _conjunctionType; }
            set
            {
                _conjunctionType = value;
                RaisePropertyChanged("ConjunctionType");
            }
        }

        public ObservableCollection<ConditionOrder> OrderList
        {
            get { return _orderList; }
            set
            {
                if (_orderList == value)
                {
                    return;
                }
                _orderList = value;
                RaisePropertyChanged("OrderList");
            }
        }

        public ObservableCollection<ConditionOrder> ConditionList
        {
            get { return _conditionList; }
            set
            {
                if (_conditionList == value)
                {
                    return;
                }
                _conditionList = value;
                RaisePropertyChanged("ConditionList");
            }
        }

        public bool IsReplace { get; set; }

        public Account AccountData
        {
            get { return _accountData; }
            set
            {
                if (_accountData == value)
                {
                    return;
                }
                _accountData = value;
                RaisePropertyChanged("AccountData");
            }
        }

        public bool ShowSecondCondition
        {
            // Computed from the count, so it is true once a second condition exists. AddCondition
            // and RemoveCondition raise it because of that.
            get { return ConditionList.Count > 1; }
        }

        public long? Amount
        {
            get { return _amount; }
            set
            {
                // The change is raised only when the value differs, with null treated as a
                // distinct value.
                if (_amount != value)
                {
                    _amount = value;
                    RaisePropertyChanged("Amount");
                }
            }
        }

        public string MFExchangeSymbol
        {
            get { return _mFExchangeSymbol; }
            set
            {
                if (value != _mFExchangeSymbol)
                {
                    _mFExchangeSymbol = value;
                    RaisePropertyChanged("MFExchangeSymbol");
                }
            }
        }

        public bool IsContingent
        {
            get
            {
                // Read from the selected type item rather than TradeType. A null selection gives
                // false.
                return SelectedConditionalTradeType != null &&
                       SelectedConditionalTradeType.Key == ConditionalTradeType.Contingent;
            }
        }

        public ConditionalTradeTypeItem SelectedConditionalTradeType
        {
            get { return _conditionalTradeType; }
            set
            {
                if (_conditionalTradeType == value)
                {
                    return;
                }
                _conditionalTradeType = value;
                RaisePropertyChanged("ConditionalTradeType");
                // IsContingent is raised too, because it is derived from this selection.
                RaisePropertyChanged("IsContingent");
            }
        }

        #endregion

        #region Methods

        public ConditionOrder AddCondition()
        {
            // New rows go to the end and the whole list is renumbered, so the new row gets Index
            // Count - 1. For example, the second condition gets 1 and shows the second-trigger
            // header.
            ConditionOrder conditionItem = new ConditionOrder(SectionType.ConditionSection);
            ConditionList.Add(conditionItem);
            UpdateIndex(SectionType.ConditionSection);
            RaisePropertyChanged("ConditionList");
            RaisePropertyChanged("ShowSecondCondition");
            return conditionItem;
        }

        public void RemoveCondition(ConditionOrder conditionItem)
        {
            // A null row, or one not in this list, is ignored. CleanUp runs before removal to
            // detach the row from the shared recent-symbols list. Renumbering then closes the gap:
            // removing the row at 0 of two gives the remaining row Index 0.
            if (conditionItem == null || !ConditionList.Contains(conditionItem))
            {
                return;
            }
            conditionItem.CleanUp();
            ConditionList.Remove(conditionItem);
            UpdateIndex(SectionType.ConditionSection);
            RaisePropertyChanged("ConditionList");
            RaisePropertyChanged("ShowSecondCondition");
        }

        public ConditionOrder AddOrder()
        {
            // Order rows are numbered separately from conditions, and each list starts at 0.
            ConditionOrder orderItem = new ConditionOrder(SectionType.OrderSection);
            OrderList.Add(orderItem);
            UpdateIndex(SectionType.OrderSection);
            RaisePropertyChanged("OrderList");
            return orderItem;
        }

        public void RemoveOrder(ConditionOrder orderItem)
        {
            // Same guard, cleanup and renumbering as RemoveCondition, applied to the order list.
            if (orderItem == null || !OrderList.Contains(orderItem))
            {
                return;
            }
            orderItem.CleanUp();
            OrderList.Remove(orderItem);
            UpdateIndex(SectionType.OrderSection);
            RaisePropertyChanged("OrderList");
        }

        public void UpdateIndex(SectionType sectionType)
        {
            // Numbers the rows of the chosen list 0, 1, 2 and so on by position. Any other section
            // type does nothing.
            int indexCount = 0;
            if (sectionType == SectionType.ConditionSection)
            {
                foreach (var conditionItem in _conditionList)
                {
                    conditionItem.Index = indexCount++;
                }
            }
            else if (sectionType == SectionType.OrderSection)
            {
                foreach (var orderItem in _orderList)
                {
                    orderItem.Index = indexCount++;
                }
            }
        }

        public void ClearTrade()
        {
            // Clears every row, symbols included, but keeps the rows in both lists.
            foreach (ConditionOrder item in ConditionList)
            {
                item.Clear();
            }
            foreach (ConditionOrder item in OrderList)
            {
                item.Clear();
            }
        }

        public void CleanUp()
        {
            // Walks from the end because each RemoveCondition or RemoveOrder call shrinks the
            // list. A forward loop would skip rows. Afterwards both lists are empty.
            for (int i = _conditionList.Count - 1; i >= 0; i--)
            {
                RemoveCondition(_conditionList[i]);
            }

            for (int i = _orderList.Count - 1; i >= 0; i--)
            {
                RemoveOrder(_orderList[i]);
            }
        }

        public void RaiseProperty(string value)
        {
            // Lets callers outside the class raise a change notification for any property name.
            RaisePropertyChanged(value);
        }

        #endregion

        #region Child Class

        /// <summary>
        /// Pairs a conjunction with its one-letter code and its display text, as listed in
        /// AllConjuctionTypes.
        /// </summary>
        public class ConjunctionTypeItem
        {
            public ConjunctionTypes Key { get; set; }

            public string Code { get; set; }

            public string Description { get; set; }

            public ConjunctionTypeItem(ConjunctionTypes key, string code, string desc)
            {
                Key = key;
                Code = code;
                Description = desc;
            }
        }

        #endregion
    }
}
