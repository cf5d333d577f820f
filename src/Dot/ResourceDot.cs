/*
 * Unity asset holding a dot's UI sprite, its pop text prefab and two display toggles. The prefab
 * is also exposed through IPopTextPrefabSource.
 */
using Assets.Code.CommonLogic;
using UnityEngine;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	[CreateAssetMenu(fileName = "Dot", menuName = "Game Studio/Resources/Dot")]
	public class ResourceDot : ScriptableObject, IPopTextPrefabSource
	{
		[Header("UI")]
		public Sprite m_DotSprite;

		[Header("PopText")]
		public GameObject m_PoptextPrefab;
		public GameObject PopTextPrefab { get { return m_PoptextPrefab; } set { m_PoptextPrefab = value; } }


		public bool m_ShowCuredText = true;
		public bool m_ShowAppliedPopText = true;
	}
}
