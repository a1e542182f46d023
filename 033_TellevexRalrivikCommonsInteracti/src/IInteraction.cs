namespace Tellevex.Ralrivik.Commons.Interactivity
{
    /// <summary>
    /// Marks an object that a view model hands to its view as the context of an interaction
    /// (a dialog's view model, or the parameter of an action).
    /// </summary>
    public interface IInteraction
    {
    }
}
