using System;
using System.Collections.Generic;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
	/// <summary>
	///   MaterialOverrideEntries are used to track the material property override requested with a priority and a weight.
	///   The priority is used to order the overrides. The highest priority overrides will be evaluated last. Weight is used
	///   to blend between property overrides.
	/// </summary>
	public class MaterialOverrideEntry : IComparable
	{
		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="propertyOverride">The property override value</param>
		/// <param name="sourceObject">The unity object that originated the request</param>
		/// <param name="priority">The priority of the request</param>
		/// <param name="secondaryInstanceId">A secondary id used to uniquely identify this override. Defaults to -1</param>
		public MaterialOverrideEntry(MaterialPropertyOverride propertyOverride, UnityEngine.Object sourceObject,
			uint priority, int secondaryInstanceId = -1)
		{
			this.propertyOverride = propertyOverride;
			this.sourceObject = sourceObject;
			// Cached once at construction, so the unique key stays the same even if the source
			// object is later destroyed.
			this.sourceObjectInstanceId = sourceObject.GetInstanceID();
			this.secondaryInstanceId = secondaryInstanceId;
			this.priority = priority;
			// Starts at full weight; AddOverride replaces this through its object initializer.
			weight = 1.0f;
		}

		/// <summary>
		///   Comparison function overriding IComparable. Intended to be used for sorting.
		/// </summary>
		/// <param name="o">Object being compared against</param>
		/// <returns></returns>
		public int CompareTo(object o)
		{
			MaterialOverrideEntry other = o as MaterialOverrideEntry;
			if (other == null)
				throw new ArgumentException("o is not a MaterialOverrideEntry");

			// Ordering uses priority alone, so entries with equal priority compare as equal and
			// List.Sort may reorder them among themselves.
			return priority.CompareTo(other.priority);
		}

		/// <summary>
		///   Returns the unique key which an identify this override. Unique to those when there is a secondaryInstanceId.
		/// </summary>
		/// <returns></returns>
		public string GetUniqueKey()
		{
			// Goes through the shared cache, so repeated calls return the same string instance
			// without allocating.
			return GenerateUniqueKey(sourceObjectInstanceId, secondaryInstanceId);
		}

		/// <summary>
		///   Returns the intended key name used to identify this override.
		///   Generates the key instead of returning the unqiue key to avoid creating new copies of this object.
		///   This is a slow function.
		/// </summary>
		/// <param name="sourceObjectInstanceId"></param>
		/// <param name="secondaryInstanceId"></param>
		/// <returns></returns>
		public static string GenerateUniqueKey(int sourceObjectInstanceId, int secondaryInstanceId = -1)
		{
			// Create key for the cache
			ulong key = (uint)sourceObjectInstanceId | ((ulong)secondaryInstanceId) << 32;

			// See if we've already generated this string and retrieve it if possible.
			string uniqueKey;
			// The cache key packs the source id into the low 32 bits and the secondary id into the
			// high 32 bits, e.g. source 5 with secondary 2 gives 0x0000000200000005.
			if (s_uniqueKeyCache.TryGetValue(key, out uniqueKey))
			{
				return uniqueKey;
			}

			// Key is not in the cache so we need to generate it.
			if (secondaryInstanceId == -1)
			{
				// Without a secondary id the key is just the source id, e.g. "5"; with one it is
				// joined by an underscore, e.g. "5_2".
				uniqueKey = string.Format("{0}", sourceObjectInstanceId);
			}
			else
			{
				uniqueKey = string.Format("{0}_{1}", sourceObjectInstanceId, secondaryInstanceId);
			}

			// Cache it for later
			s_uniqueKeyCache.Add(key, uniqueKey);
			// The cache is static, never trimmed and not locked, so it grows by one entry per
			// distinct id pair.
			return uniqueKey;
		}

		/// <summary>
		///   Cache of previously generated unique keys in a collection. Used to reduce allocations in
		///   GenerateUniqueKey.
		/// </summary>
		static readonly Dictionary<ulong, string> s_uniqueKeyCache = new Dictionary<ulong, string>();

		public readonly MaterialPropertyOverride propertyOverride; //!< The property override
		public readonly UnityEngine.Object sourceObject; //!< The unity object that made the request
		public readonly int sourceObjectInstanceId; //!< The instanceId of the unity object who made the request
		public readonly int secondaryInstanceId; //!<  A secondary instance id to identify this override
		/// <summary>
		/// Mutable so AddOverride can change it; after a change the owning list must be re-sorted
		/// to stay in ascending order.
		/// </summary>
		public uint priority; //!< The priority of this
		public float weight; //!< The blend weight
	}
}
