namespace Tellevex.Kali.CommonUI.Services 
{
    /// <summary>
    /// The four combinations of whether a tool is selected and whether the mouse is over it.
    /// </summary>
    public enum ToolFocusState
    {
        SelectedMouseOver,
        SelectedMouseOut,
        UnselectedMouseOver,
        UnselectedMouseOut,
        // The names the tool windows and view models use: "focused" means the mouse is over the
        // tool, so FocusedAndSelected is SelectedMouseOver and SelectedAndUnfocused is
        // UnselectedMouseOver.
        FocusedAndSelected = SelectedMouseOver,
        FocusedAndUnselected = SelectedMouseOut,
        SelectedAndUnfocused = UnselectedMouseOver,
        Unselected = UnselectedMouseOut,
        Focused,
        Default,
        Single,
        Multiple,
        Hidden,
        Background
    }

    /// <summary>
    /// Where a tool sits. Normal is the default placement, and TornOff means the tool is floating
    /// outside the docked area.
    /// </summary>
    public enum ToolPlacement
    {
        Normal,
        LeftDock,
        RightDock,
        TornOff,
        // The names the layouts, hosts and tool windows use for the same four placements: the
        // main canvas (where top and bottom tools are laid out), the two side bars and floating.
        Main = Normal,
        MainCanvas = Normal,
        Chart = Normal,
        Top = Normal,
        Bottom = Normal,
        Left = LeftDock,
        DockedLeft = LeftDock,
        Right = RightDock,
        DockedRight = RightDock,
        Float = TornOff,
        Floating = TornOff,
        Docked,
        Inline,
        DockTop,
        DockBottom
    }

}
