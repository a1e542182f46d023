/*
 * A tree node with a code, a description and a list of child nodes. Clone copies the whole tree,
 * so the copy shares no list with the original.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using DorraNo.IxlaNex.NewsAPI.Extension;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class TopicCode : ITopicCode, ICloneable
    {
        #region Properties
        public string Code
        {
            get { return m_Code; }
            internal set { m_Code = value; }
        }

        public string Description
        {
            get { return m_Description; }
            internal set { m_Description = value; }
        }

        public bool HasChildren
        {
            // True when at least one child exists.
            get { return !m_Children.Count.Equals(0); }
        }

        public List<ITopicCode> Children
        {
            // Returns the live list, so callers add children to it directly.
            get { return m_Children; }
        }


        public object Clone()
        {
            // MemberwiseClone copies the list reference, so the clone gets a new list before
            // children are copied. Without that, both trees would share one list.
            ITopicCode clonedItem = (ITopicCode)this.MemberwiseClone();
            ((TopicCode)clonedItem).m_Children = new List<ITopicCode>();

            clonedItem.Children.Clear();

            foreach (ITopicCode childItem in this.m_Children)
            {
                // Each child must implement ICloneable, otherwise the cast throws
                // InvalidCastException.
                clonedItem.Children.Add((ITopicCode)((ICloneable)childItem).Clone());
            }

            return clonedItem;
        }

        #endregion

        #region Fields

        private string m_Code;
        private string m_Description;
        private List<ITopicCode> m_Children = new List<ITopicCode>();

        #endregion
    }
}
