/*
 * Wraps a chart calculator that is built from chart XML and then answers value queries for a given
 * date and price. InitialiseCalculator must succeed first. It creates the calculator from the
 * parameters element and stores the id of the first chart and of that chart's first series, and
 * GetResult passes both ids back in on every call. Both methods log exceptions and absorb them
 * instead of throwing.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.Services 
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    using DalbeBex.Calculator;

    using Tellevex.Ralrivik.Commons.Services.Logging;

    using Tellevex.OptionsCalculator.Common;
    using Tellevex.OptionsCalculator.Common.Services;

    /// <summary>
    /// NonShared gives each importer its own instance, so one instance's calculator and ids are not
    /// seen by another.
    /// </summary>
    [Export(typeof(IDynamicCalculatorServices))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DynamicCalculatorServices : IDynamicCalculatorServices
    {
        private DalbeBex.Calculator.Calculator _lpCalculator;
           
        private int _chartId;
        private int _seriesId;
        private bool _initialised;

        public bool Initialised 
        {
            get
            {
                return _initialised;
            }
            set
            {
                _initialised = value;
            }
        }

        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger Logger { get; set; }

        public void InitialiseCalculator(string ProbabilityDataXml)
        {
            string chartDataXml = ProbabilityDataXml;
            // Null or empty input does nothing and leaves Initialised at its previous value.
            if(!string.IsNullOrEmpty(chartDataXml))
            {
                
                StringReader sr = new StringReader(chartDataXml);
                try
                {
                    XmlReader xr = XmlReader.Create(sr);
                    XDocument xmlResult = XDocument.Load(xr);
             
                    
                    // A missing ft, chartData or parameters element makes this chain throw, and
                    // the catch below turns that into Initialised = false.
                    XElement parameters = xmlResult.Element("ft").Element("chartData").Element("parameters");
                    _lpCalculator = new Calculator(parameters);
                    _chartId = Convert.ToInt32(xmlResult.Element("ft").Element("chartData").Element("charts").Element("chart").Attribute("id").Value);
                    _seriesId =Convert.ToInt32(xmlResult.Element("ft").Element("chartData").Element("charts").Element("chart").Element("seriesCollection").Element("series").Attribute("id").Value);

                    // Set only after all three values are read. If an id fails to parse, the
                    // calculator created above stays assigned but Initialised is false.
                    Initialised = true;
                }
                catch (Exception ex)
                {
                    Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(1), ex);

                    Initialised = false;
                }
            }

        }


        public double GetResult(DateTime date,double priceProbPrice)
        { 
             
            try
            {
                return _lpCalculator.GetResult(_chartId, _seriesId, date, priceProbPrice);
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(1), ex);
                // A failed lookup, including a call made before any successful initialisation,
                // yields 0.0, which callers cannot tell from a real zero result.
                return 0.0;
            }

        }


    }
}
