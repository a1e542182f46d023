/*
 * Pairs a setting's original value with its new value. The one-argument constructor starts both
 * equal, so no change is pending.
 */
using System;

namespace Tellevex.AdvancedChart.Models
{
    public class SaveSetting
    {
        public object OriginalVal { get; set; }

        public object NewVal { get; set; }

        public SaveSetting(object orgVal)
        {
            OriginalVal = orgVal;
            NewVal = orgVal;
        }

        public SaveSetting(Object orgVal, object newVal)
        {
            OriginalVal = orgVal;
            NewVal = newVal;
        }
    }
}
