/*
 * Dims or emphasises each resistance row on an enemy panel against a chosen target.
 * HighlightResistances first scans the active rows for a death-type resist. If it finds one and
 * the target has the DEATHS_DOOR status, only death resists are emphasised. Otherwise a row is
 * emphasised when the target list is empty or contains that row's definition. Emphasised rows get
 * their configured colours, a white sprite and 1.15 scale, while dimmed rows get the dark colour,
 * a grey sprite and unit scale. ClearHighlights puts every row back in the emphasised colours at
 * unit scale.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    public class CombatResistanceHighlighterBhv : UiScreenWidgetBhv
    {
        /// <summary>
        /// One resistance row set up in the inspector. It holds the data context whose colour keys
        /// are driven, the library key used to look up the row's definition, and the name colour
        /// used when the row is emphasised.
        /// </summary>
        [Serializable]
        public struct EnemyCombatResistanceUI
        {
            public Assets.Code.Data.DataContextBhv m_dataContextBhv;
            public string m_resistType;
            public Color m_nameLabelColor;
        }
        /// <summary>
        /// The value colour is used on emphasised rows and after ClearHighlights. On dimmed rows
        /// the dark colour replaces both the name and the value colours.
        /// </summary>
        [SerializeField] private Color m_valueLabelColor;
        [SerializeField] private Color m_darkValueLabelColor;


        [SerializeField] private List<EnemyCombatResistanceUI> m_enemyResistances;

        public void HighlightResistances(ActorInstance targetActor, IReadOnlyList<Resist.ResistDefinition> targetResists)
        {
           // Stays false unless some active row resolves to a death resist. It then takes the
           // target's DEATHS_DOOR state, which switches the second pass to death-only
           // highlighting.
           bool isDeathRite = false;
           foreach (EnemyCombatResistanceUI enemyResistance in m_enemyResistances)
           {
                bool isResistUiActive = enemyResistance.m_dataContextBhv.isActiveAndEnabled;
                // A null lookup result is counted as not death, because the null-conditional
                // combined with == true yields false instead of throwing.
                bool isResistDeath =
                    Utils.SingletonMonoBehaviour<Library.Library<string, Resist.ResistDefinition>>.Instance.
                        GetLibraryElement(enemyResistance.m_resistType)?.IsDeath == true;

                if (isResistUiActive && isResistDeath)
                {
                    isDeathRite = targetActor.GetIsStatusActive(ActorStatusType.DEATHS_DOOR);
                }
           }

           foreach (EnemyCombatResistanceUI enemyResistance in m_enemyResistances)
            {
                // Inactive rows are skipped entirely and keep whatever colours they last had.
                if (enemyResistance.m_dataContextBhv.isActiveAndEnabled)
                {
                    bool shouldHighlight = true;
                    Resist.ResistDefinition resistDef =
                        Utils.SingletonMonoBehaviour<Library.Library<string, Resist.ResistDefinition>>.Instance.
                            GetLibraryElement(enemyResistance.m_resistType);
                    if (resistDef != null)
                    {
                        if (isDeathRite)
                        {
                            shouldHighlight = resistDef.IsDeath;
                        }
                        else
                        {
                            // An empty target list means no filter, so every active row is
                            // emphasised. For example, with targets {fire}, the fire row is bright
                            // and the ice row is dimmed.
                            if (Utils.ListUtils.IsEmpty(targetResists))
                            {
                                shouldHighlight = true;
                            }
                            else
                            {
                                shouldHighlight = Utils.ListUtils.Contains(targetResists, resistDef);
                            }
                        }

                        if (shouldHighlight)
                        {
                            enemyResistance.m_dataContextBhv.SetColorValue("name_colour", enemyResistance.m_nameLabelColor);
                            enemyResistance.m_dataContextBhv.SetColorValue("value_colour", m_valueLabelColor);
                            enemyResistance.m_dataContextBhv.SetColorValue("sprite_colour", Color.white);
                            enemyResistance.m_dataContextBhv.transform.localScale = Vector3.one;

                            enemyResistance.m_dataContextBhv.transform.localScale = new Vector3(1.15f, 1.15f);
                        }
                        else
                        {
                            enemyResistance.m_dataContextBhv.SetColorValue("name_colour", m_darkValueLabelColor);
                            enemyResistance.m_dataContextBhv.SetColorValue("value_colour", m_darkValueLabelColor);
                            enemyResistance.m_dataContextBhv.SetColorValue("sprite_colour", Color.grey);
                            enemyResistance.m_dataContextBhv.transform.localScale = Vector3.one;
                        }
                    }
                    else
                    {
                        // A row whose key resolves to no definition is logged and keeps its
                        // previous colours.
                        Debug.LogError($"{nameof(CombatResistanceHighlighterBhv)}: Invalid resist type {enemyResistance.m_resistType}");
                    }
                }
            }
        }
        /// <summary>
        /// Applies to every row, active or not, and leaves each at unit scale, without the 1.15
        /// enlargement.
        /// </summary>
        public void ClearHighlights()
        {
            foreach (EnemyCombatResistanceUI enemyResistance in m_enemyResistances)
            {
                enemyResistance.m_dataContextBhv.SetColorValue("name_colour", enemyResistance.m_nameLabelColor);
                enemyResistance.m_dataContextBhv.SetColorValue("value_colour", m_valueLabelColor);
                enemyResistance.m_dataContextBhv.SetColorValue("sprite_colour", Color.white);
                enemyResistance.m_dataContextBhv.transform.localScale = Vector3.one;
            }
        }
    }
}
