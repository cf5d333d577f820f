/*
 * Benchmarks the project's JsonSerializationUtils, which works through JToken, against
 * AssetSerializationUtils, which works through strings. Start builds one sample object and writes
 * its JSON to a file. It then times 10000 serializations and 10000 deserializations with each
 * serializer. It logs the four times in milliseconds, the ratio of the totals and both JSON
 * strings. The test classes exercise a skipped field, a null list, Vector2 values, a nested object
 * and a list holding parent and child objects.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
	/// <summary>
	/// A test to compare our SerializationUtils to Newtonsoft / Unity serialization
	/// </summary>
	class TestObjToSerialize
	{
		public int m_aNumber;
		public string m_aStr;
		public Vector2 m_pos;
		/// <summary>
		/// Marked DontSerializeToJson, so the logged JSON shows whether the skip works.
		/// </summary>
		[DontSerializeToJson] private string m_aNonSerializedStr;
		public List<string> m_strings;
		/// <summary>
		/// Never assigned, so it stays null and tests how each serializer writes a null list.
		/// </summary>
		public List<int> m_nullList;

		private TestObjToSerialize()
		{

		}

		public TestObjToSerialize(int aNumber, string aStr, Vector2 pos, string aNonSerializedStr)
		{
			m_aNumber								= aNumber;
			m_aStr									= aStr;
			m_pos									= pos;
			m_aNonSerializedStr						= aNonSerializedStr;

			m_strings								= new List<string>();
			// One element, so the list serializes with content.
			m_strings.Add("bleh");
		}
	}

	class TestObjWithToJson
	{
		public int m_aNumber;
		public string m_aStr;
		public Vector2 m_pos;
		public TestObjToSerialize m_childClass;
		public List<Vector2> m_positions;
		/// <summary>
		/// Declared with the parent type but filled with a parent and a child, to show whether each
		/// element keeps its own fields.
		/// </summary>
		public List<TestParentObj> m_polymorphicTest;

		private TestObjWithToJson()
		{

		}

		public TestObjWithToJson(int aNumber, string aStr, Vector2 pos, string aNonSerializedStr)
		{
			m_aNumber = aNumber;
			m_aStr = aStr;
			m_pos = pos;
			m_childClass = new TestObjToSerialize(aNumber, aStr, pos, aNonSerializedStr);

			m_positions							= new List<Vector2>();
			m_positions.Add(new Vector2(0.0f, 1.0f));
			m_positions.Add(new Vector2(2.0f, 3.0f));
			m_positions.Add(new Vector2(4.0f, 5.0f));
			m_positions.Add(new Vector2(6.0f, 7.0f));

			m_polymorphicTest = new List<TestParentObj>();
			m_polymorphicTest.Add(new TestParentObj("parent"));
			// The child adds m_anInt = 4, which appears only if its own data is written.
			m_polymorphicTest.Add(new TestChildObj("child", 4));
		}
	}

	class TestSerializationBhv : MonoBehaviour
	{
		void Start()
		{
			Vector2 pos										= new Vector2(2f, 3f);
			TestObjWithToJson obj							= new TestObjWithToJson(1, @"text", pos, "notSerialized");
			JToken token									= JsonSerializationUtils.ToJson(obj);

			// A relative path, so the file lands in the process's working directory.
			File.WriteAllText("testingSerialization.txt", token.ToString());

			// Not compared with obj; this call only shows that a round trip runs.
			TestObjWithToJson ourDeserializedObj			= JsonSerializationUtils.FromJson<TestObjWithToJson>(token);

			// Wall-clock timing with DateTime.Now; each total is truncated to whole milliseconds.
			System.DateTime date							= System.DateTime.Now;
			for (int j = 0; j < 10000; ++j)
			{
				testOurSerializer(obj);
			}
			int ourSerialization							= (int)(System.DateTime.Now - date).TotalMilliseconds;

			// Compact string, so the deserializer loop also pays for JObject.Parse.
			string strJson									= JsonSerializationUtils.ToJson(obj).ToString(Newtonsoft.Json.Formatting.None);
			date											= System.DateTime.Now;
			for (int j = 0; j < 10000; ++j)
			{
				testOurDeserializer(strJson);
			}
			int ourDeserialization							= (int)(System.DateTime.Now - date).TotalMilliseconds;

			date											= System.DateTime.Now;
			for (int j = 0; j < 10000; ++j)
			{
				testNewtSerializer(obj);
			}
			int newtSerialization							= (int)(System.DateTime.Now - date).TotalMilliseconds;

			string strJsonNewt								= AssetSerializationUtils.ToJson(obj);
			date											= System.DateTime.Now;
			for (int j = 0; j < 10000; ++j)
			{
				testNewtDeserializer(strJsonNewt);
			}
			int newtDeserialization							= (int)(System.DateTime.Now - date).TotalMilliseconds;

			// Example: ours 300 + 500 = 800 ms, the other 200 + 200 = 400 ms, ratio 2.0; above 1
			// means ours is slower. If both totals are 0 the float division gives NaN.
			float ratio										= (float)(ourSerialization + ourDeserialization) / (float)(newtSerialization + newtDeserialization);
			Debug.Log(string.Format("My serialization : {0}ms / {1}ms, total: {2}, json : {3}ms / {4}ms, total: {5}. Ratio : {6}",
				ourSerialization, ourDeserialization, ourSerialization + ourDeserialization,
				newtSerialization, newtDeserialization, newtSerialization + newtDeserialization, ratio));
			Debug.Log(strJson);
			Debug.Log(strJsonNewt);
		}

		private void testOurSerializer(TestObjWithToJson obj)
		{
			JToken ourSerialization							= JsonSerializationUtils.ToJson(obj);
			// The string is built and dropped so that the timing includes text output, not only
			// the JToken.
			string jsonStr									= ourSerialization.ToString(Newtonsoft.Json.Formatting.None);
		}

		private void testOurDeserializer(string jsonStr)
		{
			// Parsing happens inside the timed loop, matching the string-based deserializer's
			// work.
			JObject jObject									= JObject.Parse(jsonStr);
			TestObjWithToJson ourDeserialization			= JsonSerializationUtils.FromJson<TestObjWithToJson>(jObject);
		}

		private void testNewtSerializer(TestObjWithToJson obj)
		{
			// Result discarded; only the time matters.
			string serialization							= AssetSerializationUtils.ToJson(obj);
		}

		private void testNewtDeserializer(string jsonStr)
		{
			TestObjWithToJson deserialization				= AssetSerializationUtils.FromJson<TestObjWithToJson>(jsonStr);
		}
	}
}
