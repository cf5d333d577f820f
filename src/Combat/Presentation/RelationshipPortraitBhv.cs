/*
 * Drives a portrait timeline for an act-out between two actors. Start rewinds the PlayableDirector
 * to time zero, evaluates it and hides the canvas group. SetActOutData then writes the act-out's
 * source id and both actor guids into the data context, mutes timeline tracks by the act-out's
 * display type, rewinds and evaluates again, triggers marker tracks and marks the portrait as
 * playing. GatherProperties registers the director and canvas group so the editor's timeline
 * preview can restore them.
 */
using Assets.Code.ActOut;
using Assets.Code.Data;
using Assets.Code.Source;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(DataContextBhv))]
    [RequireComponent(typeof(PlayableDirector))]
    [RequireComponent(typeof(CanvasGroup))]
    public class RelationshipPortraitBhv : MonoBehaviour, IPropertyPreview
    {
        private const string DATA_CONTEXT_ACT_OUT_ID = "act_out_id";
        private const string DATA_CONTEXT_RELATIONSHIP_ID = "relationship_id";
        private const string DATA_CONTEXT_PERFORMER = "actor_performer";
        private const string DATA_CONTEXT_TARGET = "actor_target";
        
        private CanvasGroup m_CanvasGroup;
        private TimelineSuffixMuter m_TimelineSuffixMuter = new TimelineSuffixMuter();

        private DataContextBhv m_DataContext;
        private PlayableDirector m_PlayableDirector;
        
        public CanvasGroup MyCanvasGroup
        {
            get
            {
                if(m_CanvasGroup == null)
                {
                    m_CanvasGroup = GetComponent<CanvasGroup>();
                }
                return m_CanvasGroup;
            }
        }

        public DataContextBhv MyDataContext
        {
            get
            {
                if ( m_DataContext == null )
                {
                    m_DataContext = GetComponent<DataContextBhv>();
                }
                return m_DataContext;
            }
        }

        public PlayableDirector MyPlayableDirector
        {
            get
            {
                if ( m_PlayableDirector == null )
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                }
                return m_PlayableDirector;
            }
        }

        /// <summary>
        /// Set true by SetActOutData; no code shown sets it back to false.
        /// </summary>
        public bool IsPlaying { get; private set; }

        private void Start()
        {
            // Rewinding and evaluating puts the timeline's first-frame state in place while the
            // alpha is zero.
            MyPlayableDirector.time = 0;
            MyPlayableDirector.Evaluate();

            MyCanvasGroup.alpha = 0;
        }

        public void SetActOutData( SourceDefinition<ActOutDefinition> actOut, uint performerGuid, uint targetGuid )
        {
            MyDataContext.SetStringValue(DATA_CONTEXT_RELATIONSHIP_ID, actOut.SourceId);
            // Guids are cast from uint to int for storage, so values above int.MaxValue are stored
            // as negative numbers.
            MyDataContext.SetIntValue( DATA_CONTEXT_PERFORMER, (int) performerGuid );
            MyDataContext.SetIntValue( DATA_CONTEXT_TARGET, (int) targetGuid );

            var relationship = actOut.Definition;
            SetTimelineSuffix(relationship.m_DisplayType);

            MyPlayableDirector.time = 0;
            MyPlayableDirector.Evaluate();

            // Runs after the rewind and evaluate, so marker triggering sees the director at time
            // zero.
            PlayableDirectorUtil.TriggerMarkerTracksInRange(MyPlayableDirector, double.NegativeInfinity);

            IsPlaying = true;
        }

        public void SetTimelineSuffix( string suffix )
        {
            // The playable asset is cast to TimelineAsset; an asset that is not a timeline reaches
            // the muter as null.
            m_TimelineSuffixMuter.MuteTimelineBySuffix(MyPlayableDirector.playableAsset as TimelineAsset, suffix);
            // if the Evaluate is done before the playable graph is built, it will be done to the
            // wrong timeline
            if(m_PlayableDirector.playableGraph.IsValid())
            {
                // Stopping drops the graph built under the old mute settings, so the following
                // Evaluate applies the new ones.
                m_PlayableDirector.Stop();
                m_PlayableDirector.Evaluate();
            }
        }

        public void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            driver.AddFromComponent(this.gameObject, MyPlayableDirector);
            driver.AddFromComponent(this.gameObject, MyCanvasGroup);
        }

        public void OnPortraitShardsAudioSignal()
        {
            
        }
    }
}
