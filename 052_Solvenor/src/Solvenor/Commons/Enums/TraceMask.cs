namespace Solvenor.Commons.Enums
{
    /// <summary>
    /// The levels run from Debug = 0 to Fatal = 4 in declaration order.
    /// </summary>
    public enum TraceMask
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        // The names callers use for the members above.
        Information = Info,
        Warning = Warn,
        FatalError = Fatal,
    }
}
