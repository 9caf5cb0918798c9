/*
 * Two sort directions, ASC and DESC, for the Rating namespace.
 */
namespace SelroVan.Rating
{
    public enum Sorting
    {
        ASC,
        DESC
    }
}
