namespace Dollhouse
{
    /// <summary>
    /// Keys of the characters' own abilities. AbilityEnabler uses the values directly as character
    /// ids (see CharacterType); Flash is ability id 0, the flash that every character has.
    /// </summary>
    public enum CharacterAbilityType
    {
        Flash = 0,  // ability id 0 (compared with ability ids)
        Marie = 0,  // character id
        Dahlia = 5,
        Evelyn = 6,
        Vesper = 8,
        Gray = 12,
    }
}
