using System.Linq;
using System.Xml.Linq;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// useful extension methods for XElements (xml files in linq)
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// removes all namespace declarations from the specified element
        /// </summary>
        /// <param name="element">element to strip namespaces from</param>
        public static void RemoveNamespaces(this XElement element)
        {
            // Declarations are removed first so that, once element names lose their namespace, no
            // unused xmlns attributes are left behind.
            element.DescendantsAndSelf().Attributes().Where(att => att.IsNamespaceDeclaration).Remove();
            
            // The list is copied before renaming, so the tree is not walked while it is being
            // changed.
            foreach (XElement el in element.DescendantsAndSelf().ToList())
            {
                el.Name = XName.Get(el.Name.LocalName);
            }
        }

        /// <summary>
        /// Removes leading and trailing spaces from an XElement's value
        /// </summary>
        /// <param name="element">XElement to trim</param>
        /// <param name="recursive">true to recursively walk the element tree, false to stop after processing this element</param>
        public static void Trim(this XElement element, bool recursive = true)
        {
            var subElements = element.Elements().ToList();

            // Only leaf elements have their text trimmed; mixed text beside child elements is left
            // as it is.
            if (subElements.Count <= 0)
            {
                string val = element.Value;
                if (val != null && val.Length > 0)
                {
                    string trimmedVal = val.Trim();
                    // The value is written back only when trimming changed it, which avoids
                    // needless change events on the tree.
                    if (val != trimmedVal)
                    {
                        element.SetValue(trimmedVal);
                    }
                }
                return;
            }

            if (recursive)
            {
                foreach (var subElement in subElements)
                {
                    // Child calls always recurse with the default, so recursive=false limits only
                    // this level.
                    subElement.Trim();
                }
            }
        }
        
        /// <summary>
        /// Removes elements with no subelements and no text from an XElement tree.
        /// </summary>
        /// <param name="element">element to modify</param>
        /// <param name="recursive">recursively check nested XElements</param>
        /// <returns>true if any element was removed, else false</returns>
        public static bool RemoveEmptyElements(this XElement element, bool recursive = true)
        {
            bool removedChild = false;
            // Children are copied first because removing them during a live enumeration would
            // break it.
            var subElements = element.Elements().ToList();
            if (subElements.Count > 0)
            {
                foreach (XElement subElement in subElements)
                {
                    if (subElement.RemoveEmptyElementsAndSelf(recursive))
                    {
                        removedChild = true;
                    }
                }

                if (recursive)
                {
                    if (removedChild)
                    {
                        // After removals a parent may itself have become a leaf, so this level is
                        // scanned again until nothing more is removed.
                        element.RemoveEmptyElements(recursive); // try again at this level
                    }
                }
            }

            return removedChild;
        }

        /// <summary>
        /// Removes elements with no subelements and no text from an XElement tree.
        /// </summary>
        /// <param name="element">element to modify</param>
        /// <param name="recursive">recursively check nested XElements</param>
        /// <returns>true if any element was removed, else false</returns>
        public static bool RemoveEmptyElementsAndSelf(this XElement element, bool recursive = true)
        {
            bool removedChild = false;
            var subElements = element.Elements().ToList();
            // A leaf with empty text is removed, including this element itself, which differs from
            // RemoveEmptyElements.
            if (subElements.Count <= 0)
            {
                // Attributes do not count as content, so an element with attributes but no text is
                // still removed.
                if (string.IsNullOrEmpty(element.Value))
                {
                    element.Remove();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            foreach (XElement subElementOfElement in subElements)
            {
                if (subElementOfElement.RemoveEmptyElementsAndSelf(recursive))
                {
                    removedChild = true;
                }
            }

            if (recursive)
            {
                if (removedChild)
                {
                    // A second pass lets this element remove itself once its last child has gone.
                    element.RemoveEmptyElementsAndSelf(recursive); // try again at this level
                }
            }

            return removedChild;
        }
    }
}
