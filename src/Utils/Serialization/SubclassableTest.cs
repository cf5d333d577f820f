/*
 * Shows polymorphic JSON written by hand. Each object writes its fields plus m_hierarchy, the
 * PolymorphismEnum name of its class. TestParentObj.FromJson reads that name to choose which class
 * to build. It delegates the CHILD case to TestChildObj.FromJson so the child's extra field is
 * read.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Code.Utils.Serialization
{
	/// <summary>
	/// Basic Parent class to test inheritance json serialization
	/// </summary>
	class TestParentObj : IJsonSerializable
	{
		public string		m_val;
		public PolymorphismEnum		m_hierarchy;

		private TestParentObj()
		{

		}

		public TestParentObj(string val)
		{
			m_hierarchy		= PolymorphismEnum.PARENT;
			m_val			= val;
		}

		/// <summary>
		/// Lets subclasses record their own hierarchy value instead of PARENT.
		/// </summary>
		protected TestParentObj(string val, PolymorphismEnum hierarchy)
		{
			m_hierarchy		= hierarchy;
			m_val			= val;
		}

		public virtual JToken ToJson()
		{
			return new JObject()
			{
				{ "m_val"		, m_val },
				{ "m_hierarchy"	, Enum.GetName(typeof(PolymorphismEnum), m_hierarchy) }
			};
		}

		public static TestParentObj FromJson(JToken token)
		{
			PolymorphismEnum hierarchy		= PolymorphismEnum.PARENT;
			// The parse result is not checked; the switch decides on hierarchy alone.
			bool hierarchyParse		= Enum.TryParse(token["m_hierarchy"].Value<string>(), out hierarchy);

			switch(hierarchy)
			{
				case PolymorphismEnum.PARENT:	return new TestParentObj(token["m_val"].Value<string>());
				// The child reads m_val and m_anInt itself; the hierarchy field is implied by the
				// class it builds.
				case PolymorphismEnum.CHILD:	return TestChildObj.FromJson(token);
			}

			// Any hierarchy value without a case gives null.
			return null;
		}
	}

	class TestChildObj : TestParentObj
	{
		private int		m_anInt;

		public TestChildObj(string val, int anInt) : base (val, PolymorphismEnum.CHILD)
		{
			m_anInt = anInt;
		}

		public override JToken ToJson()
		{
			return new JObject()
			{
				{ "m_val"		, m_val },
				{ "m_hierarchy"	, Enum.GetName(typeof(PolymorphismEnum), m_hierarchy) },
				{ "m_anInt"		, m_anInt }
			};
		}

		public static TestChildObj FromJson(JToken token)
		{
			string val		= token["m_val"].Value<string>();
			// m_anInt is read as an int, so child JSON must contain it.
			int anInt		= token["m_anInt"].Value<int>();

			return new TestChildObj(val, anInt);
		}
	}
}
