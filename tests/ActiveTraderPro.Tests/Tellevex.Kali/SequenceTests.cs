/*
 * Runs the startup and shutdown sequences against steps composed through MEF, each of which
 * records its call in a shared list so the tests can check which steps ran and in what order. The
 * startup items are exported with Order metadata of 10, 20 and 30, and the one at 20 fails. The
 * shutdown items at 100 and 2500 confirm and invoke, and a static flag lets one test make the
 * order-100 item decline. Compose clears the list before each container is built, and the ordering
 * assertions rely on that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Tellevex.Kali.Common.Sequence;
using Xunit;

namespace ActiveTraderPro.Tests.Kali
{
    public class SequenceTests
    {
        /// <summary>
        /// Static because MEF creates the step instances. xUnit runs the tests of one class one
        /// after another by default, so sharing the list and the flag doesn't mix their records.
        /// </summary>
        private static readonly List<string> Ran = new List<string>();
        /// <summary>
        /// When true, the Confirm of the order-100 shutdown item returns false; each shutdown test
        /// sets it before composing.
        /// </summary>
        private static bool _laterStepDeclines;

        /// <summary>
        /// Declared out of order: the expected run of 10 then 20 follows the Order metadata, not
        /// the declaration or catalog order.
        /// </summary>
        [Export(typeof(IStartupSequenceItem)), ExportMetadata("Order", 30)]
        public class LateStartStep : IStartupSequenceItem
        {
            public bool Invoke() { Ran.Add("start 30"); return true; }
        }

        [Export(typeof(IStartupSequenceItem)), ExportMetadata("Order", 10)]
        public class EarlyStartStep : IStartupSequenceItem
        {
            public bool Invoke() { Ran.Add("start 10"); return true; }
        }

        [Export(typeof(IStartupSequenceItem)), ExportMetadata("Order", 20)]
        public class FailingStartStep : IStartupSequenceItem
        {
            public bool Invoke() { Ran.Add("start 20"); return false; }
        }

        [Export(typeof(IShutdownSequenceItem)), ExportMetadata("Order", 2500)]
        public class LogoutStep : IShutdownSequenceItem
        {
            public bool Confirm() { Ran.Add("confirm 2500"); return true; }
            public void Invoke() { Ran.Add("invoke 2500"); }
        }

        [Export(typeof(IShutdownSequenceItem)), ExportMetadata("Order", 100)]
        public class SaveLayoutStep : IShutdownSequenceItem
        {
            public bool Confirm() { Ran.Add("confirm 100"); return !_laterStepDeclines; }
            public void Invoke() { Ran.Add("invoke 100"); }
        }

        private static CompositionContainer Compose(params Type[] types)
        {
            Ran.Clear();
            // The true argument makes the container thread-safe.
            return new CompositionContainer(new TypeCatalog(types), true);
        }

        [Fact]
        public void StartupRunsTheItemsInOrderAndStopsAtTheFirstThatFails()
        {
            var container = Compose(typeof(StartupSequence), typeof(LateStartStep), typeof(EarlyStartStep), typeof(FailingStartStep));
            var sequence = (StartupSequence)container.GetExportedValue<IStartupSequence>();
            var announced = new List<IStartupSequenceItem>();
            // The test expects one OnChanged per item run: the items at 10 and 20 give two, and
            // the order-30 item never runs.
            sequence.OnChanged += (sender, e) => announced.Add(e.Item);

            Assert.False(sequence.Invoke());
            Assert.Equal(new[] { "start 10", "start 20" }, Ran);
            // CurrentItem is left on the item that failed.
            Assert.IsType<FailingStartStep>(sequence.CurrentItem);
            Assert.Equal(2, announced.Count);
        }

        [Fact]
        public void ShutdownConfirmsEveryItemBeforeInvokingThemInOrder()
        {
            _laterStepDeclines = false;
            var container = Compose(typeof(ShutdownSequence), typeof(LogoutStep), typeof(SaveLayoutStep));
            var sequence = container.GetExportedValue<IShutdownSequence>();

            Assert.True(sequence.Invoke());
            // Every Confirm runs, lowest order first, before any Invoke does.
            Assert.Equal(new[] { "confirm 100", "confirm 2500", "invoke 100", "invoke 2500" }, Ran);
            // Mode records the last phase reached, which is Invoke after a full run.
            Assert.Equal(ShutdownMode.Invoke, sequence.Mode);
        }

        [Fact]
        public void ADeclinedConfirmStopsTheShutdownBeforeAnythingIsInvoked()
        {
            _laterStepDeclines = true;
            var container = Compose(typeof(ShutdownSequence), typeof(LogoutStep), typeof(SaveLayoutStep));
            var sequence = container.GetExportedValue<IShutdownSequence>();

            Assert.False(sequence.Invoke());
            // Once the order-100 item declines, the order-2500 item isn't even asked to confirm.
            Assert.Equal(new[] { "confirm 100" }, Ran);
            // Mode stays at Confirm because the sequence never reached the invoke phase.
            Assert.Equal(ShutdownMode.Confirm, sequence.Mode);
        }
    }
}
