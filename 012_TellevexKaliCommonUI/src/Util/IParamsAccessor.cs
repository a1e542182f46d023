/*
 * Exposes a readable and writable Parameters value of a type the implementer picks.
 */
namespace Tellevex.Kali.CommonUI.Util 
{
    public interface IParamsAccessor<ParamsType>
    {
        ParamsType Parameters { get; set; }
    }


}
