/*
 * An immutable pair holding a text resource's name and its full contents.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Resource
{
	public class ResourceText
	{

		public readonly string m_Name;
		public readonly string m_Data;

		public ResourceText(string name,
			string data)
		{
			m_Name = name;
			m_Data = data;
		}
	}
}
