namespace TORDAVAN.ZensaVik
{
    public static class ImageInfoExtensions
    {
        /// <summary>
        /// An info is valid when it was read (not null) and has at least one line and column;
        /// only then may the image data be read.
        /// </summary>
        public static bool IsValid(this ImageInfo imageInfo)
        {
            return imageInfo != null && imageInfo.Lines > 0 && imageInfo.Columns > 0;
        }
    }
}
