/*
 * Registers the buffs table, at version 1, as a database of BuffData rows.
 */
using System.Runtime.CompilerServices;


namespace SelroVan.GameData
{
	public class BuffsDB : AbstractDB<BuffsDB, BuffData>
	{
    public BuffsDB() : base()
    {
    }

    public override int GetVersion()
		{
			return 1;
		}

		public override string GetTableName ()
		{
			return "buffs";
		}
	}
}
