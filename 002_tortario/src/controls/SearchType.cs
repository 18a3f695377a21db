/*
 * Whether a search looks for single items or for groups.
 */
namespace tortario.controls
{
    public enum SearchType
    {
        Item,
        Group
    }
}
