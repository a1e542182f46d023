/*
 * Runs the startup steps that MEF discovers as IStartupSequenceItem exports, with one shared
 * instance per container. Invoke sorts the imported items by their Order metadata and publishes
 * each one as CurrentItem, which raises OnChanged. It then runs that item and stops at the first
 * step that returns false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.Kali.Common.Util;
namespace Tellevex.Kali.Common.Sequence
{
    [Export(typeof(IStartupSequence))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StartupSequence : IStartupSequence
    {
        [ImportingConstructor]
        public StartupSequence()
        {
            

        }

        [ImportMany()]
        public IEnumerable<Lazy<IStartupSequenceItem, IStartupSequenceItemData>> Items { get; set; }
 
        public event EventHandler<StartupSequenceEventArgs> OnChanged;

        private IStartupSequenceItem currentItem;

        public IStartupSequenceItem CurrentItem
        {
            get { return currentItem; }
            private set 
            { 
                currentItem = value;
                if(OnChanged != null)
                {
                    OnChanged(this, new StartupSequenceEventArgs(value));
                }
            }
        }

        public bool Invoke()
        {    
            // Sorts by ascending Order. LINQ orderby is stable, so items with equal Order keep the
            // order MEF imported them in.
            var itemsByOrder = (from lazy in Items 
                               orderby lazy.Metadata.Order
                               select lazy);
            foreach(var lazy in itemsByOrder)
            {
                Console.WriteLine("Invoking " + lazy.Value + " with order=" + lazy.Metadata.Order);
                // Set before the step runs, so OnChanged listeners can see which step is in
                // progress, including one that fails.
                CurrentItem = lazy.Value;
                if(!lazy.Value.Invoke())
                {
                    return false;
                }
            }
            return true;
        }

    }
}
