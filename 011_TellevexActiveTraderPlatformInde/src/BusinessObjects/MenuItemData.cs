using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Represent the data and functionality for single 
    /// menu item
    /// </summary> 
    public class MenuItemData : ValidatingObservableObject
    {
        #region member data

        // member data
        private string _itemText;
        private string _templateName;
        private bool _isChecked;
        private bool _isSelected;
        /// <summary>
        /// Items start enabled, visible and tab stops unless told otherwise.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isVisible = true;
        private bool _isTabStop = true;
        /// <summary>
        /// NaN means no width has been set. Because NaN never equals itself, assigning NaN again
        /// still raises CurrentDisplayWidth.
        /// </summary>
        private double _itemDisplayWidth = double.NaN;
        /// <summary>
        /// Created once and never replaced, so anything bound to Items keeps seeing the same
        /// collection.
        /// </summary>
        private ObservableCollection<MenuItemData> _childItems = new ObservableCollection<MenuItemData>();

        #endregion

        #region construction

        public MenuItemData()
        {

        }

        #endregion

        #region properties

        /// <summary>
        /// determines whether the item is currently 
        /// in selected state
        /// </summary> 
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Like the other backed properties, this raises a change notification only when
                // the value really changes.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Determines whether the menu item is 
        /// currently enabled to execute 
        /// actions(OnClick).
        /// </summary> 
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Determines whether the menu item is 
        /// currently visible to the user.
        /// </summary> 
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Determines whether the menu item is 
        /// a separator.
        /// </summary>
        public bool IsSeparator
        {
            // This and the other auto-properties raise no change notification, so they should be
            // set before the item is bound.
            get;
            set;
        }

        /// <summary>
        /// Determines whether the menu item is 
        /// checkable.
        /// </summary> 
        public bool IsCheckable
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether the menu item is 
        /// currently checked.
        /// </summary> 
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Determines available display width for menu items.
        /// </summary> 
        public double CurrentDisplayWidth
        {
            get
            {
                return _itemDisplayWidth;
            }
            set
            {
                if (_itemDisplayWidth != value)
                {
                    _itemDisplayWidth = value;
                    RaisePropertyChanged("CurrentDisplayWidth");
                }
            }
        }

        /// <summary>
        /// Determines if current panel’s behavior is same as 
        /// TabStop behavior in Windows forms
        /// </summary> 
        public bool IsTabStop
        {
            get { return _isTabStop; }
            set
            {
                if (_isTabStop != value)
                {
                    _isTabStop = value;
                    RaisePropertyChanged("IsTabStop");
                }
            }
        }

        /// <summary>
        /// Icon associated the menu item
        /// </summary>
        public object Icon
        {
            get;
            set;
        }

        /// <summary>
        /// Displayed text for the menu item 
        /// </summary>
        public string Text
        {
            get { return _itemText; }
            set
            {
                if (_itemText != value)
                {
                    _itemText = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Determines whether the menu item is the 
        /// displayed item in the navigation bar.
        /// </summary>
        public bool IsHeader
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether the menu item stays open 
        /// in a sub-menu when clicked.
        /// </summary> 
        public bool StaysOpenOnClick
        {
            get;
            set;
        }

        /// <summary>
        /// Template name associated with the menu item.
        /// </summary>
        public string TemplateName
        {
            get
            {
                return _templateName;
            }
            set
            {
                if (_templateName != value)
                {
                    _templateName = value;
                    RaisePropertyChanged("TemplateName");
                }
            }
        }

        #endregion

        #region child items
        /// <summary>
        /// Exposes the live child collection. Adding or removing here raises collection change
        /// events through the underlying ObservableCollection.
        /// </summary>
        public IList<MenuItemData> Items
        {
            get
            {
                return _childItems;
            }
        }

        #endregion

        #region actions


        /// <summary>
        /// Invoked when the menu item 
        /// is clicked by the user.
        /// </summary> 
        public virtual void OnClick()
        {
            
        }

        /// <summary>
        /// Returns menu item's text.
        /// </summary>
        /// <returns>menu item's text</returns>
        public override string ToString()
        {
            // This can be null when no text has been assigned.
            return Text;
        }
        #endregion

        /// <summary>
        /// The default does nothing on load. Derived items override it as needed.
        /// </summary>
        public virtual void OnLoad()
        {
        }

        /// <summary>
        /// The base item can always execute. Derived items narrow this by overriding.
        /// </summary>
        public virtual bool CanExecute()
        {
            return true;
        }
    }
}
