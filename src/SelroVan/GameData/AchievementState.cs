/*
 * Carries one achievement's identifier, its maximum progress, and its progress before and after a
 * change.
 */
namespace SelroVan.GameData
{
  [SendableClass]
  public class AchievementState
  {
    [Data(code = 0)]
    public string strId;

    [Data(code = 1)]
    public int maxProgress;

    [Data(code = 2)]
    public int oldProgress;

    [Data(code = 3)]
    public int newProgress;
  }
}
