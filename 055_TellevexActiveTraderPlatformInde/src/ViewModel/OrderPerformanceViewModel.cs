/*
 * Times repeated order-status requests. Run starts a Stopwatch and sends one OrderStatus request
 * through IOrderService. Each completion increments Count, publishes Count, Average and
 * ElapsedTime, and sends the next request until Count reaches NumberOfTimes. Requests go one at a
 * time, each started from the previous callback, so ElapsedTime spans the whole chain.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [Export(typeof(OrderPerformanceViewModel))]
    public class OrderPerformanceViewModel : ObservableObject
    {
        /// <summary>
        /// Blocks a second run while one is in progress; cleared in the completion callback when
        /// the limit is reached.
        /// </summary>
        private volatile bool _runningTest;
        /// <summary>
        /// Read on every completion, so changing it during a run changes when that run stops.
        /// </summary>
        private int _numOfTimes = 100;
        private Stopwatch _sw;
        private int _count;
        private ICommand _runCommand;
        private IOrderService _orderService;

        public OrderPerformanceViewModel()
        {
            _sw = new Stopwatch();
            _runCommand = new RelayCommand<object>((o) => RunTest());
        }

        public ICommand Run
        {
            get { return _runCommand; }
        }

        private void RunTest()
        {
            if (_runningTest)
            {
                return;
            }

            // The stopwatch, count and service are reset on each run, so results never carry over
            // from an earlier run.
            _sw.Reset();
            _runningTest = true;
            _count = 0;
            _sw.Start();
            _orderService = ClassFactory.CreateInstance<IOrderService>();

            InitializeOrders();
        }

        public int Count
        {
            get { return _count; }
        }

        public double Average
        {
            get
            {
                int count = Count;
                // Milliseconds per completed request, or NaN before the first completion; for
                // example, 500 ms over 100 completions gives 5.0. While a run is going, the time
                // keeps growing between completions.
                return count == 0 ? double.NaN : (ElapsedTime * 1.0) / Count;
            }
        }

        public long ElapsedTime
        {
            get { return Convert.ToInt64(_sw.ElapsedMilliseconds); }
        }

        public int NumberOfTimes
        {
            get { return _numOfTimes; }
            set { _numOfTimes = value; }
        }

        public bool IsRunning
        {
            get { return _runningTest; }
        }

        private void InitializeOrders()
        {
            OrderRequest orderRequest = new OrderRequest
            {
                IsForceUpdate = true,
                AccountNumber = string.Empty,
                OrderRequestType = RequestType.OrderStatus
            };

            // IsForceUpdate is set on every request.
            new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(orderRequest, OnOrdersComplete)
                .Invoke(_orderService);
        }

        private void OnOrdersComplete(Response<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> response)
        {
            // Notices follow the increment, so bound views read the updated values.
            _count++;

            RaisePropertyChanged("Count");
            RaisePropertyChanged("Average");
            RaisePropertyChanged("ElapsedTime");

            // Stops once Count reaches or passes NumberOfTimes, so a limit of zero or below, or one
            // lowered below Count during a run, still ends the test.
            if (_count >= _numOfTimes)
            {
                _runningTest = false;
                _sw.Stop();
            }
            else
            {
                InitializeOrders();
            }
        }
    }
}
