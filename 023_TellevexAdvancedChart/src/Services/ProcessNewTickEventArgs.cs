/*
 * Holds a symbol string and a Bar as event data; the constructor sets both once, and they are
 * exposed only through getters, so handlers can't replace them.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.Services
{
    public class ProcessNewTickEventArgs : EventArgs
    {
        private string _symbol;

        private Bar _bar;

        /// <summary>
        /// Neither argument is checked, so a null symbol or bar is stored as given.
        /// </summary>
        public ProcessNewTickEventArgs(string symbol, Bar bar)
        {
            _symbol = symbol;
            _bar = bar;
        }

        public string Symbol { get { return _symbol; } }

        public Bar Bar { get { return _bar; } }
    }
}
