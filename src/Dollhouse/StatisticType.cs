namespace Dollhouse
{
    /// <summary>
    /// The player statistics kept by StatisticsManager. The member names are the stat names sent to
    /// and read from the platform (ToString()), so they must not change; the values only key a dictionary.
    /// </summary>
    public enum StatisticType
    {
        archivedMemories,
        bottlesCollected,
        chalksCollected,
        chargesCollected,
        doodlesPlanted,
        exp,
        keysCollected,
        killCount,
        mannequinsDestroyed,
        maxLvlReached,
        mpExp,
        recollPlayCount,
        recsCollected,
        spPlayCount,
        versusAlicePlayed,
        versusAliceWon,
        versusDahliaPlayed,
        versusDahliaWon,
        versusEvelynPlayed,
        versusEvelynWon,
        versusFaithPlayed,
        versusFaithWon,
        versusGrayPlayed,
        versusGrayWon,
        versusIvyPlayed,
        versusIvyWon,
        versusKatherinePlayed,
        versusKatherineWon,
        versusKingPlayed,
        versusKingWon,
        versusManniPlayed,
        versusManniWon,
        versusMariePlayed,
        versusMarieWon,
        versusReveraPlayed,
        versusReveraWon,
        versusRosePlayed,
        versusRoseWon,
        versusStephanPlayed,
        versusStephanWon,
        versusVesperPlayed,
        versusVesperWon,
    }
}
