/*
 * Contract for a pane that can be activated and deactivated and holds a Context list.
 */
using System.Collections.Generic;

namespace Tellevex.Kali.Common.Abstractions {
    public interface IActivate {
        void ActivatePane();
        void Deactivate();
        List<Context> LocalContext { get; set; }
    }
}
