/*
 * Computes which of five metadata flags (Directions, Intensities, Errors, Qualities, Boundaries)
 * are set on every entry of the collection, so the result is their intersection. For example,
 * {Directions|Errors, Directions|Intensities} gives Directions alone. An empty collection makes
 * each All check true and yields all five flags, and flags outside these five never appear in the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using GARSALIA.Logging;


namespace GARSALIA.Core
{
    public static class CloudMetadataHelper
    {
        public static CloudMetadata GetCommonMetadata(ICollection<CloudMetadata> metadatas)
        {
            var result = CloudMetadata.None;

            if (metadatas.All(m => m.HasFlag(CloudMetadata.Directions)))
                result |= CloudMetadata.Directions;
            if (metadatas.All(m => m.HasFlag(CloudMetadata.Intensities)))
                result |= CloudMetadata.Intensities;
            if (metadatas.All(m => m.HasFlag(CloudMetadata.Errors)))
                result |= CloudMetadata.Errors;
            if (metadatas.All(m => m.HasFlag(CloudMetadata.Qualities)))
                result |= CloudMetadata.Qualities;
            if (metadatas.All(m => m.HasFlag(CloudMetadata.Boundaries)))
                result |= CloudMetadata.Boundaries;

            return result;
        }
    }
}
