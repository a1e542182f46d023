/*
 * Copies a streaming-library topic code tree into this extension's ITopicCode objects, the same
 * interface the polling session's topic codes use. The private constructor walks the tree
 * recursively, Create wraps a top-level list, and Clone makes a deep copy.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    internal class TopicCodeStreamingImp : ITopicCode, System.ICloneable
    {
        private List<ITopicCode> m_Children = new List<ITopicCode>();

        private TopicCodeStreamingImp(DorraNo.IxlaNex.API.News.ITopicCode tc)
        {
            Code = tc.Code;
            Description = tc.Description;
            foreach (var child in tc.Children)
            {
                // Recursion copies the whole subtree at construction, so a library tree three
                // levels deep yields three levels of wrappers.
                Children.Add(new TopicCodeStreamingImp(child));
            }
        }

        #region ITopicCode Members

        public string Code { get; private set; }

        public string Description { get; private set; }

        public bool HasChildren
        {
            get { return (m_Children.Count > 0); }
        }

        public List<ITopicCode> Children
        {
            get 
            {
                return m_Children;
            }
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            TopicCodeStreamingImp clone = this.MemberwiseClone() as TopicCodeStreamingImp;
            // MemberwiseClone would share the children list with the original, so a new list is
            // built and each child is cloned. Every child must implement ICloneable, which the
            // children built here do.
            clone.m_Children = new List<ITopicCode>();
            foreach (var child in m_Children)
            {
                clone.Children.Add((ITopicCode)((System.ICloneable)child).Clone());
            }

            return clone;
        }

        #endregion
    
        public static List<ITopicCode> Create(List<DorraNo.IxlaNex.API.News.ITopicCode> tc)
        {
            List<ITopicCode> tclist = new List<ITopicCode>();
            foreach (var c in tc)
            {
                tclist.Add(new TopicCodeStreamingImp(c));
            }

            return tclist;
        }
    }
}
