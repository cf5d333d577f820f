/*
 * A serializable UnityEvent that passes a UI Button to its listeners.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.UI.Events
{
	[Serializable]
	public class ButtonSelectableEvent : UnityEvent<Button>
	{
	}
}
