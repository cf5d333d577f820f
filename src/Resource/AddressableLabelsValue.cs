/*
 * Serializable holder for an array of label strings; the default constructor starts with an empty
 * array and the other stores the given array.
 */
using UnityEngine;

namespace Assets.Code.Resource
{
	[System.Serializable]
	public class AddressableLabelsValue
	{
		public const string VAR_LABELS_ARRAY = "m_labels";
		public string[] Labels { get => m_labels; }

		[SerializeField]
		private string[] m_labels;

		public AddressableLabelsValue()
		{
			m_labels = System.Array.Empty<string>();
		}

		public AddressableLabelsValue(string[] labels)
		{
			m_labels = labels;
		}
	}
}
