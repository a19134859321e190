/*
 * Enumerates the SKU features, each tagged with a FeatureKey attribute string.
 */
using Titan_Core.Helpers;

namespace Titan_Core.Models.Enums
{
    public enum SKUFeatures
    {
        [FeatureKey("f_detailed_ai_di_view")]
        AI_DI_Detailed_View = 1
    }
}
