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
        UnselectedMouseOut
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
        TornOff
    }

}
