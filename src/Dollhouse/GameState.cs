namespace Dollhouse
{
    /// <summary>
    /// Which screen or phase the game is in (DollhouseAPI.gameState). Only compared by name;
    /// Transition is first so that a fresh API is in no menu until one is shown (order inferred).
    /// </summary>
    public enum GameState
    {
        Transition,
        InMainMenu,
        InMPMenu,
        InGame,
        PlayingGame,
        PauseMenu,
        LoadoutMenu,
        Profiler,
        ProfilerBack,
        MovieEditor,
        MovieEditorBack,
        InScoreboard,
        TutorialPopup,
        DeathUI,
        PhotoMode,
    }
}
