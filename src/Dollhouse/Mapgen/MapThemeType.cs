namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The look and content set of a generated level. None (0) is "no theme", used to clear the
    /// theme cache. The others are only compared by name and used as dictionary keys (order inferred
    /// from the tape order in PauseMenuController).
    /// </summary>
    public enum MapThemeType
    {
        None,
        Hedge,
        House,
        Hotel,
        Hospital,
        Hollywood,
        Hallway,
        Hoosegow,
        Hell,
        Test,
    }
}
