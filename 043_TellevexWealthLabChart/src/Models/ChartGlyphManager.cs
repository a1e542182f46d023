/*
 * Keeps a list of chart glyphs in step with the chart's price pane: each add or remove changes the
 * list and plots or unplots the glyph on the first pane marked as a price pane. When there is no
 * chart, no panes or no price pane, only the list changes. The glyphs are drawn later, when Chart
 * is assigned, because the Chart setter moves every listed glyph from the old chart's price pane
 * to the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
   public class ChartGlyphManager : IEnumerable<ChartGlyph>
   {
      /// <summary>
      /// Null until Chart is set; pane updates are skipped while it is null.
      /// </summary>
      private Tellevex.WealthLab.Chart.UserControls.Chart _chart;
      private List<ChartGlyph> _chartGlyphs = new List<ChartGlyph>();

      /// <summary>
      /// Assigning the same chart again does nothing; assigning null unplots the glyphs and keeps
      /// them listed.
      /// </summary>
      internal Tellevex.WealthLab.Chart.UserControls.Chart Chart
      {
         get
         {
            return this._chart;
         }
         set
         {
            if (this._chart != value)
            {
               //Remove from the main pane
               if (this._chart != null)
                  this.RemoveFromPane(this._chartGlyphs);
               this._chart = value;
               //Reset the main pane
               this.AddToPane(this._chartGlyphs);
            }
         }
      }

      public IChartHost ChartHost
      {
         get
         {
            return (IChartHost) this.Chart;
         }
      }

      /// <summary>
      /// A read-only wrapper, so callers cannot change the list without going through the
      /// pane-syncing methods.
      /// </summary>
      public IList<ChartGlyph> ChartGlyphs
      {
         get
         {
            return (IList<ChartGlyph>) this._chartGlyphs.AsReadOnly();
         }
      }

      public int Count
      {
         get
         {
            return this._chartGlyphs.Count;
         }
      }

      public ChartGlyph this[int index]
      {
         get
         {
            // Unlike RemoveAt, which ignores a bad index, reading one throws.
            if (index >= 0 && index < this._chartGlyphs.Count)
               return this._chartGlyphs[index];
            throw new ArgumentOutOfRangeException("index");
         }
      }

      public void Add<TData>(ChartGlyph<TData> glyph)
      {
         this.Add((ChartGlyph) glyph);
      }

      public void AddRange<TData>(IList<ChartGlyph<TData>> glyphs)
      {
         // OfType drops null entries before each glyph is added.
         this.AddRange((IList<ChartGlyph>) Enumerable.ToList<ChartGlyph>(Enumerable.OfType<ChartGlyph>(glyphs)));
      }

      public void Add(ChartGlyph glyph)
      {
         // Duplicates, by Contains equality, are ignored, so the same glyph is not plotted twice
         // through Add.
         if (this._chartGlyphs.Contains(glyph))
            return;
         this._chartGlyphs.Add(glyph);
         this.AddToPane(glyph);
      }

      public void AddRange(IList<ChartGlyph> glyphs)
      {
         // Copying first lets the caller pass a view of this manager's own list, which Add changes
         // while looping.
         Enumerable.ToList<ChartGlyph>(glyphs).ForEach((glyph =>
         {
            this.Add(glyph);
         }));
      }

      public void Clear()
      {
         // Glyphs are unplotted before the list is emptied, since RemoveFromPane works from the
         // list.
         this.RemoveFromPane(this._chartGlyphs);
         this._chartGlyphs.Clear();
      }

      public void Clear<T>() where T : ChartGlyph
      {
         // Only glyphs of type T or a subtype go; others stay listed and plotted.
         List<T> delList = Enumerable.ToList<T>(Enumerable.OfType<T>((IEnumerable) this._chartGlyphs));
         delList.ForEach(glyph =>
         {
            this._chartGlyphs.Remove(glyph);
         });
         this.RemoveFromPane(Enumerable.ToList<ChartGlyph>(Enumerable.OfType<ChartGlyph>(delList)));
      }

      public void Remove(ChartGlyph glyph)
      {
         if (!this._chartGlyphs.Contains(glyph))
            return;
         this._chartGlyphs.Remove(glyph);
         this.RemoveFromPane(glyph);
      }

      public void RemoveAt(int index)
      {
         if (index < 0 || index >= this._chartGlyphs.Count)
            return;
         ChartGlyph glyph = this._chartGlyphs[index];
         this._chartGlyphs.RemoveAt(index);
         this.RemoveFromPane(glyph);
      }

      /// <summary>
      /// Copies the input for the same reason as AddRange; glyphs not in the list are skipped.
      /// </summary>
      public void Remove(IList<ChartGlyph> glyphs)
      {
         Enumerable.ToList<ChartGlyph>(glyphs).ForEach((glyph =>
         {
            this.Remove(glyph);
         }));
      }

      private void RemoveFromPane(ChartGlyph glyph)
      {
         if (this.Chart == null || this.Chart.Panes == null)
            return;
         // The first pane with IsPricePane set is the target, and the lookup repeats on every
         // call.
         ChartPane pricePane = Enumerable.FirstOrDefault<ChartPane>(Enumerable.Where<ChartPane>((IEnumerable<ChartPane>) this.Chart.Panes, (Func<ChartPane, bool>) (pane => pane.IsPricePane)));
         if (pricePane == null)
            return;
         pricePane.RemovePlot(glyph);
      }

      private void RemoveFromPane(List<ChartGlyph> glyphs)
      {
         if (this.Chart == null || this.Chart.Panes == null)
            return;
         ChartPane pricePane = Enumerable.FirstOrDefault<ChartPane>(Enumerable.Where<ChartPane>((IEnumerable<ChartPane>) this.Chart.Panes, (Func<ChartPane, bool>) (pane => pane.IsPricePane)));
         if (pricePane == null)
            return;
         glyphs.ForEach((glyph =>
         {
            pricePane.RemovePlot(glyph);
         }));
      }

      private void AddToPane(ChartGlyph glyph)
      {
         if (this.Chart == null || this.Chart.Panes == null)
            return;
         ChartPane pricePane = Enumerable.FirstOrDefault<ChartPane>(Enumerable.Where<ChartPane>((IEnumerable<ChartPane>) this.Chart.Panes, (Func<ChartPane, bool>) (pane => pane.IsPricePane)));
         if (pricePane == null)
            return;
         // Every glyph must also be a PlottedObject, or this cast throws InvalidCastException.
         pricePane.Plot((PlottedObject) glyph);
      }

      private void AddToPane(List<ChartGlyph> glyphs)
      {
         if (this.Chart == null || this.Chart.Panes == null)
            return;
         ChartPane pricePane = Enumerable.FirstOrDefault<ChartPane>(Enumerable.Where<ChartPane>((IEnumerable<ChartPane>) this.Chart.Panes, (Func<ChartPane, bool>) (pane => pane.IsPricePane)));
         if (pricePane == null)
            return;
         glyphs.ForEach((glyph =>
         {
            pricePane.Plot((PlottedObject) glyph);
         }));
      }

      public IEnumerator<ChartGlyph> GetEnumerator()
      {
         // Enumerates the live list, so adding or removing during a foreach throws
         // InvalidOperationException.
         return (IEnumerator<ChartGlyph>) this._chartGlyphs.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return (IEnumerator) this._chartGlyphs.GetEnumerator();
      }
   }
}
