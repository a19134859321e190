/*
 * Holds a fixed table of product SKUs and lookups over it by numeric ID, identifier string or
 * description. ID and identifier lookups compare exactly, while the feature lookup matches
 * descriptions ignoring case. Unknown keys yield null, the description "Titan" or an empty feature
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Titan_Core.Models.Enums;

namespace Titan_Core.TitanSKU {
    public static class TitanSKUVersion {
        /// <summary>
        /// IDs 1 to 6 and the identifiers are unique, so SingleOrDefault returns at most one entry;
        /// adding a duplicate would make these lookups throw. Only TITAN_313 carries a feature.
        /// </summary>
        public static readonly List<SKUInfo> SKU_Versions = new List<SKUInfo> {
            new SKUInfo { SKU_ID = 6, SKU_Identifier = "TITAN_411", SKU_Description = "Titan 411", Features = new List<SKUFeatures> { } },
            new SKUInfo { SKU_ID = 5, SKU_Identifier = "TITAN_313", SKU_Description = "Titan 313", Features =
            [
                SKUFeatures.AI_DI_Detailed_View
            ]
            }, 
            new SKUInfo { SKU_ID = 4, SKU_Identifier = "TITAN_312", SKU_Description = "Titan 312", Features = new List<SKUFeatures> { }, }, 
            new SKUInfo { SKU_ID = 3, SKU_Identifier = "TITAN_311", SKU_Description = "Titan 311", Features = new List<SKUFeatures> { }, }, 
            new SKUInfo { SKU_ID = 2, SKU_Identifier = "TITAN_212", SKU_Description = "Titan 212", Features = new List<SKUFeatures> { }, }, 
            new SKUInfo { SKU_ID = 1, SKU_Identifier = "TITAN_211", SKU_Description = "Titan 211", Features = new List<SKUFeatures> { }, }, 
        };

        public static SKUInfo? GetSKUInfo(int skuId) {
            return SKU_Versions.SingleOrDefault(sku => sku.SKU_ID == skuId);
        }

        public static SKUInfo? GetSKUInfo(string identifier) {
            return SKU_Versions.SingleOrDefault(sku => sku.SKU_Identifier == identifier);
        }
        public static string GetSKUDescription(int skuId) {
            var skuInfo = SKU_Versions.SingleOrDefault(sku => sku.SKU_ID == skuId);
            // Example: GetSKUDescription(5) gives "Titan 313", while 7 gives the generic "Titan".
            return skuInfo == null ? "Titan" : skuInfo.SKU_Description;
        }

        public static string GetSKUDescription(string identifier) {
            var skuInfo = SKU_Versions.SingleOrDefault(sku => sku.SKU_Identifier == identifier);
            return skuInfo == null ? "Titan" : skuInfo.SKU_Description;
        }

        public static List<SKUFeatures> GetSKUFeatures(string skuDescription) {
            var skuInfo = SKU_Versions.SingleOrDefault(sku => sku.SKU_Description.Equals(skuDescription, StringComparison.OrdinalIgnoreCase));
            // Example: "titan 313" matches Titan 313 and returns its stored list itself, so
            // changes to the result alter the table; a miss returns a new empty list.
            return skuInfo == null ? new List<SKUFeatures>() : skuInfo.Features;
        }
    }

    public class SKUInfo {
        public int SKU_ID { get; set; }
        public string? SKU_Identifier { get; set; }
        public string? SKU_Description { get; set; }
        public List<SKUFeatures> Features {get; set; }
    }
}
