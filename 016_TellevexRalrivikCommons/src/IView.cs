namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Marks a control as a view of the framework.
    /// </summary>
    public interface IView
    {
    }
}
