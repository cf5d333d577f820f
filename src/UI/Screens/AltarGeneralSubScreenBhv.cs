/*
 * Lists the altar's configured upgrade tracks as pooled AltarGeneralObjectBhv rows. Each push
 * returns the previous rows to the pool. It then spawns one row per track id that has a library
 * definition, passing in that definition and its resource, and selects the first row's button.
 * Popping the screen recycles the rows, unloads unlock-track assets and saves. Language fallback
 * changes are passed on to every row.
 */
using Assets.Code.Data;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Library;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.UI.Managers;
using Assets.Code.CommonLogic;
using Assets.Code.Unlock;
using Assets.Code.Inputs;
using Assets.Code.Utils.Serialization;
using Assets.Code.Locale.Events;

namespace Assets.Code.UI.Screens
{
    public class AltarGeneralSubScreenBhv : SubScreenElementBhv
    {
        /// <summary>
        /// The rows currently spawned, in configured order, skipping ids that have no definition.
        /// </summary>
        private List<AltarGeneralObjectBhv> m_trackObjs = new List<AltarGeneralObjectBhv>();

        [SerializeField]
        private GameObjectPoolBhv m_statObjectPool;

        [SerializeField]
        private StringValues m_upgradeTrackValues;

        /// <summary>
        /// Exposes the configured track ids in inspector order.
        /// </summary>
        public List<string> UpgradeTracks { get { return m_upgradeTrackValues.values; } }

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);

            // Recycles the previous rows before rebuilding, so pushing the screen again does not
            // duplicate them.
            foreach (var value in m_trackObjs)
            {
                value.OnRecycle();
                m_statObjectPool.Recycle(value.gameObject);
            }
            m_trackObjs.Clear();

            for (int i = 0; i < m_upgradeTrackValues.values.Count; i++)
            {
                string unlockTrackId = m_upgradeTrackValues.values[i];
                var unlockTrackDef = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(unlockTrackId);
                // Ids with no library definition get no row.
                if (unlockTrackDef != null)
                {
                    GameObject statObj = m_statObjectPool.Spawn(m_statObjectPool.transform);
                    // The resource is looked up by the definition's id.
                    var resourceUnlockTrack = Singleton<ResourceDatabaseUnlockTrack>.Instance.GetResource(unlockTrackDef.m_Id);

                    var altarGeneralObjectBhv = statObj.GetComponent<AltarGeneralObjectBhv>();

                    altarGeneralObjectBhv.Init(unlockTrackDef, null, resourceUnlockTrack);
                    
                    m_trackObjs.Add(altarGeneralObjectBhv);
                }
            }
            // The first row's button gets initial selection for keyboard and gamepad navigation.
            SetFirstSelectedObject(m_trackObjs[0].GetButtonObject());
        }

        public override void OnScreenPopped()
        {
            base.OnScreenPopped();

            foreach (var value in m_trackObjs)
            {
                // OnRecycle runs before the object goes back to the pool.
                value.OnRecycle();
                m_statObjectPool.Recycle(value.gameObject);
            }
            m_trackObjs.Clear();

            // Unlock-track assets are unloaded only after every row using them has been recycled.
            Singleton<ResourceDatabaseUnlockTrack>.Instance.UnloadLoadedAssets();
            SaveUtils.SaveCurrentGameMode();
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            foreach (var item in m_trackObjs)
            {
                // Lets each row refresh its text for the new language fallbacks.
                item.GetComponent<AltarGeneralObjectBhv>().HandleLanguageChange();
            }
        }
    }
}
