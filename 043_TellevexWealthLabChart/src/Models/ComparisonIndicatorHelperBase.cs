/*
 * Base for indicators that plot another symbol's closing prices over the main chart.
 * GenerateIndicators uses the series a subclass supplies, or a placeholder named after the symbol.
 * When a subclass's request finishes, OnRequestCompleted aligns the closes to the main bars,
 * stores them and regenerates the chart; OnRequestError drops the descriptor. Plotting goes to the
 * first pane on a second, auto-scaled axis, and _apsList remembers each plotted series so
 * RemovePlot can find it.
 */
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.Models
{
	public abstract class ComparisonIndicatorHelperBase: IndicatorHelper
	{
        /// <summary>
        /// Indexed like descriptor.Parameters: 0 symbol, 1 color, 2 thickness, 3 line style.
        /// GetSymbol and GetColor read indices 0 and 1.
        /// </summary>
        private readonly ParameterType[] _paramTypes =

            new[] { ParameterType.StringReadOnly, ParameterType.Color, ParameterType.Int, ParameterType.LineStyle};

        private readonly string[] _paramLabels =
            new[] { "Symbol", "Color", "Line Thickness", "Line Style" };
        
        private object [] _paramDefaults = new object[] {"RANDOM", Tellevex.Components.ColorComboBox.Blue, 2, LineStyleType.Solid };
        
        private Dictionary<IndicatorDescriptor, PlottedObject> _apsList;

        public ComparisonIndicatorHelperBase()
        {
        	_apsList = new Dictionary<IndicatorDescriptor, PlottedObject>();
        }

        public abstract void MakeRequest(IndicatorDescriptor indDesc);

        public abstract DataSeries GetDataSeries(IndicatorDescriptor descriptor);

        public override ParameterType[] ParameterTypes
        {
            get
            {
                return _paramTypes;
            }
        }

        public override string[] ParameterLabels
        {
            get
            {
                return _paramLabels;
            }
        }     

        public override object[] ParamDefaults
        {
            get
            {
                return _paramDefaults;
            }
        }

	    public override void GenerateIndicators(IndicatorDescriptor descriptor)
		{
            DataSeries ser = GetDataSeries(descriptor);
            if (ser != null)
            {
                descriptor.Indicators.Add(ser);
            }
            else if (Chart.Bars != null)
            {
                // The placeholder is named by the symbol, and PlotIndicator skips it while every
                // value is zero.
                DataSeries dummy = new DataSeries(Chart.Bars, GetSymbol(descriptor));
                descriptor.Indicators.Add(dummy);
            }
		}
	    
	    protected void OnRequestCompleted(IndicatorDescriptor indDesc, Bars bars)
	    {
            // With no main bars there is nothing to align the comparison data to, so the result is
            // dropped.
            if (Chart.Bars == null)
            {//if user select only comparison chart and NO MainSymbol chart
                return;
            }
            
            DataSeries ser = GenerateDataSeries(bars, Chart.Bars);

            UpdateDataSeries(indDesc, ser);

            indDesc.Indicators.Clear();
            indDesc.Indicators.Add(ser);

            // Clearing the chart and forcing recalculation makes Regenerate rebuild every
            // indicator, including this new series.
            Chart.Clear();
            Chart.Indicators.RecalculateIndicators = true;
            Chart.Regenerate();
            Chart.OnComparisonAdded(bars.Symbol);
	    }

	    protected DataSeries GenerateDataSeries(Bars bars, Bars mainSymbolBars )
        {
	        // Bars must hold at least one close, since index 0 is read.
	        var firstPrice = bars.Close[0];
	        // Synchronize aligns the comparison closes with the main bars, and leading zeros are
	        // then filled with the first close. For example, 0,0,0,50,51 with a first close of 50
	        // becomes 50,50,50,50,51 with FirstValidBar 3. Zeros after the first nonzero value
	        // stay.
	        var ser = BarScaleConverter.Synchronize(bars.Close, mainSymbolBars );
	        // replace zeros with first avail price
          for ( var t = 0; t < ser.Count; t++ )
	        {
		        if ( ser[ t ] != 0.0 )
			        break;
		        
		        ser[ t ] = firstPrice;
		        ser.FirstValidBar = t+1;
	        }

	        ser.SetDescription( bars.Symbol ); // adjusted data share symbol description
	        
	        return ser;
	    }

        protected void OnRequestError(IndicatorDescriptor indDesc)
        {
            // Cached data is dropped before the descriptor is deleted.
            RemoveIndicatorData(indDesc);

            Chart.Indicators.DeleteIndicator(indDesc, true);
        }

        protected abstract void RemoveIndicatorData(IndicatorDescriptor indDesc);

        protected abstract void UpdateDataSeries(IndicatorDescriptor indDesc, DataSeries ds);

        void PlotData(IndicatorDescriptor indDesc)
        {
            // The series is added to the dual axis once, however often it is plotted.
            if (!Chart.Panes[0].DualAxisSeries.Contains(indDesc.Indicators[0]))
            {
                Chart.Panes[0].DualAxisSeries.Add(indDesc.Indicators[0]);
            }
            var aps = new AutoScaledPlottedSeries(indDesc.Indicators[0], Chart, Chart.Panes[0]);
            aps.Color = (System.Windows.Media.Color)indDesc.Parameters[1];
            aps.Width = System.Convert.ToInt32(indDesc.Parameters[2]);
            aps.LineStyle = (LineStyleType)indDesc.Parameters[3];

            Chart.Panes[0].PlotIndicator(aps, indDesc, true);
            // A descriptor already in _apsList makes Add throw, so RemovePlot must run before the
            // same descriptor is plotted again.
            _apsList.Add(indDesc, aps);

        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            if (indDesc.Indicators.Count > 0 && !IsDummyDataSeries(indDesc.Indicators[0]))
                PlotData(indDesc);
        }

        public override void RemoveIndicator(IndicatorDescriptor indDesc)
        {
            base.RemoveIndicator(indDesc);

            RemoveIndicatorData(indDesc);
        }

        /// <summary>
        /// An empty series, or one that is all zeros, counts as a placeholder, so a real series of
        /// only zeros is not drawn either.
        /// </summary>
        private bool IsDummyDataSeries(DataSeries ds)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i] != 0)
                    return false;
            }
            return true;
        }

        public virtual void ClearData()
        {
        }

	    public override System.Windows.Media.Color GetColor(IndicatorDescriptor indDesc)
	    {
		    return (System.Windows.Media.Color) indDesc.Parameters[1];
	    }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_apsList.ContainsKey(indDesc))
            {
                Chart.Panes[0].RemovePlot(_apsList[indDesc]);
                _apsList.Remove(indDesc);
            }
        }

        public static void SetColorByIndex(IndicatorDescriptor indDesc, int index)
        {
            // Colors cycle by index: with five colors, index 7 picks Colors[2].
            indDesc.Parameters[1] = Tellevex.Components.ColorComboBox.Colors[index % Tellevex.Components.ColorComboBox.Colors.Length];
        }

        public static string GetSymbol(IndicatorDescriptor indDesc)
        {
            return (string)indDesc.Parameters[0];
        }
	}
}
