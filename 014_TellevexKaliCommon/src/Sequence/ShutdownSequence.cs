using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Tellevex.Kali.Common.Sequence
{
    /// <summary>
    /// Runs the shutdown steps in ascending Order metadata, in two passes. In the Confirm pass every
    /// step may decline shutdown, and the first one that does stops the sequence before anything
    /// has been shut down. Only when all steps agree does the Invoke pass run each of them.
    /// Steps exported without Order metadata are left out by the metadata view.
    /// </summary>
    [Export(typeof(IShutdownSequence))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShutdownSequence : IShutdownSequence
    {
        [ImportMany]
        public IEnumerable<Lazy<IShutdownSequenceItem, IShutdownSequenceItemData>> Items { get; set; }

        public ShutdownMode Mode { get; private set; }

        public IShutdownSequenceItem CurrentItem { get; private set; }

        /// <summary>
        /// Returns false when a step declined in the Confirm pass; nothing has then been invoked.
        /// </summary>
        public bool Invoke()
        {
            var itemsByOrder = (from lazy in Items
                                orderby lazy.Metadata.Order
                                select lazy.Value).ToList();

            Mode = ShutdownMode.Confirm;
            foreach (IShutdownSequenceItem item in itemsByOrder)
            {
                CurrentItem = item;
                if (!item.Confirm())
                {
                    return false;
                }
            }

            Mode = ShutdownMode.Invoke;
            foreach (IShutdownSequenceItem item in itemsByOrder)
            {
                CurrentItem = item;
                item.Invoke();
            }
            return true;
        }
    }
}
