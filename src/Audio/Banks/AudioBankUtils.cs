/*
 * Sorts FMOD Studio bank names into run, run-boss, hero, biome and always-loaded groups by name
 * prefix, builds the matching hero and biome bank names, and turns bank file paths or FMOD
 * "bank:/" paths into bare bank names. It also lists, loads and unloads banks and their sample
 * data. Most calls go through FMODUnity's RuntimeManager when
 * AudioSystemUtils.IsRuntimeManagerAvailable is true, and otherwise go straight to
 * AudioSystemUtils.StudioSystem. Failures are logged and reported as false or null rather than
 * thrown. UnloadBankAsync is an iterator, so nothing happens until a caller steps it, for example
 * as a Unity coroutine.
 */
using System.Collections;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using RedExternal;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Audio.Banks
{
    public static class AudioBankUtils
    {
        /// <summary>
        /// All groups are matched with StartsWith, so a prefix also catches longer names that begin
        /// with it. A name such as vo_herostory_x matches "vo" here and "vo_herostory" in
        /// HERO_PREFIXES, so IsRunBank and IsHeroBank both return true for it.
        /// </summary>
        public static readonly string[] RUN_PREFIXES = { ALTAR_OF_HOPE_PREFIX, BATTLE_PREFIX, ENEMY_PREFIX, MERCHANT_PREFIX, SHARED_PREFIX, STAGECOACH_PREFIX, VO_PREFIX };
        public static readonly string[] RUN_BOSS_PREFIXES = { BOSS_PREFIX };
        /// <summary>
        /// MakeHeroBankNames builds one name per entry in this order, and IsHeroBankForClass parses
        /// them back. The "hero" entry also prefix-matches the herostory and heroenemy names.
        /// </summary>
        public static readonly string[] HERO_PREFIXES = { HERO_PREFIX, HEROSTORY_PREFIX, HEROENEMY_PREFIX, VO_HEROSTORY_PREFIX };
        /// <summary>
        /// Both separators are accepted, so splitting and slash searches work on forward-slash and
        /// backslash paths alike.
        /// </summary>
        public static readonly char[] FOLDER_CHARS = { '/', '\\' };
        /// <summary>
        /// IsMasterBank matches by prefix, so "master.strings" (a name TrimBankFilenameToName can
        /// produce) also counts as a master bank.
        /// </summary>
        public const string MASTER_BANK_NAME = "master";
        public const string STRING_BANK_EXTENSION = ".strings.bank";
        public const string ALTAR_OF_HOPE_PREFIX = "altar";
        public const string BATTLE_PREFIX = "battle";
        public const string ENEMY_PREFIX = "enemy";
        public const string MERCHANT_PREFIX = "merchant";
        public const string SHARED_PREFIX = "shared";
        public const string STAGECOACH_PREFIX = "stagecoach";
        public const string VO_PREFIX = "vo";
        public const string BOSS_PREFIX = "boss";
        public const string HERO_PREFIX = "hero";
        public const string HEROSTORY_PREFIX = "herostory";
        public const string HEROENEMY_PREFIX = "heroenemy";
        public const string VO_HEROSTORY_PREFIX = "vo_herostory";
        /// <summary>
        /// MakeBiomeBankName joins this prefix to a biome group tag with an underscore, and
        /// IsBiomeBankForType reads the tag back from after that underscore.
        /// </summary>
        public const string BIOME_PREFIX = "biome";

        /// <summary>
        /// Rebuilt on every access from Unity's streaming assets path and the FMODUnity settings'
        /// target subfolder, always ending in "/". Base-game banks sit directly in it and DLC banks
        /// sit one folder below.
        /// </summary>
        [NotNull]
        public static string BanksFolder => Application.streamingAssetsPath + "/" + Settings.Instance.TargetSubFolder + "/";

        public static bool IsMasterBank(string bankName) => bankName.StartsWith(MASTER_BANK_NAME);

        /// <summary>
        /// Returns true as soon as any run prefix matches. The comparison is case-sensitive, so
        /// "Battle_x" is not a run bank.
        /// </summary>
        public static bool IsRunBank(string bankName)
        {
            foreach (string prefix in RUN_PREFIXES)
            {
                if (bankName.StartsWith(prefix))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsRunBossBank(string bankName)
        {
            foreach (string prefix in RUN_BOSS_PREFIXES)
            {
                if (bankName.StartsWith(prefix))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsHeroBank(string bankName)
        {
            foreach (string prefix in HERO_PREFIXES)
            {
                if (bankName.StartsWith(prefix))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsBiomeBank(string bankName) => bankName.StartsWith(BIOME_PREFIX);

        /// <summary>
        /// Any name that fits none of the four groups counts as always loaded. For example,
        /// "master" matches no group prefix, so it lands here.
        /// </summary>
        public static bool IsAlwaysLoadedBank(string bankName) => !(IsRunBank(bankName) || IsRunBossBank(bankName) || IsHeroBank(bankName) || IsBiomeBank(bankName));

        /// <summary>
        /// Checks whether a hero-family bank name belongs to the given actor data id by comparing
        /// the text after its prefix segment. Example: "heroenemy_abc" starts with "hero", the
        /// first underscore is at 9, and "abc" is compared to actorDataId.
        /// </summary>
        public static bool IsHeroBankForClass(string bankName, string actorDataId)
        {
            if (bankName.StartsWith(HERO_PREFIX))
            {
                // With no underscore, IndexOf gives -1 and the +1 makes it 0, so the whole name is
                // compared. Everything after the first underscore is kept, so "hero_a_b" yields
                // "a_b".
                string heroName = bankName.Substring(bankName.IndexOf('_') + 1);
                return heroName == actorDataId;
            }

            // "vo_herostory" does not start with "hero", so these names reach this branch rather
            // than the one above.
            if (bankName.StartsWith(VO_HEROSTORY_PREFIX))
            {
                // The prefix itself holds an underscore, so the id starts after the second one.
                // For "vo_herostory_abc", start is 3, the next underscore is at 12, and "abc" is
                // compared.
                int start = bankName.IndexOf('_') + 1;
                string heroName = bankName.Substring(bankName.IndexOf('_', start) + 1);
                return heroName == actorDataId;
            }

            return false;
        }

        /// <summary>
        /// Takes the text after the first underscore and compares it with the group tag of the
        /// biome definition looked up by the biome type's name. The biome prefix is not checked
        /// here, so callers such as bank filters would pair this with IsBiomeBank.
        /// </summary>
        public static bool IsBiomeBankForType(string bankName, BiomeType biomeType)
        {
            string biomeGroupTag = bankName.Substring(bankName.IndexOf('_') + 1);
            BiomeDefinition biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
            return biomeGroupTag == biomeDef.m_BiomeGroupTag;
        }

        /// <summary>
        /// Searches only the top level of BanksFolder. DLC subfolders are left to
        /// GetDlcBankFilenames.
        /// </summary>
        [NotNull]
        public static string[] GetBaseGameBankFilenames() => System.IO.Directory.GetFiles(BanksFolder, "*.bank");

        /// <summary>
        /// Collects "*.bank" files from each direct subfolder of BanksFolder. Banks lying directly
        /// in BanksFolder, or nested two levels deep, are not included.
        /// </summary>
        [NotNull]
        public static string[] GetDlcBankFilenames()
        {
            string folder = BanksFolder;

            var dlcBankFilenames = new System.Collections.Generic.List<string>();
            foreach (string subFolder in System.IO.Directory.GetDirectories(folder))
            {
                string[] bankFilenames = System.IO.Directory.GetFiles(subFolder, "*.bank");
                dlcBankFilenames.AddRange(bankFilenames);
            }

            return dlcBankFilenames.ToArray();
        }

        /// <summary>
        /// Gives the FMOD path of a loaded bank, in the "bank:/name" form that TrimBankPathToName
        /// strips. Returns null after logging when the handle fails validation or getPath fails.
        /// </summary>
        [CanBeNull]
        public static string GetBankPath(Bank bank)
        {
            if (!bank.ValidateBank(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid Bank ({validationFailure}).");
                return null;
            }

            RESULT result = bank.getPath(out string path);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(Bank)} path ({result}).");
                return null;
            }

            return path;
        }

        /// <summary>
        /// Turns a bank file path into the bank name used elsewhere: the file name without its last
        /// extension, prefixed with its DLC folder when the file is a DLC bank. Example:
        /// ".../Banks/dlcA/hero_x.bank" gives "dlcA/hero_x", and ".../Banks/master.strings.bank"
        /// gives "master.strings".
        /// </summary>
        [NotNull]
        public static string TrimBankFilenameToName([NotNull] string filename)
        {
            string[] segments = filename.Split(FOLDER_CHARS);
            // dotIndex marks the path segment that holds a dot, which for these listings is the
            // file name. The DLC branch uses it to find the folder just above the file.
            int dotIndex = segments.FindLastIndex(segment => segment.Contains('.'));

            // Looks at the folder two levels up from the file. For a DLC bank that folder is
            // BanksFolder, which holds the base-game banks, so finding any "*.bank" there marks
            // the file as DLC. For a base-game bank it is the folder above BanksFolder.
            System.IO.DirectoryInfo parentDirectoryInfo = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(filename));
            bool isDlcBank = false;
            if (parentDirectoryInfo != null)
            {
                isDlcBank = parentDirectoryInfo.GetFiles("*.bank").Length != 0;
            }

            string bankName;
            if (!isDlcBank)
            {
                bankName = segments.Last();
            }
            else
            {
                // The segment just before the file name is the DLC subfolder. It is joined with
                // "/" so GetDlcNameFromBankName and TrimDlcSubfolderFromBankName can split it
                // again.
                int previousDotIndex = dotIndex - 1;
                string subFolder = segments[previousDotIndex];
                string bankFilename = segments[dotIndex];
                bankName = subFolder + '/' + bankFilename;
            }

            // Only the last extension is cut, so ".strings.bank" files keep ".strings" in their
            // name. Names from the "*.bank" listings always contain a dot here.
            int extensionIndex = bankName.LastIndexOf('.');

            return bankName.Substring(0, extensionIndex);
        }

        /// <summary>
        /// Strips everything up to and including the first "bank:/" marker, so "bank:/master"
        /// becomes "master". A string without the marker is returned unchanged.
        /// </summary>
        [NotNull]
        public static string TrimBankPathToName([NotNull] string bankPath)
        {
            const string BANK_BANK = "bank:/";
            int bankIndex = bankPath.IndexOf(BANK_BANK);
            if (bankIndex == -1)
            {
                return bankPath;
            }

            return bankPath.Substring(bankIndex + BANK_BANK.Length);
        }

        /// <summary>
        /// Drops a DLC folder prefix made by TrimBankFilenameToName, cutting at the last separator.
        /// "dlcA/hero_x" becomes "hero_x", and names without a separator come back as they are.
        /// </summary>
        [NotNull]
        public static string TrimDlcSubfolderFromBankName([NotNull] string bankName)
        {
            int slashIndex = bankName.LastIndexOfAny(FOLDER_CHARS);
            if (slashIndex == -1)
            {
                return bankName;
            }

            return bankName.Substring(slashIndex + 1);
        }

        /// <summary>
        /// Removes "_" + dlcName starting at its last occurrence. Example: "hero_x_dlcA" with
        /// dlcName "dlcA" finds "_dlcA" at 6 and returns "hero_x". Anything after that occurrence
        /// is cut too, not only a trailing suffix.
        /// </summary>
        [NotNull]
        public static string TrimDlcSuffixFromBankName([NotNull] string bankName, [CanBeNull] string dlcName)
        {
            // With a null or empty DLC name there is no suffix to look for, so the name passes
            // through.
            if (string.IsNullOrEmpty(dlcName))
            {
                return bankName;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append('_').Append(dlcName);
            string dlcSuffix = sb.ToString();

            int suffixIndex = bankName.LastIndexOf(dlcSuffix);
            if (suffixIndex == -1)
            {
                return bankName;
            }

            return bankName.Substring(0, suffixIndex);
        }

        /// <summary>
        /// Combines GetBankPath and TrimBankPathToName, giving a loaded bank's name without the
        /// "bank:/" part.
        /// </summary>
        [CanBeNull]
        public static string GetBankName(Bank bank) => TrimBankPathToName(GetBankPath(bank));

        /// <summary>
        /// Returns the DLC folder part of a name made by TrimBankFilenameToName, such as "dlcA"
        /// from "dlcA/hero_x". Returns null for base-game names, which have no separator.
        /// </summary>
        [CanBeNull]
        public static string GetDlcNameFromBankName([NotNull] string bankName)
        {
            int slashIndex = bankName.LastIndexOfAny(FOLDER_CHARS);
            if (slashIndex == -1)
            {
                return null;
            }

            return bankName.Substring(0, slashIndex);
        }

        /// <summary>
        /// Trims the array from GetBaseGameBankFilenames in place and returns that same array, one
        /// name per file.
        /// </summary>
        [NotNull]
        public static string[] GetBaseGameBankNames()
        {
            string[] bankFilenames = GetBaseGameBankFilenames();
            for (var i = 0; i < bankFilenames.Length; i++)
            {
                bankFilenames[i] = TrimBankFilenameToName(bankFilenames[i]);
            }

            return bankFilenames;
        }

        /// <summary>
        /// Same in-place trimming as GetBaseGameBankNames, so each result carries its "dlcFolder/"
        /// prefix.
        /// </summary>
        [NotNull]
        public static string[] GetDlcBankNames()
        {
            string[] bankFilenames = GetDlcBankFilenames();
            for (var i = 0; i < bankFilenames.Length; ++i)
            {
                bankFilenames[i] = TrimBankFilenameToName(bankFilenames[i]);
            }

            return bankFilenames;
        }

        /// <summary>
        /// Gathers event names from every loaded bank and sorts them with the default string
        /// comparer. An event found in more than one bank appears once per bank, and a bank whose
        /// event list can't be read is logged and skipped.
        /// </summary>
        [NotNull]
        public static string[] GetAllEventNames()
        {
            Bank[] loadedBanks = GetLoadedBanks();
            var allEventNames = new System.Collections.Generic.List<string>();
            foreach (Bank bank in loadedBanks)
            {
                if (bank.getEventList(out EventDescription[] eventDescs) != RESULT.OK)
                {
                    string path = GetBankPath(bank);
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get FMOD event list for bank \"{path}\".");
                    continue;
                }

                foreach (EventDescription eventDesc in eventDescs)
                {
                    string eventName = eventDesc.GetEventName();
                    allEventNames.Add(eventName);
                }
            }

            allEventNames.Sort();

            return allEventNames.ToArray();
        }

        /// <summary>
        /// Reports false outside play mode or while the application is quitting, before any FMOD
        /// call. Otherwise it asks RuntimeManager when available, or else checks that the Studio
        /// system's bank is fully LOADED; LOADING or any failed query counts as not loaded.
        /// </summary>
        public static bool IsBankLoaded([NotNull] string bankName)
        {
            if (!Application.isPlaying || ApplicationUtils.IsApplicationQuitting)
            {
                return false;
            }

            if (AudioSystemUtils.IsRuntimeManagerAvailable)
            {
                return RuntimeManager.HasBankLoaded(bankName);
            }

            RESULT result = AudioSystemUtils.StudioSystem.getBank(bankName, out Bank bank);
            if (result != RESULT.OK)
            {
                Debug.LogError($"{nameof(IsBankLoaded)}() couldn't get bank \"{bankName}\" ({result}).");
                return false;
            }

            result = bank.getLoadingState(out LOADING_STATE loadingState);
            if (result != RESULT.OK)
            {
                Debug.LogError($"{nameof(IsBankLoaded)}() couldn't get loading state of bank \"{bankName}\".");
                return false;
            }

            return loadingState == LOADING_STATE.LOADED;
        }

        /// <summary>
        /// Returns every bank the Studio system has loaded, or null after a warning if the list
        /// can't be fetched.
        /// </summary>
        [CanBeNull]
        public static Bank[] GetLoadedBanks()
        {
            RESULT result = AudioSystemUtils.StudioSystem.getBankList(out Bank[] banks);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get loaded banks ({result}).");
                return null;
            }

            return banks;
        }

        /// <summary>
        /// Searches all loaded banks in list order for an event whose full FMOD path equals
        /// eventName, and returns the first bank that holds it. The cost grows with banks times
        /// events, and banks or events whose data can't be read are skipped after a warning.
        /// </summary>
        public static bool TryGetLoadedBank(string eventName, out Bank outBank)
        {
            Bank[] loadedBanks = GetLoadedBanks();
            if (loadedBanks == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get loaded banks.");
                outBank = default;
                return false;
            }

            foreach (Bank bank in loadedBanks)
            {
                RESULT result = bank.getEventList(out EventDescription[] eventDescs);
                if (result != RESULT.OK)
                {
                    string path = GetBankPath(bank);
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get events from bank \"{path}\".");
                    continue;
                }

                foreach (EventDescription eventDesc in eventDescs)
                {
                    result = eventDesc.getPath(out string path);
                    if (result != RESULT.OK)
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get event description path.");
                        continue;
                    }

                    // An exact, case-sensitive match against getPath, so eventName must be the
                    // full event path as FMOD reports it.
                    if (path == eventName)
                    {
                        outBank = bank;
                        return true;
                    }
                }
            }

            outBank = default;
            return false;
        }

        /// <summary>
        /// Builds one name per HERO_PREFIXES entry in the same order, each as prefix + '_' +
        /// actorDataId. For "abc" that is hero_abc, herostory_abc, heroenemy_abc and
        /// vo_herostory_abc, which IsHeroBankForClass maps back to "abc".
        /// </summary>
        [CanBeNull]
        public static string[] MakeHeroBankNames([CanBeNull] string actorDataId)
        {
            if (string.IsNullOrEmpty(actorDataId))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Missing actorDataId for hero bank names.");
                return null;
            }

            var heroBankNames = new string[HERO_PREFIXES.Length];
            for (var i = 0; i < HERO_PREFIXES.Length; ++i)
            {
                string heroPrefix = HERO_PREFIXES[i];
                heroBankNames[i] = heroPrefix + '_' + actorDataId;
            }

            return heroBankNames;
        }

        /// <summary>
        /// Looks up the actor instance by GUID and delegates to the string overload with its
        /// ActorDataId. It returns null with a warning when the GUID fails IsValid or no actor is
        /// found.
        /// </summary>
        [CanBeNull]
        public static string[] MakeHeroBankNames(uint actorGuid)
        {
            if (!actorGuid.IsValid())
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid actor GUID {actorGuid} for hero bank names.");
                return null;
            }

            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get actor {actorGuid} for hero bank names.");
                return null;
            }

            return MakeHeroBankNames(actor.ActorDataId);
        }

        /// <summary>
        /// Builds "biome_" plus the group tag of the biome's definition, so biome types that share
        /// a tag share one bank. Returns null with a warning for a null or invalid biome type.
        /// </summary>
        [CanBeNull]
        public static string MakeBiomeBankName(BiomeType biomeType)
        {
            if (biomeType == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Missing {nameof(BiomeType)} for biome bank name.");
                return null;
            }

            if (!biomeType.IsValid())
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(BiomeType)} \"{biomeType}\".");
                return null;
            }

            BiomeDefinition biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
            return BIOME_PREFIX + '_' + biomeDef.m_BiomeGroupTag;
        }

        /// <summary>
        /// The return value says whether the query worked, and isLoaded is meaningful only when it
        /// returns true. A LOADING or UNLOADING state gives isLoaded false.
        /// </summary>
        public static bool TryGetIsSampleDataLoaded(EventDescription eventDesc, out bool isLoaded)
        {
            if (!eventDesc.ValidateEventDescription(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventDescription)}: {validationFailure}");
                isLoaded = false;
                return false;
            }

            RESULT result = eventDesc.getSampleLoadingState(out LOADING_STATE state);
            if (result != RESULT.OK)
            {
                string eventName = eventDesc.GetEventName();
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)} loading state for \"{eventName}\" ({result}).");
                isLoaded = false;
                return false;
            }

            isLoaded = state == LOADING_STATE.LOADED;
            return true;
        }

        /// <summary>
        /// Passes the raw loading state through so callers can tell LOADING from LOADED or
        /// UNLOADED. loadingState is default whenever the method returns false.
        /// </summary>
        public static bool TryGetSampleDataLoadingState(Bank bank, out LOADING_STATE loadingState)
        {
            if (!bank.ValidateBank(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(Bank)}: {validationFailure}");
                loadingState = default;
                return false;
            }

            RESULT result = bank.getSampleLoadingState(out loadingState);
            if (result != RESULT.OK)
            {
                string path = GetBankPath(bank);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(Bank)} sample loading state for \"{path}\" ({result}).");
                loadingState = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the bank that holds the event through TryGetLoadedBank, then reports that bank's
        /// sample loading state, not the event's own state.
        /// </summary>
        public static bool IsEventLoaded(string eventName)
        {
            if (!TryGetLoadedBank(eventName, out Bank bank))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get loaded bank for event \"{eventName}\".");
                return false;
            }

            RESULT result = bank.getSampleLoadingState(out LOADING_STATE state);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get bank loading state for event \"{eventName}\".");
                return false;
            }

            return state == LOADING_STATE.LOADED;
        }

        /// <summary>
        /// Returns the bank's event descriptions, or null after logging. UnloadBankAsync and
        /// ReleaseEventInstances both rely on this null to skip work.
        /// </summary>
        [CanBeNull]
        public static EventDescription[] GetBankEventDescriptions(Bank bank)
        {
            RESULT result = bank.getEventList(out EventDescription[] eventDescs);
            if (result != RESULT.OK)
            {
                string path = GetBankPath(bank);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get {nameof(EventDescription)}[] from bank \"{path}\".");
                return null;
            }

            return eventDescs;
        }

        /// <summary>
        /// Does nothing and returns true when the event's sample data is already LOADED. Otherwise
        /// it requests the load, and true means FMOD accepted the request. Loading can still be
        /// running, which IsLoadingAnySampleData and WaitForSampleLoading cover.
        /// </summary>
        public static bool LoadSampleData(EventDescription eventDesc)
        {
            if (!eventDesc.ValidateEventDescription(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventDescription)}: {validationFailure}");
                return false;
            }

            if (!TryGetIsSampleDataLoaded(eventDesc, out bool isSampleDataLoaded))
            {
                string eventName = eventDesc.GetEventName();
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't see if {nameof(EventDescription)} \"{eventName}\" is loaded.");
                return false;
            }

            if (isSampleDataLoaded)
            {
                return true;
            }

            RESULT result = eventDesc.loadSampleData();
            if (result != RESULT.OK)
            {
                string eventName = eventDesc.GetEventName();
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't load sample data for \"{eventName}\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the event overload, this asks FMOD to load the bank's sample data without first
        /// checking whether it is already loaded.
        /// </summary>
        public static bool LoadSampleData(Bank bank)
        {
            if (!bank.ValidateBank(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid bank: {validationFailure}");
                return false;
            }

            RESULT result = bank.loadSampleData();
            if (result != RESULT.OK)
            {
                string path = GetBankPath(bank);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't load data for bank \"{path}\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the handle, then asks FMOD to unload the event's sample data; a failed request
        /// is logged and returns false.
        /// </summary>
        public static bool UnloadSampleData(EventDescription eventDesc)
        {
            if (!eventDesc.ValidateEventDescription(out string validationFailure))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Invalid {nameof(EventDescription)}: {validationFailure}");
                return false;
            }

            RESULT result = eventDesc.unloadSampleData();
            if (result != RESULT.OK)
            {
                string eventName = eventDesc.GetEventName();
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't unload sample data for \"{eventName}\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// With RuntimeManager available, the load goes through it and true is returned unless it
        /// throws. The loadSampleData argument is only passed on in that branch.
        /// </summary>
        public static bool TryLoadBank(string bankName, bool loadSampleData = true)
        {
            try
            {
                if (AudioSystemUtils.IsRuntimeManagerAvailable)
                {
                    RuntimeManager.LoadBank(bankName, loadSampleData);
                    return true;
                }
                else
                {
                    // The fallback hands bankName to loadBankFile, which takes a file name.
                    // Success then also needs the returned handle to be valid.
                    RESULT result = AudioSystemUtils.StudioSystem.loadBankFile(bankName, LOAD_BANK_FLAGS.NORMAL, out Bank bank);
                    if (result != RESULT.OK)
                    {
                        Debug.LogError($"{nameof(TryLoadBank)}() couldn't load bank \"{bankName}\" ({result}).");
                        return false;
                    }

                    return bank.isValid();
                }
            }
            catch (BankLoadException)  // FMODUnity.RuntimeManager.LoadBank() may throw BankLoadException.
            {
                return false;
            }
        }

        /// <summary>
        /// Unloads through RuntimeManager when available, otherwise by fetching the bank from the
        /// Studio system by name. Failures are logged, not thrown.
        /// </summary>
        public static void UnloadBank(string bankName)
        {
            if (AudioSystemUtils.IsRuntimeManagerAvailable)
            {
                RuntimeManager.UnloadBank(bankName);
            }
            else
            {
                RESULT result = AudioSystemUtils.StudioSystem.getBank(bankName, out Bank bank);
                if (result != RESULT.OK)
                {
                    Debug.LogError($"{nameof(UnloadBank)}() couldn't get bank \"{bankName}\" to unload ({result}).");
                    return;
                }

                result = bank.unload();
                if (result != RESULT.OK)
                {
                    Debug.LogError($"{nameof(UnloadBank)}() couldn't unload bank \"{bankName}\" ({result}).");
                }
            }
        }

        /// <summary>
        /// Iterator that, when allowFadeout is set, waits one frame at a time until each event in
        /// the bank has stopped playing, then unloads the bank. An event that keeps playing, such
        /// as a loop, holds the coroutine here indefinitely.
        /// </summary>
        public static IEnumerator UnloadBankAsync(string bankName, bool allowFadeout = true)
        {
            RESULT result = AudioSystemUtils.StudioSystem.getBank(bankName, out Bank bank);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get bank \"{bankName}\" ({result}).");
                yield break;
            }

            if (allowFadeout)
            {
                EventDescription[] eventDescs = GetBankEventDescriptions(bank);
                if (eventDescs == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't get FMOD EventDescription list for bank \"{bankName}\".");
                    yield break;
                }

                // Events are waited on one after another, and an event that already passed the
                // check is not looked at again while later ones finish.
                foreach (EventDescription eventDesc in eventDescs)
                {
                    string eventName = eventDesc.GetEventName();
                    while (AudioEventUtils.IsEventPlaying(eventName))
                    {
                        yield return null;
                    }
                }
            }

            // When RuntimeManager is available, it is told to unload the bank, and bank.unload()
            // is still called on the handle fetched at the start.
            if (AudioSystemUtils.IsRuntimeManagerAvailable)
            {
                RuntimeManager.UnloadBank(bankName);
            }

            result = bank.unload();
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't unload bank \"{bankName}\" ({result}).");
            }
        }

        /// <summary>
        /// Releases every live instance of every event in the bank. Unless resetUserData is false,
        /// each instance's user data is first set to IntPtr.Zero. A failed reset is logged and the
        /// release still goes ahead.
        /// </summary>
        public static void ReleaseEventInstances(Bank bank, bool resetUserData = true)
        {
            EventDescription[] eventDescs = GetBankEventDescriptions(bank);
            if (eventDescs.IsNullOrEmpty())
            {
                return;
            }

            foreach (EventDescription eventDesc in eventDescs)
            {
                EventInstance[] eventInsts = eventDesc.GetEventInstances();
                if (eventInsts.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (EventInstance eventInst in eventInsts)
                {
                    if (resetUserData)
                    {
                        RESULT result = eventInst.setUserData(System.IntPtr.Zero);
                        if (result != RESULT.OK)
                        {
                            string bankPath = GetBankPath(bank);
                            string eventPath = eventDesc.GetEventName();
                            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't set user data of {nameof(EventInstance)} to zero for \"{eventPath}\" in \"{bankPath}\" bank ({result}).");
                        }
                    }

                    RESULT rv = eventInst.release();
                    if (rv != RESULT.OK)
                    {
                        string bankPath = GetBankPath(bank);
                        string eventPath = eventDesc.GetEventName();
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't release {nameof(EventInstance)} for \"{eventPath}\" in \"{bankPath}\" bank ({rv}).");
                    }
                }
            }
        }

        /// <summary>
        /// Loads a bank file straight through the Studio system with NORMAL flags, bypassing
        /// RuntimeManager and requesting no sample data. bank holds whatever loadBankFile returned,
        /// even on failure.
        /// </summary>
        public static bool TryLoadBankMetadata(string bankName, out Bank bank)
        {
            RESULT result = AudioSystemUtils.StudioSystem.loadBankFile(bankName, LOAD_BANK_FLAGS.NORMAL, out bank);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't load bank \"{bankName}\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Defers to RuntimeManager when available. Otherwise it returns true at the first bank
        /// whose sample state is LOADING, skips banks whose state can't be read, and returns false
        /// for an empty list or a failed list query.
        /// </summary>
        public static bool IsLoadingAnySampleData()
        {
            if (AudioSystemUtils.IsRuntimeManagerAvailable)
            {
                return RuntimeManager.AnySampleDataLoading();
            }

            RESULT result = AudioSystemUtils.StudioSystem.getBankList(out Bank[] banks);
            if (result != RESULT.OK)
            {
                Debug.LogError($"{nameof(IsLoadingAnySampleData)}() couldn't get bank list ({result}).");
                return false;
            }

            bool isLoadingAnySampleData = false;
            if (!banks.IsNullOrEmpty())
            {
                foreach (Bank bank in banks)
                {
                    result = bank.getSampleLoadingState(out LOADING_STATE loadingState);
                    if (result != RESULT.OK)
                    {
                        Debug.LogError($"{nameof(IsLoadingAnySampleData)}() couldn't get bank loading state ({result}).");
                    }
                    else if (loadingState == LOADING_STATE.LOADING)
                    {
                        isLoadingAnySampleData = true;
                        break;
                    }
                }
            }

            return isLoadingAnySampleData;
        }

        /// <summary>
        /// Blocks the calling thread until pending sample loads finish, through RuntimeManager or
        /// the Studio system's flushSampleLoading. A failure is only logged.
        /// </summary>
        public static void WaitForSampleLoading()
        {
            if (AudioSystemUtils.IsRuntimeManagerAvailable)
            {
                RuntimeManager.WaitForAllSampleLoading();
            }
            else
            {
                RESULT result = AudioSystemUtils.StudioSystem.flushSampleLoading();
                if (result != RESULT.OK)
                {
                    Debug.LogError($"{nameof(WaitForSampleLoading)}() failed ({result}).");
                }
            }
        }
    }
}
