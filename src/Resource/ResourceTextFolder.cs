/*
 * Defines the folders that text databases scan as CustomEnum instances: a relative Excel folder
 * and the same folder under the streaming assets path. Callers skip any folder that does not
 * exist.
 */
using System;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Resource
{
	public class ResourceTextFolder : CustomEnum<ResourceTextFolder>
	{
		[StaticInitializer]
		public static readonly ResourceTextFolder EXCEL = new ResourceTextFolder(value: "Excel");

		public static readonly ResourceTextFolder BUILD_EXCEL = new ResourceTextFolder(id: "build_excel", value: System.IO.Path.Combine(Application.streamingAssetsPath, "Excel"));

		public readonly string m_Folder;

		/// <summary>
		/// The id is the lowercased value, so EXCEL gets the id "excel".
		/// </summary>
		private ResourceTextFolder(string value)
			: this(value.ToLowerInvariant(), value)
		{
		}

		private ResourceTextFolder(string id, string value) : base(id)
		{
			m_Folder = value;
		}

		public static int COUNT
		{
			get
			{
				return GetInstanceCount();
			}
		}
	}
}
