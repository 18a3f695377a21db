/*
 * Names three ways a list of items can be shown: details, thumbnails or large thumbnails.
 */
namespace tortario.controls
{
    public enum ItemViewType
    {
        Details,
        Thumbnails,
        LargeThumbnails
    }
}
