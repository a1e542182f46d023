namespace Tellevex.WealthLab
{
    /// <summary>
    /// Direction of a point-and-figure column: X (Up), O (Down), or a merged one-step-back
    /// column holding both.
    /// </summary>
    public enum PnFDirection
    {
        Up,
        Down,
        UpAndDown
    }
}
