// Stand-in for the outside library Telerik RadControls for WPF: the grid's keyboard commands and the
// provider that maps keys to them.
namespace Telerik.Windows.Controls
{
    using System.Windows.Input;

    /// <summary>
    /// The grid's commands (routed commands). Each grid binds them: the Move commands move the current cell,
    /// SelectCurrentUnit selects the current row, BeginEdit puts the current cell into edit mode.
    /// Executed with no target they act on the grid that has the keyboard focus.
    /// </summary>
    public static class RadGridViewCommands
    {
        public static readonly ICommand MoveUp = Create("MoveUp");
        public static readonly ICommand MoveDown = Create("MoveDown");
        public static readonly ICommand MoveLeft = Create("MoveLeft");
        public static readonly ICommand MoveRight = Create("MoveRight");
        public static readonly ICommand MovePrevious = Create("MovePrevious");
        public static readonly ICommand MoveNext = Create("MoveNext");
        public static readonly ICommand MoveHome = Create("MoveHome");
        public static readonly ICommand MoveEnd = Create("MoveEnd");
        public static readonly ICommand MoveTop = Create("MoveTop");
        public static readonly ICommand MoveBottom = Create("MoveBottom");
        public static readonly ICommand SelectCurrentUnit = Create("SelectCurrentUnit");
        public static readonly ICommand BeginEdit = Create("BeginEdit");

        private static ICommand Create(string name)
        {
            return new RoutedUICommand(name, name, typeof(RadGridViewCommands));
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Telerik.Windows.Controls;

    /// <summary>
    /// The grid's key map: arrows move (Up and Down also select the row reached), Tab and Shift+Tab
    /// move to the next and previous cell, Home and End to the first and last column (with Control to
    /// the first and last row), F2 edits.
    /// </summary>
    public class DefaultKeyboardCommandProvider
    {
        /// <summary>A provider for the grid's keys (the same map for every grid).</summary>
        public DefaultKeyboardCommandProvider(GridViewDataControl grid)
        {
        }

        public virtual IEnumerable<ICommand> ProvideCommandsForKey(Key key)
        {
            var commands = new List<ICommand>();
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            switch (key)
            {
                case Key.Up:
                    commands.Add(RadGridViewCommands.MoveUp);
                    commands.Add(RadGridViewCommands.SelectCurrentUnit);
                    break;
                case Key.Down:
                    commands.Add(RadGridViewCommands.MoveDown);
                    commands.Add(RadGridViewCommands.SelectCurrentUnit);
                    break;
                case Key.Left:
                    commands.Add(RadGridViewCommands.MoveLeft);
                    break;
                case Key.Right:
                    commands.Add(RadGridViewCommands.MoveRight);
                    break;
                case Key.Tab:
                    commands.Add(shift ? RadGridViewCommands.MovePrevious : RadGridViewCommands.MoveNext);
                    break;
                case Key.Home:
                    commands.Add(control ? RadGridViewCommands.MoveTop : RadGridViewCommands.MoveHome);
                    break;
                case Key.End:
                    commands.Add(control ? RadGridViewCommands.MoveBottom : RadGridViewCommands.MoveEnd);
                    break;
                case Key.F2:
                    commands.Add(RadGridViewCommands.BeginEdit);
                    break;
            }

            return commands;
        }
    }
}
