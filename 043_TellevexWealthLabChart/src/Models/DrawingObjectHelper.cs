/*
 * Base for helpers that build chart drawing objects. Each subclass names its object type, creates
 * one from a mouse press, and rebuilds one from a saved token string using HelperBase's token
 * readers. It also reads or writes the object's settings as a list in ParameterTypes order.
 */
using System;
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class DrawingObjectHelper : HelperBase
    {
        public abstract Type DrawingObjectType { get; }
        public abstract ChartDrawingObjectHandle CreateCDO(ChartPane pane, Double mouseX, Double mouseY);
        public abstract ChartDrawingObject ReconstituteCDO(ChartPane pane, String s);
        public abstract List<Object> GetParameterValues(ChartDrawingObject cdo);
        public abstract void ApplyParameterValues(ChartDrawingObject cdo, Object[] parameters);

        // ------------------------------------------------------------------
        // Setting a line style on a DrawingObject.
        // The base class supports all except Histogram
        // ------------------------------------------------------------------

        public override bool IsLineStyleAppliable(LineStyleType lineStyle)
        {
            // Histogram is the one line style refused for drawing objects, whereas HelperBase
            // accepts every style.
            return lineStyle != LineStyleType.Histogram;
        }
    }
}
