using System.Collections.Generic;
using Assets.Code.Map.Generation;
using UnityEngine;

namespace Assets.Code.Tests
{
	public static class MonobehaviourTestHelpers
	{
		/// <summary>
		/// Log error if connected reference is null
		/// Why do we need this? Sometimes inspector throws null exceptions which can't be serialized The backup exception message is not properly loaded.	
		/// </summary>
		public static void AssertReferenceHelper(this MonoBehaviour monoBehaviour, Object reference, string fieldName, bool errorInstead = false)
		{
			// Logs an error when errorInstead is true. A null reference with the default false logs
			// a warning.
			if (reference == null)
			{
				if (errorInstead)
					Debug.LogError(fieldName + " not set on " + monoBehaviour.name, monoBehaviour);
				else
					Debug.LogWarning(fieldName + " not set on " + monoBehaviour.name, monoBehaviour);
				return;
			}
		}
	}

	[CreateAssetMenu(fileName = "TileNodeAddressableTest", menuName = "Studio Tools/Tile Node Addressable Test")]
	public class TestAddressablesList : ScriptableObject
	{
		[SerializeField] public List<TileNodeBhv> testNodeComponent = new List<TileNodeBhv>();
		[SerializeField] public List<TileNodeReference> testNodeReferences = new List<TileNodeReference>();
		[SerializeField] public List<TileNodeBhv> testNodeComponent2 = new List<TileNodeBhv>();
		[SerializeField] public List<TileNodeReference> testNodeReferences2 = new List<TileNodeReference>();
		[SerializeField] public List<TileSkirtBhv> testSkirtComponent3 = new List<TileSkirtBhv>();
		[SerializeField] public List<TileSkirtReference> testSkirtReferences3 = new List<TileSkirtReference>();
	}
}
