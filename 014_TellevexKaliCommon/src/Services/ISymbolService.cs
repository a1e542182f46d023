/*
 * Contract for pushing a Symbol update and subscribing a callback, with an IDisposable handle
 * returned.
 */
using System;
using Tellevex.Kali.Common.Models;

namespace Tellevex.Kali.Common.Services
{
    public interface ISymbolService
    {
        void Update(Symbol s);
        IDisposable Subscribe(Action<Symbol> s);
    }
}
