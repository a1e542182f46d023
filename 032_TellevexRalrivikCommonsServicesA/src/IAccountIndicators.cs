/*
 * Declares the read-write classification flags for one account, which are reached through
 * IAccount.AccountIndicators. Besides the booleans, it carries IndicatorMap, a string kept
 * alongside them. The interface states no link between that string and the flags, so an
 * implementation may set each of them independently. Each flag is its own property, so nothing
 * here prevents combinations such as IsCashAccount and IsRetirementAccount both being true.
 */
namespace Tellevex.Ralrivik.Commons.Services.Account
{
    public interface IAccountIndicators
    {
        string IndicatorMap { get; set; }

        bool IsMutualFundAccount { get; set; }

        bool IsCollegeInvestmentTrustAccount { get; set; }

        bool IsRetirementAccount { get; set; }

        bool IsSmallBusinessIRA { get; set; }

        bool IsRetirementIncomeAccount { get; set; }

        bool IsIncomeManagementAccount { get; set; }

        bool IsCashAccount { get; set; }

        bool IsFriagAccount { get; set; }

        bool IsIndividualFriagAccount { get; set; }

        bool IsTradeRestrictedFriagAccount { get; set; }

        bool IsPortfolioAdvisoryServicesAccount { get; set; }

        bool IsLinkedBrokerageAccount { get; set; }

        bool IsBrokerageFlexAccount { get; set; } 

        bool IsCesgBrokerageAccount { get; set; }

        bool IsCesgPlanAccount { get; set; }

        bool IsRSACesgAccount { get; set; }

        bool IsSARCesgAccount { get; set; }

        bool IsPSARCesgAccount { get; set; }

        bool IsSPPCesgAccount { get; set; }

        bool IsSOPCesgAccount { get; set; }

        bool IsRSUCesgAccount { get; set; }

        bool IsHSACesgAccount { get; set; }

        bool IsAuthorizedAccount { get; set; }

        bool IsHealthSavingsAccount { get; set; }

        bool IsHidden { get; set; }

        bool IsCertified { get; set; }

        bool IsUncertifiedCit { get; set; }
    }
}
