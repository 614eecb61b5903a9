namespace Dollhouse.AI
{
    /// <summary>
    /// The moment a pursuer taunts in (picks the taunt list of its character).
    /// </summary>
    public enum MonsterTauntType
    {
        Normal,
        Chase,
        PartTwoChase,
        AttackedPlayer,
        KilledByPlayer,
        FocusDenied,
        TriggeredScare,
    }
}
