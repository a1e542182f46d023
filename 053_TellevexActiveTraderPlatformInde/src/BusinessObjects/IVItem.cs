/*
 * Pairs an IVKeys value with display text. Both are set only by the constructor.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  public class IVItem
  {
    public IVKeys Key { get; private set; }
    public string Description { get; private set; }
    
    public IVItem( IVKeys key, string description )
    {
      Key = key;
      Description = description;
    }
  }
}
