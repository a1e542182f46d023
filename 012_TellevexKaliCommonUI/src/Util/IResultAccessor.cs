/*
 * Exposes a readable and writable Result value of a type the implementer picks.
 */
namespace Tellevex.Kali.CommonUI.Util 
{
    public interface IResultAccessor<ResultType>
    {
        ResultType Result { get; set; }
    }
}
