using UnityEngine;
using Assets.Code.Game;
using Assets.Code.Utils;

public class GameModeOverrideBhv : SingletonMonoBehaviour<GameModeOverrideBhv>
{
    public bool IsInCurrentGameMode;

    protected override void Initialize() 
    {
        base.Initialize();
    }

    public GameModeType GetGameModeOverride()
    {
        // Null means no override is applied.
        GameModeType gameMode = null;

        // An unset or empty preference leaves the override null.
        string gameModeStr = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_GAME_MODE);

        if (!StringUtils.IsNullOrEmpty(gameModeStr))
        {
            // Upper-cased first, so a lower- or mixed-case preference reaches the cast in upper
            // case.
            GameModeType gameModeParseResult = CustomEnum<GameModeType>.Cast(gameModeStr.ToUpper());

            // Only a parsed game mode that is neither undetermined nor the size marker
            // is used as the game mode override.
            if ((gameModeParseResult != null) &&
                (gameModeParseResult != GameModeType.UNDETERMINED && gameModeParseResult != GameModeType.SIZE))
            {
                gameMode = gameModeParseResult;
            }
        }

        return gameMode;
    }
}
