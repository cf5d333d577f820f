/*
 * Keeps one shared set of game-wide settings in OptionsGame, plus two option stores:
 * OptionsProfile for options saved with the game and OptionsRun for options saved with each run.
 * SaveToJson writes the singleton to a JSON file in the options folder and then saves input
 * bindings beside it. LoadFromJson replaces the singleton only when that file exists, parses and
 * deserializes, and always loads the bindings afterwards. MigrateOptions copies profile options
 * and the language override out of an older profile's JSON, clears the migration flag and saves at
 * once.
 */
using FMODUnity;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Options
{
	public class OptionsGame : IJsonSerializable
	{
		public const string GAME_OPTIONS_FILE = "game_options.json";

		/// <summary>
		/// Created by the static initializer, so Instance is usable before any load; LoadFromJson
		/// may swap in a new object, so a reference held from earlier keeps the old settings.
		/// </summary>
		private static OptionsGame m_Instance = new OptionsGame();
		public static OptionsGame Instance
		{
			get
			{
				return m_Instance;
			}
		}

		/// <summary>
		/// MigrateOptions can replace this whole object, so callers should fetch it through
		/// ProfileOptions each time.
		/// </summary>
		private OptionsProfile m_Options = new OptionsProfile();
		public OptionsProfile ProfileOptions
		{
			get
			{
				return m_Options;
			}
		}

		private LanguageDefinition m_LanguageOverride = LanguageDefinition.CreateSystemDefault();
		public LanguageDefinition LanguageOverride
		{
			get
			{
				return m_LanguageOverride;
			}
			set
			{
				m_LanguageOverride = value;
			}
		}

		private InputDeviceHandlingType m_InputDeviceHandlingType = InputDeviceHandlingType.GAMEPAD_AND_KEYBOARD;
		public InputDeviceHandlingType InputDeviceHandlingType
		{
			get
			{
				return m_InputDeviceHandlingType;
			}
			set
			{
				m_InputDeviceHandlingType = value;
			}
		}

		private bool m_MigrateToNewSaveFormat = true;
		public bool MigrateToNewSaveFormat
		{
			get
			{
				return m_MigrateToNewSaveFormat;
			}
			set
			{
				m_MigrateToNewSaveFormat = value;
			}
		}		
		private bool m_ImportSaveToSteam = true;
		public bool ImportSaveToSteam
		{
			get
			{
				return m_ImportSaveToSteam;
			}
			set
			{
				m_ImportSaveToSteam = value;
			}
		}
		
		/// <summary>
		/// Defaults to true; MigrateOptions sets it to false and saves straight away, so the false
		/// value ends up in the file.
		/// </summary>
		private bool m_MigrateProfileOptions = true;
		public bool MigrateProfileOptions
		{
			get
			{
				return m_MigrateProfileOptions;
			}
			set
			{
				m_MigrateProfileOptions = value;
			}
		}

		public JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static void SaveToJson()
		{
			// The folder is created first so the file write below has a directory to write into.
			string path = Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH + "/game_options.json";
			if (!Directory.Exists(Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH))
			{
				Directory.CreateDirectory(Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH);
			}
			// If ToJson returns something other than an object, jobject is null and a null string
			// is passed on to the file write.
			JObject jobject = m_Instance.ToJson() as JObject;
			Utils.FileUtils.SaveTextToFile(path, jobject?.ToString());
			// Input bindings are stored in the same folder, after the options file.
			Utils.SingletonMonoBehaviour<Inputs.InputSystemBhv>.Instance.SaveBindingsToJson(Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH);
		}

		public static OptionsGame FromJson(JToken data)
		{
			return JsonSerializationUtils.PerFieldFromJson<OptionsGame>(data);
		}

		public static void LoadFromJson()
		{
			string path = Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH + "/game_options.json";
			// When the file is missing, nothing is logged and the current instance, often the
			// defaults, stays in place.
			if (File.Exists(path))
			{
				JObject jobject = Utils.Serialization.JsonSerializationUtils.TryParse(FileUtils.ReadAllText(path, true), false);
                if (jobject != null)
                {
                    // Only a non-null result replaces the singleton; a parse or deserialize
                    // failure is logged and the previous instance stays.
                    var loaded = JsonSerializationUtils.FromJson<OptionsGame>(jobject);
					if (loaded != null)
					{
						m_Instance = loaded;
					}
                    else
                    {
                        UnityEngine.Debug.LogError("OptionsGame load from JSON is null!");
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("OptionsGame load from JSON is null!");
                }
			}
			// Bindings are loaded whether or not the options file existed or could be read.
			Utils.SingletonMonoBehaviour<Inputs.InputSystemBhv>.Instance.LoadBindingsFromJson(Utils.Serialization.SaveUtils.GAME_OPTIONS_PATH);
		}
		
		public static void MigrateOptions(Profile.ProfileInstance profile)
		{
			JToken profileJson = profile.ToJson();
			// Each key is copied only when present in the profile JSON, so a missing key leaves
			// the current value unchanged.
			JToken jtoken = profileJson["m_ProfileOptions"];
			if (jtoken != null)
			{
				m_Instance.m_Options = Utils.Serialization.JsonSerializationUtils.PerFieldFromJson<OptionsProfile>(jtoken);
			}

			jtoken = profileJson["m_LanguageOverride"];
			if (jtoken != null)
			{
				m_Instance.m_LanguageOverride = Utils.Serialization.JsonSerializationUtils.PerFieldFromJson<LanguageDefinition>(jtoken);
			}
			
			Instance.MigrateProfileOptions = false;
			// Saving here writes both the migrated values and the cleared flag.
			SaveToJson();
		}
	}

	/// <summary>
	/// Options saved per player; filled with defaults from every option whose save type is GAME.
	/// </summary>
	public class OptionsProfile
	{
		private Dictionary<OptionsValue, bool> m_boolOptions = new Dictionary<OptionsValue, bool>();
		private Dictionary<OptionsValue, float> m_floatOptions = new Dictionary<OptionsValue, float>();
		
		/// <summary>
		/// Only toggles and sliders get entries. A toggle is on when its default is above zero: a
		/// default of 1 gives true, 0 gives false.
		/// </summary>
		public OptionsProfile()
		{
			m_boolOptions = new Dictionary<OptionsValue, bool>();
			m_floatOptions = new Dictionary<OptionsValue, float>();
			foreach (OptionsValue optionsValue in CustomEnum<OptionsValue>.GetInstances())
			{
				if (optionsValue.m_saveType == OptionsValue.OptionSaveType.GAME)
				{
					if (optionsValue.m_optionType == OptionsValue.OptionType.TOGGLE)
					{
						m_boolOptions[optionsValue] = optionsValue.m_defaultValue > 0f;
					}
					else if (optionsValue.m_optionType == OptionsValue.OptionType.SLIDER)
					{
						m_floatOptions[optionsValue] = optionsValue.m_defaultValue;
					}
				}
			}
		}

		public void SetBoolValue(OptionsValue optionsValue, bool value)
		{
			m_boolOptions[optionsValue] = value;
		}

		public bool GetBoolValue(OptionsValue option)
		{
			// TryGetValue leaves false for an option that was never seeded or set, such as a
			// RUN-saved one, so reads never throw.
			bool value;
			m_boolOptions.TryGetValue(option, out value);
			return value;
		}

		public void SetFloatValue(OptionsValue optionsValue, float value)
		{
			m_floatOptions[optionsValue] = value;
		}

		public float GetFloatValue(OptionsValue option)
		{
			float value;
			m_floatOptions.TryGetValue(option, out value);
			return value;
		}

		public bool IsCameraShakeEnabled()
		{
			// Shake is on only when the slider is above zero and either the editor override is off
			// or its own shake value is above zero; a slider of 0.5 with the override on and
			// override shake 0 gives false.
			return GetFloatValue(OptionsValue.CAMERA_SHAKE) > 0f && (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS) || TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_CAMERA_SHAKE) > 0f);
		}
	}
	
	
	/// <summary>
	/// Same seeding scheme as OptionsProfile, but for options whose save type is RUN; it is saved
	/// and loaded with each run.
	/// </summary>
	public class OptionsRun : Assets.Code.Utils.Serialization.IRunSaveFileTarget
	{
		private Dictionary<OptionsValue, bool> m_boolOptions = new Dictionary<OptionsValue, bool>();
		private Dictionary<OptionsValue, float> m_floatOptions = new Dictionary<OptionsValue, float>();
		
		public OptionsRun()
		{
			m_boolOptions = new Dictionary<OptionsValue, bool>();
			m_floatOptions = new Dictionary<OptionsValue, float>();

			foreach (OptionsValue optionsValue in CustomEnum<OptionsValue>.GetInstances())
			{
				if (optionsValue.m_saveType == OptionsValue.OptionSaveType.RUN)
				{
					if (optionsValue.m_optionType == OptionsValue.OptionType.TOGGLE)
					{
						m_boolOptions[optionsValue] = optionsValue.m_defaultValue > 0;
					}
					else if (optionsValue.m_optionType == OptionsValue.OptionType.SLIDER)
					{
						m_floatOptions[optionsValue] = optionsValue.m_defaultValue;
					}
				}
			}
		}

		public void InitPreLoad()
		{
		}

		public void InitPostLoad()
		{

		}

		public void Destroy()
		{

		}

		public void SetBoolValue(OptionsValue optionsValue, bool value)
		{
			m_boolOptions[optionsValue] = value;
		}

		public bool GetBoolValue(OptionsValue option)
		{
			bool result;
			m_boolOptions.TryGetValue(option, out result);
			return result;
		}

		public void SetFloatValue(OptionsValue optionsValue, float value)
		{
			m_floatOptions[optionsValue] = value;
		}

		public float GetFloatValue(OptionsValue option)
		{
			float result;
			m_floatOptions.TryGetValue(option, out result);
			return result;
		}
		
		public JToken SaveToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public void LoadFromJson(JObject data)
		{
			// Data is applied onto this already-seeded object instead of building a new one.
			JsonSerializationUtils.PerFieldApplyTo(this, data);
		}
	}
}
