namespace Assets.Code.Actor
{
    /// <summary>
    /// Kinds of timeline an actor can play for skills, spawning and death.
    /// </summary>
    public enum ActorTimelineTypes
    {
        Skill,
        Skill_Riposte,
        Skill_ActOut,
        Spawn,
        Death
    }
}
