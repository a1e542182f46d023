using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// The wrap panel of a pane's menu strip (date, price and indicator labels). When its
    /// children do not fit on one line, the children that can be abbreviated (IAbbreviable)
    /// switch to their short text; when there is room again they return to their full text.
    /// </summary>
    public class AbbreviableWrapPanel : WrapPanel
    {
        protected override Size MeasureOverride(Size constraint)
        {
            var abbreviables = Children.OfType<IAbbreviable>().Where(child => child.HasAbbreviation).ToList();
            foreach (var child in abbreviables)
                child.RestoreDefault();
            Size size = base.MeasureOverride(constraint);
            if (abbreviables.Count > 0 && !double.IsInfinity(constraint.Width) && TotalWidth() > constraint.Width)
            {
                foreach (var child in abbreviables)
                    child.AbbreviationEnabled = true;
                size = base.MeasureOverride(constraint);
            }
            return size;
        }

        private double TotalWidth()
        {
            return Children.OfType<UIElement>().Sum(child => child.DesiredSize.Width);
        }
    }
}
