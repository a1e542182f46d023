/*
 * Loads security types from a URL and looks up a symbol's type; readiness is reported through a
 * flag and a completion event.
 */
using System;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface ISecurityTypeService
    {
        bool IsSecurityTypeReady { get; }

        bool LoadSecurityTypesIsCalled { get; set; }

        void LoadSecurityTypes(string url);

        string GetSecurityType(string symbol);

        event EventHandler<EventArgs> LoadSecurityTypeCompleted;
    }
}
