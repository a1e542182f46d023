using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.UserControls;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChart
{
    /// <summary>
    /// A click on a Recognia event icon reaches RecogniaEventViewModel.OnClickOnEventIcon, whose
    /// ViewDetails request the icon's template shows as the event's details window. The icon is a
    /// WPF control (PresentationFramework), so the click on the control itself is followed on
    /// Windows' .NET Framework and skipped under Mono.
    /// </summary>
    public class RecogniaEventIconTests
    {
        private static RecogniaEventViewModel IconOf(params RecogniaEventModel[] events)
        {
            var viewModel = new RecogniaEventViewModel();
            foreach (var evt in events)
                viewModel.RecogniaEvents.Add(evt);
            return viewModel;
        }

        [Fact]
        public void AClickOnTheIconOfOneEventAsksForThatEventsDetails()
        {
            var evt = new RecogniaEventModel(new RecogniaEvent { EventTypeName = "Double Bottom" });
            var icon = IconOf(evt);
            InteractionRequestedEventArgs raised = null;
            icon.ViewDetails.Raised += (sender, e) => raised = e;

            icon.OnClickOnEventIcon();

            Assert.NotNull(raised);
            Assert.Same(icon, raised.Context);
            Assert.Same(evt, ((RecogniaEventViewModel)raised.Context).SelectedRecogniaEvent);
            Assert.False(icon.ViewDetailsCommand.CanExecute(evt));
            // The details window closes: details can be asked for again.
            raised.Callback();
            Assert.True(icon.ViewDetailsCommand.CanExecute(evt));
        }

        [PresentationCoreFact]
        public void TheIconControlHandsItsClickToItsViewModel()
        {
            var icon = IconOf(new RecogniaEventModel(new RecogniaEvent()));
            InteractionRequestedEventArgs raised = null;
            icon.ViewDetails.Raised += (sender, e) => raised = e;
            Exception failure = null;
            var ui = new Thread(() =>
            {
                try
                {
                    var control = new RecogniaEventIcon { DataContext = icon };
                    control.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonDownEvent });
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();

            Assert.Null(failure);
            Assert.NotNull(raised);
            raised.Callback();
        }

        /// <summary>An icon standing for several events opens no details: its tooltip lists them.</summary>
        [Fact]
        public void AClickOnTheIconOfSeveralEventsAsksForNoDetails()
        {
            var icon = IconOf(new RecogniaEventModel(new RecogniaEvent()), new RecogniaEventModel(new RecogniaEvent()));
            bool raised = false;
            icon.ViewDetails.Raised += (sender, e) => raised = true;

            icon.OnClickOnEventIcon();

            Assert.False(raised);
        }
    }
}
