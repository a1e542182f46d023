/*
 * Members shared by every preference set: name, version, RawData string, default and dirty flags,
 * and a lock object.
 */
using Solvenor.Commons.Constants;
using System;
 
namespace Solvenor.Infrastructure.Preferences
{
    public interface IPreferences
    {
         string Name { get; set; }
         double Version { get; set; }
         string RawData { get; set; }
         bool IsDefault { get; set; }
         bool IsDirty { get; set; }
         object PadLock { get; }
     }
}
