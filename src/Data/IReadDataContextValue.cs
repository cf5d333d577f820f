/*
 * Read-only view of a keyed value held as one of several types. CurrentDataType tells which typed
 * getter applies, and ToString can take a format string.
 */
using UnityEngine;

namespace Assets.Code.Data
{
	public interface IReadDataContextValue
	{
		bool BoolValue { get; }
		Color ColorValue { get; }
		DataContextValue.DataType CurrentDataType { get; }
		float FloatValue { get; }
		GameObject GameObjectValue { get; }
		int IntValue { get; }
		string Key { get; }
		Sprite SpriteValue { get; }
		string StringValue { get; }
		Texture2D Texture2DValue { get; }

		string ToString();
		string ToString(string formatting);
	}
}
