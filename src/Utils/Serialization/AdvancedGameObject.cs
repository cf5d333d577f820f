/*
 * Holds a serialized asset path and GUID for a GameObject, and loads the object from the path
 * through AddressableUtils on first request, then caches it. SetGameObject replaces the cached
 * object and stops any later load.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
	[Serializable]
	public class AdvancedGameObject : AdvancedSerializableField
	{
		[SerializeField]
		protected string m_path;

		[SerializeField]
		protected string m_guid;
		
		/// <summary>
		/// Not marked for serialization. It is set before the load runs, so a load that returns
		/// null is not tried again.
		/// </summary>
		private bool m_deserialized = false;

		private GameObject m_gObj;
		
		public GameObject GetGameObject()
		{
			if(!m_deserialized)
			{
				m_deserialized = true;
				m_gObj = AddressableUtils.LoadAsset<GameObject>( AssetSerializationUtils.GetResourcesPathFromAssetPath(m_path) );
			}

			return m_gObj;
		}

		public void SetGameObject(GameObject obj)
		{
			m_gObj = obj;
			m_deserialized = true;
			if(m_gObj == null)
			{
				m_path = "";
				m_guid = "";
			}
		}
		
		public string GetPath()
		{
			return m_path;
		}

		public string GetGUID()
		{
			return m_guid;
		}

		public override void DoSerialize()
		{
			//no serialization after editor yet.
		}

		public static implicit operator GameObject( AdvancedGameObject advGObj )
		{
			if( advGObj != null )
			{
				return advGObj.GetGameObject();
			}

			return null;
		}
	}
}
