/*
 * Fills the doom reset modal each time it opens. The title material, mask and shine are chosen by
 * whether the current language relies on font fallbacks. The description begins with the
 * accumulated max-health buff, followed by the boss's visible actorless and hero reset effects,
 * and the boss blessing sprite is set as the icon. When the close finishes, the doom widget is
 * refreshed and then EventDoomResetScreenClosed is triggered.
 */
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI.Widgets {
    public class DoomResetScreenWidgetBhv : UiScreenWidgetBhv {

        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [SerializeField]
        private ResourceDatabaseBoss m_bossDatabase;

        #region language / font
        [Header("Language / Font")]
        [SerializeField]
        private TextMeshProUGUI m_titleText;

        [SerializeField]
        private Material m_defaultTitleTextMaterial;

        [SerializeField]
        private Material m_cjkTitleTextMaterial;

        [SerializeField]
        private UnityEngine.UI.Mask m_titleMask;

        [SerializeField]
        private UnityEngine.GameObject m_titleShineObj;
        #endregion //language / font

        public override void OnScreenOpenStart() {
            base.OnScreenOpenStart();

            // change title font for languages relying on font fallbacks
            if(Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant) {
                m_titleText.fontMaterial = m_cjkTitleTextMaterial;
                m_titleMask.enabled = false;
                m_titleShineObj.SetActive(false);
            } else {
                m_titleText.fontMaterial = m_defaultTitleTextMaterial;
                m_titleMask.enabled = true;
                m_titleShineObj.SetActive(true);
            }

            // The run must have a boss when this screen opens, since its id is read directly here
            // and again below.
            var bossResource = m_bossDatabase.GetResource(
                SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_Id
                );

            StringBuilder templateBuilder = new StringBuilder();
            
            // The buff's max-health multiplier as a whole percentage, e.g. 0.15 gives 15.
            int healthIncrease = MathUtils.RoundToInt(SingletonMonoBehaviour<Library<string, BuffDefinition>>.Instance.GetLibraryElement("boss_doom_reset_buff").ActorDataStats.StatContainer.GetStatMultiplyValue(ActorStatType.HEALTH_MAX) * 100);

            int resetCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.DoomResetCount;
            // Total shown across all resets, e.g. 15 with 2 resets gives 30.
            int maxHealthInc = healthIncrease * resetCount;

            string doomMaxChangeDesc = string.Format(Singleton<Localization>.Instance.GetString("doom_reset_max_hp_buff_desc"), maxHealthInc);
            templateBuilder.Append(doomMaxChangeDesc);

            //append the visible actorlesseffects
            foreach (EffectDefinition effectDef in SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.DoomResetActorlessEffects)
            {
                if (effectDef.m_IsVisible) {
                    // A line break goes between entries only, never before the first one.
                    if (templateBuilder.Length > 0) {
                        templateBuilder.AppendLine();
                    }
                    string effectDesc = EffectDescription.GetDescription(effectDef, false);
                    templateBuilder.Append(effectDesc);
                }
            }

            //append the visible heroeffects
            foreach (EffectDefinition effectDef in SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.DoomResetHeroEffects)
            {
                if (effectDef.m_IsVisible) {
                    if (templateBuilder.Length > 0) {
                        templateBuilder.AppendLine();
                    }
                    string effectDesc = EffectDescription.GetDescription(effectDef, false);
                    templateBuilder.Append(effectDesc);
                }
            }

            m_dataContextBhv.SetStringValue("boss_desc", templateBuilder.ToString());
            m_dataContextBhv.SetSpriteValue("boss_icon", bossResource.m_BlessingSprite);
        }

        public override void OnScreenCloseCompleted() {
            base.OnScreenCloseCompleted();

            // The doom widget is refreshed before the close event is raised.
            SingletonMonoBehaviour<GameUIBhv>.Instance.UpdateDoomWidget(true);

            Doom.Events.EventDoomResetScreenClosed.Trigger();
        }
    }
}
