using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Tellevex.ActiveTrader.ATP.Commons.Utilities
{
    /// <summary>
    /// The dispatcher priorities a deferred step may run at. Low and Background let input and
    /// rendering go first, so a long run of steps keeps the window responsive.
    /// </summary>
    public enum DefrDispatcherPriority
    {
        Low,
        Background,
        Normal
    }

    /// <summary>
    /// One step of UI work that is queued on the dispatcher instead of run at once.
    /// </summary>
    public class DefrAction
    {
        private readonly Action _action;

        private DefrAction(Action action, DefrDispatcherPriority priority)
        {
            _action = action;
            Priority = priority;
        }

        public DefrDispatcherPriority Priority { get; private set; }

        public static DefrAction OnDispatcher(Action action, DefrDispatcherPriority priority = DefrDispatcherPriority.Normal)
        {
            return new DefrAction(action, priority);
        }

        /// <summary>
        /// Queues the step; next runs after it, also when the step throws.
        /// </summary>
        internal void BeginInvoke(Dispatcher dispatcher, Action next)
        {
            dispatcher.BeginInvoke(ToDispatcherPriority(Priority), new Action(() =>
            {
                try
                {
                    _action();
                }
                finally
                {
                    next();
                }
            }));
        }

        private static DispatcherPriority ToDispatcherPriority(DefrDispatcherPriority priority)
        {
            switch (priority)
            {
                case DefrDispatcherPriority.Low:
                    return DispatcherPriority.ApplicationIdle;
                case DefrDispatcherPriority.Background:
                    return DispatcherPriority.Background;
                default:
                    return DispatcherPriority.Normal;
            }
        }

        /// <summary>
        /// The application's dispatcher, or the calling thread's when no application runs.
        /// </summary>
        internal static Dispatcher UIDispatcher
        {
            get
            {
                Application current = Application.Current;
                return current != null ? current.Dispatcher : Dispatcher.CurrentDispatcher;
            }
        }
    }

    /// <summary>
    /// Runs its steps one after another: each step is queued only when the one before it has
    /// run, so the steps may rely on what earlier ones did (the control an AddView step created).
    /// </summary>
    public class DefrActionStateMachine
    {
        private readonly List<DefrAction> _steps;

        private DefrActionStateMachine(IEnumerable<DefrAction> steps)
        {
            _steps = new List<DefrAction>(steps);
        }

        public static DefrActionStateMachine Create(IEnumerable<DefrAction> steps)
        {
            return new DefrActionStateMachine(steps);
        }

        /// <summary>
        /// Starts the steps; completed runs after the last of them (at once when there are none).
        /// </summary>
        public void Execute(Dispatcher dispatcher, Action completed)
        {
            RunStep(dispatcher, 0, completed);
        }

        private void RunStep(Dispatcher dispatcher, int index, Action completed)
        {
            if (index >= _steps.Count)
            {
                if (completed != null)
                {
                    completed();
                }
                return;
            }
            _steps[index].BeginInvoke(dispatcher, () => RunStep(dispatcher, index + 1, completed));
        }
    }

    /// <summary>
    /// Starts a state machine on the UI dispatcher.
    /// </summary>
    public static class DefrActionStateMachineUtils
    {
        public static void Execute(DefrActionStateMachine stateMachine)
        {
            stateMachine.Execute(DefrAction.UIDispatcher, null);
        }
    }

    /// <summary>
    /// Runs the added state machines one after another, in the order added, and calls Completed
    /// once the last of them has finished.
    /// </summary>
    public class DefrActionScheduler
    {
        private readonly List<DefrActionStateMachine> _stateMachines = new List<DefrActionStateMachine>();

        public Action<EventArgs> Completed { get; set; }

        public void Add(DefrActionStateMachine stateMachine)
        {
            _stateMachines.Add(stateMachine);
        }

        public void Execute()
        {
            RunMachine(DefrAction.UIDispatcher, 0);
        }

        private void RunMachine(Dispatcher dispatcher, int index)
        {
            if (index >= _stateMachines.Count)
            {
                Action<EventArgs> completed = Completed;
                if (completed != null)
                {
                    completed(EventArgs.Empty);
                }
                return;
            }
            _stateMachines[index].Execute(dispatcher, () => RunMachine(dispatcher, index + 1));
        }
    }
}
