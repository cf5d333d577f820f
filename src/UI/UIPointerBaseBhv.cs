/*
 * Lets a pointer behaviour run an action on descendant components of its own type that have
 * m_IsTriggeredByParent set.
 */
using UnityEngine;


namespace Assets.Code.UI
{
	public abstract class UIPointerBaseBhv<BehaviourType> : MonoBehaviour where BehaviourType : UIPointerBaseBhv<BehaviourType>
	{
		protected delegate void ChildAction(BehaviourType pointerDownBhv);		

		[SerializeField]
		protected bool m_IsTriggeredByParent = false;

		protected void CallActionOnChildren(ChildAction action)
		{
			// Passing false skips inactive children; the result can include this component itself,
			// which the Equals check excludes.
			BehaviourType[] pointerChildren = this.GetComponentsInChildren<BehaviourType>(false);
			foreach(BehaviourType child in pointerChildren)
			{
				if(!child.Equals(this) && child.m_IsTriggeredByParent)
				{
					action(child);
				}
			}
		}
	}
}
