using System;
using UnityEngine;

namespace Assets.Code.Data.DynamicValue.Types
{
    /// <summary>
    /// A dynamic value containing a GameObject or a ScriptableGameObjectParameter
    /// </summary>
	[Serializable]
    public class GameObjectDynamicValue : DynamicValue<GameObject, ScriptableGameObjectParameter>
    {
    }
}
