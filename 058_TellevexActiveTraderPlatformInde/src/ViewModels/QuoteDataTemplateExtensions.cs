/*
 * Helpers that say which quote field IDs are the live-vol fields.
 */
using System;
using System.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public static class QuoteDataTemplateExtensions
    {
        public static QuoteDataTemplateType[] LiveVolFields(this QuoteDataTemplateType templateType)
        {
            // The receiver is never read. Each call returns a new seven-element array, so a caller
            // can change it without affecting other callers.
            return new QuoteDataTemplateType[]
            {
                QuoteDataTemplateType.IV30,
                QuoteDataTemplateType.IV60,
                QuoteDataTemplateType.IV90,
                QuoteDataTemplateType.HV10,
                QuoteDataTemplateType.HV20,
                QuoteDataTemplateType.HV30,
                QuoteDataTemplateType.HV60,
            };
        }

        public static bool IsLiveVolField(this QuoteField field)
        {
            // Membership comes from QuoteFieldCategories.LiveVolFieldIDs, not from the array
            // above. A null field throws a NullReferenceException when DataTemplateID is read.
            return QuoteFieldCategories.LiveVolFieldIDs.Contains(field.DataTemplateID);
        }
    }
}
