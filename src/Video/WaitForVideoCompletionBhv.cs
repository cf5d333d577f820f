/*
 * During system start, holds up initialization while a cinematic plays: if the controller exists
 * and is playing and this runs on a thread-pool thread, it spins until IsPlaying turns false.
 */
using Assets.Code.Utils;
using System.Threading;
using UnityEngine;

namespace Assets.Code.Video
{
    [RequireComponent(typeof(VideoPlayerControllerBhv))]
    public class WaitForVideoCompletionBhv : SingletonMonoBehaviour<WaitForVideoCompletionBhv>
    {
        [LoadingSequencer.Src.SystemStart]
        protected override void Initialize()
        {
            base.Initialize();
            VideoPlayerControllerBhv videoPlayer = VideoPlayerControllerBhv.Instance;
            if(videoPlayer != null && videoPlayer.IsPlaying && Thread.CurrentThread.IsThreadPoolThread)
            {
                while (videoPlayer.IsPlaying) { };
            }
        }
    }
}
