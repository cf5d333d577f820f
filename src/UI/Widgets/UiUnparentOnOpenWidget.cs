/*
 * While its screen is open, moves a 3D object tree out of the UI hierarchy. The tree is the
 * assigned root, or this object if none is assigned, and it goes into the active scene at a fixed
 * world position with unit scale. When closing completes, the tree is reparented back, or this
 * object is destroyed if it had no parent. m_originalParent carries state between the two hooks,
 * and neither hook acts outside play mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.UI.Widgets
{
	public class UiUnparentOnOpenWidget : UiScreenWidgetBhv
	{
		[SerializeField]
		[Tooltip("The root of the 3D objects to unparent, otherwise unparent self")]
		private Transform m_3DRoot;
		[SerializeField]
		private Vector3 m_3DWorldSpacePosition = new Vector3(600f, 0f, 0f);
		private Transform m_originalParent;

		private Transform Root
		{
			get
			{
				if (!(m_3DRoot != null))
				{
					return base.transform;
				}
				return m_3DRoot;
			}
		}

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();
			if (Application.IsPlaying(this))
			{
				// The parent recorded here is this transform's parent, not Root's parent.
				m_originalParent = base.transform.parent;
				Root.transform.SetParent(null);
				RectTransform rootRectTransform = Root.GetComponent<RectTransform>();
				if (rootRectTransform != null)
				{
					// Removing the RectTransform turns Root into a plain Transform. Object.Destroy
					// is deferred until the end of the frame.
					Object.Destroy(rootRectTransform);
				}
				// Only root GameObjects can be moved between scenes, so SetParent(null) must come
				// first.
				SceneManager.MoveGameObjectToScene(Root.gameObject, SceneManager.GetActiveScene());
				Root.transform.localScale = Vector3.one;
				Root.transform.position = m_3DWorldSpacePosition;
			}
		}
		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
			if (Application.IsPlaying(this))
			{
				if (m_originalParent == null)
				{
					Object.Destroy(base.gameObject);
				}
				else
				{
					// With worldPositionStays false, the local values are kept. For example, a
					// position of (600,0,0) becomes a local offset under the parent.
					Root.SetParent(m_originalParent, false);
				}
			}
		}
	}
}
