/*
 * Holds tooltip text and per-material sprites; getSprite returns the matching material's sprite,
 * the first entry's sprite when none matches, or null when the array is empty.
 */
using UnityEngine;

namespace Game
{
	public class TooltipInfo : MonoBehaviour
	{
		[System.Serializable]
		public struct MaterialSprite
		{
			public PART.MaterialType material;
			public Sprite image;
		}

		public string info;
		[ContextMenuItem ("Find Image by names", "Find")]
		public MaterialSprite[] sprites;

		public Sprite getSprite (PART.MaterialType material)
		{
			if (sprites == null || sprites.Length == 0)
			{
				return null;
			}

			for (int i = 0; i < sprites.Length; i++)
			{
				if (sprites [i].material == material)
				{
					return sprites [i].image;
				}
			}

			return sprites [0].image;
		}
	}
}
