using Assets.Code.Math;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Code.EditorBroadcastOperations;
using System.Collections.Generic;
using System.IO;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Records input events during play mode to be used later for analyzing or playback.
    /// </summary>
    public class PlaybackRecorderBhv : SingletonMonoBehaviour<PlaybackRecorderBhv>, IEditorExitingPlayMode
    {
        public static readonly string PLAYBACK_RECORDER_REPLAY_FILE_KEY = "INPUT_SYSTEM_RECORDED_FILE";
        public static readonly string REPLAY_SPEED_EDITOR_PREF = "REPLAY_SPEED_EDITOR_PREF";

        /// <summary>
        /// Scenes in this set are left out of startingScenes when the recording setup is captured.
        /// </summary>
        public static readonly HashSet<string> ignoredScenes = new HashSet<string>()
        {
            "Common", // This is where we define commonly-used prefabs.
        };

        // For now we store this as a static because it needs to be set before initializing input in some test contexts.

        private static bool m_doingPlayback = false;

        //The setup needed for recording changes to input or scenes.
        private SerializedRecordingSetup m_currentRecordingSetup;

        /// <summary>
        /// Kept as a fallback when SetChangesetString gets null or empty text.
        /// </summary>
        private string m_currentChangeset = "Current changeset not found";

        //The recorded input source used for playback.
        private InputSource_Recorded m_currentRecordingInputSource;

        // For playing back inputs.
        private StreamReader m_recordingStreamReader;
        // For recording inputs.
        private StreamWriter m_recordingStreamWriter;
        private string m_currentSaveFilePath;
        private string m_savedEditorPrefsState;
        private int m_setupScreenWidth;
        private int m_setupScreenHeight;

        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            // The object will only persist if Unity has started, making sure 
            // that it won't interfere in the unity editor
            if (Application.isPlaying)
            {
                DontDestroyOnLoad(s_instance);
            }

            m_currentRecordingSetup = new SerializedRecordingSetup();
            // Captured when recording starts, so a replay restores the random state the inputs began from.
            m_currentRecordingSetup.randomStateJson = RandomContainer.SaveToJson().ToString();
            // Captures the scenes loaded at startup so a replay can open them directly.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene sceneAt = SceneManager.GetSceneAt(i);
                if (!ignoredScenes.Contains(sceneAt.name))
                {
                    m_currentRecordingSetup.startingScenes.Add(sceneAt.name);
                }
            }
        }

        private void Update()
        {
            if (m_doingPlayback && m_recordingStreamReader != null)
            {
                // The replay file is one JSON batch per line, read only after the current batch
                // runs out.
                if (m_currentRecordingInputSource.InputsAreExhausted())
                {
                    if (!m_recordingStreamReader.EndOfStream)
                    {
                        string line = m_recordingStreamReader.ReadLine();
                        InputSource_Recorded input = JsonConvert.DeserializeObject<InputSource_Recorded>(line);
                        m_currentRecordingInputSource.ReplaceInputs(input);
                    }
                    else
                    {
                        m_recordingStreamReader.Close();
                        m_recordingStreamReader = null;

                        // Only once the file has no more batches.
                        ReplayDisplayBhv.MarkPlaybackAsComplete();
                    }
                }
            } else if (m_recordingStreamWriter != null)
            {
                // Writes a full batch as its own line to keep the in-memory buffer bounded.
                InputSource_Recorded inputSource = InputSystemBhv.Instance.GetRecordedInput();
                if (inputSource != null && inputSource.RecordedInputsAreFull())
                {
                    FlushReplayFile_Internal(inputSource);
                }
            }
        }

        public static bool Exists => HasInstance(false);

        public void SetChangesetString(string changeset)
        {
            if (!string.IsNullOrEmpty(changeset))
            {
                m_currentChangeset = changeset;
            }
        }

        public void OpenTempFileForWriting(string savePath)
        {
            if (!m_doingPlayback)
            {
                // Not opened during playback, so playback never writes a recording file.
                m_recordingStreamWriter = new StreamWriter(savePath);

                m_currentSaveFilePath = savePath;
            }
        }

        /// <summary>
        /// Output layout: setup JSON first, then every flushed batch line from the temp file, then
        /// the batch still in memory.
        /// </summary>
        public void WriteReplayFile(TextWriter fileOutput, bool reopenWriterWhenComplete = false)
        {
            // If this is null, it means we haven't opened a file (playback mode) or we already flushed final output.
            if (m_recordingStreamWriter != null)
            {
                // flush rest of file output now that we know there will be no new entries
                m_recordingStreamWriter?.Close();

                m_currentRecordingSetup.currentChangeset = m_currentChangeset;
                m_currentRecordingSetup.editorPrefSettings = TextBasedEditorPrefs.CreateEditorPrefsString();
                m_currentRecordingSetup.screenWidth = Screen.width;
                m_currentRecordingSetup.screenHeight = Screen.height;

                // If we're writing to a final output (encode it)...
                if (fileOutput != null)
                {
                    fileOutput.WriteLine(JsonConvert.SerializeObject(m_currentRecordingSetup));

                    // concatenate all input file text onto the recording setup data that we wrote first
                    
                    // we have to open and read the input file as a text file to put it in line-for-line with our JSON data
                    string fileLine = null;
                    StreamReader inputFileReader = new StreamReader(m_currentSaveFilePath);
                    while ((fileLine = inputFileReader.ReadLine()) != null)
                    {
                        fileOutput.WriteLine(fileLine);
                    }
                    inputFileReader.Close();
                    
                    //Write whatever recordedInputs are still around.
                    string finalLine = JsonConvert.SerializeObject(InputSystemBhv.Instance.GetRecordedInput());
                    fileOutput.WriteLine(finalLine);
                    
                    fileOutput.Close();
                }
                
                if (reopenWriterWhenComplete)
                {
                    // Append mode keeps the batches already written when recording goes on after
                    // an intermediate save.
                    m_recordingStreamWriter = new StreamWriter(m_currentSaveFilePath, true);
                }
                else
                {
                    m_recordingStreamWriter = null;
                }
            }
        }

        public void FlushReplayFile()
        {
            // we want to check that we're recording and not doing playback, in addition to maybe a few other cases
            if (m_recordingStreamWriter != null)
            {
                InputSource_Recorded inputSource = InputSystemBhv.Instance.GetRecordedInput();
                if (inputSource != null)
                {
                    FlushReplayFile_Internal(inputSource);
                }
            }
        }

        /// <summary>
        /// Clearing after the write stops the same inputs from being written in two lines.
        /// </summary>
        private void FlushReplayFile_Internal(InputSource_Recorded recording)
        {
            string finalLine = JsonConvert.SerializeObject(recording);
            m_recordingStreamWriter.WriteLine(finalLine);
            m_recordingStreamWriter.Flush();

            // clear file's contents for next line!
            recording.ClearRecordedInputs();
        }

        /// <summary>
        /// The reader stays open after the setup line so LoadInitialRecordedInputsFromFile can read
        /// the input batches next.
        /// </summary>
        public void LoadSetupFromFile(string replayFile)
        {
            if (File.Exists(replayFile))
            {
                m_recordingStreamReader = File.OpenText(replayFile);

                SerializedRecordingSetup recordingSetup = JsonConvert.DeserializeObject<SerializedRecordingSetup>(m_recordingStreamReader.ReadLine());
                if (recordingSetup != null)
                {
                    // Restores the recorded random state so replays make the same random choices.
                    RandomContainer.LoadFromJson(Newtonsoft.Json.Linq.JObject.Parse(recordingSetup.randomStateJson));

                    // Current prefs are saved so RestoreEditorPrefsIfNeeded can undo the replay's
                    // prefs when play mode exits.
                    m_savedEditorPrefsState = TextBasedEditorPrefs.CreateEditorPrefsString();

                    TextBasedEditorPrefs.SetEditorPrefsFromStringArray(StringUtils.Split(recordingSetup.editorPrefSettings, new string[] { "\r\n" }));

                    TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN.SetValue(true);

                    m_setupScreenWidth = recordingSetup.screenWidth;
                    m_setupScreenHeight = recordingSetup.screenHeight;

                    ReplayDisplayBhv.SetChangesetNumber(recordingSetup.currentChangeset);
                }
            }
        }

        /// <summary>
        /// Depends on LoadSetupFromFile having opened m_recordingStreamReader; the replayFile
        /// argument is not used.
        /// </summary>
        public void LoadInitialRecordedInputsFromFile(string replayFile)
        {
            if (!m_recordingStreamReader.EndOfStream)
            {
                string line = m_recordingStreamReader.ReadLine();
                m_currentRecordingInputSource = JsonConvert.DeserializeObject<InputSource_Recorded>(line);

                if (m_currentRecordingInputSource != null)
                {
                    //Disable any Input Modules in the scene not currently in use
                    GameObject eventSystemObject = GameObject.Find("ui_events");
                    if (eventSystemObject != null)
                    {
                        BaseInputModule[] inputModules = eventSystemObject.GetComponents<BaseInputModule>();
                        foreach (var module in inputModules)
                        {
                            ReplayInputModule replayInput = module as ReplayInputModule;
                            if (replayInput)
                            {
                                replayInput.enabled = true;
                                m_currentRecordingInputSource.SetReplayInputModule(replayInput);
                                m_currentRecordingInputSource.SetReplayScreenDimensions(m_setupScreenWidth, m_setupScreenHeight);
                            }
                            else
                            {
                                module.enabled = false;
                            }
                        }
                    }
                    
                    InputSystemBhv input = InputSystemBhv.Instance;
                    // Gives the replay source to the input system, which also turns off recording.
                    input.Initialize(m_currentRecordingInputSource);
                }
            }
        }

        public bool TempFileIsOpen() => m_recordingStreamWriter != null;

        public string GetTempFilePath() => m_currentSaveFilePath;

        public void RestoreEditorPrefsIfNeeded()
        {
            // Cleared after one restore so a later call does not apply stale prefs a second time.
            if (m_savedEditorPrefsState != null)
            {
                TextBasedEditorPrefs.SetEditorPrefsFromStringArray(StringUtils.Split(m_savedEditorPrefsState, new string[] { "\r\n" }));
                m_savedEditorPrefsState = null;
            }
        }

        public int NumStartingScenes => m_currentRecordingSetup.startingScenes.Count;

        public string GetStartingSceneName(int i) => m_currentRecordingSetup.startingScenes[i];


        public void OnEditorExitingPlayMode()
        {
            RestoreEditorPrefsIfNeeded();
        }
    }

    [System.Serializable]
    public class SerializedRecordingSetup
    {
        public string randomStateJson;
        public string currentChangeset;
        public string editorPrefSettings;
        public int screenWidth;
        public int screenHeight;
        // STARTING SCENE INFO

        /// <summary>
        /// This is a list containing the default starting scenes when recording replays
        /// to use for loading them directly without the need to do the opening of scenes
        /// in order.
        /// </summary>
        public List<string> startingScenes = new List<string>();
    }
}
