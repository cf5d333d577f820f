/*
 * Draws one route between two minimap icons as four UI objects created through MinimapMgrBhv: a
 * chosen line, an unchosen line, a route-type icon and an unknown-route icon, all centred between
 * the icons. Two lerped alphas drive them. The chosen alpha cross-fades the two lines, and the
 * revealed alpha cross-fades the two icons and moves pointer hits and tooltips to whichever icon
 * is more visible. SetAsChosen, SetAsUnchosen and Reveal only set new targets; Update must be
 * called each frame with the elapsed time to advance and apply the fades. RefreshPosition must be
 * called again whenever either icon moves.
 */
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Map.Minimap
{
    public class MinimapLink
    {
        public const float THREAT_MEDIUM_THRESHOLD = 0.487f;
        public const float THREAT_HIGH_THRESHOLD = 0.988f;

        public const string PATH_DIFFICULTY_TAG_DIFFICULT = "difficult";
        public const string PATH_DIFFICULTY_TAG_MEDIUM = "medium";
        public const string PATH_DIFFICULTY_TAG_EASY = "easy";

        private MinimapState               m_state;
        private MinimapMgrBhv              m_minimapRef;
        private LerpedValue<float>               m_chosenAlpha;
        private GameObject                 m_linkImg;
        private GameObject                 m_unchosenLinkImg;
        private GameObject                 m_routeTypeIconObj;

        private readonly Image                    m_routeTypeIconObjChildImage;
        private readonly Image                    m_routeTypeIconObjChildImage2;
        private readonly LocalizedTextTooltipBhv m_routeTypeIconObjChildText;
        
        private MinimapIcon                m_from;
        private MinimapIcon                m_to;
        private Vector2                    m_fromPos;
        private Vector2                    m_toPos;
        private NodeType                   m_toNodeType;
        private int                        m_combatQty;
        private RouteDefinition            m_routeDef;
        private bool                       m_revealed;
        private LerpedValue<float>         m_revealedAlpha;
        private GameObject                 m_unknownObj;
        private Image                      m_routeTypeIconObjImage;
        private LocalizedTextTooltipBhv     m_routeTypeIconObjText;
        private Image                      m_unknownObjImage;
        private LocalizedTextTooltipBhv     m_unknownObjText;
        private readonly Image                    m_unknownObjChildImage;
        private readonly Image                    m_unknownObjChildImage2;
        private readonly LocalizedTextTooltipBhv m_unknownObjChildText;

        private GameObjectColorManager  m_linkImgRndrs;
        private GameObjectColorManager  m_unchosenLinkImgRndrs;
        private GameObjectColorManager  m_routeTypeIconObjRndrs;
        private GameObjectColorManager  m_unknownObjRndrs;
        
        /// <summary>
        /// Links both icons to each other, creates the four visuals, caches the route icons' child
        /// Images and tooltips, colours the lines and places everything. Both alphas start at zero,
        /// so the first Update shows the unchosen line and the unknown-route icon.
        /// </summary>
        public MinimapLink(MinimapIcon from, MinimapIcon to, MinimapMgrBhv minimapRef, RouteDefinition routeDef)
        {
            m_minimapRef          = minimapRef;
            m_routeDef            = routeDef;
            m_revealedAlpha = new LerpedValue<float>(0f, 0f, m_minimapRef.GetColorChangeTime());
            m_from            = from;
            m_to              = to;
            m_toNodeType      = to.GetNodeType();
            if (m_linkImg != null)
            {
                Object.Destroy(m_linkImg);
            }

            if (m_unchosenLinkImg != null)
            {
                Object.Destroy(m_unchosenLinkImg);
            }

            if (m_routeTypeIconObj != null)
            {
                Object.Destroy(m_routeTypeIconObj);
            }

            if (m_unknownObj != null)
            {
                Object.Destroy(m_unknownObj);
            }

            m_linkImg           = m_minimapRef.CreateLink();
            m_unchosenLinkImg   = m_minimapRef.CreateUnchosenLink();
            m_routeTypeIconObj  = m_minimapRef.CreateRouteTypeIcon(m_routeDef.m_RouteType);
            m_unknownObj        = m_minimapRef.CreateUnknownRouteTypeIcon();
            // Registers the link on both endpoints: the source gets the destination as its
            // next-row link, and the destination gets the source as its previous-row link.
            from.SetNextRowLink(to);
            to.SetPrevRowLink(from);

            // Children 0 and 1 of each route icon prefab must carry an Image, and child 1 also the
            // tooltip; these are the parts Update switches for pointer hits.
            if (m_routeTypeIconObj != null)
            {
                m_routeTypeIconObjChildImage = m_routeTypeIconObj.transform.GetChild(0).gameObject.GetComponent<Image>();
                m_routeTypeIconObjChildImage2 = m_routeTypeIconObj.transform.GetChild(1).gameObject.GetComponent<Image>();
                m_routeTypeIconObjChildText = m_routeTypeIconObj.transform.GetChild(1).GetComponent<LocalizedTextTooltipBhv>();
            }
            
            if (m_unknownObj != null)
            {
                m_unknownObjChildImage = m_unknownObj.transform.GetChild(0).gameObject.GetComponent<Image>();
                m_unknownObjChildImage2 = m_unknownObj.transform.GetChild(1).GetComponent<Image>();
                m_unknownObjChildText = m_unknownObj.transform.GetChild(1).GetComponent<LocalizedTextTooltipBhv>();
            }
            
            m_chosenAlpha = new LerpedValue<float>(0f, 0f, m_minimapRef.GetColorChangeTime());
            // The unchosen line gets the low-threat colour and the chosen line gets the
            // chosen-link colour; which one shows is decided by alpha alone.
            var color = m_minimapRef.GetLowThreatColor();
            m_unchosenLinkImg.SetColor(color);
            m_linkImg.SetColor(m_minimapRef.GetChosenLinkColor());
            RefreshPosition();
            
            // With the MINIMAP_REVEAL_ALL editor pref set, the link is revealed at once without
            // the reveal effect.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MINIMAP_REVEAL_ALL))
            {
                Reveal(false);
            }
        }

        public RouteDefinition RouteDef
        {
            get { return m_routeDef; }
        }

        public MinimapIcon FromIcon
        {
            get { return m_from; }
        }

        public MinimapIcon ApproachingIcon
        {
            get { return m_to; }
        }

        public bool Revealed
        {
            get { return m_revealed; }
        }

        /// <summary>
        /// Caches both endpoint positions, which GetPositionAt reuses. It then centres all four
        /// visuals on the midpoint and rotates and stretches only the two line images.
        /// </summary>
        public void RefreshPosition()
        {
            m_fromPos = m_from.GetPosition();
            m_toPos   = m_to.GetPosition();
            var distance = m_toPos.Distance(m_fromPos);
            m_linkImg.transform.localPosition = (m_toPos + m_fromPos) * 0.5f;
            m_unchosenLinkImg.transform.localPosition = (m_toPos + m_fromPos) * 0.5f;
            m_routeTypeIconObj.transform.localPosition = (m_toPos + m_fromPos) * 0.5f;
            m_unknownObj.transform.localPosition = (m_toPos + m_fromPos) * 0.5f;
            // The 90-degree offset is added to the angle of the to-from vector because the line
            // image stretches along its own y axis.
            m_linkImg.transform.eulerAngles = new Vector3(0f, 0f, 90f + Vector2Utils.GetAngle(m_fromPos - m_toPos));
            // Stretches the line to 75% of the gap. For a 200-unit distance and a 100-unit-tall
            // rect, the y scale is 200 / 100 * 0.75 = 1.5, which draws 150 units and stops 25
            // units short of each end.
            m_linkImg.transform.localScale =
                new Vector3(1.0f, ((distance / m_linkImg.GetComponent<Image>().rectTransform.rect.height)) * 0.75f, 1.0f);
            
            m_unchosenLinkImg.transform.eulerAngles = new Vector3(0f, 0f, 90f + Vector2Utils.GetAngle(m_fromPos - m_toPos));
            m_unchosenLinkImg.transform.localScale =
                new Vector3(1.0f, ((distance / m_unchosenLinkImg.GetComponent<Image>().rectTransform.rect.height)) * 0.75f, 1.0f);
        }

        /// <summary>
        /// Interpolates linearly between the cached endpoints: ratio 0 gives the source, 1 the
        /// destination and 0.5 the midpoint. The positions are those from the last RefreshPosition
        /// call, not the icons' live positions.
        /// </summary>
        public Vector2 GetPositionAt(float ratio)
        {
            return m_fromPos + (m_toPos - m_fromPos) * ratio;
        }

        public void Update(float elapsedTime)
        {
            m_revealedAlpha.Update(elapsedTime);
            m_chosenAlpha.Update(elapsedTime);
            var      alpha        = m_chosenAlpha.GetValue();
            var      revealedStat = m_revealedAlpha.GetValue();
            // Colour managers are fetched on the first Update and reused afterwards.
            if (m_linkImgRndrs == null)
            {
                m_linkImgRndrs = m_linkImg.GetColorManager();
            }
            
            if (m_unchosenLinkImgRndrs == null)
            {
                m_unchosenLinkImgRndrs = m_unchosenLinkImg.GetColorManager();
            }
            
            m_linkImgRndrs.SetAlpha( alpha);
            m_unchosenLinkImgRndrs.SetAlpha(1f - alpha);
            // Pointer hits and tooltips go to the route-type icon once the reveal fade passes 0.5,
            // and to the unknown icon before that. At 0.6, the route icon shows at 0.6 and is
            // interactive, while the unknown icon shows at 0.4 and is not.
            var alphaActive = revealedStat > 0.5f;
            if (m_routeTypeIconObj != null)
            {
                if (m_routeTypeIconObjRndrs == null)
                {
                    m_routeTypeIconObjRndrs = m_routeTypeIconObj.GetColorManager();
                }
                
                m_routeTypeIconObjRndrs.SetAlpha(revealedStat);
                m_routeTypeIconObjChildImage.raycastTarget = alphaActive;
                m_routeTypeIconObjChildImage2.raycastTarget = alphaActive;
                m_routeTypeIconObjChildText.enabled = alphaActive;
            }

            if (m_unknownObj != null)
            {
                if (m_unknownObjRndrs == null)
                {
                    m_unknownObjRndrs = m_unknownObj.GetColorManager();
                }
                m_unknownObjRndrs.SetAlpha(1.0f - revealedStat);
                m_unknownObjChildImage.raycastTarget = !alphaActive;
                m_unknownObjChildImage2.raycastTarget = !alphaActive;
                m_unknownObjChildText.enabled =  !alphaActive;
            }
        }

        /// <summary>
        /// SetAsChosen fires the path-taken event before the destination is revealed, so the event
        /// reports whether that icon was already revealed beforehand.
        /// </summary>
        public void SetAsChosenAndReveal()
        {
            SetAsChosen(true);
            RevealToIcon(MinimapIcon.RevealMode.IMMEDIATE_WITH_ANIM);
        }

        public bool IsRevealed()
        {
            return m_revealed;
        }

        public MinimapState GetChosenState()
        {
            return m_state;
        }

        public bool IsChosen()
        {
            return m_state == MinimapState.CHOSEN;
        }

        /// <summary>
        /// Acts only on a change of state, so repeated calls neither restart the fade nor fire the
        /// event twice. Choosing also reveals the link itself, without animation.
        /// </summary>
        public void SetAsChosen(bool triggerEvent)
        {
            if (m_state != MinimapState.CHOSEN)
            {
                m_state = MinimapState.CHOSEN;
                // Passes the current alpha as the start instead of 0, so a link that is switched
                // midway through a fade continues from where it was.
                m_chosenAlpha.Reset(m_chosenAlpha.GetValue(), 1f);
                Reveal(false);
                if (triggerEvent)
                {
                    EventNodePathTaken.Trigger(m_toNodeType, m_to.IsRevealed());
                }
            }
        }

        public void SetAsUnchosen()
        {
            if (m_state != MinimapState.UNCHOSEN)
            {
                m_state = MinimapState.UNCHOSEN;
                m_chosenAlpha.Reset(m_chosenAlpha.GetValue(), 0f);
            }
        }

        public void RevealToIcon(MinimapIcon.RevealMode mode)
        {
            m_to.Reveal(mode);
        }

        /// <summary>
        /// Destroys all four visuals and drops the references; GetPosition then returns
        /// Vector2.zero.
        /// </summary>
        public void Clear()
        {
            Object.Destroy(m_linkImg);
            Object.Destroy(m_unchosenLinkImg);
            Object.Destroy(m_routeTypeIconObj);
            Object.Destroy(m_unknownObj);
            m_linkImg          = null;
            m_unchosenLinkImg  = null;
            m_routeTypeIconObj = null;
            m_unknownObj       = null;
        }
        
        public Vector2 GetPosition()
        {
            if (m_routeTypeIconObj != null)
            {
                return m_routeTypeIconObj.transform.localPosition;
            }

            return Vector2.zero;
        }

        /// <summary>
        /// A link is revealed at most once; later calls do nothing, even when they ask for
        /// animation.
        /// </summary>
        public void Reveal(bool revealWithAnimation)
        {
            if (!m_revealed)
            {
                m_revealed       = true;
                if (revealWithAnimation)
                {
                    // The animated path fades toward 1 over the colour-change time and spawns the
                    // reveal effect through the map manager singleton. The plain path sets both
                    // start and target to 1, so the icon appears fully on the next Update.
                    m_revealedAlpha.ResetTo(1f, m_minimapRef.GetColorChangeTime());
                    SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr().CreateRevealFx(this);
                }
                else
                {
                    m_revealedAlpha.Reset(1f, 1f, m_minimapRef.GetColorChangeTime());
                }
            }
        }
    }
}
