/*
 * Reads typed or string values from a child element or an attribute of an XElement. When the node
 * is missing or its text is empty, it falls back to a caller-given default, or to default(T) or
 * string.Empty in the shorter overloads. The typed readers run a converter and turn only a
 * FormatException into the default; any other exception, such as an OverflowException from
 * int.Parse, reaches the caller. The Has methods apply the same missing-or-empty test.
 */
using System;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
	public static class XElementExtensions
	{
		public static T GetElemValue<T>(this XElement parentElem, XName elementName, Func<string, T> convertValue)
		{
			return GetElemValue(parentElem, elementName, default(T), convertValue);
		}

		public static T GetElemValue<T>(this XElement parentElem, XName elementName, T defaultValue, Func<string, T> convertValue)
		{
			var elem = parentElem.Element(elementName);
			// Element.Value joins the text of all descendants, so an element with only empty
			// children also counts as empty. For example, <Qty></Qty> returns defaultValue without
			// calling convertValue.
			if ((elem != null) && (!string.IsNullOrEmpty(elem.Value)))
			{
				try
				{
					return convertValue(elem.Value);
				}
				catch (FormatException)
				{
					return defaultValue;
				}
			}
			return defaultValue;
		}

		public static string GetElemValue(this XElement parentElem, XName elementName)
		{
			return GetElemValue(parentElem, elementName, string.Empty);
		}

		public static string GetElemValue(this XElement parentElem, XName elementName, string defaultValue)
		{
			var elem = parentElem.Element(elementName);
			if ((elem != null) && (!string.IsNullOrEmpty(elem.Value)))
			{
				return elem.Value;
			}
			return defaultValue;
		}

		public static bool ElemHasValue(this XElement parentElem, XName elementName)
		{
			var elem = parentElem.Element(elementName);
			if ((elem != null) && (!string.IsNullOrEmpty(elem.Value)))
			{
				return true;
			}
			return false;
		}

		public static T GetAttrValue<T>(this XElement parentElem, XName attributeName, Func<string, T> convertValue)
		{
			return GetAttrValue(parentElem, attributeName, default(T), convertValue);
		}

		public static T GetAttrValue<T>(this XElement parentElem, XName attributeName, T defaultValue, Func<string, T> convertValue)
		{
			var attribute = parentElem.Attribute(attributeName);
			// An attribute written as Qty="" is treated the same as a missing one.
			if ((attribute != null) && (!string.IsNullOrEmpty(attribute.Value)))
			{
				try
				{
					return convertValue(attribute.Value);
				}
				catch (FormatException)
				{
					return defaultValue;
				}
			}
			return defaultValue;
		}

		public static string GetAttrValue(this XElement parentElem, XName attributeName)
		{
			return GetAttrValue(parentElem, attributeName, string.Empty);
		}

		public static string GetAttrValue(this XElement parentElem, XName attributeName, string defaultValue)
		{
			var attribute = parentElem.Attribute(attributeName);
			if ((attribute != null) && (!string.IsNullOrEmpty(attribute.Value)))
			{
				return attribute.Value;
			}
			return defaultValue;
		}

		public static bool AttrHasValue(this XElement parentElem, XName attributeName)
		{
			var attribute = parentElem.Attribute(attributeName);
			if ((attribute != null) && (!string.IsNullOrEmpty(attribute.Value)))
			{
				return true;
			}
			return false;
		}
	}
}
