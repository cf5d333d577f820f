/*
 * Fills an enemy skill panel in one of two ways, depending on whether the player has seen the
 * skill. A seen skill shows its usable positions and its localized name. Its description joins the
 * token descriptions with the hardcoded description string. A melee or ranged icon and type label
 * are also shown, together with the distance marker. An unseen skill hides the positions and
 * distance and shows placeholder title and description strings.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Skill;
using Assets.Code.Locale;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class TokenViewEnemySkillBhv : MonoBehaviour
    {
        
        [SerializeField] private GameObject m_skillDistanceObj;

        [SerializeField] private GameObject m_skillPositionsGO;

        [SerializeField] private TextMeshProUGUI m_skillName;
        [SerializeField] private TextMeshProUGUI m_skillDesc;
        [SerializeField] private TextMeshProUGUI m_skillType;

        [SerializeField] private Image m_typeIcon;
        [SerializeField] private Sprite m_meleeSprite;
        [SerializeField] private Sprite m_rangedSprite;



        /// <summary>
        /// The skill's Id builds the localization keys "skill_name_" + id and "skill_desc_" + id.
        /// </summary>
        public void Populate(ActorDataSkill skill, bool hasSeenSkill)
        {
            string skillId = skill.Id;

            if (hasSeenSkill)
            {
                // Activate skill positions
                m_skillPositionsGO.SetActive(true);
                SkillPositionUiBhv skillPositionPopulator = m_skillPositionsGO.GetComponent<SkillPositionUiBhv>();
                // Init runs before the position groups are filled.
                skillPositionPopulator.Init();
                skillPositionPopulator.PopulateSkillPositionGroups(skill);

                m_skillName.text = Singleton<Localization>.Instance.GetString("skill_name_" + skillId);

                string fullDescLoc = string.Empty;

                // Don't use locale string for the desc, (unless we're overriding the combined desc).
                // Compile desc from Skill Tokens and hardcoded descriptions.
                List<string> tokenDescriptions = SkillDescription.GetTokensAndDotsByTargetType( skill );
                // Parts are joined with "\n", and a newline is added only when text already
                // exists. For example, token descriptions ["A", "B"] plus a hardcoded "C" give
                // "A\nB\nC". With no token descriptions and no hardcoded text, the result is an
                // empty string.
                foreach ( string tokenDescription in tokenDescriptions )
                {
                    if ( !string.IsNullOrEmpty( fullDescLoc ) )
                    {
                        fullDescLoc += "\n";
                    }

                    fullDescLoc += tokenDescription;
                }

                // Get hardcoded desc
                string hardcodedDesc = Singleton<Localization>.Instance.TryGetString( "skill_desc_" + skillId );
                // TryGetString is used here, unlike the name lookup, and only a non-empty result
                // is added.
                if ( !string.IsNullOrEmpty(hardcodedDesc) )
                {
                    if ( !string.IsNullOrEmpty( fullDescLoc ) )
                    {
                        fullDescLoc += "\n";
                    }

                    fullDescLoc += hardcodedDesc;
                }

                m_skillDesc.text = fullDescLoc;

                // Melee is checked first, so a skill tagged both melee and ranged shows as melee.
                // When a skill has neither tag, only the distance marker is changed, and the icon
                // and type text are left as they were.
                if ( skill.m_Tags.Contains( "melee" ) )
                {
                    m_typeIcon.sprite = m_meleeSprite;
                    string skillType = Singleton<Localization>.Instance.GetString("skill_tag_melee");
                    m_skillType.text = skillType;

                    // Show distance.
                    m_skillDistanceObj.SetActive(true);
                }
                else if ( skill.m_Tags.Contains( "ranged" ) )
                {
                    m_typeIcon.sprite = m_rangedSprite;
                    string skillType = Singleton<Localization>.Instance.GetString("skill_tag_ranged");
                    m_skillType.text = skillType;

                    // Show distance.
                    m_skillDistanceObj.SetActive(true);
                }
                else
                {
                    // Hide distance.
                    m_skillDistanceObj.SetActive(false);
                }
            }
            // Don't populate
            else
            {
                // In the unseen case, the type icon and type text are not changed.
                m_skillPositionsGO.SetActive(false);

                // Hide distance.
                m_skillDistanceObj.SetActive(false);

                m_skillName.text = Singleton<Localization>.Instance.GetString( "combat_alt_view_hidden_skill_title" );

                m_skillDesc.text = Singleton<Localization>.Instance.GetString( "combat_alt_view_hidden_skill_desc" );
            }
        }
    }
}
