/*
 * Describes one buff row: its condition, event, use and special kinds, a card id, a value and a
 * use count. Each readonly field is tied to a column name and a numeric code by its Data
 * attribute, and is filled from that data rather than in code.
 */
namespace SelroVan.GameData
{
  public class BuffData : AbstractData
  {
    [Data(name = "condition_type", code = 1)]
    public readonly Buffs.Buff.ConditionType conditionType;

    [Data(name = "event_type", code = 2)]
    public readonly Buffs.Buff.EventType eventType;

    [Data(name = "use_type", code = 3)]
    public readonly Buffs.Buff.UseType useType;

    [Data(name = "special_type", code = 4)]
    public readonly Buffs.Buff.SpecialType specialType;

    [Data(name = "card_id", code = 5)]
    public readonly int cardId;

    [Data(name = "value", code = 6)]
    public readonly int value;

    [Data(name = "use_count", code = 7)]
    public readonly int useCount;

    public BuffData()
    {
    }
  }
}
