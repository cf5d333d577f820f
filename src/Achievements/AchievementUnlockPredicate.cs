/*
 * Delegate that decides from an achievement definition whether it should unlock.
 */
namespace Assets.Code.Achievements
{
    public delegate bool AchievementUnlockPredicate(AchievementDefinition achievementDef);
}
