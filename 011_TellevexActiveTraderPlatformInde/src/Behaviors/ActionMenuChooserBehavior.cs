/*
 * Repositions and restyles a Telerik RadContextMenu each time it opens, using the distances from
 * its placement target to the edges of the window that holds it. On every Opened event,
 * DoMenuFitting asks GetMenuFitsInAppBoundings to measure the target against the window edges and
 * reduce the result to one FitInAppBoundingEdgeType, steered by PreferredMenuDirection.
 * DoMenuFitting then applies one of five bindable styles and sets Placement, VerticalOffset and
 * HorizontalOffset for that case. The measured menu width and height are kept in fields between
 * the two methods. The zoom level used for the bottom cases comes from the IGlobalPreferences
 * export resolved in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ActionMenuChooserBehavior : Behavior<RadContextMenu>
    {
        #region Fields

        /// <summary>
        /// GetMenuFitsInAppBoundings writes these on each opening it measures, and DoMenuFitting
        /// reads _menuWidth and _menuHeight later in the same call, so the measurement must run
        /// before any offset is computed. Early returns before measuring leave the values from the
        /// previous opening in place.
        /// </summary>
        private double _leftRelativeToRootVisual, _topRelativeToRootVisual, _menuWidth, _menuHeight;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Resolves the preferences export once per behavior instance; only its ZoomLevel is read,
        /// in the two bottom cases of DoMenuFitting.
        /// </summary>
        public ActionMenuChooserBehavior()
        {
            _globalPreferences = ClassFactory.Container.GetExport<IGlobalPreferences>().Value;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Only Opened is subscribed; nothing runs when the menu closes.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Opened += ActionMenu_Opened;
        }

        private bool detached;

        /// <summary>
        /// The detached flag makes any later OnDetaching call a no-op, so the base detach and the
        /// unsubscription run at most once per instance.
        /// </summary>
        protected override void OnDetaching()
        {
            if (!detached)
            {
                base.OnDetaching();
                if (AssociatedObject != null)
                {
                    AssociatedObject.Opened -= ActionMenu_Opened;
                }
                detached = true;
            }
        }

        protected void Content_Resized(object sender, System.EventArgs e)
        {
            AssociatedObject.IsOpen = false;
        }

        /// <summary>
        /// Fitting runs on every opening, so a target or window that moved or resized between
        /// openings is measured again.
        /// </summary>
        protected void ActionMenu_Opened(object sender, RoutedEventArgs e)
        {
            DoMenuFitting();
        }

        /// <summary>
        /// Positions are taken in the coordinates of the window holding the menu, or of the
        /// application's main window when that holder is an ATFloatingWindow. The target's top-left
        /// corner is compared with the menu's measured size. Example: a 1000x800 window, a target
        /// at (900, 50) and a 200x300 menu leave room to the left (900) and below (750) but not to
        /// the right (100) or above (50); with PopsFromAnyDirection the result is TopRight.
        /// </summary>
        protected FitInAppBoundingEdgeType GetMenuFitsInAppBoundings()
        {
            GeneralTransform toRootVisual = null;
            UIElement attachedElement = null;
            UIElement rootVisual = null;

            //Gets the rootvisual i.e. Window, FloatingPanel whichever houses the control
            rootVisual = Window.GetWindow(AssociatedObject);
            // if rootvisual is an ATFloatingwindow (Create symbol floatingwindow) calculations should be diferent
            if (rootVisual is ATFloatingWindow)
                rootVisual = Application.Current.MainWindow;

            //Get the Placementtarget that launced the Dropdown menu
            attachedElement = AssociatedObject.PlacementTarget;
            //if no placementtarget ( maybe uses UIElement as control's host, get that
            if (attachedElement == null)
                attachedElement = AssociatedObject.UIElement;

            if (attachedElement == null)
                // have to force an layout scenario next pass through this dispatcher queue. Once layout is up to date, badda bing!
                AssociatedObject.UpdateLayout();

            // With no target the menu is closed here, and NoFitOptions makes DoMenuFitting return
            // before changing style or offsets.
            if (attachedElement == null)
            {
                //Null State - no special treatment (e.g. place on bottom right corner doesn't make sense
                AssociatedObject.IsOpen = false;
                return (FitInAppBoundingEdgeType.NoFitOptions);
            }

            // When the target is not inside the root visual, nothing is measured and AllTypesFit
            // is returned, so DoMenuFitting keeps the current style and offsets.
            if (!rootVisual.IsAncestorOf(attachedElement))
            {
                return FitInAppBoundingEdgeType.AllTypesFit;
            }

            toRootVisual = attachedElement.TransformToVisual(rootVisual);

            // Mapping the target's origin gives its top-left corner in root coordinates; all four
            // distances below are measured from that one point, not from the target's other edges.
            Point offset = toRootVisual.Transform(new Point(0, 0));
            _leftRelativeToRootVisual = offset.X;
            _topRelativeToRootVisual = offset.Y;
            //Get the Window width and height
            var windowWidth = rootVisual.RenderSize.Width;
            var windowHeight = rootVisual.RenderSize.Height;
            //Get the Menu width and height
            _menuWidth = AssociatedObject.ActualWidth;
            _menuHeight = AssociatedObject.ActualHeight;
            // Once in a while radmenu decides no to call measure on the dropdown menu panel so its width and height remain as double.nan
            // otherwise subforsequence calculation check (_menuWidth - left > 0) etc, will be false, no fitting will be determined and will always open downright
            // this is a protection to force layout before measuring again
            if (_menuWidth == 0 || double.IsNaN(_menuWidth) || _menuHeight == 0 || double.IsNaN(_menuHeight))
            {
                AssociatedObject.UpdateLayout();
                _menuWidth = AssociatedObject.ActualWidth;
                _menuHeight = AssociatedObject.ActualHeight;
            }

            //Calculates dsitances from both window elements and found controls
            double distanceFromRight = windowWidth - _leftRelativeToRootVisual;
            // Each flag below is true only when the menu is strictly smaller than the room on that
            // side, so an exact fit counts as not fitting. A NaN size that survives the layout
            // retry makes every flag false, which ends as NoFitOptions.
            double distanceFromBottom = windowHeight - _topRelativeToRootVisual;
            double distanceFromLeft = _leftRelativeToRootVisual;
            double distanceFromTop = _topRelativeToRootVisual;
            // Determines the basic checks for fitting
            bool horizontalRight = (distanceFromRight - _menuWidth) > 0;
            bool verticalTop = (distanceFromTop - _menuHeight) > 0;
            bool verticalBottom = (distanceFromBottom - _menuHeight) > 0;
            bool horizontalLeft = (distanceFromLeft - _menuWidth) > 0;

            //  NO FITTING OPTION, NoFitOptions
            if (!verticalTop && !verticalBottom && !horizontalLeft && !horizontalRight)
            {
                // The checks run in this order: no room anywhere, then no vertical room, then no
                // horizontal room. The preference only matters once at least one side on each axis
                // has room.
                return (FitInAppBoundingEdgeType.NoFitOptions);
            }
            //  VERTICAL FITTING OPTION PROBLEM
            else if (!verticalTop && !verticalBottom)
            {
                return (FitInAppBoundingEdgeType.VerticalFitProblem);
            }
            //  HORIZONTAL FITTING OPTION PROBLEM
            else if (!horizontalLeft && !horizontalRight)
            {
                return (FitInAppBoundingEdgeType.HorizontalFitProblem);
            }

            //  NO PREFERRED DIRECTION, PICK THE CORNER THAT FITS
            if (PreferredMenuDirection == MenuDirection.PopsFromAnyDirection)
            {
                //  Vertical and horizontal problem cases
                if (!verticalTop && !horizontalLeft)
                {
                    // In these first four checks the returned value names the two sides that lack
                    // room; for example, no room above and to the left gives TopLeft.
                    return (FitInAppBoundingEdgeType.TopLeft);
                }
                else if (!verticalTop && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }
                else if (!verticalBottom && !horizontalLeft)
                {
                    return (FitInAppBoundingEdgeType.BottomLeft);
                }
                else if (!verticalBottom && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.BottomRight);
                }
                else if (verticalTop && !horizontalLeft)
                {
                    // A check that gets this far with a horizontal side short of room has both
                    // vertical sides fitting, so a short left side returns BottomLeft and a short
                    // right side returns BottomRight.
                    return (FitInAppBoundingEdgeType.BottomLeft);
                }
                else if (verticalTop && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.BottomRight);
                }
                else if (verticalBottom && !horizontalLeft)
                {
                    return (FitInAppBoundingEdgeType.TopLeft);
                }
                else if (verticalBottom && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }

                //  Single Problem Cases
                if (!verticalTop)
                {
                    // Reached only when both horizontal sides have room: no room above returns
                    // TopRight and no room below returns BottomRight. If all four sides fit,
                    // nothing here matches and control passes to the final branch, which returns
                    // AllTypesFit.
                    if (horizontalLeft)
                        return (FitInAppBoundingEdgeType.TopRight);
                }
                if (!verticalTop)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.TopLeft);
                }
                if (!verticalBottom)
                {
                    if (horizontalLeft)
                        return (FitInAppBoundingEdgeType.BottomRight);
                }
                if (!verticalBottom)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.BottomLeft);
                }
            }

            // With a bottom-left preference, missing room below is resolved first (BottomRight
            // when the right is also short, else BottomLeft), then missing room above (TopRight or
            // TopLeft by the same rule). When both vertical sides fit, BottomLeft is returned even
            // if one horizontal side lacks room.
            if (PreferredMenuDirection == MenuDirection.PopsFromBottomLeft)
            {
                if (!verticalBottom && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.BottomRight);
                }
                else if (!verticalBottom)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.BottomLeft);
                }
                else if (!verticalTop && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }
                else if (!verticalTop)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.TopLeft);
                }
                return (FitInAppBoundingEdgeType.BottomLeft);
            }
            else if (PreferredMenuDirection == MenuDirection.PopsFromBottomRight)
            {
                // These are the same checks as in the bottom-left branch; only the fallback when
                // both vertical sides fit differs, returning BottomRight.
                if (!verticalBottom && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.BottomRight);
                }
                else if (!verticalBottom)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.BottomLeft);
                }
                else if (!verticalTop && !horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }
                else if (!verticalTop)
                {
                    if (horizontalRight)
                        return (FitInAppBoundingEdgeType.TopLeft);
                }
                return (FitInAppBoundingEdgeType.BottomRight);
            }
            else if (PreferredMenuDirection == MenuDirection.PopsFromTopLeft)
            {
                // With a top-left preference, missing room below returns BottomLeft before any
                // horizontal check; otherwise no room to the right gives TopRight, and every
                // remaining case gives TopLeft.
                if (!verticalBottom)
                {
                    return (FitInAppBoundingEdgeType.BottomLeft);
                }
                if (!horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }
                if (!horizontalLeft)
                {
                    return (FitInAppBoundingEdgeType.TopLeft);
                }

                return (FitInAppBoundingEdgeType.TopLeft);
            }
            else if (PreferredMenuDirection == MenuDirection.PopsFromTopRight)
            {
                // Mirrors the top-left branch, with BottomRight for missing room below and
                // TopRight as the fallback; no room on the left still gives TopLeft.
                if (!verticalBottom)
                {
                    return (FitInAppBoundingEdgeType.BottomRight);
                }
                if (!horizontalRight)
                {
                    return (FitInAppBoundingEdgeType.TopRight);
                }
                if (!horizontalLeft)
                {
                    return (FitInAppBoundingEdgeType.TopLeft);
                }

                return (FitInAppBoundingEdgeType.TopRight);
            }
            else
            {
                // Handles any other direction value, and also the no-preference case where every
                // side fits. A corner is returned when one vertical and one horizontal side both
                // lack room, otherwise AllTypesFit.
                if (!verticalTop && !horizontalLeft)
                {
                    return FitInAppBoundingEdgeType.TopLeft;
                }
                else if (!verticalTop && !horizontalRight)
                {
                    return FitInAppBoundingEdgeType.TopRight;
                }
                else if (!verticalBottom && !horizontalRight)
                {
                    return FitInAppBoundingEdgeType.BottomRight;
                }
                else if (!verticalBottom && !horizontalLeft)
                {
                    return FitInAppBoundingEdgeType.BottomLeft;
                }

                return (FitInAppBoundingEdgeType.AllTypesFit);
            }
        }

        /// <summary>
        /// Applies the result in two passes: first a style for the case, then Placement and offsets
        /// computed from the measured menu size and the size of its UIElement. NoFitOptions also
        /// closes the menu; it, AllTypesFit and any unlisted value return after the first switch
        /// without changing the offsets.
        /// </summary>
        protected void DoMenuFitting()
        {
            FitInAppBoundingEdgeType edgeType = GetMenuFitsInAppBoundings();

            //close the menu when it fits nowhere
            if (edgeType == FitInAppBoundingEdgeType.NoFitOptions)
                AssociatedObject.IsOpen = false;

            // Placement is reset to Bottom for every case except AllTypesFit under a specific
            // preference, which keeps the menu's own Placement.
            if (edgeType != FitInAppBoundingEdgeType.AllTypesFit || PreferredMenuDirection == MenuDirection.PopsFromAnyDirection)
            {
                AssociatedObject.Placement = PlacementMode.Bottom;
            }

            double nativeMenuWidth, nativeMenuHeight;

            //  WHICH OF THE FOURS TYPES OF STYLING EACH MENU WILL HAVE IF FITS IN PARTICULAR SITUATIONS
            switch (edgeType)
            {
                case FitInAppBoundingEdgeType.TopLeft:
                    {
                        AssociatedObject.Style = TopLeftStyle;
                    }
                    break;

                case FitInAppBoundingEdgeType.TopRight:
                    {
                        AssociatedObject.Style = TopRightStyle;
                    }
                    break;

                case FitInAppBoundingEdgeType.BottomLeft:
                    {
                        AssociatedObject.Style = BottomLeftStyle;
                    }
                    break;

                case FitInAppBoundingEdgeType.BottomRight:
                    {
                        AssociatedObject.Style = BottomRightStyle;
                    }
                    break;

                case FitInAppBoundingEdgeType.HorizontalFitProblem:
                    {
                        //must be re styleResource so that vert space can cope with text size contraints
                        AssociatedObject.Style = NoIconBorderStyle;
                        break;
                    }
                case FitInAppBoundingEdgeType.VerticalFitProblem:
                    {
                        AssociatedObject.Style = NoIconBorderStyle;
                        break;
                    }

                //Defaulting to the most common execution route. All fits case mostly.
                default:
                    {
                        // This path returns without changing VerticalOffset or HorizontalOffset,
                        // so they keep whatever an earlier opening set.
                        if (PreferredMenuDirection == MenuDirection.PopsFromAnyDirection)
                            AssociatedObject.Style = AssociatedObject.Style;
                        return;
                    }
            }

            // The UIElement's size comes from DesiredSize, then the explicit Width or Height, then
            // ActualWidth or ActualHeight; each fallback is tried only while the value so far is
            // zero.
            nativeMenuWidth = AssociatedObject.UIElement.DesiredSize.Width;
            nativeMenuHeight = AssociatedObject.UIElement.DesiredSize.Height;

            if (nativeMenuWidth == 0)
                nativeMenuWidth = (AssociatedObject.UIElement as FrameworkElement).Width;

            if (nativeMenuWidth == 0)
                nativeMenuWidth = (AssociatedObject.UIElement as FrameworkElement).ActualWidth;

            if (nativeMenuHeight == 0)
                nativeMenuHeight = (AssociatedObject.UIElement as FrameworkElement).Height;

            if (nativeMenuHeight == 0)
                nativeMenuHeight = (AssociatedObject.UIElement as FrameworkElement).ActualHeight;

            //  WHEN THE STYLE OF EACH ONE IS SET, OPEN CORRECT FITTING TEMPLATE (MAX W CHANGE X POSITION, MAX H CHANGE Y POSITION)
            switch (edgeType)
            {
                // Raised by the full native height with no horizontal shift; for example, a native
                // height of 40 gives a VerticalOffset of -40.
                case FitInAppBoundingEdgeType.TopLeft:
                    {
                        // STANDARD OPENING, drop downwards corner around button
                        AssociatedObject.VerticalOffset = -nativeMenuHeight;
                        AssociatedObject.HorizontalOffset = 0;

                        break;
                    }

                case FitInAppBoundingEdgeType.TopRight:
                    {
                        //  OPENS ON TOP, NEED TO CHANGE POSITION X AND Y
                        AssociatedObject.VerticalOffset = -nativeMenuHeight;

                        // Moves left by the menu width and back by the native width; for example,
                        // a 200-wide menu and an 80-wide element give -120.
                        AssociatedObject.HorizontalOffset = -(_menuWidth) + nativeMenuWidth;
                        break;
                    }

                // The lift uses the menu height measured in GetMenuFitsInAppBoundings divided by
                // the zoom level, so 300 at zoom 1.5 gives -200. The two top cases use the native
                // height and are not scaled.
                case FitInAppBoundingEdgeType.BottomLeft:
                    {
                        //  OPENS UP, NEED TO CHANGE POSITION Y
                        AssociatedObject.VerticalOffset = -_menuHeight / _globalPreferences.ZoomLevel;
                        AssociatedObject.HorizontalOffset = 0;

                        break;
                    }

                case FitInAppBoundingEdgeType.BottomRight:
                    {
                        //  OPENS UP AND ON THE RIGHT, NEED TO CHANGE POSITION X AND Y
                        AssociatedObject.VerticalOffset = -_menuHeight / _globalPreferences.ZoomLevel;
                        AssociatedObject.HorizontalOffset = -(_menuWidth) + nativeMenuWidth;

                        break;
                    }

                case FitInAppBoundingEdgeType.VerticalFitProblem:
                    {
                        // Bottom preferences switch Placement to Top and top preferences switch it
                        // to Bottom; any other preference keeps the Bottom set earlier. The menu
                        // is then shifted right by the UIElement's desired width, with no vertical
                        // offset.
                        if (PreferredMenuDirection == MenuDirection.PopsFromBottomLeft ||
                            PreferredMenuDirection == MenuDirection.PopsFromBottomRight)
                            AssociatedObject.Placement = PlacementMode.Top;

                        if (PreferredMenuDirection == MenuDirection.PopsFromTopLeft ||
                            PreferredMenuDirection == MenuDirection.PopsFromTopRight)
                            AssociatedObject.Placement = PlacementMode.Bottom;

                        AssociatedObject.VerticalOffset = 0;
                        AssociatedObject.HorizontalOffset = AssociatedObject.UIElement.DesiredSize.Width;
                        break;
                    }

                case FitInAppBoundingEdgeType.HorizontalFitProblem:
                    {
                        //  MENU HEIGHT MUCH LARGER RELATIVELY THAN MENU WIDTH
                        //  CENTERED OPENING
                        AssociatedObject.Placement = PlacementMode.Center;
                        // Centered on the target, then raised by half the measured menu height;
                        // for example, 300 gives -150.
                        AssociatedObject.VerticalOffset = -_menuHeight * 0.5;
                        AssociatedObject.HorizontalOffset = 0;
                        break;
                    }
            }
        }

        #region Dependecy Properties

        /// <summary>
        /// Each style defaults to null. DoMenuFitting assigns the chosen style even when it is
        /// unset, which replaces the menu's current style with null.
        /// </summary>
        public static readonly DependencyProperty TopLeftStyleProperty = DependencyProperty.Register("TopLeftStyle", typeof(Style), typeof(ActionMenuChooserBehavior), new PropertyMetadata(null));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("TopLeftStyle Property")]
        public Style TopLeftStyle
        {
            get { return (Style)GetValue(TopLeftStyleProperty); }
            set { SetValue(TopLeftStyleProperty, value); }
        }

        public static readonly DependencyProperty TopRightStyleProperty = DependencyProperty.Register("TopRightStyle", typeof(Style), typeof(ActionMenuChooserBehavior), new PropertyMetadata(null));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("TopRightStyle Property")]
        public Style TopRightStyle
        {
            get { return (Style)GetValue(TopRightStyleProperty); }
            set { SetValue(TopRightStyleProperty, value); }
        }

        public static readonly DependencyProperty BottomLeftStyleProperty = DependencyProperty.Register("BottomLeftStyle", typeof(Style), typeof(ActionMenuChooserBehavior), new PropertyMetadata(null));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("BottomLeftStyle Property")]
        public Style BottomLeftStyle
        {
            get { return (Style)GetValue(BottomLeftStyleProperty); }
            set { SetValue(BottomLeftStyleProperty, value); }
        }

        public static readonly DependencyProperty BottomRightStyleProperty = DependencyProperty.Register("BottomRightStyle", typeof(Style), typeof(ActionMenuChooserBehavior), new PropertyMetadata(null));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("BottomRightStyle Property")]
        public Style BottomRightStyle
        {
            get { return (Style)GetValue(BottomRightStyleProperty); }
            set { SetValue(BottomRightStyleProperty, value); }
        }

        /// <summary>
        /// Defaults to PopsFromAnyDirection, which lets GetMenuFitsInAppBoundings pick any corner
        /// and makes DoMenuFitting set Placement to Bottom on every opening.
        /// </summary>
        public static readonly DependencyProperty PreferredMenuDirectionProperty = DependencyProperty.Register("PreferredMenuDirection", typeof(MenuDirection), typeof(ActionMenuChooserBehavior), new PropertyMetadata(MenuDirection.PopsFromAnyDirection));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("PreferredMenuDirection Property")]
        public MenuDirection PreferredMenuDirection
        {
            get { return (MenuDirection)GetValue(PreferredMenuDirectionProperty); }
            set { SetValue(PreferredMenuDirectionProperty, value); }
        }

        /// <summary>
        /// Used for both the vertical and the horizontal problem cases.
        /// </summary>
        public static readonly DependencyProperty NoIconBorderStyleProperty = DependencyProperty.Register("NoIconBorderStyle", typeof(Style), typeof(ActionMenuChooserBehavior), new PropertyMetadata(null));

        [System.ComponentModel.Category("ActionMenuChooserBehavior Properties"), System.ComponentModel.Description("NoIconBorderStyle Property")]
        public Style NoIconBorderStyle
        {
            get { return (Style)GetValue(NoIconBorderStyleProperty); }
            set { SetValue(NoIconBorderStyleProperty, value); }
        }

        private IGlobalPreferences _globalPreferences;


        #endregion Dependecy Properties

        #endregion Methods
    }
}
