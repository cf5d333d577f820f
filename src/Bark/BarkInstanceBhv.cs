using System.Collections.Generic;
using Assets.Code.Actor.Queries;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Bark
{
	/// <summary>
	/// Behaviour that is attached to the prefab that will be instanced in the world to represent 
	/// a bark.
	/// </summary>
	[RequireComponent(typeof(DataContextBhv))]
	public class BarkInstanceBhv : PopGraphicBase
	{
		#region Data Values Consts
		/// <summary>
		/// This key must match the string binding on the prefab that shows the bark text.
		/// </summary>
		private const string DATA_VALUE_BARK_TEXT = "bark_text";
		#endregion

		#region Serialized Vars
		[SerializeField, Tooltip("Tail to be shown when left side variation")]
		private Transform m_leftTail = null;
		[SerializeField, Tooltip("Tail to be shown when right side variations")]
		private Transform m_rightTail = null;
		[SerializeField] private Vector2 m_drivingOffset = Vector2.zero;
		[SerializeField] private Vector2 m_innOffset = Vector2.zero;
		[SerializeField] private Vector2 m_combatOffset = Vector2.zero;
		[SerializeField] private List<Outline> m_barkOutlines = new List<Outline>();
		[SerializeField] private List<Image> m_barkImageOutlines = new List<Image>();
		[SerializeField] private Color m_neutralColor = Color.grey;

		[Header("Source Icons")]
		[SerializeField] private Sprite m_quirkSprite = null;
		[SerializeField] private Sprite m_virtuousSprite = null;
		[SerializeField] private Sprite m_stressSprite = null;
		#endregion

		#region Private Vars
		private DataContextBhv m_DataContextBhv = null;
		private BarkDisplayType m_BarkDisplayType;
		#endregion

		#region Properties

		public BarkDisplayType DisplayType => m_BarkDisplayType;

		#endregion

		#region Public Methods
		/// <summary>
		/// Populates this bark with the actorGuid the bark is above, the key of the bark
		/// and the bark variation (negative/positive/etc.)
		/// </summary>
		/// <param name="actorGuid"></param>
		/// <param name="barkKey"></param>
		/// <param name="barkDisplayType">Type of bark this is.</param>
		public void Populate(uint actorGuid, string barkKey, BarkDisplayType barkDisplayType, SourceType sourceType ,string sourceId)
		{
			// Cache the actor guid
			base.Populate(actorGuid);

			// The component is fetched lazily here rather than in Awake, so Populate works even if
			// it is called before the object has been enabled.
			if(m_DataContextBhv == null)
				m_DataContextBhv = GetComponent<DataContextBhv>();

			//DMP-9379 cache the bark type so it can be checked against for the response bark queue
			m_BarkDisplayType = barkDisplayType;

			//Negative and Positive barks need Outline based on state. Passing bark outlines as variable so we don't need to call SingletonMonoBehaviour every bark OnEnable. If we add greater complexity, this may be worth revisiting
			if(barkDisplayType == BarkDisplayType.NEUTRAL)
			{
				foreach(Outline o in m_barkOutlines)
				{
					o.effectColor = m_neutralColor;
				}
				foreach(Image o in m_barkImageOutlines)
				{
					o.color = m_neutralColor;
				}
				// The glow colour follows the same mood colour as the outlines, so each branch
				// sets all three targets together.
				m_DataContextBhv.SetColorValue("glow_colour", m_neutralColor);
			}
			else if(barkDisplayType == BarkDisplayType.NEGATIVE)
			{
				foreach(Outline o in m_barkOutlines)
				{
					o.effectColor = CommonUiBhv.Instance.NegativeColour;
				}
				foreach(Image o in m_barkImageOutlines)
				{
					o.color = CommonUiBhv.Instance.NegativeColour;
				}
				m_DataContextBhv.SetColorValue("glow_colour", CommonUiBhv.Instance.NegativeColour);
			}
			else if(barkDisplayType == BarkDisplayType.POSITIVE)
			{
				foreach(Outline o in m_barkOutlines)
				{
					o.effectColor = CommonUiBhv.Instance.PositiveColour;
				}
				foreach(Image o in m_barkImageOutlines)
				{
					o.color = CommonUiBhv.Instance.PositiveColour;
				}
				m_DataContextBhv.SetColorValue("glow_colour", CommonUiBhv.Instance.PositiveColour);
			}
			else if(barkDisplayType == BarkDisplayType.QUEST_POSITIVE)
			{
				foreach(Outline o in m_barkOutlines)
				{
					o.effectColor = CommonUiBhv.Instance.PositiveColour;
				}
				foreach(Image o in m_barkImageOutlines)
				{
					o.color = CommonUiBhv.Instance.PositiveColour;
				}
				m_DataContextBhv.SetColorValue("glow_colour", CommonUiBhv.Instance.PositiveColour);
			}
			else
			{
				// Any unhandled display type leaves the outline colours and glow from the previous
				// use in place, because nothing is reset here.
				Debug.LogError( string.Format( "Unhandled {0} \"{1}\".", nameof( BarkDisplayType ), barkDisplayType ) );
			}

			// if bark is quirk set the data value needed to show its special treatment
			if (sourceType == SourceType.QUIRK)
			{
				// Every branch below writes source_icon_active, so a reused bubble never keeps the
				// icon from an earlier bark. The sprite and colour are only written when the icon
				// is shown.
				m_DataContextBhv.SetBoolValue("source_icon_active", true);
				m_DataContextBhv.SetSpriteValue("source_icon", m_quirkSprite);
				//DMP-7459 Quirks should always be white source icon
				m_DataContextBhv.SetColorValue("source_icon_colour", Color.white);
			}
			else if (sourceType == SourceType.RELATIONSHIP || sourceType == SourceType.AFFINITY)
			{
				//DMP-16279 Only change the visuals if the bark has a source type that's either a Virtue or a Stress, and only show the icon on Positive/Negative Barks
				if (barkDisplayType == BarkDisplayType.POSITIVE)
				{
					m_DataContextBhv.SetBoolValue("source_icon_active", true);
					m_DataContextBhv.SetColorValue("source_icon_colour", CommonUiBhv.Instance.PositiveColour);
					m_DataContextBhv.SetSpriteValue("source_icon", m_virtuousSprite);
				}
				else if (barkDisplayType == BarkDisplayType.NEGATIVE)
				{
					m_DataContextBhv.SetBoolValue("source_icon_active", true);
					m_DataContextBhv.SetSpriteValue("source_icon", m_stressSprite);
					m_DataContextBhv.SetColorValue("source_icon_colour", CommonUiBhv.Instance.NegativeColour);
				}
				else
				{
					m_DataContextBhv.SetBoolValue("source_icon_active", false);
				}
			}
			else
			{
				//DMP-6958 Don't show the quirk icon if this isn't a quirk bark. Had to reset it to be hidden
				m_DataContextBhv.SetBoolValue("source_icon_active", false);
			}

			// communicate the bark to display
			m_DataContextBhv.SetStringValue(DATA_VALUE_BARK_TEXT, barkKey);

			//Set tail location
			bool showLeftTail = QueryActorTeamInfo.Trigger(actorGuid).m_Rank > 1;
			// Rank greater than 1 puts the tail on the left; rank 0 or 1 uses the right tail.
			// Exactly one tail is active after this, so a reused instance never shows both.
			m_leftTail.gameObject.SetActive(showLeftTail);
			m_rightTail.gameObject.SetActive(!showLeftTail);
			// The offset is the negated local position of the active tail, so the bubble is
			// shifted until the tail tip sits over the follow target. For example, a tail at (40,
			// -60) gives an offset of (-40, 60).
			Vector2 offset = (showLeftTail ? m_leftTail.localPosition : m_rightTail.localPosition);
			offset *= -1f;
			// This assignment resets the screen offset on every Populate. The game mode offsets
			// below are added to it afterwards, so this line must come first or they would pile up
			// across reuses.
			FollowWorldTarget.AdditionalScreenOffset = offset;

			//Adjust the follow targets offset depending on which game mode it is
			if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
			{
				// Only driving, inn and combat add an extra offset. Any other mode keeps the tail
				// offset alone.
				AddDrivingBarkOffset();
			}
			else if (GameModeMgr.CurrentMode == GameModeType.INN)
			{
				AddInnBarkOffset();
			}
			else if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
			{
				AddCombatBarkOffset();
			}
		}
		#endregion
		
		#region MonoBehaviour Methods
		/// <summary>
		/// The sound plays on every enable, and not in Populate, so the audio depends on activation
		/// order. Re-enabling a pooled bubble plays it again.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			// PBI 2004 - Play bark visual sound when the bark becomes visible
			TryPlaySpawnAudio();
		}
		#endregion

		#region Bark Spawn Audio

		/// <summary>
		/// Only the transform is handed to the spawner, so the sound request does not hold onto
		/// this behaviour.
		/// </summary>
		public void TryPlaySpawnAudio()
		{
			//Passes transform rather than bark so that we can play barks that don't exist anymore
			BarkSpawnerSingleton.Instance.TryPlayBarkSpawnAudio(transform);
		}

		#endregion

		#region Private Methods
		//Add Driving Offsets
		void AddDrivingBarkOffset()
		{
			FollowWorldTarget.AdditionalScreenOffset += m_drivingOffset;
		}

		void AddInnBarkOffset()
		{
			FollowWorldTarget.AdditionalScreenOffset += m_innOffset;
		}

		void AddCombatBarkOffset()
		{
			FollowWorldTarget.AdditionalScreenOffset += m_combatOffset;
		}
		#endregion
	}
}
