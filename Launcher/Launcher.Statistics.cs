using Dollhouse;
using UnityEngine;

public static partial class Launcher
{
    /// <summary>
    /// The end-of-level reckoning's data: the EXP steps of the evidence (doodle) unlocks, and the
    /// reviewers' scoring tiers and phrases. Three phrase sets per reviewer (the code draws one of
    /// the first three), one phrase per star count, the phrase being its own localisation id.
    /// </summary>
    static partial void StatisticsScene(BootScene boot)
    {
        // Levels 1 to 4: level 1 from the start, one more every 2 EXP, full at 6.
        boot.Game.evidenceExpPoints = new int[] { 0, 2, 2, 2 };

        ReviewController review = boot.Managers.GetComponentInChildren<ReviewController>(true);
        review.scoringInfo = new ReviewScoring
        {
            recordingCountTiers = new int[] { 5, 10, 15 },
            // Seconds spent, fewer is better; clues collected, more is better; detections, fewer is better.
            timerTiers = new float[] { 600f, 300f, 120f },
            memoriesTiers = new int[] { 1, 3, 5 },
            detectedTiers = new int[] { 5, 3, 1 },
            tokenPerTier = new int[] { 1, 2, 3 },
            expTierList = new int[] { 50, 100, 150 },
        };
        review.theCollectorReview = Reviews("collector");
        review.laExpressReview = Reviews("laexpress");
        review.dailyInsiderReview = Reviews("dailyinsider");
        review.sunsetTimesReview = Reviews("sunsettimes");
    }

    private static ReviewPhrases[] Reviews(string reviewer)
    {
        ReviewPhrases[] sets = new ReviewPhrases[3];
        for (int i = 0; i < sets.Length; i++)
        {
            string id = "review_" + reviewer + "_" + i;
            sets[i] = new ReviewPhrases
            {
                reviewerName = reviewer,
                star1 = new[] { new LocalizationStringPair { localID = id + "_star1", value = id + "_star1" } },
                star2 = new[] { new LocalizationStringPair { localID = id + "_star2", value = id + "_star2" } },
                star3 = new[] { new LocalizationStringPair { localID = id + "_star3", value = id + "_star3" } },
            };
        }
        return sets;
    }
}
