namespace Tellevex.Ralrivik.Commons.Services.Omniture
{
    /// <summary>
    /// Defines the types of log events we will interrogate.
    /// </summary>
    public enum OmnitureEventType
    {
        /// <summary>
        /// Navigation events (page refreshes)
        /// </summary>
        Navigation,

        /// <summary>
        ///  Call-to-action events.
        /// </summary>
        CallToAction,

        /// <summary>
        /// Events that are comparable to JavaScript's onClick()
        /// </summary>
        Click,

        /// <summary>
        /// Events that are comparable to JavaScript's onClose()
        /// </summary>
        Close,

        /// <summary>
        /// Search events triggered by typing data into the search textbox
        /// </summary>
        Search,

        /// <summary>
        /// Events comparable to opening a window or page
        /// </summary>
        Open,

        /// <summary>
        /// Events to record when a deletion has occurred
        /// </summary>
        Delete,

        /// <summary>
        /// Event when an item is created
        /// </summary>
        Create,

        /// <summary>
        /// Event when an item is selected
        /// </summary>
        Selected,

        /// <summary>
        /// Events that are comparable to JavaScript's onClickButton()
        /// </summary>
        Clickbutton,
        
        /// <summary>
        /// Events that are comparable ot JavaScript's onMouseOver()
        /// </summary>
        Hover,

        /// <summary>
        /// Events recording an action the user applied
        /// </summary>
        Action,

        /// <summary>
        /// Events recording a button click
        /// </summary>
        ButtonClicked,

        /// <summary>
        /// Events recording the choice of a function (a tool, an indicator, a view)
        /// </summary>
        FunctionalSelection,

        /// <summary>
        /// Events recording an interaction with a view
        /// </summary>
        Interaction,

        /// <summary>
        /// Events recording an ordinary click
        /// </summary>
        StandardClick,

        /// <summary>
        /// Events tracking a setting the user chose
        /// </summary>
        Track
    }
}
