/*
 * Shows a maximum gain or loss amount as text and sets its visibility and state flags from a
 * GainLossValue. Setting MaxGainLossValue drives everything: its change callback copies the
 * value's Type into GainLossType, recomputes the IsFixed, IsUnlimitedGain and IsUnlimitedLoss
 * flags, rebuilds Text and then raises ValueChanged. The type, text and flag properties have
 * private setters, so other code can only read them. They keep their defaults until a
 * MaxGainLossValue is first assigned.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	// ------------------------------------------------------------
	// Imports
	// ------------------------------------------------------------
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using System.Windows.Media.Animation;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

	// ------------------------------------------------------------
	public class GainLossMarker : Control
	{
		// ------------------------------------------------------------
		#region Dependency Properties 
		// ------------------------------------------------------------

		public static readonly DependencyProperty GainLossTypeProperty = DependencyProperty.Register("GainLossType", typeof(GainLossType), typeof(GainLossMarker), new PropertyMetadata(GainLossType.Fixed));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(GainLossMarker), new PropertyMetadata(string.Empty));
		/// <summary>
		/// Only this property has a change callback, so assigning it is what refreshes every
		/// read-only property. ValueFormat is read only at that moment.
		/// </summary>
		public static readonly DependencyProperty MaxGainLossValueProperty = DependencyProperty.Register("MaxGainLossValue", typeof(GainLossValue), typeof(GainLossMarker), new PropertyMetadata(OnValueChanged));
		public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register("ValueFormat", typeof(string), typeof(GainLossMarker), new PropertyMetadata(string.Empty));
		/// <summary>
		/// These flags go through the generic helper, so each is a bool that stays false until a
		/// value arrives.
		/// </summary>
		public static readonly DependencyProperty HasNoGainLossProperty = Register<bool>("HasNoGainLoss");
		public static readonly DependencyProperty IsFixedProperty = Register<bool>("IsFixed");
		public static readonly DependencyProperty IsUnlimitedGainProperty = Register<bool>("IsUnlimitedGain");
		public static readonly DependencyProperty IsUnlimitedLossProperty = Register<bool>("IsUnlimitedLoss");

		#endregion Dependency Properties 
		// ------------------------------------------------------------

		// ------------------------------------------------------------
		#region Events 
		// ------------------------------------------------------------

		public event EventHandler<ValueChangedEventArgs<GainLossValue>> ValueChanged;

		#endregion Events 
		// ------------------------------------------------------------

		// ------------------------------------------------------------
		#region Constructors 
		// ------------------------------------------------------------

		static GainLossMarker()
		{
		}

		public GainLossMarker()
		{
			// Points the control at the theme style keyed by its own type, which supplies its
			// default template.
			this.DefaultStyleKey = typeof(GainLossMarker);
		}

		#endregion Constructors 
		// ------------------------------------------------------------

		// ------------------------------------------------------------
		#region Public Members 
		// ------------------------------------------------------------

		// ------------------------------------------------------------
		public GainLossType GainLossType
		{
			get { return (GainLossType)GetValue(GainLossTypeProperty); }
			private set { SetValue(GainLossTypeProperty, value); }
		}

		// ------------------------------------------------------------
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			private set { SetValue(TextProperty, value); }
		}

		// ------------------------------------------------------------
		public GainLossValue MaxGainLossValue
		{
			get { return (GainLossValue)GetValue(MaxGainLossValueProperty); }
			set { SetValue(MaxGainLossValueProperty, value); }
		}

		// ------------------------------------------------------------
		public string ValueFormat
		{
			get { return (string)GetValue(ValueFormatProperty); }
			set { SetValue(ValueFormatProperty, value); }
		}

		// ------------------------------------------------------------
		public bool HasNoGainLoss
		{
			get { return (bool)GetValue(HasNoGainLossProperty); }
			private set { SetValue(HasNoGainLossProperty, value); }
		}

		// ------------------------------------------------------------
		public bool IsFixed
		{
			get { return (bool)GetValue(IsFixedProperty); }
			private set { SetValue(IsFixedProperty, value); }
		}

		// ------------------------------------------------------------
		public bool IsUnlimitedGain
		{
			get { return (bool)GetValue(IsUnlimitedGainProperty); }
			private set { SetValue(IsUnlimitedGainProperty, value); }
		}

		// ------------------------------------------------------------
		public bool IsUnlimitedLoss
		{
			get { return (bool)GetValue(IsUnlimitedLossProperty); }
			private set { SetValue(IsUnlimitedLossProperty, value); }
		}

		#endregion Public Members 
		// ------------------------------------------------------------


		// ------------------------------------------------------------
		#region Private Members 
		// ------------------------------------------------------------

		// ------------------------------------------------------------
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The static callback forwards to the instance. The cast holds because the property is
			// registered with GainLossMarker as its owner.
			GainLossMarker gainLossMarker = (GainLossMarker)d;
			gainLossMarker.OnValueChanged((GainLossValue)e.OldValue, (GainLossValue)e.NewValue);
		}

		// ------------------------------------------------------------
		private void OnValueChanged(GainLossValue oldValue, GainLossValue newValue)
		{
			// GainLossType is set first because the flags and UpdateText read it back rather than
			// using newValue directly.
			this.GainLossType = newValue.Type;

			this.IsFixed = this.GainLossType == GainLossType.Fixed;
			// Across the listed types the flags are exclusive: Fixed sets only IsFixed, Unlimited
			// or Substantial only IsUnlimitedGain, and PositiveLoss or NegativeLoss only
			// IsUnlimitedLoss. Any other type value leaves all three false.
			this.IsUnlimitedGain = this.GainLossType == GainLossType.Unlimited || this.GainLossType == GainLossType.Substantial;
			this.IsUnlimitedLoss = this.GainLossType == GainLossType.PositiveLoss || this.GainLossType == GainLossType.NegativeLoss;

			// Text is rebuilt before the event fires, so ValueChanged handlers already see the new
			// Text and flags.
			this.UpdateText();
			this.RaiseValueChanged(oldValue, newValue);
		}

		// ------------------------------------------------------------
		private void UpdateText()
		{
			// A type outside these five cases leaves Text and Visibility unchanged.
			switch (this.GainLossType)
			{
				case GainLossType.Fixed:
					// The fixed amount is hidden when it has no value or is zero within
					// double.Epsilon. For example, 0 collapses the marker while 150 shows it.
					this.Visibility = (this.MaxGainLossValue.Value.HasValue && Math.Abs(this.MaxGainLossValue.Value.Value - 0) > double.Epsilon) ? Visibility.Visible : Visibility.Collapsed;
					var format = string.IsNullOrEmpty(this.ValueFormat) ? string.Empty : this.ValueFormat;
					// The inner Format builds a composite format string from ValueFormat, so "C"
					// gives "{0:C}". The outer Format then applies that string to the amount.
					this.Text = string.Format(string.Format("{{0:{0}}}", format), this.MaxGainLossValue.Value);
					break;

				case GainLossType.Unlimited:
				// PositiveLoss shares the "Unlimited" text, while NegativeLoss below shares
				// "Substantial", although both set IsUnlimitedLoss.
				case GainLossType.PositiveLoss:
					this.Visibility = Visibility.Visible;
					this.Text = "Unlimited";
					break;

				case GainLossType.Substantial:
				case GainLossType.NegativeLoss:
					this.Visibility = Visibility.Visible;
					this.Text = "Substantial";
					break;
			}
		}

		// ------------------------------------------------------------
		private void RaiseValueChanged(GainLossValue oldValue, GainLossValue newValue)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot leave a null to invoke.
			var valueChanged = this.ValueChanged;
			if (valueChanged != null)
			{
				valueChanged(this, new ValueChangedEventArgs<GainLossValue>(oldValue, newValue));
			}
		}

		// ------------------------------------------------------------
		private static DependencyProperty Register<T>(string propertyName)
		{
			// Registers a property owned by this control with default(T) as its default value
			// (false for bool) and no change callback.
			return DependencyProperty.Register(propertyName, typeof(T), typeof(GainLossMarker), new PropertyMetadata(default(T)));
		}

		#endregion Private Members 
		// ------------------------------------------------------------
	}
}
