/*
 * Serializable map entry that adds a bone path and a spawn delay to a string-to-prefab mapping.
 * Both are exposed as read-only properties over fields set in the inspector.
 */
using System;
using Assets.Code.CommonLogic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation.ScriptableObjects
{
	[Serializable]
	public class VfxPrefabEntry : StringGameObjectMapEntry
	{
		[SerializeField]
		private string m_BonePath;

		[SerializeField]
		private float m_SpawnDelay;

		public string BonePath
		{
			get
			{
				return m_BonePath;
			}
		}

		public float SpawnDelay
		{
			get
			{
				return m_SpawnDelay;
			}
		}
	}
}
