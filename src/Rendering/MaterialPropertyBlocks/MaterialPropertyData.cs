using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
	/// <summary>
	///  A given override could effect more than one material property (potentially on different materials)
	///  so the list of overrides collected are mapped into the property names that need to be set.
	///  So, this data holds the "canonical" property name and all the possible overrides for that property.
	///  The calculation determine the final value and where to find that value is carried out by
	///  the interface.
	/// </summary>
	public class MaterialPropertyData
	{
		/// <summary>
		///   Controls if the final value should be scaled on mpb.Set operations or not.
		///   This lets you change the scale of a scene but not apply a physical scaling to values like positions.
		///   Alternatively this lets you use world space values and convert them to the relative space based on scale.
		/// </summary>
		public enum ScalingMode
		{
			None, //!< None No scaling
			WorldToLocal, //!< World space to local space, for converting from a world space vector to an object relative value
			LocalToWorld, //!< Local space to world space, for converting a relative value into a world space value
		}

		[SerializeField]
		ScalingMode m_ScalingMode;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">name of the property to override</param>
		/// <param name="materialPropertyType">Specifies the type of the property</param>
		/// <param name="baseSourceObject">The original source object this came from</param>
		protected MaterialPropertyData(string name, MaterialPropertyBhv.MaterialPropertyType materialPropertyType, Object baseSourceObject)
		{
			// Index 0 always holds this base entry at priority 0 with weight 1; Apply treats index
			// 0 as the material's own value and writes it back here.
			var defaultOverride = new MaterialPropertyOverride(name, materialPropertyType);
			AddOverride(defaultOverride, 0, 1.0f, baseSourceObject, -1);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="propertyOverride">The material override which is the source of the override for this material property</param>
		/// <param name="priority">Priority used in sorting the order things are applied</param>
		/// <param name="weight">Weight used in blending</param>
		/// <param name="sourceObject">Source object this material comes from</param>
		/// <param name="baseSourceObject">The original source object this came from</param>
		/// <param name="secondaryInstanceId">Used for uniquely identifying this object if the sourceObject is the same</param>
		public MaterialPropertyData(MaterialPropertyOverride propertyOverride, uint priority, float weight,
			Object sourceObject, Object baseSourceObject, int secondaryInstanceId = -1)
			: this(propertyOverride.PropertyName, propertyOverride.PropertyType, baseSourceObject)
		{
			// Added after the base entry; a priority of 0 also lands after it, because insertion
			// only goes before strictly greater priorities.
			AddOverride(propertyOverride, priority, weight, sourceObject, secondaryInstanceId);
		}

		/// <summary>
		///   Returns the number of overrides for this material property
		/// </summary>
		public int NumOverrides => m_Overrides.Count;

		/// <summary>
		///   The property type this data holds.
		/// </summary>
		public MaterialPropertyBhv.MaterialPropertyType PropertyType => m_Overrides[0].propertyOverride.PropertyType;

		/// <summary>
		///   The name of material property this data holds.
		/// </summary>
		public string PropertyName => m_Overrides[0].propertyOverride.PropertyName;

		/// <summary>
		///   The ordered list of MaterialOverrideEntries. These are intended to be stored in ascending order
		///   of priority.
		/// </summary>
		List<MaterialOverrideEntry> m_Overrides = new List<MaterialOverrideEntry>(2);

		/// <summary>
		///   Cached value of m_PropertyId to avoid needing to do property lookups repeatedly.
		///   This is expected to be used only for the first override. Any other value should be using the raw MPO value.
		/// </summary>
		int m_PropertyId
		{
			get
			{
				// Compares against the cached name so the id is only looked up again when the base
				// entry's name changes.
				string name = PropertyName;

				if (m_CachedPropertyName != name)
				{
					m_CachedPropertyName = name;
					m_CachedPropertyId = Shader.PropertyToID(PropertyName);
				}

				return m_CachedPropertyId;
			}
		}

		/// <summary>
		///   Cached value of the property name for the cached property id.
		/// </summary>
		string m_CachedPropertyName;

		/// <summary>
		///   Cached property id from unity for the property name.
		/// </summary>
		int m_CachedPropertyId;

		/// <summary>
		///   Hero shader reference for some special cases.
		/// </summary>
		Shader m_HeroShader = Shader.Find("TalbeVik/Lit/Hero");

		/// <summary>
		/// Returns true if any of the material property overrides are considered dirty.
		/// Does not clear the overrides.
		/// </summary>
		/// <returns>true if any property overrides are dirty</returns>
		public bool ArePropertiesDirty()
		{
			foreach (var entry in m_Overrides)
			{
				if (entry.propertyOverride.IsDirty)
				{
					return true;
				}
			}
			return false;
		}

		private const string m_KeyPosPropertyName = "_KeyPointPos"; //!< Shader key position property name for comparisons.
		private const string m_BackPosPropertyName = "_BackPointPos"; //!< Shader back position property name for comparisons.

		/// <summary>
		///   Applies the properties to the material property block. This function walks down the list of overrides to determine
		///   the final value of the property. Based on the type of property and the blend type it uses different logic to characterize
		///   the value.
		/// </summary>
		/// <param name="mpb">Material property block to apply settings to.</param>
		/// <param name="renderer">Renderer the material belongs to.</param>
		/// <param name="rendererTransform">Cached out renderer transform to avoid repeat property lookups.</param>
		/// <param name="materialInstances"> Instantiated material.</param>
		/// <param name="sharedMaterials">Readonly references to the original materials.</param>
		/// <param name="materialIndex">Which material to look up in the materials list.</param>
		/// <param name="isParticleSystemRenderer">Scaling is auto-adjusted for particle systems and this helpsus be carful about that.</param>
		/// <param name="filter">Allows for filtering by material filter property.</param>
		/// <param name="fixColorTruncation">Applies a unique color conversion if true.</param>
		public void Apply(MaterialPropertyBlock mpb, Renderer renderer, Transform rendererTransform, Material[] materialInstances, IReadOnlyList<Material> sharedMaterials, int materialIndex, bool isParticleSystemRenderer, string filter = null, bool fixColorTruncation = false)
		{
			// Mark all our overrides as applied for dirty management
			foreach (var me in m_Overrides)
			{
				// Cleared before any early return, so a property skipped for a missing material
				// still stops reporting dirty.
				me.propertyOverride.ClearDirty();
			}

			Material overrideMaterial = null;
			// materialIndex must be within sharedMaterials; a null slot applies nothing.
			Material sourceMaterial = sharedMaterials[materialIndex];

			if (sourceMaterial == null)
				return;

			// Skip over using instancing for keywords
			if (PropertyType == MaterialPropertyBhv.MaterialPropertyType.KEYWORD)
			{
				if (!renderer.DoesSupportInstancing())
					return;

				overrideMaterial = sourceMaterial;

				// Outside play mode keywords are read from the materials saved on
				// RendererMaterialInstancesBhv; without that component or a matching slot nothing
				// is applied.
				if (!Application.IsPlaying(renderer))
				{
					var rai = renderer.gameObject.GetComponent<RendererMaterialInstancesBhv>();
					if (rai == null || rai.OriginalMaterials == null)
						return;
					if (rai.OriginalMaterials.Count <= materialIndex)
						return;
					overrideMaterial = rai.OriginalMaterials[materialIndex];
				}
				
			}
			else
			{
				// Non-keyword properties are applied only when the shared material declares the
				// property.
				if (sourceMaterial.HasProperty(m_PropertyId))
				{
					overrideMaterial = sourceMaterial;
				}
			}

			if (overrideMaterial == null)
				return;

			//
			// Gather the reference values from the base material and all the overrides to come to the
			// final override value. To get weighting in there find the first couple overrides the highest priority
			// and evaluate them.
			//
			int lastIndex = m_Overrides.Count - 1; // index of the last (highest priority) override
			// Walks down from the top and skips entries with zero weight or a non-matching filter;
			// it stops at index 0, so the base entry is always a fallback.
			while (lastIndex > 0 && (m_Overrides[lastIndex].weight == 0.0f || !m_Overrides[lastIndex].propertyOverride.DoesFilterMatch(filter)))
				lastIndex--;

			// Picks the next usable entry below lastIndex; both indices are 0 when only the base
			// entry is usable.
			int secondLastIndex = Mathf.Max(lastIndex - 1, 0); // index of 2nd to last (2nd highest priority) override
			while (secondLastIndex > 0 && (m_Overrides[secondLastIndex].weight == 0.0f || !m_Overrides[secondLastIndex].propertyOverride.DoesFilterMatch(filter)))
				secondLastIndex--;

			switch (PropertyType)
			{
				case MaterialPropertyBhv.MaterialPropertyType.FLOAT:
				{
					float floatValue = 0.0f;
					// A weight of 1 or more takes the top value as is; when the top is the base
					// entry its value is refreshed from the material first.
					if (m_Overrides[lastIndex].weight >= 1.0f)
					{
						if (lastIndex == 0)
						{
							floatValue = m_Overrides[0].propertyOverride.Float = overrideMaterial.GetFloat(m_PropertyId);
						}
						else
						{
							floatValue = m_Overrides[lastIndex].propertyOverride.Float;
						}

					}
					else
					{
						// Blend types other than TopTwo and Override match no case and leave the
						// zero default.
						switch (m_Overrides[lastIndex].propertyOverride.BlendType)
						{
							case MaterialPropertyBlendType.TopTwo:
								{
									// This is the default mode and will be the "default" case if the blend type is invalid
									// Since we are blending cache out the first one as the base material if this is the first override
									if (secondLastIndex == 0)
									{
										// Refresh the base value so the blend starts from the
										// material's current value.
										m_Overrides[0].propertyOverride.Float = overrideMaterial.GetFloat(m_PropertyId);
									}

									// Lerp clamps the weight to 0..1; e.g. base 2, override 6,
									// weight 0.25 gives 3.
									floatValue = Mathf.Lerp(m_Overrides[secondLastIndex].propertyOverride.Float,
										m_Overrides[lastIndex].propertyOverride.Float, m_Overrides[lastIndex].weight);
									break;
								}
							case MaterialPropertyBlendType.Override:
								{
									// Just override with the current override
									floatValue = m_Overrides[lastIndex].propertyOverride.Float;
									break;
								}
						}
					}

					// Particle system renderers skip scaling entirely.
					if (!isParticleSystemRenderer)
					{
						switch (m_ScalingMode)
						{
							case ScalingMode.WorldToLocal:
								// Only the x scale is used, taken as an absolute value; e.g. a
								// value of 4 with x scale -2 becomes 2. A zero x scale divides by
								// zero.
								floatValue /= Mathf.Abs(rendererTransform.lossyScale.x); // Scale in a single dimension. Due to physics constraints a material property should be uniform.
								break;
							case ScalingMode.LocalToWorld:
								floatValue *= Mathf.Abs(rendererTransform.lossyScale.x); // Scale in a single dimension. Due to physics constraints a material property should be uniform.
								break;
						}
					}

					mpb.SetFloat(m_PropertyId, floatValue);
					break;
				}
				case MaterialPropertyBhv.MaterialPropertyType.POSITION: //! DEPRECATED, Use Vector, but keeping the behavior the same.
				case MaterialPropertyBhv.MaterialPropertyType.VECTOR4:
				{
					Vector4 v4Value = new Vector4();
					if (m_Overrides[lastIndex].weight >= 1.0f)
					{
						if (lastIndex == 0)
						{
							v4Value = m_Overrides[0].propertyOverride.Vector = overrideMaterial.GetVector(m_PropertyId);
						}
						else
						{
							v4Value = m_Overrides[lastIndex].propertyOverride.Vector;
						}
					}
					else
					{
						switch (m_Overrides[lastIndex].propertyOverride.BlendType)
						{
							case MaterialPropertyBlendType.TopTwo:
								{
									// This is the default mode and will be the "default" case if the blend type is invalid
									// Since we are blending cache out the first one as the base material if this is the first override
									if (secondLastIndex == 0)
									{
										m_Overrides[0].propertyOverride.Vector = overrideMaterial.GetVector(m_PropertyId);
									}

									// Blends through Vector3, so the w component of the result is
									// always 0 on this path.
									v4Value = Vector3.Lerp(m_Overrides[secondLastIndex].propertyOverride.Vector,
										m_Overrides[lastIndex].propertyOverride.Vector, m_Overrides[lastIndex].weight);
									break;
								}
							case MaterialPropertyBlendType.Override:
								{
									// Just override with the current override
									v4Value = m_Overrides[lastIndex].propertyOverride.Vector;
									break;
								}
						}
					}

					// when using scaleX negative, a few materials need the sign flip to work properly.
					if (overrideMaterial.shader == m_HeroShader)
					{
						// These two properties flip x on the hero shader when the x scale is
						// negative, and the flip happens before the space conversion below.
						if (PropertyName == m_KeyPosPropertyName || PropertyName == m_BackPosPropertyName)
						{
							if (rendererTransform.lossyScale.x < 0)
							{
								v4Value.x *= -1.0f;
							}
						}
					}

					if (!isParticleSystemRenderer)
					{
						switch (m_ScalingMode)
						{
							case ScalingMode.WorldToLocal:
								// TransformVector and InverseTransformVector use only x, y and z,
								// so w is dropped here as well.
								v4Value = rendererTransform.InverseTransformVector(v4Value);
								break;
							case ScalingMode.LocalToWorld:
								v4Value = rendererTransform.TransformVector(v4Value);
								break;
						}
					}

					mpb.SetVector(m_PropertyId, v4Value);
					break;
				}
				case MaterialPropertyBhv.MaterialPropertyType.COLOR:
				{
					// This branch reads and writes raw Vector4 values instead of GetColor and
					// SetColor, so the color values are passed through without going through the
					// color functions.
					if (fixColorTruncation)
					{
						//
						// Special path: the color is read from the material and written to the block as a raw Vector4
						// instead of going through the color functions.
						//
						Vector4 vecValue = new Vector4();

						if (m_Overrides[lastIndex].weight >= 1.0f)
						{
							if (lastIndex == 0)
							{
								vecValue = m_Overrides[0].propertyOverride.Color = overrideMaterial.GetVector(m_PropertyId);
							}
							else
							{
								vecValue = m_Overrides[lastIndex].propertyOverride.Color;
							}
						}
						else
						{
							switch (m_Overrides[lastIndex].propertyOverride.BlendType)
							{
								case MaterialPropertyBlendType.TopTwo:
									{
										// This is the default mode and will be the "default" case if the blend type is invalid
										// Since we are blending cache out the first one as the base material if this is the first override
										if (secondLastIndex == 0)
										{
											m_Overrides[0].propertyOverride.Color = overrideMaterial.GetVector(m_PropertyId);
										}
										var weight = m_Overrides[lastIndex].weight;
										vecValue = Vector4.Lerp(m_Overrides[secondLastIndex].propertyOverride.Color,
											m_Overrides[lastIndex].propertyOverride.Color, weight);
										break;
									}
								case MaterialPropertyBlendType.Override:
									{
										// Just override with the current override
										vecValue = m_Overrides[lastIndex].propertyOverride.Color;
										break;
									}
							}
						}

						mpb.SetVector(m_PropertyId, vecValue);
					}
					else
					{
						Color colorValue = new Color();

						if (m_Overrides[lastIndex].weight >= 1.0f)
						{
							if (lastIndex == 0)
							{
								colorValue = m_Overrides[0].propertyOverride.Color = overrideMaterial.GetColor(m_PropertyId);
							}
							else
							{
								colorValue = m_Overrides[lastIndex].propertyOverride.Color;
							}
						}
						else
						{
							switch (m_Overrides[lastIndex].propertyOverride.BlendType)
							{
								case MaterialPropertyBlendType.TopTwo:
									{
										// This is the default mode and will be the "default" case if the blend type is invalid
										// Since we are blending cache out the first one as the base material if this is the first override
										if (secondLastIndex == 0)
										{
											m_Overrides[0].propertyOverride.Color = overrideMaterial.GetColor(m_PropertyId);
										}

										colorValue = Color.Lerp(m_Overrides[secondLastIndex].propertyOverride.Color,
											m_Overrides[lastIndex].propertyOverride.Color, m_Overrides[lastIndex].weight);
										break;
									}
								case MaterialPropertyBlendType.Override:
									{
										// Just override with the current override
										colorValue = m_Overrides[lastIndex].propertyOverride.Color;
										break;
									}
							}
						}

						mpb.SetColor(m_PropertyId, colorValue);
					}
					break;
				}
				case MaterialPropertyBhv.MaterialPropertyType.TEXTURE:
				{
					// Don't bother configuring anything for base textures if the material always ignores them
					if (lastIndex == 0 && mpb.GetTexture(m_PropertyId) == null)
						return;

					Texture texture = null;

					if (m_Overrides.Count > 1)
					{
						switch (m_Overrides[lastIndex].propertyOverride.BlendType)
						{
							case MaterialPropertyBlendType.TopTwo: // Use higher of the highest and second highest
								{
									// No cross-fade for textures: the top texture wins at weight
									// 0.5 or more, otherwise the one below wins.
									texture = m_Overrides[lastIndex].weight >= 0.5f ? m_Overrides[lastIndex].propertyOverride.Texture : m_Overrides[secondLastIndex].propertyOverride.Texture;
									break;
								}
							case MaterialPropertyBlendType.Override:
								{
									texture = m_Overrides[lastIndex].propertyOverride.Texture;
									break;
								}
						}
					}

					// If the texture is still null, try to fetch a texture if the base has one and
					// we didn't hit any of the override conditions.
					if (texture == null)
					{
						// A null override texture falls back to the material's own texture rather
						// than clearing it.
						texture = overrideMaterial.GetTexture(m_PropertyId);
					}

					mpb.SetTexture(m_PropertyId, texture);
					break;
				}
				case MaterialPropertyBhv.MaterialPropertyType.KEYWORD:
				{
					// Skip over using instancing for keywords
					if (!renderer.DoesSupportInstancing())
						return;

					bool overrideEnabled = false;
					if (m_Overrides[lastIndex].weight >= 1.0f)
					{
						if (lastIndex == 0)
						{
							overrideEnabled = m_Overrides[0].propertyOverride.Boolean = overrideMaterial.IsKeywordEnabled(PropertyName);
						}
						else
						{
							overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
						}
					}
					else
					{
						switch (m_Overrides[lastIndex].propertyOverride.BlendType)
						{
							case MaterialPropertyBlendType.TopTwo:
								{
									// No blending for this property, just default to using the enabled state of the last property if its higher than 0.0, otherwise the 2nd last prop.
									if (m_Overrides[lastIndex].weight > 0.0f)
									{
										overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
									}
									else
									{
										// Use default if there's nothing enabled
										if (secondLastIndex == 0)
										{
											m_Overrides[0].propertyOverride.Boolean = overrideMaterial.IsKeywordEnabled(PropertyName);
										}

										overrideEnabled = m_Overrides[secondLastIndex].propertyOverride.Boolean;
									}
									break;
								}
							case MaterialPropertyBlendType.Override:
								{
									// Just override with the current override
									overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
									break;
								}
						}
					}

					// Using the material.SetKeyword function because shader variants for the given keyword need to be loaded.
					// this does not work in edit mode due to the friendly naming convention convention (potentially).
					// So a material instancing bhv is required to make this work in edit mode, but in game mode the
					// variant being requested should always be loaded in the shared material so we should be able to use
					// the material instance to enable the keyword.
					if (Application.IsPlaying(renderer))
					{
						// Keywords are set on the instanced material, not the block, and only in
						// play mode; in edit mode nothing is written.
						global::FXUtils.SetKeyword(materialInstances[materialIndex], PropertyName, overrideEnabled);
					}
					break;
				}
				case MaterialPropertyBhv.MaterialPropertyType.BOOLEAN:
				{
					bool overrideEnabled = false;
					if (m_Overrides[lastIndex].weight >= 1.0f)
					{
						if (lastIndex == 0)
						{
							// A float of 1 or more on the material counts as enabled.
							overrideEnabled = m_Overrides[0].propertyOverride.Boolean = overrideMaterial.GetFloat(m_PropertyId) >= 1.0f;
						}
						else
						{
							overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
						}
					}
					else
					{
						switch (m_Overrides[lastIndex].propertyOverride.BlendType)
						{
							case MaterialPropertyBlendType.TopTwo:
								{
									// No blending for this property, just default to using the enabled state of the last property if its higher than 0.0, otherwise the 2nd last prop.
									if (m_Overrides[lastIndex].weight > 0.0f)
									{
										overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
									}
									else
									{
										// Use default if there's nothing enabled
										if (secondLastIndex == 0)
										{
											m_Overrides[0].propertyOverride.Boolean = overrideMaterial.GetFloat(m_PropertyId) >= 1.0f;
										}

										overrideEnabled = m_Overrides[secondLastIndex].propertyOverride.Boolean;
									}
									break;
								}
							case MaterialPropertyBlendType.Override:
								{
									// Just override with the current override
									overrideEnabled = m_Overrides[lastIndex].propertyOverride.Boolean;
									break;
								}
						}
					}

					// Booleans are written to the block as 1 or 0.
					mpb.SetFloat(m_PropertyId, overrideEnabled ? 1.0f : 0.0f);
					break;
				}
			}
		}

		/// <summary>
		///   This function is called when you want to remove the effect of all overrides. This involves stepping
		///   back to the base material only.
		/// </summary>
		/// <param name="renderer">renderer to modify</param>
		/// <param name="materialInstances">instantiated materials</param>
		/// <param name="sharedMats">readonly reference to original materials</param>
		public void Remove(Renderer renderer, Material[] materialInstances, IReadOnlyList<Material> sharedMats)
		{
			if (PropertyType == MaterialPropertyBhv.MaterialPropertyType.KEYWORD)
			{
				// Resets every material slot to its shared material's keyword state; a null shared
				// material turns the keyword off.
				for (int i = 0; i < sharedMats.Count; i++)
				{
					// If the material has already been removed then there shouldn't be anything to do here.
					// And, in some cases null pointer exceptions occur because the materialInstances are removed but the sharedMaterials still exist.
					if (materialInstances[i] == null)
						continue;

					bool overrideEnabled = false;
					if (sharedMats[i] != null)
					{
						overrideEnabled = sharedMats[i].IsKeywordEnabled(PropertyName);
					}

					// Using the material.SetKeyword function because shader variants for the given keyword need to be loaded.
					// this does not work in edit mode due to the friendly naming convention convention.
					// So a material instancing bhv is required to make this work in edit mode, but in game mode the
					// variant being requested should always be loaded in the shared material so we should be able to use
					// the material instance to enable the keyword.
					if (Application.IsPlaying(renderer.gameObject))
					{
						global::FXUtils.SetKeyword(materialInstances[i], PropertyName, overrideEnabled);
					}
				}
			}
			//For non-keywords, we don't need to do anything. Once the mpb is applied and an empty property block is left, everything should fall back to defaults.
		}

		/// <summary>
		///   Gets the priority for this property data for a given index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public uint GetPriorityForIndex(int index)
		{
			return m_Overrides[index].priority;
		}

		/// <summary>
		///   Gets the corresponding SourceObject for this currently active property.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Object GetSourceObjectForIndex(int index)
		{
			return m_Overrides[index].sourceObject;
		}

		/// <summary>
		/// Gets the corresponding weight for this material property override.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public float GetWeightForIndex(int index)
		{
			return m_Overrides[index].weight;
		}

		/// <summary>
		///   Adds a new material property override to this data.
		/// </summary>
		/// <param name="propertyOverride"></param>
		/// <param name="priority"></param>
		/// <param name="weight"></param>
		/// <param name="sourceObject"></param>
		/// <param name="secondaryInstanceId"></param>
		public void AddOverride(MaterialPropertyOverride propertyOverride, uint priority, float weight, Object sourceObject, int secondaryInstanceId)
		{
			string key = MaterialOverrideEntry.GenerateUniqueKey(sourceObject.GetInstanceID(), secondaryInstanceId);
			// Matching by unique key means a second add from the same source and secondary id
			// updates the entry instead of adding another one.
			int index = m_Overrides.FindIndex((MaterialOverrideEntry entry) => entry.GetUniqueKey() == key);

			if (index != -1)
			{
				// If its already in here just set the info
				m_Overrides[index].weight = weight;

				// Different Priority - update it and re-sort
				if (m_Overrides[index].priority != priority)
				{
					m_Overrides[index].priority = priority;
					// A full re-sort is needed because a changed priority can move the entry
					// anywhere in the list.
					m_Overrides.Sort();
				}
				return;
			}

			// Priority is pretty simple, so insert in the right spot on first occurrence
			for (int i = 0; i < m_Overrides.Count; i++)
			{
				if (priority < m_Overrides[i].priority)
				{
					m_Overrides.Insert(i, new MaterialOverrideEntry(propertyOverride, sourceObject, priority, secondaryInstanceId) {weight = weight});
					return;
				}
			}

			// Insert at the end, highest priority.
			m_Overrides.Add(new MaterialOverrideEntry(propertyOverride, sourceObject, priority, secondaryInstanceId) {weight = weight});
		}

		/// <summary>
		///   Removes an override from the list tracking it.
		/// </summary>
		/// <param name="sourceObject">The source object to start the override</param>
		/// <param name="secondaryInstanceId">The secondary instance to unique identify this override</param>
		public void RemoveOverride(Object sourceObject, int secondaryInstanceId)
		{
			string key = MaterialOverrideEntry.GenerateUniqueKey(sourceObject.GetInstanceID(), secondaryInstanceId);
			int index = m_Overrides.FindIndex((MaterialOverrideEntry a) => a.GetUniqueKey() == key);

			if (index == -1)
			{
				return;
			}

			// Nothing stops this from removing the base entry at index 0 if it is called with the
			// base source object and -1.
			m_Overrides.RemoveAt(index);
		}

		/// <summary>
		///   Updates the weight of an existing override with the new weight value.
		/// </summary>
		/// <param name="sourceObject"></param>
		/// <param name="weight"></param>
		/// <param name="secondaryInstanceId"></param>
		public void SetWeight(Object sourceObject, float weight, int secondaryInstanceId)
		{
			string key = MaterialOverrideEntry.GenerateUniqueKey(sourceObject.GetInstanceID(), secondaryInstanceId);

			int index = -1;
			// An unknown key is ignored instead of adding a new entry.
			for (int i = 0; i < m_Overrides.Count; i++)
			{
				if (m_Overrides[i].GetUniqueKey() == key)
				{
					index = i;
					break;
				}
			}

			if (index == -1)
			{
				return;
			}

			m_Overrides[index].weight = weight;
		}

		/// <summary>
		/// Accessor for array cleanliness
		/// </summary>
		/// <param name="index"></param>
		public MaterialPropertyOverride this[int index] => m_Overrides[index].propertyOverride;
	}
}
