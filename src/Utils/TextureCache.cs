/*
 * Caches textures by path in a static dictionary created on first use. A path that is not cached
 * yet is loaded once through AddressableUtils.LoadAsset, and later calls return the stored entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils
{
	public static class TextureCache
	{
		private static Dictionary<string, Texture2D> s_TextureCachedMap;

		public static Texture2D GetTexture(string texturePath, bool fromResources = true)
		{
			if (s_TextureCachedMap == null)
			{
				s_TextureCachedMap = new Dictionary<string, Texture2D>();
			}
			if (s_TextureCachedMap.ContainsKey(texturePath))
			{
				return s_TextureCachedMap[texturePath];
			}
			LoadTexture(texturePath, fromResources, out Texture2D texture);
			// The result is stored as-is, null included, under the path alone, so the
			// fromResources choice on the first call decides what every later call for that path
			// returns.
			s_TextureCachedMap.Add(texturePath, texture);
			return texture;
		}

		private static void LoadTexture(string texturePath, bool fromResources, out Texture2D texture)
		{
			// Stays null when fromResources is false, since only the resources branch loads
			// anything.
			texture = null;
			if (fromResources)
			{
				texture = AddressableUtils.LoadAsset<Texture2D>(texturePath);
			}
		}
	}
}
