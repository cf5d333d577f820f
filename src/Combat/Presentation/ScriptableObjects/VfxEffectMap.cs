/*
 * Scriptable asset mapping effect display types to VFX prefab entries. Its keys are the names of
 * the display-type custom enum, and its entries come from a serialized list edited on the asset.
 */
using System.Collections.Generic;
using Assets.Code.CommonLogic;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Combat.Presentation.ScriptableObjects
{
	[CreateAssetMenu(fileName="vfx_effect_map", menuName="Northwind Games/Combat/Vfx Effect Map")]
	public class VfxEffectMap : PrefabMap<EffectDisplayType, VfxPrefabEntry>
	{
		[SerializeField]
		private List<VfxPrefabEntry> m_Entries = new List<VfxPrefabEntry>();

		public override List<string> GetAvailableStrings()
		{
			return CustomEnum<EffectDisplayType>.GetNames();
		}

		public override StringGameObjectMapEntry GetEntry(int index)
		{
			// Indexes the list directly, so an index outside 0 to count minus one throws
			// ArgumentOutOfRangeException.
			return m_Entries[index];
		}

		public override int GetNumEntries()
		{
			return m_Entries.Count;
		}
	}
}
