/*
 * Lays children out left to right in one row and splits them into pages that each fit the arranged
 * width, showing one page at a time. Measure gives every child unbounded width and the panel's
 * clamped height. Arrange rebuilds the page table from child widths when the arranged size differs
 * from the last one, then places the current page's children and arranges the others into an empty
 * rectangle. GotoNextPage moves CurrentPage forward, wrapping to zero only when CyclePages is set.
 * The previousSize, sizeChanged and lastPageIndex fields carry state between passes, deciding what
 * must be rebuilt or hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    public class FixedElementList : Panel, IDisposable {
        /// <summary>
        /// Size.Empty marks the page table as stale; CalculateChildrenInPage skips the rebuild only
        /// when the arranged size equals this value.
        /// </summary>
        private Size previousSize = Size.Empty;
        /// <summary>
        /// When set, the next arrange hides every child before placing the current page, instead of
        /// hiding only the previous page.
        /// </summary>
        private bool sizeChanged;
        /// <summary>
        /// Child count seen at the last measure; when it differs, every child is arranged into an
        /// empty rectangle first.
        /// </summary>
        private int lastChildrenCount;
        /// <summary>
        /// Page shown by the previous arrange; -1 means none yet, which HideElementsInPage ignores.
        /// </summary>
        private int lastPageIndex = -1;

        #region Class Properties

        /// <summary>
        /// True once CurrentPage reaches or passes LastPage; with a single page LastPage is 0, so
        /// page 0 is already the last.
        /// </summary>
        public Boolean isLastPage {
            get {
                return CurrentPage >= LastPage;
            }
        }
        /// <summary>
        /// Example: with LastPage 2 and CurrentPage 2, nothing happens if CyclePages is false,
        /// otherwise CurrentPage becomes 0 and the panel is rearranged.
        /// </summary>
        public void GotoNextPage() {
            if (isLastPage) {
                if (!CyclePages) {
                    return;
                }
                this.CurrentPage = 0;
            } else {
                this.CurrentPage++;
            }
            this.InvalidateArrange();
        }
        public int CurrentPage {
            get {
                return (int)GetValue(CurrentPageProperty);
            }
            set {
                SetValue(CurrentPageProperty, value);
            }
        }
        public bool CyclePages {
            get {
                return (bool)GetValue(CyclePagesProperty);
            }
            set {
                SetValue(CyclePagesProperty, value);
            }
        }
        public int LastPage {
            get {
                return (int)GetValue(LastPageProperty);
            }
            set {
                SetValue(LastPageProperty, value);
            }
        }
        #endregion

        #region Class Fields

        /// <summary>
        /// Registered as affecting measure and arrange, so setting CurrentPage triggers a new
        /// layout pass.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(int), typeof(FixedElementList), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty CyclePagesProperty = DependencyProperty.Register("CyclePages", typeof(bool), typeof(FixedElementList), new PropertyMetadata(false));
        /// <summary>
        /// Written by CalculateChildrenInPage during arrange, not meant to be set by callers.
        /// </summary>
        public static readonly DependencyProperty LastPageProperty = DependencyProperty.Register("LastPage", typeof(int), typeof(FixedElementList), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        #endregion

        #region Class Contructor

        public FixedElementList() {
        }
        #endregion

        #region Class Overrides

        /// <summary>
        /// An added child is arranged into an empty rectangle so it stays hidden until a page
        /// includes it, and clearing previousSize forces the page table to be rebuilt.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            previousSize = Size.Empty;
            if (visualAdded != null) {
                FrameworkElement element = visualAdded as FrameworkElement;
                if (element != null) {
                    element.Arrange(new Rect());
                }
            }
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            sizeChanged = true;
        }
        /// <summary>
        /// Desired width is the available width when it is finite, otherwise the sum of child
        /// widths; desired height is the tallest child. Example: two children 50 and 80 wide under
        /// infinite width give a desired width of 130.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            if (Children != null) {
                if (Children.Count != lastChildrenCount) {
                    foreach (UIElement element in this.Children) {
                        element.Arrange(new Rect());
                    }
                    lastChildrenCount = Children.Count;
                }
            }
            // Child sizes may have changed, so the page table is invalidated and the next arrange
            // hides all children.
            previousSize = Size.Empty;
            sizeChanged = true;
            Size reqSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            Size desiredSize = new Size(0, 0);

            double availableWidth = availableSize.Width;
            if (!double.IsNaN(availableWidth) && !double.IsInfinity(availableWidth)) {
                desiredSize.Width = availableWidth;
            }
            // The height offered to children follows the explicit Height when set, then is clamped
            // between MinHeight and MaxHeight.
            reqSize.Height = availableSize.Height;
            if (!Double.IsNaN(Height)) {
                reqSize.Height = this.Height;
            }
            reqSize.Height = Math.Min(reqSize.Height, this.MaxHeight);
            reqSize.Height = Math.Max(reqSize.Height, this.MinHeight);

            foreach (UIElement element in this.Children) {
                element.Measure(reqSize);
                Size elementSize = element.DesiredSize;
                if (Double.IsNaN(availableWidth) || Double.IsInfinity(availableWidth)) {
                    desiredSize.Width += elementSize.Width;
                }
                desiredSize.Height = Math.Max(desiredSize.Height, elementSize.Height);
            }
            return desiredSize;
        }
        /// <summary>
        /// After the page table is rebuilt, a CurrentPage beyond LastPage falls back to 0. The
        /// returned width is never less than the arranged width.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds) {
            this.CalculateChildrenInPage(arrangeBounds);
            if (CurrentPage > LastPage) {
                CurrentPage = 0;
            }
            Size finalSize = arrangeBounds;
            finalSize.Width = 0;

            if (sizeChanged) {
                sizeChanged = false;
                HideChildrenFromRange(0, this.Children.Count - 1);
            } else {
                if (lastPageIndex != CurrentPage) {
                    HideElementsInPage(lastPageIndex);
                }
            }

            lastPageIndex = CurrentPage;
            // Each rebuild of the table ends by adding one entry, so page 0 always exists here.
            PageElementData pageElementData = pageElements[CurrentPage];
            int lastElementIndex = pageElementData.FirstElementIndex + pageElementData.NumberOfElements - 1;
            for (int i = pageElementData.FirstElementIndex; i <= lastElementIndex; i++) {
                FrameworkElement child = this.Children[i] as FrameworkElement;
                if (child != null) {
                    Size subComponentSize = child.DesiredSize;
                    // Every child on the page is stretched to the full arranged height but keeps
                    // its desired width.
                    subComponentSize.Height = arrangeBounds.Height;
                    // Children are placed side by side; x advances by each child's width.
                    child.Arrange(new Rect(finalSize.Width, 0, subComponentSize.Width, subComponentSize.Height));
                    finalSize.Width += subComponentSize.Width;
                    finalSize.Height = Math.Max(finalSize.Height, subComponentSize.Height);
                }
            }

            finalSize.Width = Math.Max(finalSize.Width, arrangeBounds.Width);
            return finalSize;
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Pages are filled greedily in child order. A child's width is its explicit Width, or its
        /// DesiredSize width when that is 0, NaN or infinite. A new page starts when adding the
        /// child would overflow and the current page already holds one child, so an over-wide child
        /// gets a page of its own. Example: width 100 and children 60, 50, 30 give pages {0} and
        /// {1, 2}, so LastPage is 1.
        /// </summary>
        private void CalculateChildrenInPage(Size componentSize) {
            if (previousSize == componentSize) {
                return;
            }
            previousSize = componentSize;
            double fullWidth = 0;
            double childWidth;
            int childrenCount = this.Children.Count;
            int numberOfElements = 0;
            pageElements.Clear();

            for (int i = 0; i < childrenCount; i++) {
                FrameworkElement child = this.Children[i] as FrameworkElement;
                if (child != null) {
                    childWidth = child.Width;
                    if (childWidth == 0 || Double.IsNaN(childWidth) || Double.IsInfinity(childWidth)) {
                        childWidth = child.DesiredSize.Width;
                    }
                    if (numberOfElements > 0 && fullWidth + childWidth > componentSize.Width) {
                        pageElements.Add(new PageElementData(i - numberOfElements, numberOfElements));
                        fullWidth = 0;
                        numberOfElements = 0;
                    }
                    numberOfElements++;
                    fullWidth += childWidth;
                }
            }
            // Closes the last group; with no children this adds an entry starting at 0 with 0
            // elements, leaving LastPage at 0.
            pageElements.Add(new PageElementData(childrenCount - numberOfElements, numberOfElements));
            if (pageElements.Count < 2) {
                LastPage = 0;
            } else {
                LastPage = pageElements.Count - 1;
            }
        }
        /// <summary>
        /// Page numbers outside 0..LastPage, including the initial -1, are ignored.
        /// </summary>
        private void HideElementsInPage(int pageNumber) {
            if (pageNumber < 0 || pageNumber > LastPage) {
                return;
            }
            PageElementData pageElementData = pageElements[pageNumber];
            this.HideChildrenFromRange(pageElementData.FirstElementIndex, pageElementData.FirstElementIndex + pageElementData.NumberOfElements - 1);
        }
        /// <summary>
        /// Arranging a child into an empty rectangle gives it no space, which hides it. An inverted
        /// range such as (0, -1) for an empty panel does nothing.
        /// </summary>
        private void HideChildrenFromRange(int startIndex, int endIndex) {
            if (endIndex > this.Children.Count || endIndex < startIndex || startIndex < 0 || endIndex < 0) {
                return;
            }
            Rect rect = new Rect();
            for (int i = startIndex; i <= endIndex; i++) {
                FrameworkElement child = this.Children[i] as FrameworkElement;
                if (child != null) {
                    child.Arrange(rect);
                }
            }
        }
        #endregion

        #region Helper Classes & Methods

        /// <summary>
        /// One page: a contiguous run of child indices starting at FirstElementIndex.
        /// </summary>
        private class PageElementData {
            public PageElementData(int firstElementIndex, int numberOfElements) {
                this.FirstElementIndex = firstElementIndex;
                this.NumberOfElements = numberOfElements;
            }
            public int FirstElementIndex {
                get;
                private set;
            }
            public int NumberOfElements {
                get;
                private set;
            }
        }

        private List<PageElementData> pageElements = new List<PageElementData>();

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(Boolean disposing) {
        }
        #endregion
    }
}
