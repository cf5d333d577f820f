using Assets.Code.Inputs;
using Assets.Code.Map;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Utils {
    /// <summary>
    /// Each entry names an input action and pairs a callback with a key binding plus a modifier,
    /// inside a named action map and device.
    /// </summary>
    public class CheatHotKeyType : CustomEnum<CheatHotKeyType> {
        public readonly InputActionDelegate m_Callback;
        public readonly string m_PrimaryBinding;
        public readonly string m_ModifierBinding;
        public readonly string m_InputActionMapName;
        public readonly string m_Device;

        /// <summary>
        /// device defaults to Keyboard; gamepad entries pass "Gamepad" and use button control names
        /// as bindings.
        /// </summary>
        private CheatHotKeyType(string inputActionName, InputActionDelegate callback, string primaryBinding, string modifierBinding, string inputActionMapName, string device = "Keyboard") : base(inputActionName) {
            m_Callback = callback;
            m_PrimaryBinding = primaryBinding;
            m_ModifierBinding = modifierBinding;
            m_InputActionMapName = inputActionMapName;
            m_Device = device;
        }

        /// <summary>
        /// Monies
        /// </summary>
        [StaticInitializer]
        public static readonly CheatHotKeyType ADD_GOLD = new CheatHotKeyType("AddGold", Game.Cheats.OnAddGold, "G", "shift", "UI");
        /// <summary>
        /// Adds Torch
        /// </summary>
        public static readonly CheatHotKeyType ADD_TORCH = new CheatHotKeyType("AddTorch", Game.Cheats.OnAddTorch, "T", "shift", "UI");
        /// <summary>
        /// Reduces Torch
        /// </summary>
        public static readonly CheatHotKeyType REDUCE_TORCH = new CheatHotKeyType("ReduceTorch", Game.Cheats.OnReduceTorch, "T", "ctrl", "UI");
        /// <summary>
        /// Adds Doom
        /// </summary>
        public static readonly CheatHotKeyType ADD_DOOM = new CheatHotKeyType("AddDoom", Game.Cheats.OnAddDoom, "V", "shift", "UI");
        /// <summary>
        /// Reduces Doom
        /// </summary>
        public static readonly CheatHotKeyType REDUCE_DOOM = new CheatHotKeyType("ReduceDoom", Game.Cheats.OnReduceDoom, "V", "ctrl", "UI");
        /// <summary>
        /// Quick play with levelups
        /// </summary>
        public static readonly CheatHotKeyType ADD_UPGRADE_PTS = new CheatHotKeyType("AddUpgradePts", Game.Cheats.OnAddUpgradePts, "U", "shift", "UI");
        /// <summary>
        /// Opens Actor Editor
        /// </summary>
        public static readonly CheatHotKeyType SHOW_ACTOR_EDITOR = new CheatHotKeyType("ShowActorEditor", Game.Cheats.ShowGameActorEditor, "J", "alt", "UI");


        /// <summary>
        /// Adds Health to all Passengers
        /// </summary>
        public static readonly CheatHotKeyType HEAL_HEALTH = new CheatHotKeyType("HealHealth", Game.Cheats.OnHeal, "H", "shift", "Driving");
        /// <summary>
        /// Heals Stress of all Passengers
        /// </summary>
        public static readonly CheatHotKeyType HEAL_STRESS = new CheatHotKeyType("HealStress", Game.Cheats.OnHealStress, "S", "shift", "Driving");
        /// <summary>
        /// Deal Damage to all Passengers
        /// </summary>
        public static readonly CheatHotKeyType DEAL_DAMAGE = new CheatHotKeyType("DealDamage", Game.Cheats.OnDealDmg, "H", "ctrl", "Driving");
        /// <summary>
        /// Deals Stress to all Passengers
        /// </summary>
        public static readonly CheatHotKeyType DEAL_STRESS = new CheatHotKeyType("DealStress", Game.Cheats.OnDealStress, "S", "ctrl", "Driving");
        /// <summary>
        /// Trigger a banter between Passengers
        /// </summary>
        public static readonly CheatHotKeyType TRIGGER_BANTER = new CheatHotKeyType("TriggerBanter", Game.Cheats.OnTriggerBanter, "Y", "ctrl", "Driving");
        /// <summary>
        /// Trigger an Act Out session
        /// </summary>
        public static readonly CheatHotKeyType TRIGGER_ACTOUT = new CheatHotKeyType("TriggerActOut", Game.Cheats.OnTriggerActOut, "Y", "shift", "Driving");
        /// <summary>
        /// Adds one Armor
        /// </summary>
        public static readonly CheatHotKeyType ADD_STAGE_COACH_ARMOR = new CheatHotKeyType("AddStageCoachArmor", Game.Cheats.OnAddStageCoachArmor, "B", "shift", "Driving");
        /// <summary>
        /// Removes one Armor
        /// </summary>
        public static readonly CheatHotKeyType REMOVE_STAGE_COACH_ARMOR = new CheatHotKeyType("RemoveStageCoachArmor", Game.Cheats.OnRemoveStageCoachArmor, "B", "ctrl", "Driving");
        /// <summary>
        /// Adds one Wheel
        /// </summary>
        public static readonly CheatHotKeyType ADD_STAGE_COACH_WHEEL = new CheatHotKeyType("AddStageCoachWheel", Game.Cheats.OnAddStageCoachWheel, "F", "shift", "Driving");
        /// <summary>
        /// Removes one Wheel
        /// </summary>
        public static readonly CheatHotKeyType REMOVE_STAGE_COACH_WHEEL = new CheatHotKeyType("RemoveStageCoachWheel", Game.Cheats.OnRemoveStageCoachWheel, "F", "ctrl", "Driving");
        /// <summary>
        /// Opens combat settings
        /// </summary>
        public static readonly CheatHotKeyType OPEN_COMBAT_DEBUG = new CheatHotKeyType("OpenCombatDebug", Game.Cheats.HandleInputToggleCombatDebug, "J", "ctrl", "Combat");
        /// <summary>
        /// Opens combat settings
        /// </summary>
        public static readonly CheatHotKeyType OPEN_COMBAT_DEBUG_GAMEPAD = new CheatHotKeyType("OpenCombatDebugGamepad", Game.Cheats.HandleInputToggleCombatDebug, "buttonSouth", "rightTrigger", "Combat", "Gamepad");
        /// <summary>
        /// Resets StageCoach
        /// </summary>
        public static readonly CheatHotKeyType RESET_STAGECOACH = new CheatHotKeyType("ResetStagecoach", MapMgrBhv.OnResetStagecoachHotkeyPress, "backquote", "", "Driving");

        /// <summary>
        /// Advances Time Speed
        /// </summary>
        public static readonly CheatHotKeyType INCREASE_GAME_SPEED = new CheatHotKeyType("IncreaseGameSpeed", Game.Cheats.OnIncreaseGameSpeed, "UpArrow", "alt", "Debug");
        /// <summary>
        /// Gamepad variants share the callback of their keyboard entry and use the right trigger as
        /// the modifier.
        /// </summary>
        public static readonly CheatHotKeyType INCREASE_GAME_SPEED_GAMEPAD = new CheatHotKeyType("IncreaseGameSpeedGamepad", Game.Cheats.OnIncreaseGameSpeed, "buttonNorth", "rightTrigger", "Debug", "Gamepad");
        /// <summary>
        /// Reduces Time Speed
        /// </summary>
        public static readonly CheatHotKeyType DECREASE_GAME_SPEED = new CheatHotKeyType("DecreaseGameSpeed", Game.Cheats.OnDecreaseGameSpeed, "DownArrow", "alt", "Debug");
        public static readonly CheatHotKeyType DECREASE_GAME_SPEED_GAMEPAD = new CheatHotKeyType("DecreaseGameSpeedGamepad", Game.Cheats.OnDecreaseGameSpeed, "buttonWest", "rightTrigger", "Debug", "Gamepad");
        /// <summary>
        /// To Current Actor
        /// </summary>
        public static readonly CheatHotKeyType OPEN_ACTOR_EDITOR = new CheatHotKeyType("OpenActorEditorToCurrent", Game.Cheats.OpenActorEditor, "E", "alt", "Debug");
        /// <summary>
        /// To Actor following current
        /// </summary>
        public static readonly CheatHotKeyType ADVANCE_ACTOR_EDITOR_TO_NEXT_ACTOR = new CheatHotKeyType("AdvanceActorEditorToNext", Game.Cheats.AdvanceActorEditor, "N", "alt", "Debug");
        /// <summary>
        /// Shows editor prefs that differ from their defaults
        /// </summary>
        public static readonly CheatHotKeyType SHOW_NON_DEFAULT_EDITOR_PREFS = new CheatHotKeyType("ShowNonDefaultEditorPrefs", Game.Cheats.ShowNonDefaultEditorPrefs, "Backslash", "", "Debug");

        /// <summary>
        /// Clears all saves in game
        /// </summary>
        public static readonly CheatHotKeyType DELETE_SAVES = new CheatHotKeyType("DeleteAllSaves", Game.Cheats.DeleteAllSaves, "", "", "");

        /// <summary>
        /// Clears all saves & Profiles in game
        /// </summary>
        public static readonly CheatHotKeyType DELETE_SAVES_AND_PROFILES = new CheatHotKeyType("DeleteAllSavesAndProfiles", Game.Cheats.DeleteAllSavesAndProfiles, "", "", "");

        /// <summary>
        /// Toggles the debug audio player
        /// </summary>
        public static readonly CheatHotKeyType TOGGLE_DEBUG_AUDIO_PLAYER = new CheatHotKeyType("ToggleDebugAudioPlayer", Game.Cheats.HandleInputToggleDebugAudioPlayer, "P", "", "UI");
        /// <summary>
        /// Toggles adding ids to localized text
        /// </summary>
        public static readonly CheatHotKeyType TOGGLE_ID_LOCALIZATION = new CheatHotKeyType("AddIdToLocalization", Game.Cheats.HandleInputToggleAddIdToLocalization, "L", "", "UI");

        /// <summary>
        /// Switches to the next language
        /// </summary>
        public static readonly CheatHotKeyType NEXT_LANGUAGE = new CheatHotKeyType("NextLanguage", Game.Cheats.HandleInputNextLanguage, "K", "shift", "UI");
        /// <summary>
        /// Saves a screenshot of current game to folder
        /// </summary>
        public static readonly CheatHotKeyType TAKE_SCREENSHOT = new CheatHotKeyType("Screenshot", Game.Cheats.TakeScreenshot, "Slash", "", "UI");
        /// <summary>
        /// Extra screenshot actions share one callback, so that callback has to tell the Digit keys
        /// apart through what it receives.
        /// </summary>
        public static readonly CheatHotKeyType TAKE_SCREENSHOT_X1 = new CheatHotKeyType("Screenshotx1", Game.Cheats.TakeScreenshot, "Digit1", "", "UI");
        public static readonly CheatHotKeyType TAKE_SCREENSHOT_X2 = new CheatHotKeyType("Screenshotx2", Game.Cheats.TakeScreenshot, "Digit2", "", "UI");
        public static readonly CheatHotKeyType TAKE_SCREENSHOT_X3 = new CheatHotKeyType("Screenshotx3", Game.Cheats.TakeScreenshot, "Digit3", "", "UI");
    }
}
