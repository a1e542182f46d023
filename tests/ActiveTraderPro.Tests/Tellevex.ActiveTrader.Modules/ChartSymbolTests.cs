/*
 * Shows that a symbol typed into the chart tool reaches the tab chart as a history request.
 * Answering builds remoting proxies that record calls and answer from a dictionary keyed by method
 * name. These proxies are exported into a container that becomes the global class factory's
 * container before the view model is built. Setting DisplaySymbol must then call RequestData on
 * the chart and update the base context's symbol, both in upper case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons.Reactive;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Charts
{
    /// <summary>
    /// The chart tool's header binds its symbol box to ChartViewModel.DisplaySymbol: a symbol typed
    /// there asks the tab chart for that symbol's history.
    /// </summary>
    [Collection("Kali class factory")]
    public class ChartSymbolTests
    {
        /// <summary>An object of interface T that records the calls made on it and answers from the given values (a default otherwise).</summary>
        private class Answering<T> : RealProxy
        {
            /// <summary>
            /// Maps a method name to its return value; a getter is keyed by its accessor name, as
            /// in get_BaseContext.
            /// </summary>
            private readonly Dictionary<string, object> _answers;
            /// <summary>
            /// One entry per call, made of the name and the comma-joined arguments, for example
            /// RequestData(MSFT).
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public Answering(Dictionary<string, object> answers) : base(typeof(T)) { _answers = answers; }

            public T Object { get { return (T)GetTransparentProxy(); } }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + "(" + string.Join(",", call.InArgs) + ")");
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object value;
                // Members without a configured answer return their return type's default: zero or
                // false for value types, null otherwise.
                if (!_answers.TryGetValue(call.MethodName, out value))
                    value = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ASymbolEnteredInTheHeaderAsksTheChartForItsHistory()
        {
            var chart = new Answering<ITabChartViewModel>(new Dictionary<string, object>());
            // The catalog holds only Context; every other part is exported as a value so that the
            // view model resolves the recording proxies.
            var container = new CompositionContainer(new TypeCatalog(typeof(Context)), true);
            container.ComposeExportedValue<ILog>(new RecordingLog());
            container.ComposeExportedValue(chart.Object);
            container.ComposeExportedValue(new Answering<IQuotePreference>(new Dictionary<string, object> { { "get_UsedSymbolsList", new ObservableCollection<string>() } }).Object);
            container.ComposeExportedValue(new Answering<IQuoteService>(new Dictionary<string, object>()).Object);
            container.ComposeExportedValue(new Answering<IContextViewModel>(new Dictionary<string, object> { { "get_BaseContext", new Context() } }).Object);
            // The container must be in place before the view model is constructed.
            ClassFactory.Container = container;

            var tool = new ChartViewModel(new RecordingLog(), null, new SubjectSubscriptionService(), null);
            // The symbol is typed in lower case while the assertions expect MSFT, so the view
            // model must upper-case it before passing it on.
            tool.DisplaySymbol = "msft";

            Assert.Contains("RequestData(MSFT)", chart.Calls);
            Assert.Equal("MSFT", tool.ContextViewModel.BaseContext.Symbol);
        }
    }
}
