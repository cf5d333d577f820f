/*
 * Animates a line on the minimap that sweeps upward from the row at a given world position,
 * revealing icons and links in the rows ahead as it passes them. The constructor picks the target
 * rows and lets the reveal filter decide per item. Chosen icons are marked revealed at once but
 * only animate later, and icons and links are queued in row order. Update moves, scales and fades
 * the line, plays queued reveals the line has passed, and starts a fade-out past the last row.
 * Callers poll HasFinished and then call Clear.
 */
using System.Collections.Generic;
using Assets.Code.Map.Generation;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Minimap
{
    public class MinimapPulse
    {
        private GameObject m_minimapPulse;
        private MinimapMgrBhv m_minimapRef;
        private List<MinimapIcon> m_iconsToReveal = new List<MinimapIcon>();
        private List<MinimapLink> m_routesToReveal = new List<MinimapLink>();
        private MinimapPulseAnimData m_animData;
        /// <summary>
        /// Y of the last row scanned in the constructor; the fade-out starts once the pulse reaches
        /// it.
        /// </summary>
        private float m_endYPos;
        private Vector2 m_pulsePos;
        /// <summary>
        /// Animated values driven by Update. X moves from the start column to 0, y speed ramps from
        /// 0 to the maximum, scale grows from 0.01 to 1 and alpha rises from 0 to 1, each over its
        /// own time from the animation data.
        /// </summary>
        private LerpedValue<float> m_xPos;
        private LerpedValue<float> m_ySpeed;
        private LerpedValue<Vector3> m_scale;
        private LerpedValue<float> m_pulseAlpha;
        private int m_numberOfRows;
        private IMinimapRevealFilter m_revealFilter;

        public MinimapPulse( Vector3 startPos,
                             MinimapPulseAnimData animData,
                             int numberOfRows,
                             GameObject pulseLinePrefab,
                             GameObject parentContainer,
                             IMinimapRevealFilter revealFilter )
        {
            m_minimapRef = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr();
            m_animData = animData;
            m_revealFilter = revealFilter;
            m_numberOfRows = numberOfRows;
            // The start position is mapped to its biome and row through the map's progress info,
            // and the pulse starts at that point on the minimap.
            ProgressInfo curScaffoldInfo = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgressAtPosition( startPos );
            m_pulsePos = m_minimapRef.ToMinimapPosition( curScaffoldInfo );
            m_xPos = new LerpedValue<float>( m_pulsePos.x, 0.0f, animData.GetCenterXTime() );
            m_ySpeed = new LerpedValue<float>( 0.0f, animData.GetYMaxSpeed(), animData.GetYToMaxSpeedTime() );
            m_scale = new LerpedValue<Vector3>( Vector3.one * 0.01f, Vector3.one, animData.GetPulseScaleTime() );
            m_pulseAlpha = new LerpedValue<float>( 0.0f, 1.0f, animData.GetPulseAlphaTime() );
            int biomeIndex = curScaffoldInfo.GetBiomeIndex();
            int numBiomeRows = curScaffoldInfo.GetRowCount();
            int startIndexRow = curScaffoldInfo.GetRowIndex();
            // For row 2 with numberOfRows 3 in a 10-row biome, the end is min(10, 6) = 6, so icons
            // are queued from rows 3 to 6 and links from rows 2 to 6.
            int endIndexRow = MathUtils.Min( numBiomeRows, startIndexRow + numberOfRows + 1 ); // Pulses look for the next row as well
            for (int i = ( startIndexRow + 1 ); i <= endIndexRow; ++i)
            {
                MinimapRow curRow = m_minimapRef.GetMinimapRow( biomeIndex, i );
                m_endYPos = curRow.GetYPosition();
                IReadOnlyList<MinimapIcon> icons = curRow.GetMinimapIcons();
                foreach (MinimapIcon icon in icons)
                {
                    if (m_revealFilter.ShouldReveal( icon ))
                    {
                        m_iconsToReveal.Add( icon );
                        // The icon counts as revealed from now on, but its reveal animation waits
                        // until the pulse passes it in Update.
                        icon.Reveal( MinimapIcon.RevealMode.WAIT_FOR_ANIMATION_CALL );
                    }
                }
            }
            // Links start at the start row itself, because a row's links lead from its icons to
            // the next row's.
            for (int i = startIndexRow; i <= endIndexRow; ++i)
            {
                MinimapRow curRow = m_minimapRef.GetMinimapRow( biomeIndex, i );
                m_endYPos = curRow.GetYPosition();
                List<MinimapLink> links = curRow.GetLinks();
                foreach (MinimapLink link in links)
                {
                    if (m_revealFilter.ShouldReveal( link ))
                    {
                        m_routesToReveal.Add( link );
                    }
                }
            }
            m_minimapPulse = Object.Instantiate( pulseLinePrefab );
            m_minimapPulse.transform.SetParent( parentContainer.transform, false );
            m_minimapPulse.transform.localPosition = m_pulsePos;
            m_minimapPulse.SetAlpha( m_pulseAlpha.GetValue() );
            m_minimapPulse.transform.localScale = m_scale.GetValue();
        }

        /// <summary>
        /// Advances every animated value by elapsedTime. Y moves by the current speed times
        /// elapsedTime, so the pulse accelerates while the speed ramps up.
        /// </summary>
        public void Update( float elapsedTime )
        {
            m_xPos.Update( elapsedTime );
            m_ySpeed.Update( elapsedTime );
            m_pulseAlpha.Update( elapsedTime );
            m_scale.Update( elapsedTime );
            m_pulsePos.x = m_xPos.GetValue();
            m_pulsePos.y += m_ySpeed.GetValue() * elapsedTime;
            m_minimapPulse.transform.localPosition = m_pulsePos.ToXY0();
            m_minimapPulse.SetAlpha( m_pulseAlpha.GetValue() );
            m_minimapPulse.transform.localScale = m_scale.GetValue();

            if (!m_iconsToReveal.IsEmpty())
            {
                // Only the head of each queue is tested, so an item is revealed no earlier than
                // everything queued before it. Queue order is row order and then each row's own
                // order, not strict y order.
                while (!m_iconsToReveal.IsEmpty() && m_iconsToReveal.First().GetPosition().y < m_pulsePos.y)
                {
                    m_iconsToReveal.First().PlayRevealAnimation();
                    m_iconsToReveal.RemoveAt( 0 );
                }
            }
            if (!m_routesToReveal.IsEmpty())
            {
                while (!m_routesToReveal.IsEmpty() && m_routesToReveal.First().GetPosition().y < m_pulsePos.y)
                {
                    m_routesToReveal.First().Reveal( true );
                    m_routesToReveal.RemoveAt( 0 );
                }
            }
            // Fading starts only after the fade-in has completed. Checking GetEnd keeps the hide
            // from restarting on later frames once alpha is retargeted toward 0.
            if (m_pulsePos.y >= m_endYPos && m_pulseAlpha.GetEnd() == 1.0f && m_pulseAlpha.GetValue() == 1.0f)
            {
                m_pulseAlpha.ResetTo( 0.0f, 0.33f ); // Hide
            }
        }

        /// <summary>
        /// Links still queued do not keep the pulse alive; only queued icons and the alpha do. The
        /// small threshold lets a float fade count as done.
        /// </summary>
        public bool HasFinished()
        {
            return m_iconsToReveal.IsEmpty() && m_minimapPulse.GetAlpha() <= 1e-06f;
        }

        /// <summary>
        /// Y plus the distance covered in one unit of elapsed time at full speed; for example, y
        /// 100 with a maximum speed of 200 gives 300.
        /// </summary>
        public float GetPulsePos()
        {
            return m_pulsePos.y + m_ySpeed.GetEnd();
        }

        public int GetNumberOfRows()
        {
            return m_numberOfRows;
        }

        /// <summary>
        /// Update and HasFinished read the pulse object, so neither may run after this.
        /// </summary>
        public void Clear()
        {
            Object.Destroy( m_minimapPulse );
            m_minimapPulse = null;
        }
    }
}
