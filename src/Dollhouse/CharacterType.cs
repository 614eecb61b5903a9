namespace Dollhouse
{
    /// <summary>
    /// The playable characters; the value is IPlayerState.characterID. Values from the character ids
    /// used as numbers in the scripts (King 1, Alice 2, Ivy 3, Katherine 4, Dahlia 5, Evelyn 6, Rose 7,
    /// Vesper 8, Faith 10, Stephan 11, Manni 13) and the order of the versus statistics switch.
    /// Manni is the last: spawns as Manni pick a random character below it.
    /// </summary>
    public enum CharacterType
    {
        Marie = 0,
        King,
        Alice,
        Ivy,
        Katherine,
        Dahlia,
        Evelyn,
        Rose,
        Vesper,
        Ravenna,
        Faith,
        Stephan,
        Gray,
        Manni,
    }
}
