/*
 * Sector area that uses a step of 2 instead of 1 between its lines.
 */
namespace SelroVan.Areas
{
	public class AreaFlamer : AreaSector
    {
        public AreaFlamer()
        {
        }

	    protected override int GetStep()
	    {
		    return 2;
	    }
	}
}
