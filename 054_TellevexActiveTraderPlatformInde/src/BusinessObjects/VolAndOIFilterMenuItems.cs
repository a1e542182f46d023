/*
 * Drives a three-item filter menu for option-chain volume and open interest. The first item clears
 * both filters, and the other two hold typed input. Text typed into an input item is parsed into
 * an int?. A real change then calls back into this class, which selects that item, rewrites the
 * root menu text and raises VolAndOIFilterChanged with both current values. SetVolAndOIFilter
 * writes both values directly, skipping the per-item callbacks, and then raises the event once.
 */
using Telerik.Windows.Controls;
using System;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class VolAndOIFilterMenuItems : OptionChainMenuItems
    {
        /// <summary>
        /// The empty item is the initial SelectedItem. The two input items hold the actual filter
        /// values, which VolumeFilter and OpenIntFilter read back.
        /// </summary>
        VolAndOIFilterMenuItem emptyFilter;
        VolumeFilterMenuItem volFilter;
        OpenInterestFilterMenuItem openIntFilter;
        public event EventHandler<VolAndOIFilterChangedEventArgs> VolAndOIFilterChanged;

        public VolAndOIFilterMenuItems()
        {
            // The chained assignment makes the empty item both the SelectedItem and the
            // emptyFilter field.
            this.RootItem.Items.Add(base.SelectedItem = this.emptyFilter = new VolAndOIFilterMenuItem(this.ClearVolAndOIFilters)
            {
                Text = "All Volume & Open Int",
                IsEmptyFilterItem = true
            });

            this.RootItem.Items.Add(this.volFilter = new VolumeFilterMenuItem(this.OnVolumeFilterSelected)
            {
                Text = string.Empty,
                IsEmptyFilterItem = false,
                StaysOpenOnClick = true
            });

            this.RootItem.Items.Add(this.openIntFilter = new OpenInterestFilterMenuItem(this.OnOpenIntFilterSelected)
            {
                Text = string.Empty,
                IsEmptyFilterItem = false,
                StaysOpenOnClick = true
            });
        }

        /// <summary>
        /// Does nothing when the empty item is already selected, so repeated clears raise no extra
        /// event. Otherwise it resets both values to null and raises the change through
        /// SetVolAndOIFilter.
        /// </summary>
        public void ClearVolAndOIFilters()
        {
            if (this.SelectedItem != this.emptyFilter)
            {
                this.SelectedItem = this.emptyFilter;
                this.SetVolAndOIFilter(null, null);
            }
        }

        /// <summary>
        /// Called by the Volume setter after a change. If both filters are now null it falls back
        /// to clearing; otherwise the volume item becomes selected.
        /// </summary>
        internal void OnVolumeFilterSelected()
        {
            if (this.VolumeFilter == null && this.OpenIntFilter == null)
            {
                this.ClearVolAndOIFilters();
            }
            else
            {
                this.SelectedItem = this.volFilter;
                this.OnVolAndOIFilterChanged();
            }
        }

        internal void OnOpenIntFilterSelected()
        {
            if (this.VolumeFilter == null && this.OpenIntFilter == null)
            {
                this.ClearVolAndOIFilters();
            }
            else
            {
                this.SelectedItem = this.openIntFilter;
                this.OnVolAndOIFilterChanged();
            }
        }

        internal void OnVolAndOIFilterChanged()
        {
            // The root text is refreshed before subscribers are notified.
            this.SetRootMenuText();

            if (this.VolAndOIFilterChanged != null)
                this.VolAndOIFilterChanged(this, new VolAndOIFilterChangedEventArgs(this.VolumeFilter, this.OpenIntFilter));
        }

        void SetRootMenuText()
        {
            // Values are formatted with the n0 specifier, so in a culture with comma grouping,
            // volume 1500 and open interest 200 show as "Vol/OI > 1,500/200".
            if (this.VolumeFilter != null && this.OpenIntFilter != null)
                this.RootItem.Text = string.Format("Vol/OI > {0:n0}/{1:n0}", this.VolumeFilter.Value, this.OpenIntFilter.Value);
            else if (this.VolumeFilter != null)
                this.RootItem.Text = string.Format("Volume Above {0:n0}", this.VolumeFilter.Value);
            else if (this.OpenIntFilter != null)
                this.RootItem.Text = string.Format("Open Int Above {0:n0}", this.OpenIntFilter.Value);
            else
            {
                // When both filters are null the root text is left unchanged and only the input
                // texts are emptied. Setting the text to empty sets the value to null, which
                // already matches, so no callback runs again.
                this.volFilter.VolumeStr = "";
                this.openIntFilter.OpenInterestStr = "";
            }
        }

        public void SetVolAndOIFilter(int? newVolume, int? newOpenInt)
        {
            // SetVolume and SetOpenInt write the backing fields without the negative check and
            // without calling back. That way the event below fires once instead of once per item.
            this.volFilter.SetVolume(newVolume);
            this.openIntFilter.SetOpenInt(newOpenInt);
            this.OnVolAndOIFilterChanged();
        }

        public int? VolumeFilter
        {
            get { return this.volFilter.Volume; }
        }

        public int? OpenIntFilter
        {
            get { return this.openIntFilter.OpenInterest; }
        }
    }

    /// <summary>
    /// Base class for the three items. It stores the callback given by the owning menu and turns on
    /// explicit validation.
    /// </summary>
    public class VolAndOIFilterMenuItem : MenuItemData
    {
        protected Action OnClickAction;

        public VolAndOIFilterMenuItem(Action onClick)
        {
            OnClickAction = onClick;
            UseExplicitValidation = true;
        }

        public override void OnClick()
        {
            if (IsEmptyFilterItem == false)
                //Do nothing on click. We need this to be a non-disabled menu item but
                //we do not want anything to happen on click.
                return;

            // Only the empty item reaches this call, so its click runs ClearVolAndOIFilters. The
            // input items trigger their callbacks from their property setters instead.
            OnClickAction();
        }

        public bool IsEmptyFilterItem { get; set; }
    }

    public class VolumeFilterMenuItem : VolAndOIFilterMenuItem
    {
        private int? volume = null;
        private string _volumeStr = "";
        private static PropertyChangedEventArgs VolumeChangedEventArgs = new PropertyChangedEventArgs("Volume");

        public VolumeFilterMenuItem(Action onClick) : base(onClick)
        {

        }

        /// <summary>
        /// Typed volume. A null value means no volume filter.
        /// </summary>
        public int? Volume
        {
            get
            {
                return volume;
            }
            set
            {
                // An unchanged value is a no-op. A negative value records an error and keeps the
                // previous value. Any other change is stored, its error is cleared, listeners are
                // notified, and the owner's callback runs.
                if (volume != value)
                {
                    if (value.HasValue && value < 0)
                    {
                        SetError("Volume", "Enter a positive value");
                        return;
                    }

                    volume = value;
                    ClearError("Volume");
                    RaisePropertyChanged("Volume");
                    OnClickAction();
                }
            }
        }

        public string VolumeStr
        {
            get
            {
                return _volumeStr;
            }
            set
            {
                // The incoming text must not be null, because Trim is called on it.
                value = value.Trim();

                // The text error is cleared only when the trimmed text differs from the stored
                // text.
                if (_volumeStr != value)
                    ClearError("VolumeStr");

                _volumeStr = value;

                if (string.IsNullOrEmpty(value))
                    Volume = null;
                else
                {
                    int thisVolume;
                    // The TryParse result is ignored. Text that fails to parse leaves thisVolume
                    // at 0, so it sets Volume to 0. Invariant-culture grouping and a sign are
                    // accepted: "1,500" gives 1500, and "-3" gives -3, which the Volume setter
                    // then rejects.
                    int.TryParse(value, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out thisVolume);
                    Volume = thisVolume;
                }

                RaisePropertyChanged("VolumeStr");
            }
        }

        /// <summary>
        /// A direct write used by the owning menu. It skips the negative check and does not run the
        /// callback.
        /// </summary>
        public void SetVolume(int? newVolume)
        {
            this.volume = newVolume;
            ClearError("Volume");
            RaisePropertyChanged("Volume");
        }
    }

    public class OpenInterestFilterMenuItem : VolAndOIFilterMenuItem
    {
        private int? openInt = null;
        private string _openInterestStr = "";
        private static PropertyChangedEventArgs OpenIntChangedEventArgs = new PropertyChangedEventArgs("OpenInterest");

        public OpenInterestFilterMenuItem(Action onClick)
            : base(onClick)
        {

        }

        /// <summary>
        /// Mirrors Volume: equal values are ignored, negatives record an error and are not stored,
        /// and any other change notifies and runs the callback.
        /// </summary>
        public int? OpenInterest
        {
            get
            {
                return openInt;
            }
            set
            {
                if (openInt != value)
                {
                    if (value.HasValue && value < 0)
                    {
                        SetError("OpenInterest", "Enter a positive value");
                        return;
                    }

                    openInt = value;
                    ClearError("OpenInterest");
                    RaisePropertyChanged("OpenInterest");
                    OnClickAction();
                }
            }
        }

        public string OpenInterestStr
        {
            get
            {
                return _openInterestStr;
            }
            set
            {
                // The same trimming and parsing rules as VolumeStr apply. Unparseable text becomes
                // 0, and negative text is rejected by the OpenInterest setter.
                value = value.Trim();

                if (_openInterestStr != value)
                    ClearError("OpenInterestStr");

                _openInterestStr = value;

                if (string.IsNullOrEmpty(value))
                    OpenInterest = null;
                else
                {
                    int newInterest;
                    int.TryParse(value, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out newInterest);
                    OpenInterest = newInterest;
                }

                RaisePropertyChanged("OpenInterestStr");
            }
        }

        /// <summary>
        /// A direct write used by SetVolAndOIFilter, with no validation and no callback.
        /// </summary>
        public void SetOpenInt(int? newOpenInt)
        {
            this.openInt = newOpenInt;
            ClearError("OpenInterest");
            RaisePropertyChanged("OpenInterest");
        }
    }

    /// <summary>
    /// Carries both filter values at the moment of the change. A null value means that filter is
    /// off.
    /// </summary>
    public class VolAndOIFilterChangedEventArgs : EventArgs
    {
        public VolAndOIFilterChangedEventArgs(int? volume, int? openInt)
        {
            this.Volume = volume;
            this.OpenInt = openInt;
        }

        public int? Volume { get; private set; }

        public int? OpenInt { get; private set; }
    }
}
