/*
 * UI element initialised from outside through IUiInitializable. PreInitUI, InitUI and DestroyUI
 * each call their matching listener hook, which subclasses override. Unlike DragElementBhv,
 * nothing here calls these hooks at Awake.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Elements
{
    public abstract class UiElementBhv : UiBaseBhv, IUiInitializable
    {
        public virtual void PreInitUI()
        {
            AddPreInitListeners();
        }

        public virtual void InitUI()
        {
            AddInitListeners();
        }

        public virtual void DestroyUI()
        {
            RemoveListeners();
        }

        protected virtual void AddPreInitListeners()
        {
        }

        protected virtual void AddInitListeners()
        {
        }

        protected virtual void RemoveListeners()
        {
        }
    }
}
