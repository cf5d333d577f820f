/*
 * Runs a single button for buying a run-value transaction. It shows the cost, applies the
 * transaction on click, tints its icons on hover or selection, and raises a notification for armor
 * or wheel purchases. Init must run first, because it stores the transaction, builds the click
 * action and calls Refresh. The click action checks again that the purchase is affordable, applies
 * it through RunValues, refreshes the parent stats panel, plays the given sound, queues a
 * narration line and refreshes the button.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Effect;
using Assets.Code.Item;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Locale;
using Assets.Code.Cost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Data;

namespace Assets.Code.UI
{
	public class RunValueTransactionButtonBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField]
		private List<Image> m_iconImages;

		[SerializeField]
		private DataContextBhv m_DataContextBhv;

		[SerializeField]
		private Color m_idleColour;

		[SerializeField]
		private GameObject m_notificationIcon;

		private SourceDefinition<RunValueTransactionDefinition> m_sourceRunValueTransaction;

		private Button m_button;

		private Action m_buttonAction;

		private FMODUnity.EventReference m_buttonSfxEventRef;

		/// <summary>
		/// Checked in OnClick and again inside the action, so the action does nothing if it is
		/// invoked while the transaction can't be done.
		/// </summary>
		private bool CanDoTransaction => SingletonMonoBehaviour<RunBhv>.Instance.RunValues.CanDoTransaction(m_sourceRunValueTransaction);

		public void Init(SourceDefinition<RunValueTransactionDefinition> sourceRunValueTransaction, FMODUnity.EventReference buttonSfxEventRef)
		{
			gameObject.SetActive(value: true);
			m_sourceRunValueTransaction = sourceRunValueTransaction;
			m_buttonSfxEventRef = buttonSfxEventRef;
			Refresh();
			m_button = GetComponent<Button>();
			m_buttonAction = delegate
			{
				if (CanDoTransaction)
				{
					GetComponent<PlayableDirector>().Play();
					SingletonMonoBehaviour<RunBhv>.Instance.RunValues.DoTransaction(m_sourceRunValueTransaction);
					// A StageCoachConfigUiBhv must exist among the parents for the stats refresh.
					GetComponentInParent<StageCoachConfigUiBhv>().RefreshStats();
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_buttonSfxEventRef);
					HandleTransactionNarration();
					Refresh();
				}
			};
		}

		public void Refresh()
		{
			// The cost text is the transaction's base cost scaled by the run's current multiplier
			// for this definition.
			float transactionCostMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetTransactionCostMultiplier(m_sourceRunValueTransaction.Definition);
			m_DataContextBhv.SetStringValue("cost_label", CostDescription.GetStoreBuyDescription(m_sourceRunValueTransaction.Definition.TransactionCost, transactionCostMultiplier, showStrikethrough: false));
			bool showNotification = false;
			// The notification appears only for affordable armor or wheel purchases, and only when
			// no single additive effect of an item in the general slots restores the whole gap.
			if (SingletonMonoBehaviour<RunBhv>.Instance.RunValues.CanDoTransaction(m_sourceRunValueTransaction))
			{
				if (m_sourceRunValueTransaction.Definition.m_RunValueType == RunValueType.STAGE_COACH_ARMOR)
				{
					bool isArmorGapCovered = false;
					// Example: a maximum of 10.4 rounds to 10 and a current value of 7 leaves 3
					// missing; an effect granting +2 doesn't cover that, but +3 does. Bonuses from
					// separate effects are compared one at a time, never summed. With 0 or less
					// missing the loop is skipped, the flag stays false and the notification
					// shows.
					int missingArmor = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE)) - Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR));
					if (missingArmor > 0)
					{
						foreach (IReadOnlyItemInstance validItem in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL).GetValidItems())
						{
							ActorDataEffects actorDataSkillEffects = validItem.GetItemDefinition().GetActorDataSkillEffects();
							if (actorDataSkillEffects == null)
							{
								continue;
							}
							foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataSkillEffects.EffectGroups)
							{
								foreach (SourceDefinition<EffectDefinition> sourceEffect in effectGroup.SourceEffects)
								{
									if (sourceEffect.Definition.RunValues == null)
									{
										continue;
									}
									// Set-to effects are logged and ignored, so only additive
									// run-value changes can cover the gap.
									if (sourceEffect.Definition.m_RunValuesIsSetTo)
									{
										Debug.LogError("Effect: " + sourceEffect.Definition.m_Id + " Unsupported m_RunValuesIsSetTo");
										continue;
									}
									// A missing key leaves armorBonus at zero, which can never cover a
									// positive missing amount.
									sourceEffect.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_ARMOR, out var armorBonus);
									if (armorBonus >= (float)missingArmor)
									{
										isArmorGapCovered = true;
									}
								}
							}
						}
					}
					if (!isArmorGapCovered)
					{
						showNotification = true;
					}
				}
				// Same check as for armor, using the wheels maximum and the current wheels value.
				if (m_sourceRunValueTransaction.Definition.m_RunValueType == RunValueType.STAGE_COACH_WHEELS)
				{
					bool hasEnough = false;
					int missingWheels = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE)) - Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS));
					if (missingWheels > 0)
					{
						foreach (IReadOnlyItemInstance validItem in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL).GetValidItems())
						{
							ActorDataEffects actorDataSkillEffects = validItem.GetItemDefinition().GetActorDataSkillEffects();
							if (actorDataSkillEffects == null)
							{
								continue;
							}
							foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataSkillEffects.EffectGroups)
							{
								foreach (SourceDefinition<EffectDefinition> sourceEffect in effectGroup.SourceEffects)
								{
									if (sourceEffect.Definition.RunValues == null)
									{
										continue;
									}
									if (sourceEffect.Definition.m_RunValuesIsSetTo)
									{
										Debug.LogError("Effect: " + sourceEffect.Definition.m_Id + " Unsupported m_RunValuesIsSetTo");
										continue;
									}
									sourceEffect.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_WHEELS, out var wheelBonus);
									if (wheelBonus >= (float)missingWheels)
									{
										hasEnough = true;
									}
								}
							}
						}
					}
					if (!hasEnough)
					{
						showNotification = true;
					}
				}
			}
			// Other run value types, or transactions that can't be done, reach this point with the
			// flag still false and the icon hidden.
			m_notificationIcon.SetActive(showNotification);
		}

		public void OnClick()
		{
			if (CanDoTransaction)
			{
				m_buttonAction();
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			OnHoverStarted();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnHoverStopped();
		}

		/// <summary>
		/// Selection events mirror pointer enter and exit, so navigating with a controller gets the
		/// same hover feedback.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			OnHoverStarted();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			OnHoverStopped();
		}

		private void OnHoverStarted()
		{
			// Tinting and the mouseover sound happen only while the transaction can be done.
			// OnHoverStopped restores the idle colour unconditionally.
			if (SingletonMonoBehaviour<RunBhv>.Instance.RunValues.CanDoTransaction(m_sourceRunValueTransaction) && CanDoTransaction)
			{
				foreach (Image iconImage in m_iconImages)
				{
					iconImage.color = SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour;
				}
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
			}
		}

		private void OnHoverStopped()
		{
			foreach (Image iconImage in m_iconImages)
			{
				iconImage.color = m_idleColour;
			}
		}

		private void HandleTransactionNarration()
		{
			// The narration is queued under the inn wainwright repair type, tagged with the name
			// of this transaction's run value type.
			string name = m_sourceRunValueTransaction.Definition.m_RunValueType.GetName();
			IReadOnlyList<string> tagNames = new List<string> { name };
			SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.INN_WAINWRIGHT_REPAIR, tagNames);
		}
	}
}
