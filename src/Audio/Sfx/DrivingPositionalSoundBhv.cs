using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using RedExternal;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx {
  /// <summary>
  /// Behavior for a driving positional sound event. ONLY LOOPING sounds can use this behavior.
  /// </summary>
  public class DrivingPositionalSoundBhv : MonoBehaviour {
    // Inspector-assigned.
    [SerializeField]
    private EventReference m_eventRef;
    [Tooltip("The gameobject whose active state determines if this sound should play. A.k.a. \"the thing making the" +
        " sound\". If null then it defaults to this gameobject. Do not set this to the root gameobject of a tile " +
        "prefab; otherwise the audio will not start if the tile is behind the camera after returning from combat or " +
        "loading a save.")]
    [SerializeField]
    private GameObject m_activationGO;
    [Tooltip("The associated road event (if any) so we can disable this looping positional sound when it gets run " +
        "over.")]
    [SerializeField]
    private RoadEventBhv m_roadEventBhv;

    // Private fields.
    private Vector3 m_cachedPosition;
    private FMOD.ATTRIBUTES_3D m_cachedAttributes3D;

    // Properties.
    public EventReference EventRef => m_eventRef;
    public GameObject ActivationObject => m_activationGO;
    public RoadEventBhv RoadEventBhv => m_roadEventBhv;
    public Vector3 Position => m_cachedPosition;
    public FMOD.ATTRIBUTES_3D FMODAttributes => m_cachedAttributes3D;

    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    private void Awake() {
      // Must happen before the event check, so ActivationObject is never null even when no event
      // is assigned.
      if (m_activationGO == null) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"No {nameof(m_activationGO)} set, defaulting " +
            $"to self.", gameObject);
        m_activationGO = gameObject;
      }
      if (m_eventRef.IsNull) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"No {nameof(m_eventRef)} assigned.",
            gameObject);
        // Without an event the sound is never registered, so the manager never tries to play it.
        return;
      }

      // Registered in Awake, before Start fills the cached position and attributes.
      DrivingPositionalSoundMgr.CallOnInstance((mgr) => mgr.RegisterSound(this));
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    private void Start() {
      Transform transform = gameObject.transform;
      m_cachedPosition = transform.position;
      // Position and orientation are captured once; later movement of this object isn't picked up.
      m_cachedAttributes3D = new FMOD.ATTRIBUTES_3D() {
        position = m_cachedPosition.ToFMODVector(),
        velocity = Vector3.zero.ToFMODVector(),
        forward = transform.forward.ToFMODVector(),
        up = transform.up.ToFMODVector()
      };
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed.
    /// </summary>
    private void OnDestroy() {
      // Must check. A DrivingPositionalSound singleton can destroy its driving sounds in OnDestroy and be destroyed
      // itself!
      if (DrivingPositionalSoundMgr.HasInstance()) {
        DrivingPositionalSoundMgr.Instance.UnregisterSound(this);
      }
    }
  }

  /// <summary>
  /// Runtime data for a driving positional sound event.
  /// </summary>
  public class DrivingPositionalSound {
    // Public fields.
    public DrivingPositionalSoundBhv m_soundBhv;
    public EventInstance m_eventInst;

    // Private fields.
    private bool m_isEventRefWarningLogged;

    /// <summary>
    /// Constructor.
    /// </summary>
    public DrivingPositionalSound(DrivingPositionalSoundBhv soundBhv) {
      m_soundBhv = soundBhv;
    }

    /// <summary>
    /// Try playing the positional sound.
    /// </summary>
    public void TryPlay() {
      // Only the activation object's own active flag is checked, not whether its parents are
      // active.
      if (!m_soundBhv.ActivationObject.activeSelf) {
        return;
      }

      // Handle the event instance being uninitialized.
      if (!m_eventInst.hasHandle()) {
        // Allocate the event instance.
        EventReference eventRef = m_soundBhv.EventRef;
        // Allocated lazily the first time the sound plays, and again after Release clears the
        // handle.
        m_eventInst = AudioMgr.Instance.Allocate(eventRef);
        if (!m_eventInst.isValid()) {
          // The warning is logged once per sound, though allocation is retried on each call.
          if (!m_isEventRefWarningLogged) {
            m_isEventRefWarningLogged = true;
            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't allocate FMOD event instance " +
                $"\"{eventRef}\" for positional sound \"{m_soundBhv.name}\".");
          }
          return;
        }

        // Initialize the events 3D attributes.
        UpdatePosition();
      }

      // Start the sound.
      if (!AudioEventUtils.IsInstancePlaying(m_eventInst) && m_eventInst.start() != FMOD.RESULT.OK) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't play \"{m_soundBhv.EventRef}\" on " +
            $"\"{m_soundBhv.name}\".");
      }
    }

    /// <summary>
    /// Try stopping positional sound.
    /// </summary>
    public void TryStop() {
      if (!AudioEventUtils.IsInstancePlaying(m_eventInst)) {
        return;
      }

      // Stop the sound.
      if (!AudioMgr.Instance.Stop(m_eventInst)) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't stop \"{m_soundBhv.EventRef}\" on " +
            $"\"{m_soundBhv.name}\".");
      }
    }

    /// <summary>
    /// Release resources.
    /// </summary>
    public void Release() {
      if (m_eventInst.isValid()) {
        // Release the sound.
        if (!AudioMgr.Instance.Release(m_eventInst)) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't release \"{m_soundBhv.EventRef}\" " +
              $"on \"{m_soundBhv.name}\".");
        }
      }

      // Null out the event instance in case TryPlay is called again.
      m_eventInst = default;
    }

    /// <summary>
    /// Get the position from the sound instance if possible. Otherwise, fallback to the cached position.
    /// </summary>
    public Vector3 GetPosition() {
      FMOD.ATTRIBUTES_3D attributes;
      // Falls back to the cached position when there is no valid instance, for example before
      // allocation or after release.
      if (m_eventInst.get3DAttributes(out attributes) == FMOD.RESULT.OK) {
        return new Vector3(attributes.position.x, attributes.position.y, attributes.position.z);
      } else {
        return m_soundBhv.Position;
      }
    }

    /// <summary>
    /// Apply the cached 3D attributes to the event instance.
    /// </summary>
    public void UpdatePosition() {
      if (m_eventInst.isValid()) {
        FMOD.ATTRIBUTES_3D attribs = m_soundBhv.FMODAttributes;
        if (m_eventInst.set3DAttributes(attribs) != FMOD.RESULT.OK) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't set 3D attributes for " +
              $"\"{m_soundBhv.EventRef}\" on \"{m_soundBhv.name}\".");
        }
      }
    }
  }
}
