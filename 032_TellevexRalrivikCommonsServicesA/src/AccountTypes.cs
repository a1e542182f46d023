/*
 * Declares the contracts for a user's entitlement flags and for one account record. Entitlement
 * members are read-write booleans plus two integers, NBMigrationStatus and ATPTier, whose value
 * ranges are not set here. IAccount exposes settable identity, naming and capability fields, while
 * AccountIndicators and Description are get-only, so each implementation decides how those two
 * values are produced.
 */
using System;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    public interface IEntitlementInfo
    {
        bool ATP { get; set; }

        bool Retail { get; set; }

        bool CESG { get; set; }

        bool FILI { get; set; }

        bool DefinedContribution { get; set; }

        bool DefinedBenefit { get; set; }

        bool CharitableGiftFund { get; set; }

        bool FullView { get; set; }

        bool RTQ { get; set; }

        bool SOLVENOR { get; set; }

        int NBMigrationStatus { get; set; }

        bool DirectedTrading { get; set; }

        int ATPTier { get; set; }
    }

    public interface IAccount
    {
        int ID { get; set; }

        String Number { get; set; }

        String AccountName { get; set; }

        String AccountTypeName { get; set; }

        String CostBasis { get; set; }

        Boolean Tradable { get; set; }

        Boolean IsBalaceEnabled { get; set; }

        Boolean IsHistoryEnabled { get; set; }

        Boolean IsPerformanceEnabled { get; set; }

        Boolean MmPendingTxnEnabled { get; set; }

        Boolean CIT { get; set; }

        IAccountIndicators AccountIndicators { get; }

        String Description { get; }
    }
}
