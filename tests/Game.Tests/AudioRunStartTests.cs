using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Subtitles;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A run's audio through the start (the first run from hero select through the road's ambush and the inn into the next
    /// region, Farm): each mode's ambience plays while in it and stops after it, the region's music while driving and the
    /// inn's at the inn, the stagecoach's loop while driving; the narrator speaks at the battle's kill and victory, on the return
    /// from it, at the inn's region choice and at the region's start once its title ends, each line's subtitle shown. One run is
    /// shared by the tests.
    /// </summary>
    public class AudioRunStartTests
    {
        private static string[] Run => StartHarness.Shared<AudioPlayer>(9000, "next region");

        // On each mode entered (the run's first stop, hero select, the ambush and its results, the inn, the embark, Farm), the
        // music and ambience events playing: the mode's own, none of the last mode's.
        [Fact]
        public void EachModesAmbienceAndMusicPlayWhileInItAndStopAfterIt()
        {
            Assert.Equal(new[]
            {
                "DRIVING: music/valleyintro/driving, ambience/driving",
                "HERO_SELECT: music/valleyintro/driving, ambience/hero_select",
                "DRIVING: music/valleyintro/driving, ambience/driving",
                "COMBAT: music/valleyintro/combat, ambience/combat",
                "RESULTS: music/valleyintro/combat, ambience/combat_results",
                "DRIVING: music/valleyintro/driving, ambience/driving",
                "INN: music/inn, ambience/inn",
                "EMBARK: music/inn, ambience/embark",
                "DRIVING: music/farm/driving, ambience/driving",
            }, Run.Where(s => s.StartsWith("audio ")).Select(s => s.Substring(6)));
        }

        // The narrator's lines, each with its subtitle shown: the battle's first kill and its victory, the road on the return from
        // it, the region chosen at the inn (its card's sound first), and Farm's start after its title.
        [Fact]
        public void TheNarratorSpeaksAtTheBattlesKillAndVictoryTheInnsRegionChoiceAndTheRegionsStartWithSubtitles()
        {
            Assert.Equal(new[]
            {
                "narration monster_kill_first_0 in COMBAT: shown \"The first of them falls, and the rest take note.\"",
                "narration combat_victory_0 in RESULTS: shown \"The road is ours again, for now.\"",
                "narration return_from_combat_0 in DRIVING ValleyIntro: shown \"Wounds bound, the wheels turn once more.\"",
                "sfx ui/inn/biome_select in INN",
                "narration biome_select_0 in INN: shown \"The road ahead is chosen; there is no turning back.\"",
                "narration biome_start_0 in DRIVING Farm: shown \"New ground beneath the wheels, and new dangers with it.\"",
            }, Run.Where(s => s.StartsWith("narration ") || s.StartsWith("sfx ")));
        }

        // The screens' sounds as they first start after the main menu, each in its mode (none an invalid event reference): a node
        // entered, the tutorial archive's hover, the loot taken, the inn's tab and sub-screen, bounty hunter and embark (before and
        // after a region is chosen), the embark's relationship outro, the embark left and the minimap shown (the battle's sounds and
        // the relationship test's outcome, which follow its rolls, aside).
        [Fact]
        public void TheScreensSoundsPlayInTheirModes()
        {
            Assert.Equal(new[]
            {
                "ui node/click_to_enter in DRIVING", "ui mouseover in HERO_SELECT", "ui click_confirm in DRIVING", "ui reward/take_all in RESULTS",
                "ui tab_click in INN", "ui sub_screen/enter in INN", "ui sub_screen/exit in INN", "ui inn/hunter_available in INN",
                "ui inn/embark_without_destination in INN", "ui inn/biome_select in INN", "ui inn/embark_with_destination in INN",
                "ui embark/relationship_outro in EMBARK", "ui embark/exit in EMBARK", "ui minimap/show in DRIVING",
            }, Run.Where(s => s.StartsWith("ui ") && !s.Contains("main_menu") && !s.Contains("relationship_test") && !s.EndsWith(" in COMBAT")));
        }

        // The stagecoach's loop (StagecoachSfxBhv beside the driving audio) plays while driving, and only then.
        [Fact]
        public void TheStagecoachsLoopPlaysWhileDrivingOnly()
        {
            Assert.Equal(new[]
            {
                "coach DRIVING: loop", "coach HERO_SELECT: silent", "coach DRIVING: loop", "coach COMBAT: silent", "coach RESULTS: silent",
                "coach DRIVING: loop", "coach INN: silent", "coach EMBARK: silent", "coach DRIVING: loop",
            }, Run.Where(s => s.StartsWith("coach ") && !s.StartsWith("coach fastTravel")));
        }

        // Fast travel between stops (the stagecoach's CanFastTravel): on the road from the start stop to hero select it starts once the
        // coach is up to speed in the lane's first half and ends at its half, each with its sound; the run's log has no exception.
        [Fact]
        public void FastTravelStartsAndEndsBetweenStopsWithItsSounds()
        {
            string[] coach = Run.Where(s => s.StartsWith("coach ")).ToArray();
            Assert.Equal(new[] { "coach DRIVING: loop", "coach fastTravelStart in DRIVING", "coach fastTravelEnd in DRIVING", "coach HERO_SELECT: silent" }, coach[..4]);
            Assert.DoesNotContain(Run, s => s.StartsWith("Exception"));
        }
    }

    // The inn player who picks Farm at the inn and drives on in it: on each mode entered it notes the ambience and music events
    // playing (those the bank lists) and whether the stagecoach's loop plays, and each narration line as it starts, with the mode, the subtitle's text and whether the
    // subtitles' canvas shows it, fast travel's sounds and each screen sound (the bank's ui events) as they first start, and any exception logged; it quits once Farm's start has been narrated.
    public class AudioPlayer : InnPlayer
    {
        private string[] m_loops, m_ui;
        private readonly System.Collections.Generic.HashSet<string> m_uiHeard = new System.Collections.Generic.HashSet<string>();
        private GameModeType m_noted;
        private string m_narration;
        private bool m_cardSound;
        private readonly System.Collections.Generic.HashSet<string> m_coachSounds = new System.Collections.Generic.HashSet<string>();

        protected override bool DrivesOn => true;

        private void Awake() => Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) Seen.Add("Exception: " + message); };

        // The embark waits while the narrator speaks (the region chosen), so the region's start is not spoken over.
        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.EMBARK || !NarrationMgr.Instance.IsPlaying) base.InMode(mode);
        }

        protected override void Update()
        {
            base.Update();
            if (!Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || !SingletonMonoBehaviour<NarrationMgr>.HasInstance()) return;
            GameModeType mode = GameModeMgr.CurrentMode;
            if (mode != m_noted && Notes(mode) && mode != GameModeType.UNDETERMINED && mode != GameModeType.LOADING)
            {
                m_loops ??= File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "Banks/master.bank")).Select(l => l.Split(' ')[0])
                    .Where(e => e.StartsWith("event:/ambience/") || e.StartsWith("event:/music/")).ToArray();
                Seen.Add($"audio {mode.GetName()}: {string.Join(", ", m_loops.Where(AudioEventUtils.IsEventPlaying).Select(e => e.Substring(7)))}");
                Seen.Add($"coach {mode.GetName()}: {(AudioEventUtils.IsEventPlaying("event:/sfx/stagecoach/loop") ? "loop" : "silent")}");
            }
            foreach (string sound in new[] { "fastTravelStart", "fastTravelEnd" })
            {
                bool playing = AudioEventUtils.IsEventPlaying("event:/sfx/stagecoach/" + sound);
                if (playing && !m_coachSounds.Contains(sound)) Seen.Add($"coach {sound} in {mode.GetName()}");
                if (playing) m_coachSounds.Add(sound); else m_coachSounds.Remove(sound);
            }
            m_noted = mode;
            m_ui ??= File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "Banks/master.bank")).Select(l => l.Split(' ')[0]).Where(e => e.StartsWith("event:/ui/")).ToArray();
            foreach (string e in m_ui) if (AudioEventUtils.IsEventPlaying(e) && m_uiHeard.Add(e)) Seen.Add($"ui {e.Substring(10)} in {mode.GetName()}");
            if (!m_cardSound && AudioEventUtils.IsEventPlaying("event:/ui/inn/biome_select")) { Seen.Add("sfx ui/inn/biome_select in " + mode.GetName()); m_cardSound = true; }
            string narration = NarrationMgr.Instance.IsPlaying ? NarrationMgr.Instance.GetCurrentAudioEventId() : null;
            if (narration != null && narration != m_narration)
            {
                Seen.Add(Heard(narration, mode));
                if (narration.Contains("biome_start") && RunBhv.ActiveBiome.GetName() == Region) Application.Quit();
            }
            m_narration = narration;
        }

        // The narration line playing whose event names the given part, as Heard notes it; null while none plays.
        public static string Narrating(string part)
        {
            if (!SingletonMonoBehaviour<NarrationMgr>.HasInstance() || !NarrationMgr.Instance.IsPlaying) return null;
            string narration = NarrationMgr.Instance.GetCurrentAudioEventId();
            return narration.Contains(part) ? Heard(narration, GameModeMgr.CurrentMode) : null;
        }

        // The narration line playing, the mode (and the region while driving) and its subtitle, shown or hidden.
        public static string Heard(string narration, GameModeType mode)
        {
            SubtitlesMgr subtitles = SubtitlesMgr.Instance;
            var text = (DataContextBhv)typeof(SubtitlesMgr).GetField("m_dataContextBhv", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(subtitles);
            var canvas = (Canvas)typeof(SubtitlesMgr).GetField("m_subtitlesCanvas", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(subtitles);
            string where = mode == GameModeType.DRIVING ? "DRIVING " + RunBhv.ActiveBiome.GetName() : mode.GetName();
            return $"narration {narration.Substring("event:/narration/".Length)} in {where}: {(canvas.enabled ? "shown" : "hidden")} \"{text.GetStringValue(SubtitlesUtils.DATA_CONTEXT_KEY_SUBTITLES_TEXT)}\"";
        }
    }
}
