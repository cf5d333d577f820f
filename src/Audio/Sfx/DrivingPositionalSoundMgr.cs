/*
 * Tracks registered positional sound behaviours, each wrapped in a DrivingPositionalSound that
 * holds an FMOD event instance, and drives their playback while in driving mode. Behaviours join
 * through RegisterSound and leave through UnregisterSound, which releases the wrapper's instance.
 * Entering a road event also stops and unregisters the sound tied to that road event. Each frame,
 * Update sorts sounds by distance using DrivingAudioDistanceBhv: far sounds are stopped, near ones
 * are played and repositioned, and those in between keep their current state. The road-event
 * listener exists only between driving enter and exit, and exit releases every instance but keeps
 * the list entries.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

  // Place on prefab that should contain all positional effects.
  public class DrivingPositionalSoundMgr : SingletonMonoBehaviour<DrivingPositionalSoundMgr>, IGameModeEnterStart, IGameModeExitComplete {

    /// <summary>
    /// Registered sounds. Lookups compare behaviours by GetInstanceID, and RegisterSound rejects a
    /// behaviour already present, so each behaviour appears at most once.
    /// </summary>
    private List<DrivingPositionalSound> m_sounds = new List<DrivingPositionalSound>();

    [RunInMainThread]
    protected override void Initialize() {
      base.Initialize();
    }

    protected override void DoShutdown() {
      base.DoShutdown();

      // Instances are released before Clear, because once the list is emptied nothing is left to
      // reach the wrappers and release them.
      ReleaseEventInstances();
      m_sounds.Clear();
    }

    private void AddListeners() {
      EventManager.AddListener<EventRoadEventEnter>(HandleEventRoadEventEnter);
    }

    private void RemoveListeners() {
      EventManager.RemoveListener<EventRoadEventEnter>(HandleEventRoadEventEnter);
    }

    // This is before anything would register to listen for entering a road event.
    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == GameModeType.DRIVING) {
        AddListeners();
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode) {
      if (exitingGameMode == GameModeType.DRIVING) {
        RemoveListeners();
        ReleaseEventInstances();
      }
    }

    private void HandleEventRoadEventEnter(EventRoadEventEnter evt) {
      // The null check keeps sounds without a road event from matching an event whose m_roadEvent
      // is also null. Only the first matching sound is handled.
      int index = FindSoundBhvIndexIf(s => s.RoadEventBhv != null && s.RoadEventBhv == evt.m_roadEvent);
      if (index >= 0) {
        var sound = m_sounds[index];
        sound.TryStop();
        // Stops first, then UnregisterSound releases the instance and removes the entry.
        UnregisterSound(sound.m_soundBhv);
      }
    }

    private int FindSoundBhvIndex(DrivingPositionalSoundBhv soundBhv) {
      return m_sounds.FindIndex(s => s.m_soundBhv.GetInstanceID() == soundBhv.GetInstanceID());
    }

    private int FindSoundBhvIndexIf(Predicate<DrivingPositionalSoundBhv> predicate) {
      return m_sounds.FindIndex(s => predicate(s.m_soundBhv));
    }

    private void OnDrawGizmos() {
      Color green = new Color(0.0f, 1.0f, 0.0f, 0.75f);
      Color yellow = new Color(1.0f, 0.92f, 0.016f, 0.75f);
      Color red = new Color(1.0f, 0.0f, 0.0f, 0.75f);
      foreach (var dps in m_sounds) {
        FMOD.Studio.EventInstance inst = dps.m_eventInst;

        FMOD.ATTRIBUTES_3D attribs;
        var res = inst.get3DAttributes(out attribs);
        var pos = dps.GetPosition();

        // Green means the 3D attributes could be read and the instance is playing, yellow means
        // they were read but it is not playing, and red means get3DAttributes did not return OK.
        var color = res == FMOD.RESULT.OK ? (AudioEventUtils.IsInstancePlaying(inst) ? green : yellow) : red;
        Gizmos.color = color;
        // The sphere is drawn at the wrapper's reported position with radius 2, not at the
        // position read from FMOD.
        Gizmos.DrawSphere(pos, 2.0f);
      }
    }

    #region FMOD
    private void StopEventInstances() {
      foreach (var sound in m_sounds) {
        sound.TryStop();
      }
    }

    private void ReleaseEventInstances() {
      foreach (var sound in m_sounds) {
        sound.Release();
      }
    }

    public void RegisterSound(DrivingPositionalSoundBhv soundBhv) {
      if (soundBhv == null) {
        // A null behaviour is only logged and ignored, so the list never holds a null entry.
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Tried to register null DrivingPositionalSoundBhv (is this because of GameInstaller/double initialization?).", gameObject);
        return;
      }
      if (FindSoundBhvIndex(soundBhv) >= 0) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "DrivingPositionalSoundBhv \"" + soundBhv.name + "\" already registered.", gameObject);
        return;
      }
      m_sounds.Add(new DrivingPositionalSound(soundBhv));
    }

    public void UnregisterSound(DrivingPositionalSoundBhv soundBhv) {
      int index = FindSoundBhvIndex(soundBhv);
      if (index == -1) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "No DrivingPositionalSoundBhv \"" + soundBhv.name + "\" to unregister (this is fine if it was a destroyed road event).", gameObject);
        return;
      }

      // Released before removal so the event instance is not left held after its wrapper leaves
      // the list.
      m_sounds[index].Release();
      m_sounds.RemoveAt(index);
    }

    public void SetNodeFocusParams(DrivingPositionalSoundBhv[] soundBhvs, bool focused) {
      // One shared pair, "focus" set to 1 when focused and 0 otherwise, is applied to every
      // behaviour in the array.
      var pairs = new KeyValuePair<string, float>[] { new KeyValuePair<string, float>("focus", focused ? 1.0f : 0.0f) };
      foreach (var soundBhv in soundBhvs) {
        int index = FindSoundBhvIndex(soundBhv);
        if (index == -1) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Tried setting node focus parameter on unregistered DrivingPositionalSoundBhv \"" + soundBhv.name + "\".", gameObject);
          continue;
        }

        var dps = m_sounds[index];
        // Instances that are not playing, such as sounds stopped for being far away, are skipped
        // with a warning rather than queued, so they do not get the new focus value from this
        // call.
        if (!AudioEventUtils.IsInstancePlaying(dps.m_eventInst)) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, soundBhv.name + "'s event instance is not ready for node focus parameter.", gameObject);
          continue;
        }

        if (!AudioMgr.Instance.TrySetParams(dps.m_eventInst, new AudioMgr.ParamData(floatPairs: pairs))) {
          RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't set node focus parameter for \"" + soundBhv.name + "\".", gameObject);
        }
      }
    }
    #endregion

    /// <summary>
    /// Reused scratch buffer. It grows to the largest sound count seen and never shrinks, so only
    /// the first soundsInPlayingRangeCount entries of a frame are valid; later slots may hold stale
    /// wrappers.
    /// </summary>
    private DrivingPositionalSound[] _soundsInPlayingRange = Array.Empty<DrivingPositionalSound>();

    private void Update() {
      // Nothing is played or stopped unless the game is driving, the map is playable and the
      // distance helper exists.
      if (GameModeMgr.CurrentMode != GameModeType.DRIVING) {
        return;
      }

      if (!MapMgrBhv.HasInstance() || !MapMgrBhv.Instance.IsPlayable()) {
        return;
      }

      if (!DrivingAudioDistanceBhv.HasInstance()) {
        return;
      }

      var dad = DrivingAudioDistanceBhv.Instance;
      int soundsCount = m_sounds.Count;

      // Resize.
      if (_soundsInPlayingRange.Length < soundsCount) {
        Array.Resize(ref _soundsInPlayingRange, soundsCount);
      }

      // Find the list of sounds in playing range.
      int soundsInPlayingRangeCount = 0;
      for (int i = 0; i < soundsCount; ++i) {
        DrivingPositionalSound sound = m_sounds[i];
        Vector3 pos = sound.GetPosition();

        // Far enough, stop and ignore this sound.
        if (dad.IsFarEnoughToStop(pos)) {
          sound.TryStop();
          continue;
        }

        // Close enough, process it for playing.
        if (dad.IsCloseEnoughToPlay(pos)) {
          _soundsInPlayingRange[soundsInPlayingRangeCount] = sound;
          ++soundsInPlayingRangeCount;
          continue;
        }

        // Otherwise, it's out of proximity (neither close nor far), so keep it as is.
        // This avoids rapid stop/play switching.
      }

      // Update event instances in proximity for sounds that moved.
      for (int i = 0; i < soundsInPlayingRangeCount; ++i) {
        DrivingPositionalSound sound = _soundsInPlayingRange[i];

        // Called every frame for every in-range sound, including ones already playing, so moving
        // sources keep their FMOD position current.
        sound.TryPlay();
        sound.UpdatePosition();
      }
    }
  }
}
