/*
 * Holds the shared materials for cells, arrows and highlights, and a reference-counted cache of
 * card textures loaded from Resources under cardTexturesPath. Each GetCardTexture call adds a user
 * and each KillCardTexture call removes one. The texture is unloaded when its users reach zero, so
 * the two calls must be paired per image name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialManager : SingletonOneScene<MaterialManager>
{
	public Material cellGrid;
	public Material cellMoveNormal;
	public Material cellMoveSelected;
	public Material cellMoveEnd;
	public Material cellTargetNormal;
	public Material cellTargetSelected;
	public Material cellTargetSelectedFriend;
	public Material cellTargetRadius;
	public Material cellTargetRadiusFriend;
	public Material cellTargetRange;
	public Material cellExtendedRange;
	public Material cellArrowUp;
	public Material cellArrowUpSelected;
	public Material cellArrowDown;
	public Material cellArrowDownSelected;
	public Material cellArrowLeft;
	public Material cellArrowLeftSelected;
	public Material cellArrowRight;
	public Material cellArrowRightSelected;
	public Material highlightAlly;
	public Material highlightEnemy;

	public string cardTexturesPath = "Cards/";

	private class CardTexture
	{
		public Texture texture;
		public int users;
	}

	private readonly Dictionary<string, CardTexture> _cardTextures = new Dictionary<string, CardTexture>();

	public Texture GetCardTexture(string imageName)
	{
		if (string.IsNullOrEmpty(imageName))
		{
			return null;
		}

		CardTexture cardTexture;
		if (!_cardTextures.TryGetValue(imageName, out cardTexture))
		{
			cardTexture = new CardTexture();
			// Example: with the default path this loads "Cards/" plus the image name. A failed
			// load caches null and still counts a user.
			cardTexture.texture = Resources.Load<Texture>(cardTexturesPath + imageName);
			_cardTextures[imageName] = cardTexture;
		}
		cardTexture.users++;
		return cardTexture.texture;
	}

	public void KillCardTexture(string imageName)
	{
		CardTexture cardTexture;
		if (string.IsNullOrEmpty(imageName) || !_cardTextures.TryGetValue(imageName, out cardTexture))
		{
			return;
		}

		cardTexture.users--;
		// Example: two gets and one kill leave one user, so the texture stays loaded.
		if (cardTexture.users <= 0)
		{
			_cardTextures.Remove(imageName);
			if (cardTexture.texture != null)
			{
				Resources.UnloadAsset(cardTexture.texture);
			}
		}
	}
}
