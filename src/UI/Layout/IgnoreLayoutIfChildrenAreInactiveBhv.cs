/*
 * Sets this object's LayoutElement to ignore layout whenever none of its children is active in the
 * hierarchy, so an empty container takes no space. Start subscribes to the active-change callback
 * on each child present at that time. Those callbacks and Unity's child-list change message all
 * rerun the same scan.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Utils;

namespace Assets.Code.UI.Layout
{
    public class IgnoreLayoutIfChildrenAreInactiveBhv : MonoBehaviour
    {
        private LayoutElement m_myLayoutElement;

        private void Start()
        {
            m_myLayoutElement = GameObjectUtils.AddOrGetComponent<LayoutElement>(gameObject);

            for(int iii = transform.childCount - 1; iii > -1; iii--)
            {
                var callbackBhv = GameObjectUtils.AddOrGetComponent<OnActiveCallbackBhv>(transform.GetChild(iii).gameObject);
                callbackBhv.m_changeEvent.AddListener(Handle_ChildActiveChange);
            }

            Evaluate();
        }

        private void OnTransformChildrenChanged()
        {
            Evaluate();
        }

        private void Evaluate()
        {
            // OnTransformChildrenChanged can fire before Start has fetched the element, and until
            // then nothing is done.
            if(m_myLayoutElement == null)
            {
                return;
            }

            bool foundActiveChild = false;
            for(int iii = transform.childCount - 1; iii > -1; iii--)
            {
                if(transform.GetChild(iii).gameObject.activeInHierarchy)
                {
                    foundActiveChild = true;
                    break;
                }
            }

            // With zero children, or with all of them inactive, the flag becomes true; one active
            // child makes it false.
            m_myLayoutElement.ignoreLayout = !foundActiveChild;
        }

        private void Handle_ChildActiveChange(GameObject child, bool isActive)
        {
            Evaluate();
        }
    }
}
