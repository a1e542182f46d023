/*
 * Supplies the text note tool, which unlike the line tools creates its object in two stages.
 * CreateCDO builds an unplotted note at the click, keeps it and its pane in fields, and opens the
 * settings dialog. SdClosed later copies the dialog values onto that note and plots it only if the
 * dialog was accepted. ReconstituteCDO restores a saved note from its own token layout.
 * GetParameterValues and ApplyParameterValues exchange text, two colors, size and style in the
 * array order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjectHelpers
{
    public class TextNoteHelper : DrawingObjectHelper
    {
        public override Type DrawingObjectType
        {
            get { return typeof(CDOTextNote); }
        }

        public override string FriendlyName
        {
            get { return "Text Note"; }
        }
		
        /// <summary>
        /// Index-aligned with labels and types: empty text, black text on white, size 8, Normal
        /// style.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] 
            { string.Empty, ColorComboBox.Black, ColorComboBox.White, 8, TextNoteFontStyle.Normal };
		
		public override ParameterType[] ParameterTypes 
        { 
            get { return _paramTypes; }
        }

		private readonly string[] _paramLabels = new string[] { "Text", "Font Color", "Background Color", "Font Size", "Font Style" };

		public override string[] ParameterLabels 
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        private readonly ParameterType[] _paramTypes = new ParameterType[] 
            { ParameterType.String, ParameterType.Color, ParameterType.Color, ParameterType.Int, ParameterType.Enum };

        /// <summary>
        /// These carry the pending note from CreateCDO to SdClosed. A second CreateCDO before the
        /// first dialog closes replaces both, so whichever dialog closes with acceptance applies
        /// its values to the newest note.
        /// </summary>
        private CDOTextNote _note;
        private ChartPane _pane;

        /// <summary>
        /// Always returns null because nothing is plotted here. A click that maps to a bar builds a
        /// note with empty text, fills the dialog from it and shows the dialog, leaving plotting to
        /// SdClosed. A click with no bar does nothing.
        /// </summary>
        public override ChartDrawingObjectHandle CreateCDO(ChartPane pane, double mouseX, double mouseY)
        {
            int mouseDownBarIndex = Chart.ConvertXToBar(mouseX);
            if (mouseDownBarIndex >= 0)
            {
                DateTime mouseDownDate = Chart.XAxis.ConvertToDateTime(mouseX);
                double mouseDownYValue = pane.ConvertYToValue(mouseY);

                _pane = pane;
                _note = new CDOTextNote(pane, mouseDownDate, mouseDownYValue);
                _note.Text = String.Empty;

                var sd = GetSettingsDialog(this);
                sd.PopulateFields(this, GetParameterValues(_note));
                sd.Closed += SdClosed;
                sd.Show();
            }

            return null;
        }

        /// <summary>
        /// Detaches itself first so that dialog no longer calls this helper. Only DialogResult true
        /// (not false or null) applies the five values and plots the note on the saved pane, then
        /// raises the change event and regenerates the chart. A cancelled dialog leaves the note
        /// unplotted.
        /// </summary>
        void SdClosed(object sender, EventArgs e)
        {
            var sd = sender as SettingsDialog;
            if (sd != null)
            {
                sd.Closed -= SdClosed;
                if (sd.DialogResult == true)
                {
                    object[] paramValues = sd.GetParameterValues(this);
                    _note.Text = (string)paramValues[0];
                    _note.FontColor = (Color)paramValues[1];
                    _note.BackgroundColor = (Color)paramValues[2];
                    _note.FontSize = (int)paramValues[3];
                    _note.FontStyle = (TextNoteFontStyle)paramValues[4];

                    _pane.Plot(_note);
                    Chart.DrawingObjects.RaiseDrawingObjectsChanged();
                    Chart.Regenerate();
                }
            }
        }


        /// <summary>
        /// Token layout differs from the line tools: 0 date, 1 value, 2 text, 3 font color, 4
        /// background color, 5 font size, 6 font style name. Only a ConvertToBar result of exactly
        /// -1 rejects the note.
        /// </summary>
        public override ChartDrawingObject ReconstituteCDO(ChartPane pane, string s)
        {
            Detokenize(s, 1);

            DateTime d = GetTokenDateTime(0);
            if(pane.Chart.XAxis.ConvertToBar(d) == -1)
                return null;
            double y = GetTokenDouble(1);

            // The style name is parsed ignoring case, so a name saved in any letter case matches.
            // A name matching no TextNoteFontStyle member makes Enum.Parse throw
            // ArgumentException.
            var note = new CDOTextNote(pane, d, y)
                           {
                               Text = GetTokenString(2),
                               FontColor = GetTokenColor(3),
                               BackgroundColor = GetTokenColor(4),
                               FontSize = GetTokenInt(5),
                               FontStyle = (TextNoteFontStyle)Enum.Parse(typeof(TextNoteFontStyle), GetTokenString(6), true)
                           };

            return note;
        }


        /// <summary>
        /// Returns null, not an empty list, when cdo is not a CDOTextNote. CreateCDO always passes
        /// a note here.
        /// </summary>
        public override List<object> GetParameterValues(ChartDrawingObject cdo)
        {
            var htf = cdo as CDOTextNote;
            if (htf != null)
            {
                var plist = new List<object> {htf.Text, htf.FontColor, htf.BackgroundColor, htf.FontSize, htf.FontStyle};
                return plist;
            }
            return null;
        }


        /// <summary>
        /// Values are unboxed with exact casts, so the font size must arrive as a boxed int and the
        /// style as TextNoteFontStyle.
        /// </summary>
        public override void ApplyParameterValues(ChartDrawingObject cdo, object[] parameters)
        {
            var htf = cdo as CDOTextNote;
            if (htf != null)
            {
                htf.Text = (string)parameters[0];
                htf.FontColor = (Color)parameters[1];
                htf.BackgroundColor = (Color)parameters[2];
                htf.FontSize = (int)parameters[3];
                htf.FontStyle = (TextNoteFontStyle)parameters[4];
                }
        }
    }
}
