using TORDAVAN.UserClient.Data.Blocks;
using Tools.Lighting.Quantities;
using static TORDAVAN.General.Result;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    /// <summary>
    /// Scales the raw data (a packed <see cref="BlockData"/>) of a blob and packs it into a new
    /// blob; the given blob is left unchanged. An empty blob (no raw data) is returned as it is.
    /// </summary>
    internal static class BlobHelper
    {
        public static BlobData Multiply(BlobData blob, float factor)
        {
            return Multiply(blob, factor, blockData => { });
        }

        /// <summary>
        /// Scales the data and sets the unit the scaled values are in.
        /// </summary>
        public static BlobData Multiply(BlobData blob, float factor, ResultUnit newUnit)
        {
            return Multiply(blob, factor, blockData => blockData.SetUnit(newUnit));
        }

        /// <summary>
        /// Scales the data and sets the distance the scaled values refer to.
        /// </summary>
        public static BlobData Multiply(BlobData blob, float factor, Length newDistance)
        {
            return Multiply(blob, factor, blockData => blockData.SetDistance(newDistance));
        }

        private static BlobData Multiply(BlobData blob, float factor, System.Action<BlockData> update)
        {
            if (blob.IsEmpty)
                return blob;

            var blockData = BlockData.Unpack(blob);
            blockData.Multiply(factor);
            update(blockData);
            return blockData.Pack();
        }
    }
}
