namespace Dollhouse
{
    /// <summary>
    /// What killed the player (passed to GameController.OnPlayerDeath and LevelKilledEvent).
    /// </summary>
    public enum DeathType
    {
        Monster,
        Mannequin,
        Fire,
        Explosion,
    }
}
