/*
 * A cloneable topic code with its description and child codes, so codes can form a tree.
 * CodeListEventArgs carries lists of them.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface ITopicCode : System.ICloneable
    {
        string Code
        {
            get;
        }

        string Description
        {
            get;
        }

        bool HasChildren
        {
            get;
        }

        List<ITopicCode> Children
        {
            get;
        }
    }
}
