/*
 * Abstract base for UI style assets, each subclass naming its kind through PropertiesType.
 */
using UnityEngine;

namespace Assets.Code.UI.Data
{
	public enum UiPropertiesType
	{
		Text,
		Image,
		Button,
		Toggle,
		TextField,
		Animations,
	}

	public abstract class UiProperties : ScriptableObject
	{
		public abstract UiPropertiesType PropertiesType { get; }
	}

}
