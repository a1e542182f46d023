/*
 * Offers a fixed palette of opaque colours in a combo box derived from ChartComboBox. Named static
 * Color fields define the palette, the static Colors array orders 25 of them, and the constructor
 * fills Items with 27 of them in a different order. SelectedColor reads and writes the selection
 * as a Color. Reading falls back to a default when nothing is selected, and writing swallows any
 * failure to select.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tellevex.Components
{
    public partial class ColorComboBox : ChartComboBox
    {
        /// <summary>
        /// Each custom colour has alpha 255, so these entries are fully opaque; the other fields
        /// reuse the framework's named colours.
        /// </summary>
        public static readonly Color Burgundy = Color.FromArgb(255, 181, 0, 0);
        public static readonly Color Grey = System.Windows.Media.Colors.Gray;
        public static readonly Color Red = Color.FromArgb(255, 255, 42, 0);
        public static readonly Color LightBlue = Color.FromArgb(255, 121, 179, 253);
        public static readonly Color Blue = Color.FromArgb(255, 25, 98, 200);
        public static readonly Color Green = Color.FromArgb(255, 0, 169, 101);
        public static readonly Color LimeGreen = Color.FromArgb(255, 83, 176, 0);
        public static readonly Color Purple = Color.FromArgb(255, 122, 41, 254);
        public static readonly Color Pink = Color.FromArgb(255, 246, 58, 255);
        public static readonly Color Teal = Color.FromArgb(255, 0, 212, 231);
        public static readonly Color Tan = Color.FromArgb(255, 181, 117, 65);
        public static readonly Color Orange = Color.FromArgb(255, 254, 140, 0);
        public static readonly Color PaleVioletRed2 = Color.FromArgb(255, 238, 121, 159);
        public static readonly Color PaleVioletRed4 = Color.FromArgb(255, 139, 71, 93);
        public static readonly Color DeepPink1 = Color.FromArgb(255, 255, 20, 147);
        public static readonly Color DarkSlateBlue = Color.FromArgb(255, 72, 61, 139);
        public static readonly Color TurquoiseBlue = Color.FromArgb(255, 0, 199, 140);
        public static readonly Color LawnGreen = Color.FromArgb(255, 124, 252, 0);
        public static readonly Color Yellow3 = Color.FromArgb(255, 205, 205, 0);
        public static readonly Color Gold = Color.FromArgb(255, 238, 201, 0);
        public static readonly Color Chocolate = Color.FromArgb(255, 210, 105, 30);
        public static readonly Color Plum = Color.FromArgb(255, 255, 187, 255);

        public static readonly Color Yellow = Color.FromArgb(255, 255, 255, 0);
        public static readonly Color Black = System.Windows.Media.Colors.Black;

        public static readonly Color White = System.Windows.Media.Colors.White;
        public static readonly Color DarkGray = System.Windows.Media.Colors.DarkGray;
        public static readonly Color Brown = System.Windows.Media.Colors.Brown;
        public static readonly Color Cyan = System.Windows.Media.Colors.Cyan;
        public static readonly Color Magenta = System.Windows.Media.Colors.Magenta;

        /// <summary>
        /// This order differs from the drop-down list and leaves out Plum and PaleVioletRed2, so an
        /// index here does not match an item index in the combo box: index 0 here is Blue while
        /// item 0 is DarkGray.
        /// </summary>
        public static Color[] Colors = new[]
            {
                Blue, Green, Purple, Pink, Yellow, Teal, Tan, DarkGray, Orange, LimeGreen, Burgundy, Red,  
                LightBlue, Grey, Brown, Cyan, Magenta, PaleVioletRed4, DeepPink1, DarkSlateBlue, TurquoiseBlue, LawnGreen, Yellow3, Gold, Chocolate
            };

        #region Construction
        /// <summary>
        /// The order of these 27 adds is the order shown in the list and the index SelectedIndex
        /// reports.
        /// </summary>
        public ColorComboBox()
        {
            Items.Add(System.Windows.Media.Colors.DarkGray);
            Items.Add(Burgundy);
            Items.Add(Red);
            Items.Add(Orange);
            Items.Add(Yellow);
            Items.Add(LimeGreen);
            Items.Add(Green);
            Items.Add(Teal);
            Items.Add(LightBlue);
            Items.Add(System.Windows.Media.Colors.Brown);
            Items.Add(Purple);
            Items.Add(Blue);
            Items.Add(Pink);
            Items.Add(Tan);
            Items.Add(Grey);
            Items.Add(System.Windows.Media.Colors.Cyan);
            Items.Add(System.Windows.Media.Colors.Magenta);
            Items.Add(PaleVioletRed4);
            Items.Add(DeepPink1);
            Items.Add(DarkSlateBlue);
            Items.Add(TurquoiseBlue);
            Items.Add(LawnGreen);
            Items.Add(Yellow3);
            Items.Add(Gold);
            Items.Add(Chocolate);
            Items.Add(Plum);
            Items.Add(PaleVioletRed2);
        }
        #endregion

        public Color SelectedColor
        {
            get
            {
                // With no selection this returns the framework's pure blue (0, 0, 255), not this
                // class's Blue field (25, 98, 200).
                if (SelectedItem == null) return System.Windows.Media.Colors.Blue;

                // The unboxing cast expects the selected item to be a Color, as is every item the
                // constructor adds.
                return (Color)SelectedItem;
            }
            set
            {
                // Any exception from the assignment is caught, so setting this property never
                // throws to the caller.
                try
                {
                    SelectedItem = value;
                }
                catch (Exception)
                {
                    // color is not in the list so don't do anything
                }
            }
        }
    }
}
