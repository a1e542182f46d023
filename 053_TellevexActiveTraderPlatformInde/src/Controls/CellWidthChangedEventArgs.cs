/*
 * Event data carrying a grid cell together with an old and a new value of type T, plus direct
 * access to the cell's column.
 */
using System;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class CellWidthChangedEventArgs<T> : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Leaves OldValue as default(T), for example 0 for double or null for a reference type,
        /// when only the new value is known.
        /// </summary>
        public CellWidthChangedEventArgs(GridViewCellBase cell, T newValue) : this(cell, default(T), newValue)
        {
        }

        /// <exception cref="ArgumentNullException"><paramref name="cell" /> is <see langword="null" />.</exception>
        public CellWidthChangedEventArgs(GridViewCellBase cell, T oldValue, T newValue)
        {
            // The cell must not be null, since Column dereferences it on every read.
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            _cell = cell;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        #endregion

        #region Properties

        #region Public Properties

        public T OldValue
        {
            get { return _oldValue; }
        }

        public T NewValue
        {
            get { return _newValue; }
        }

        public GridViewCellBase Cell
        {
            get { return _cell; }
        }

        /// <summary>
        /// Read from the cell each time, so it reflects the cell's column at the moment of access
        /// rather than at construction.
        /// </summary>
        public GridViewColumn Column
        {
            get { return _cell.Column; }
        }

        #endregion

        #endregion

        #region Fields

        private readonly T _oldValue;
        private readonly T _newValue;
        private readonly GridViewCellBase _cell;
        #endregion
    }
}
