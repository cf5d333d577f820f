/*
 * Pushes node-focus state to the music manager and to the driving positional sounds under the
 * nearest TileNodeBhv ancestor. The work runs in a coroutine started on this object.
 */
using Assets.Code.Audio.Music;
using Assets.Code.Map.Generation;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Audio.Sfx {

    /// <summary>
    ///     Updates sound parameters when a node tile is in focus.
    /// </summary>
    public class NodeTileAudioParamsBhv : UnityEngine.MonoBehaviour {
        public void SetFocusParams(bool focused) {
            // The body runs through CoroutineUtil.WaitAFrame. If no TileNodeBhv ancestor or no
            // DrivingPositionalSoundMgr exists at that point, a warning is logged and neither the
            // sounds nor the music are updated.
            StartCoroutine(CoroutineUtil.WaitAFrame(() => {
                TileNodeBhv nodeTileBhv = GetComponentInParent<TileNodeBhv>();
                if (nodeTileBhv == null) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        "Couldn't find TileNodeBhv in any parent gameobject for positional audio params.", gameObject);
                    return;
                }

                if (!DrivingPositionalSoundMgr.HasInstance()) {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        "No DrivingPositionalSoundMgr available for node focus parameters.", gameObject);
                    return;
                }

                // Called without arguments, GetComponentsInChildren includes the tile's own object
                // and skips inactive children.
                DrivingPositionalSoundBhv[] drivingPosSounds =
                    nodeTileBhv.GetComponentsInChildren<DrivingPositionalSoundBhv>();

                DrivingPositionalSoundMgr.Instance.SetNodeFocusParams(drivingPosSounds, focused);

                MusicMgrBhv.Instance.SetNodeFocus(focused);
            }));
        }
    }

}
