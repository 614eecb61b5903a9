namespace Dollhouse
{
    /// <summary>
    /// The sort filters of the theatre grid. The value indexes theatreGridFilterText and RotateFilter
    /// steps it up and wraps back to UNSORTED, so UNSORTED is 0 (order of the rest inferred).
    /// </summary>
    public enum MoviesFilter
    {
        UNSORTED,
        ALPHABETICAL,
        MOST_RECENT,
        FAVOURITES,
    }
}
