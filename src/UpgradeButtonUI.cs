/// <summary>
/// Game button whose SetImage puts one sprite name on every sprite in sprites.
/// </summary>
public class UpgradeButtonUI : GameButtonUI
{
	public UISprite[] sprites;

	public void SetImage(string imageName)
	{
		foreach (UISprite sprite in sprites)
			sprite.spriteName = imageName;
	}
}
