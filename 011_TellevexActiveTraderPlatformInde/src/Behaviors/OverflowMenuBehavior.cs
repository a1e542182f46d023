/*
 * Keeps the top-level items of the attached RadMenu within its width by moving them into and out
 * of one submenu item, the overflow item. On Loaded, the item at OverflowPosition becomes the
 * overflow item if it is exactly a RadMenuItem. On each SizeChanged, SetItems rebuilds the list of
 * visible items and their total width, and saves each item's width by header text the first time
 * it runs. The behavior then moves items out of the overflow when they are narrower than the menu,
 * or into it when they are wider. OveflowDirection picks which neighbours of the overflow item
 * move and in what order, and the overflow item is collapsed while it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Expression.Interactivity.Core;
using Telerik.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	/// <summary>
	/// Creates an overflow behavior for the main navigate file menu
	/// </summary>
	public class OverflowMenuBehavior : Behavior<RadMenu>
	{
		/// <summary>
		/// Prefered spacing between the end of a menu item and the menu to its left.
		/// The menu will resize or flow into the overflow if the spacing falls below this
		/// value.
		/// </summary>
		public double InsertBuffer
		{
			get { return (double)GetValue(InsertBufferProperty); }
			set { SetValue(InsertBufferProperty, value); }
		}
		/// <summary>
		/// Default 50. Only AddLeftToRight reads it: it adds this to an item's stored width before
		/// checking whether the item fits back in the menu.
		/// </summary>
		public static readonly DependencyProperty InsertBufferProperty =
			DependencyProperty.Register("InsertBuffer", typeof(double), typeof(OverflowMenuBehavior), new PropertyMetadata(50.0));

		/// <summary>
		/// The zero based position in the menu that submenu items will overflow into
		/// </summary>
		public int OverflowPosition
		{
			get { return (int)GetValue(OverflowPositionProperty); }
			set { SetValue(OverflowPositionProperty, value); }
		}
		/// <summary>
		/// Default 0, so the first menu item is taken as the overflow item unless this is set.
		/// </summary>
		public static readonly DependencyProperty OverflowPositionProperty =
			DependencyProperty.Register("OverflowPosition", typeof(int), typeof(OverflowMenuBehavior), new PropertyMetadata(0));

		/// <summary>
		/// Flow direction from right to left or left to right
		/// </summary>
		public FlowDirection OveflowDirection
		{
			get { return (FlowDirection)GetValue(OveflowDirectionProperty); }
			set { SetValue(OveflowDirectionProperty, value); }
		}
		/// <summary>
		/// With the default RightToLeft, items to the left of the overflow item move into it. With
		/// LeftToRight, items to its right move.
		/// </summary>
		public static readonly DependencyProperty OveflowDirectionProperty =
			DependencyProperty.Register("OveflowDirection", typeof(FlowDirection), typeof(OverflowMenuBehavior), new PropertyMetadata(FlowDirection.RightToLeft));

		/// <summary>
		/// Indicates if the text should be changed in the Navigate menu header
		/// </summary>
		public bool ChangeHeaderTextCase
		{
			get { return (bool)GetValue(ChangeHeaderTextCaseProperty); }
			set { SetValue(ChangeHeaderTextCaseProperty, value); }
		}
		/// <summary>
		/// Only the LeftToRight paths read this. Items get title case when they enter the overflow
		/// and upper case when they return.
		/// </summary>
		public static readonly DependencyProperty ChangeHeaderTextCaseProperty =
			DependencyProperty.Register("ChangeHeaderTextCase", typeof(bool), typeof(OverflowMenuBehavior), new PropertyMetadata(false));


		/// <summary>
		/// This nested enum hides System.Windows.FlowDirection inside the class, so
		/// OveflowDirection takes only these two values.
		/// </summary>
		public enum FlowDirection { LeftToRight, RightToLeft }


		/// <summary>
		/// Visible top-level items in menu order, rebuilt by every SetItems call. The remove
		/// methods pick the next item to move by its index in this list.
		/// </summary>
		List<RadMenuItem> CurrentMainMenuItems;
		/// <summary>
		/// Each item's width keyed by its header text, captured once from the first SetItems call.
		/// Every later lookup must use exactly the same header text.
		/// </summary>
		Dictionary<string, double> ItemWidthList;
		double WidthItemsCurrent;
		double WidthMenu;
		/// <summary>
		/// Stays null until Loaded finds a RadMenuItem at OverflowPosition. While it is null, no
		/// item moves.
		/// </summary>
		RadMenuItem MenuOverflow;

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.Loaded += new RoutedEventHandler(OnAssociatedObjectLoaded);
			AssociatedObject.SizeChanged += new SizeChangedEventHandler(OnAssociatedObjectSizeChanged);
		}

		void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
		{
			// The index check keeps the lookup in range: with 3 items, OverflowPosition 3 fails
			// because 3 > 2. The GetType comparison rejects subclasses of RadMenuItem.
			if (OverflowPosition <= AssociatedObject.Items.Count - 1 &&
				AssociatedObject.Items[OverflowPosition].GetType() == typeof(RadMenuItem))
			{
				MenuOverflow = AssociatedObject.Items[OverflowPosition] as RadMenuItem;
			}
		}

		
		protected override void OnDetaching()
		{
			base.OnDetaching();
			// A new delegate still unsubscribes, because delegate equality compares target and
			// method.
			AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoaded);
			AssociatedObject.SizeChanged -= new SizeChangedEventHandler(OnAssociatedObjectSizeChanged);
		}

		void OnAssociatedObjectSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// A previous width of 0 marks the first layout. UpdateLayout forces a layout pass, so
			// the ActualWidth values read by SetItems are filled in.
			if (e.PreviousSize.Width == 0)
				AssociatedObject.UpdateLayout();


			WidthMenu = AssociatedObject.ActualWidth;
			SetItems();
			// Equal widths move nothing, but the visibility update below still runs.
			if (WidthItemsCurrent < WidthMenu)
				MoveItemsFromOverflow();
			else if (WidthItemsCurrent > WidthMenu)
				MoveItemsToOverflow();

			// Once collapsed, the overflow item is skipped by SetItems, so its width is not
			// counted next time.
			if (MenuOverflow != null && MenuOverflow.Items != null)
				MenuOverflow.Visibility = MenuOverflow.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		#region Move items to Overflow
		void MoveItemsToOverflow()
		{
			if (MenuOverflow == null)
				return;

			// With one saved width or none, nothing moves.
			int count = ItemWidthList.Count;

			if (count > 1)
			{
				if (OveflowDirection == FlowDirection.LeftToRight)
					RemoveLeftToRight();
				else
					RemoveRightToLeft();
			}
		}

		void RemoveLeftToRight()
		{
			// Starts at the item just right of the overflow item. List.IndexOf returns -1 when the
			// overflow item is not in the visible list, so the walk then starts at 0.
			int indexMoveItem = CurrentMainMenuItems.IndexOf(MenuOverflow) + 1;
			double width = WidthItemsCurrent;

			// Each pass subtracts the moved item's saved width from the estimate and keeps at
			// least one item in the menu. Example: menu 300, items 380; moving an item saved at
			// 100 leaves 280, and the loop stops.
			while (width > AssociatedObject.ActualWidth && AssociatedObject.Items.Count > 1 &&
				indexMoveItem < CurrentMainMenuItems.Count)
			{
				RadMenuItem MenuItem = CurrentMainMenuItems[indexMoveItem];
				AssociatedObject.Items.Remove(MenuItem);

				if (!MenuOverflow.Items.Contains(MenuItem))
				{
					 // The width is looked up before the header is retitled, so the key still
					 // matches the saved header text.
					 width -= ItemWidthList[((RadMenuItem)MenuItem).Header.ToString()];
					 if (ChangeHeaderTextCase)
						 MenuItem.Header = ConvertToTitleCase(MenuItem.Header.ToString());

					MenuOverflow.Items.Add(MenuItem);
					indexMoveItem++;
				}
			}
		}

		void RemoveRightToLeft()
		{
			int indexMoveItem = 0;
			double width = WidthItemsCurrent;

			// A collapsed overflow item is neither in the visible list nor in the total. The walk
			// therefore starts at the last visible item and adds the width saved under the
			// "overflow" header, because showing the overflow item will take space. This lookup
			// needs an item whose header text was "overflow" when widths were first saved.
			if (MenuOverflow.Visibility == Visibility.Collapsed)
			{
				indexMoveItem = CurrentMainMenuItems.Count - 1;
				width += ItemWidthList["overflow"];
			}
			else
				indexMoveItem = CurrentMainMenuItems.IndexOf(MenuOverflow) - 1;
			
			while (width > AssociatedObject.ActualWidth &&
				AssociatedObject.Items.Count > 1)
			{

				if (CurrentMainMenuItems.Count < 0)
					break;

				// Stops once no item is left before the starting point.
				if (indexMoveItem < 0)
					return;

				RadMenuItem MenuItem = CurrentMainMenuItems[indexMoveItem];
				AssociatedObject.Items.Remove(MenuItem);

				if (!MenuOverflow.Items.Contains(MenuItem))
				{
					// Each moved item lies further left than the one before, so inserting at 0
					// keeps the overflow entries in menu order.
					MenuOverflow.Items.Insert(0, MenuItem);
					width -= ItemWidthList[((RadMenuItem)MenuItem).Header.ToString()];
					indexMoveItem--;
				}
			}
		}
		#endregion  Move items to Overflow

		#region Move items from Overflow

		void MoveItemsFromOverflow()
		{
			if (MenuOverflow == null)
				return;

			if (OveflowDirection == FlowDirection.LeftToRight)
				AddLeftToRight();
			else
				AddRightToLeft();
			
		}
		void AddLeftToRight()
		{
			// Free space is the menu width minus the item widths. Example: 500 - 380 = 120.
			double width = WidthMenu - WidthItemsCurrent;
			// Takes the last overflow entry first, which is the rightmost item RemoveLeftToRight
			// moved. Every insert goes just after the overflow item and pushes earlier inserts
			// right, so the original order comes back.
			int indexOverFlow = MenuOverflow.Items.Count - 1;
			int indexToInsert = AssociatedObject.Items.IndexOf(MenuOverflow) + 1;

			while (width > 0 && MenuOverflow.Items.Count > 0)
			{
				RadMenuItem MenuItem = MenuOverflow.Items[indexOverFlow] as RadMenuItem;
				// The key is the upper-cased header, so it matches widths saved from upper-case
				// headers. The item needs more free space than its saved width plus InsertBuffer:
				// 80 + 50 needs over 130, so 120 stops the loop.
				double itemWidth = ItemWidthList[((RadMenuItem)MenuItem).Header.ToString().ToUpper()] + InsertBuffer;

				if (width > itemWidth)
				{
					MenuOverflow.Items.Remove(MenuItem);
					if (ChangeHeaderTextCase)
						MenuItem.Header = ((RadMenuItem)MenuItem).Header.ToString().ToUpper();
					AssociatedObject.Items.Insert(indexToInsert, MenuItem);
					width -= itemWidth;
					indexOverFlow--;
				}
				else
					break;
			}
		}

		void AddRightToLeft()
		{
			double width = WidthMenu - WidthItemsCurrent;
			// Index 0 is the leftmost item RemoveRightToLeft moved. Each removal shifts the next
			// entry to 0, while indexToInsert advances so restored items stay in order before the
			// overflow item.
			int indexOverFlow = 0;
			int indexToInsert = AssociatedObject.Items.IndexOf(MenuOverflow);

			while (width > 0 && MenuOverflow.Items.Count > 0)
			{
				RadMenuItem MenuItem = MenuOverflow.Items[indexOverFlow] as RadMenuItem;
				// This direction adds no InsertBuffer and does not change header case.
				double itemWidth = ItemWidthList[((RadMenuItem)MenuItem).Header.ToString()];

				if (width > itemWidth)
				{
					MenuOverflow.Items.Remove(MenuItem);
					AssociatedObject.Items.Insert(indexToInsert, MenuItem);
					indexToInsert++;
					width -= itemWidth;
				}
				else
					break;
			}
		}
		#endregion Move items from Overflow

		#region Utilities
		/// <summary>
		/// Gets a list of the true menu items. Separators are not considered menu items.
		/// Overflow collapsed items are not counted as true menu items.
		/// </summary>		
		void SetItems()
		{
			CurrentMainMenuItems = new List<RadMenuItem>();
			RadMenuItem item;

			foreach (var rawitem in AssociatedObject.Items)
			{
				item = rawitem as RadMenuItem;

				// exclude collapsed overflow items
				if (item.Visibility == Visibility.Visible)
					CurrentMainMenuItems.Add(item);
			}

			// The total covers visible items only; a collapsed overflow item adds nothing.
			WidthItemsCurrent = CurrentMainMenuItems.Sum(m => ((RadMenuItem)m).ActualWidth);


			// Widths are saved only on the first call, so later header or size changes never
			// update them.
			if (ItemWidthList == null)
				SaveOriginalWidths();
		}


		/// <summary>
		/// Saves the widths of the items in the menu
		/// </summary>
		void SaveOriginalWidths()
		{
			ItemWidthList = new Dictionary<string, double>();

			foreach (var item in CurrentMainMenuItems)
			{
				// Dictionary.Add throws if two items share the same header text.
				ItemWidthList.Add(((RadMenuItem)item).Header.ToString(), ((RadMenuItem)item).ActualWidth);
			}
		}

		/// <summary>
		/// Upper-cases the first character and each character after whitespace, and lower-cases the
		/// rest: "FILE MENU" becomes "File Menu". Reading index 0 throws on an empty string.
		/// </summary>
		string ConvertToTitleCase(String strUpper)
		{
			StringBuilder stringBuild = new StringBuilder(strUpper.Length);

			stringBuild.Append(Char.ToUpper(strUpper[0]));
			for (int i = 1; i < strUpper.Length; i++)
			{
				Char c = strUpper[i];
				if (Char.IsWhiteSpace(strUpper[i - 1]))
					c = Char.ToUpper(c);
				else
					c = Char.ToLower(c);
				stringBuild.Append(c);
			}
			return stringBuild.ToString();
		}
		#endregion Utilities
	}
}
