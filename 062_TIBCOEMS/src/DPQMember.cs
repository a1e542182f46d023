/*
 * Abstract node for a doubly linked list: each member holds next and prev links, a reference to
 * the DPQList holding it, and a priority that subclasses supply for sorting.
 */
using System.Collections.Generic;

namespace TIBCO.EMS
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public abstract class DPQMember
    {
        /**
     * DPQList ordering issue
     * Accessors needed for sorting
     */
        internal abstract int DPQPriority { get; }

        internal DPQMember Next
        {
            get { return next; }
            set { next = value; }
        }

        internal DPQMember Prev
        {
            get { return prev; }
            set { prev = value; }
        }
        /// <summary>
        /// Both links start null, so a new member is unlinked; the setters do no checks, so keeping
        /// Next and Prev consistent is up to the caller.
        /// </summary>
        private DPQMember next = null;
        private DPQMember prev = null;

        internal DPQList List
        {
            get { return list; }
            set { list = value; }
        }
        /// <summary>
        /// Stays null until something assigns the owning list.
        /// </summary>
        private DPQList list = null;


    }

}
