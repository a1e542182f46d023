using System;

namespace Tellevex.WealthLab.Exceptions
{
    /// <summary>
    /// Thrown while reading a chart server response that carries no usable symbol data.
    /// </summary>
    public class SymbolDataException : Exception
    {
        public SymbolDataException(string message)
            : base(message)
        {
        }
    }
}
