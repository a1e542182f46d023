/*
 * Plots another symbol's closing prices as a line indicator in a separate chart pane. Subclasses
 * fetch the data in MakeRequest and report back through OnRequestCompleted or OnRequestError. The
 * completion path aligns the external closes to the chart's bars, stores the result in the
 * descriptor and through UpdateDataSeries, then clears and regenerates the chart.
 * GenerateIndicators supplies the subclass's series, or a placeholder series. PlotIndicator draws
 * into a pane named after the symbol or TargetPane, and it skips a series whose values are all
 * zero. The four parameter arrays share their indexes: symbol, color, thickness, line style.
 */
using System;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
	public abstract class ExternalSymbolIndicatorHelperBase : IndicatorHelper
	{
		private readonly string _friendlyName;
		/// <summary>
		/// Index 0 holds the symbol that Symbol reads, and the Color setter overwrites index 1, so
		/// these arrays must stay aligned with _paramLabels and _paramTypes.
		/// </summary>
		private readonly object[] _paramDefaults;
		private readonly string[] _paramLabels;
		private readonly ParameterType[] _paramTypes;
		private Color _color;
		private string _desc;
		/// <summary>
		/// PlotData sets this and PlotIndicator sets _target, and RemovePlot clears both together;
		/// RemovePlot does nothing unless both are set.
		/// </summary>
		private LineSeriesStyle _lss;
		private ChartPane _target;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExternalSymbolIndicatorHelperBase(UserControls.Chart chart, string symbol, string symbolDesc, string friendlyName)
		{
			_color = Colors.Black;
			_paramLabels = new string[] { "Symbol", "Color", "Line Thickness", "Line Style" };
			_paramDefaults = new object[] { symbol, Components.ColorComboBox.Black, 1, LineStyleType.Solid };
			_paramTypes = new ParameterType[] { ParameterType.StringReadOnly, ParameterType.Color, ParameterType.Int, ParameterType.LineStyle };
			TargetPane = string.Empty;
			_desc = symbolDesc;
			_friendlyName = friendlyName;
			Chart = chart;
		}

		public abstract void MakeRequest(IndicatorDescriptor indDesc);

		protected abstract DataSeries GetDataSeries();

		/// <summary>
		/// update data series
		/// </summary>
		protected abstract void UpdateDataSeries(DataSeries ds);

		/// <summary>
		/// The symbol
		/// </summary>
		public string Symbol
		{
			get
			{
				if (_paramDefaults[0] != null)
					return _paramDefaults[0].ToString();
				return string.Empty;
			}
		}

		public string SymbolDescription
		{
			get { return _desc; }
			set { _desc = value; }
		}

		public string TargetPane { get; set; }

		public Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
				// Keeps the default color parameter in step with _color, so ParamDefaults reports
				// the same color.
				_paramDefaults[1] = value;
			}
		}

		/// <summary>
		/// The friendly name of the indicator
		/// </summary>
		public override string FriendlyName
		{
			get { return _friendlyName; }
		}

		/// <summary>
		/// Parameter types
		/// </summary>
		public override ParameterType[] ParameterTypes
		{
			get { return _paramTypes; }
		}

		/// <summary>
		/// Parameter Labels
		/// </summary>
		public override string[] ParameterLabels
		{
			get { return _paramLabels; }
		}

		/// <summary>
		/// Parameter defaults
		/// </summary>
		public override object[] ParamDefaults
		{
			get { return _paramDefaults; }
		}

		public override Color GetColor(IndicatorDescriptor indDesc)
		{
			// Reads the descriptor's own parameter at index 1 rather than _color, and the cast
			// expects a Color value there.
			return (Color) indDesc.Parameters[1];
		}

		public override void GenerateIndicators(IndicatorDescriptor descriptor)
		{
			GenerateData(descriptor);
		}

		private void GenerateData(IndicatorDescriptor descriptor)
		{
			var ds = GetDataSeries();
			if (ds != null)
			{
				descriptor.Indicators.Add(ds);
			}
			else
			{
				// When the subclass has no series yet, a new series on Chart.Bars is added so the
				// descriptor still has an indicator; PlotIndicator skips it if all its values are
				// zero.
				var newDs = new DataSeries(Chart.Bars, _desc);
				descriptor.Indicators.Add(newDs);
			}
		}

		public override void PlotIndicator(IndicatorDescriptor indDesc)
		{
			// For example, Symbol "SPY" with an empty TargetPane gives "External-SPY", and
			// TargetPane "Price" gives "External-Price". The pane is created even when nothing is
			// plotted.
			var newTargetPaneName = string.IsNullOrEmpty(TargetPane) ? string.Format("External-{0}", Symbol) : string.Format("External-{0}", TargetPane);
			_target = CreateTargetPane(newTargetPaneName);
			if (indDesc.Indicators.Count > 0 && !IsDummyDataSeries(indDesc.Indicators[0]))
				PlotData(indDesc);
		}

		/// <summary>
		/// An empty series also counts as a dummy, because the loop never runs and the method
		/// returns true.
		/// </summary>
		private bool IsDummyDataSeries(DataSeries ds)
		{
			for (int i = 0; i < ds.Count; ++i)
			{
				if (ds[i] != 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// ClearData
		/// </summary>
		public virtual void ClearData(){}

		protected void OnRequestCompleted(IndicatorDescriptor indDesc, Bars bars)
		{
			// Without chart bars there is nothing to align the external data to, so the result is
			// dropped.
			if (Chart.Bars == null)
				return;

			var generatedSeries          = GenerateDataSeries(bars, Chart.Bars);

			// Clearing before adding leaves exactly one series at index 0, which is the index
			// PlotIndicator and PlotData read.
			indDesc.Indicators.Clear();
			indDesc.Indicators.Add(generatedSeries);
			UpdateDataSeries(generatedSeries);

			Chart.Clear();
			Chart.Regenerate();
		}

		protected DataSeries GenerateDataSeries(Bars bars, Bars mainSymbolBars)
		{
			// Backward fill the leading zeros of the synchronized series with the first value
			var firstValidValue = bars.Close[0];
			// Synchronize aligns the external closes to the main symbol's bars. The loop then
			// replaces the leading zeros with the first close. For example, [0,0,5,6] with
			// bars.Close[0]=4 becomes [4,4,5,6], and FirstValidBar ends at 2.
			var generatedSeries          = BarScaleConverter.Synchronize(bars.Close, mainSymbolBars);
			for (int i = 0; i < generatedSeries.Count; i++)
			{
				if (generatedSeries[i] != 0)
					break;
				generatedSeries[i] = firstValidValue;
				generatedSeries.FirstValidBar = i + 1;
			}

			// Make sure the description is correct
			generatedSeries.SetDescription(bars.Symbol);
			return generatedSeries;
		}

		/// <summary>
		/// OnRequestError
		/// </summary>
		protected void OnRequestError(IndicatorDescriptor indDesc)
		{
			// On error, the subclass's cached data is dropped through ClearData before the chart
			// is cleared and regenerated.
			ClearData();
			Chart.Clear();
			Chart.Regenerate();
		}

		private void PlotData(IndicatorDescriptor indDesc)
		{
			if (indDesc.Indicators.Count > 0)
			{
				// Parameters 1 to 3 become the color, width and line style. Convert.ToInt32
				// accepts the boxed width whatever its numeric type.
				_lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true)
					   	{
					   		Color = (Color) indDesc.Parameters[1],
					   		Width = Convert.ToInt32(indDesc.Parameters[2]),
					   		LineStyle = (LineStyleType) indDesc.Parameters[3],
					   	};
				_target.PlotIndicator(_lss, indDesc, true);
			}
		}

		public override void RemovePlot(IndicatorDescriptor indDesc)
		{
			if (_lss != null && _target != null)
			{
				_target.RemovePlot(_lss);
				// Nulling both fields makes a second RemovePlot call a no-op until the next plot.
				_target = null;
				_lss = null;
			}
		}
	}
}
