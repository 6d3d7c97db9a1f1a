/*
 * Shares one process-wide Cache of blob data keyed by BlobID; clean entries go after three hours
 * unused or while the total size exceeds 1024*1024*1024.
 */
using System;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core
{
    // blob cache
    internal class BlobCache
    {
        public static BlobCache Instance
        {
            get { return m_Instance; }
        }

        public static Tools.General.Cache<BlobID, BlobData> Cache
        {
            get { return Instance.m_Cache; }
        }

        private Tools.General.Cache<BlobID, BlobData> m_Cache = new Tools.General.Cache<BlobID, BlobData>(1024*1024*1024,ExpirationDelta);

        const long MaxCacheSize = 1024L*1024*1024;

        static readonly TimeSpan ExpirationDelta = TimeSpan.FromHours(3);

        /// <summary>
        /// Declared after ExpirationDelta, so that value is set before this constructor's field
        /// initializer reads it.
        /// </summary>
        private static BlobCache m_Instance = new BlobCache();

    }
}
