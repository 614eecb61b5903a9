namespace Dollhouse.AI
{
    /// <summary>
    /// The kind of pursuer (its looks, taunts and scares). None (0) is Rose's pursuer and the
    /// "no debug override" default; saved in the enhancement list of the progress data.
    /// </summary>
    public enum MonsterScareType
    {
        None,
        Alice,
        Dahlia,
        Evelyn,
        Ivy,
        Katherine,
        Vesper,
        Prison,
        FinalBoss,
        Mannequin,
        Faith,
        Bullet,
    }
}
