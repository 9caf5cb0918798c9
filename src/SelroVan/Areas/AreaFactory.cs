/*
 * Maps a card area type to a new instance of the matching Area subclass. Each of the six known
 * types yields a fresh object per call. Any other value logs an error and returns null, so callers
 * must handle a null area.
 */
using SelroVan.GameData;

namespace SelroVan.Areas
{
    public class AreaFactory
    {
        public AreaFactory()
        {
        }

        public static Area Create(CardData.AreaType type)
        {
            Area area = null;
            // Sector and Flamer derive from AreaRangedLine through AreaSector, so these cases
            // share line-based range logic.
            switch (type)
            {
                case CardData.AreaType.Round:
                    area = new AreaRound();
                    break;
                case CardData.AreaType.Sector:
                    area = new AreaSector();
                    break;
                case CardData.AreaType.Flamer:
                    area = new AreaFlamer();
                    break;
                case CardData.AreaType.Line:
                    area = new AreaLine();
                    break;
                case CardData.AreaType.RangedLine:
                    area = new AreaRangedLine();
                    break;
                case CardData.AreaType.Square:
                    area = new AreaSquare();
                    break;
                default:
                    Log.Error("AreaFactory: Unknown area type : " + type);
                    break;
            }
            return area;
        }
    }
}
