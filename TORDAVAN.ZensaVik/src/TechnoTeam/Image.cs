/*
 * Holds the ImageInfo passed to the constructor, which stores it without a null check; only this
 * class can reassign it.
 */
namespace TORDAVAN.ZensaVik.TechnoTeam
{
    public class Image
    {
        public Image(ImageInfo imageInfo)
        {
            Info = imageInfo;
        }

        public ImageInfo Info { get; private set; }
    }
}
