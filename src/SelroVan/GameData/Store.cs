/*
 * App stores a client can name; NONE, the first member, is 0.
 */
namespace SelroVan.GameData
{
    public enum Store
    {
        NONE,
        GooglePlay,
        Amazon
    }
}
