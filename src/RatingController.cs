/*
 * Rates a finished level in four categories and turns each into a newspaper-style review.
 * ReviewController registers itself with the DollhouseAPI on Start, and GetResults computes tiers
 * on its first call through RunRatingSystem. That method fills recTier, timTier, memTier and
 * detTier from play stats and the ReviewScoring thresholds. Each GetResults call maps one category
 * to a publisher name, token and exp amounts from the per-tier arrays, and a localized quote from
 * that tier's star1, star2 or star3 phrases. Reset clears the tiers so the next GetResults
 * recomputes them.
 */
using UnityEngine;
using UnityEngine.UI;
using Dollhouse;

public class RatingPopupInfo : MonoBehaviour
{
  // Public variables
  public Text paperText;
  public Text resultsText;
  public Text quoteText;
  public Text reviewerText;
  public Text tokenText;
  public Text expText;
}

[System.Serializable]
public class ReviewPhrases
{
  public string reviewerName;
  public LocalizationStringPair[] star3;
  public LocalizationStringPair[] star2;
  public LocalizationStringPair[] star1;
}

[System.Serializable]
public class ReviewScoring
{
  /// <summary>
  /// Every array is indexed by tier: the threshold arrays decide which tier a stat reaches, and
  /// tokenPerTier and expTierList give the reward for that tier.
  /// </summary>
  public int[] recordingCountTiers;
  public float[] timerTiers;
  public int[] memoriesTiers;
  public int[] detectedTiers;
  public int[] tokenPerTier;
  public int[] expTierList;
}

public class ReviewOutputGroup
{
  public string publisher;
  public string quote;
  public int tokenCount;
  public int exp;
  public int tierLevel;

  public ReviewOutputGroup()
  {
    publisher = string.Empty;
    quote = string.Empty;
    tokenCount = 0;
    exp = 0;
    // tierLevel -1 marks a group whose tier was never set.
    tierLevel = -1;
  }
}

public class ReviewController : MonoBehaviour
{
  // Public visible to the editor

  public ReviewPhrases[] theCollectorReview;
  public ReviewPhrases[] laExpressReview;
  public ReviewPhrases[] dailyInsiderReview;
  public ReviewPhrases[] sunsetTimesReview;

  public ReviewScoring scoringInfo;



  // Private - Review logic
  private DollhouseAPI _api = null;

  // Done flags
  private bool tokenAdded = false;
  
  // Gameplay stats
  private float timeSpent = 0;
  private int memoriesUsed = 0;
  private int timesDetected = 0;

  // Processed stats
  private int recTier = -1;
  private int timTier = -1;
  private int memTier = -1;
  private int detTier = -1;


  // Called when Scene Starts or prefab's this isable and enabled
  void Start ()
  {
    // Reset fetches the DollhouseAPI singleton, so it runs before _api is used for registration.
    Reset();

    if(_api != null)
    {
      _api.reviewer = this;
    }
  }

  private void OnDestroy()
  {
    if(_api != null)
    {
      _api.reviewer = null;
    }
  }

  public bool BetterThanOneStar
  {
    get 
    {
      // Requires every category above tier 0, whereas HasData below only requires that each
      // category has been computed.
      return (recTier > 0 && timTier > 0 && memTier > 0 && detTier > 0);
    }
  }

  public bool HasData
  {
    get 
    {
      return (recTier > -1 && timTier > -1 && memTier > -1 && detTier > -1);
    }
  }

  private void RunRatingSystem()
  {
    // Multiplayer doesn't have a timer
    if(!_api.gameManager.IsSinglePlayer)
    {
      return;
    }

    // Dev version only!!
    if(_api != null)
    {
    if(_api.gameManager != null)
    {
        // With a game manager present, time spent is the countdown maximum minus the time left,
        // floored at zero; otherwise it is set one above the first timer threshold.
        timeSpent = _api.countDownTimer.COUNTDOWNMAX - _api.progressData.countDownTimer;
		if (timeSpent < 0f)
		{
			timeSpent = 0f;
		}
    }
    else
    {
      // YOU FORGOT SOMETHING IN THE TEST SCENE!
      timeSpent = scoringInfo.timerTiers[0] + 1;
    }

    memoriesUsed = _api.levelProgress.collectedClues.Count;
    // timesDetected is set to one above the first detectedTiers threshold rather than read from
    // play.
    timesDetected = scoringInfo.detectedTiers[0] + 1;
    }
    else
    {
      // When _api is null, fixed values derived from the first threshold of each array are used.
      timeSpent = scoringInfo.timerTiers[0] + 1;
      memoriesUsed = scoringInfo.memoriesTiers[0] - 1;
      timesDetected = scoringInfo.detectedTiers[0] + 1;
    }

    // The recording category is fixed at tier 2; the others start at -1 and stay there if no
    // threshold matches.
    recTier = 2;
    timTier = -1;
    memTier = -1;
    detTier = -1;
    // Each loop keeps the last matching index, so the tier depends on array order; e.g. timerTiers
    // {600, 300, 120} with 250 seconds matches indices 0 and 1, giving tier 1.
    for(int i = 0; i < scoringInfo.timerTiers.Length; i++)
    {
      if (timeSpent <= scoringInfo.timerTiers[i])
      {
        timTier = i;
      }
    }

    // Memories must reach a threshold (>=), while time and detections must stay at or under one
    // (<=).
    for(int i = 0; i < scoringInfo.memoriesTiers.Length; i++)
    {
      if (memoriesUsed >= scoringInfo.memoriesTiers[i])
      {
        memTier = i;
      }
    }

    for(int i = 0; i < scoringInfo.detectedTiers.Length; i++)
    {
      if (timesDetected <= scoringInfo.detectedTiers[i])
      {
        detTier = i;
      }
    }

    if(!tokenAdded && _api != null)
    {
      int recToken = scoringInfo.tokenPerTier.Length;
      int tokenEarnings = 0;
      tokenEarnings += (recTier >= 0 && recTier < recToken) ? scoringInfo.tokenPerTier[recTier] : 0;
      tokenEarnings += (timTier >= 0 && timTier < recToken) ? scoringInfo.tokenPerTier[timTier] : 0;
      tokenEarnings += (memTier >= 0 && memTier < recToken) ? scoringInfo.tokenPerTier[memTier] : 0;
      tokenEarnings += (detTier >= 0 && detTier < recToken) ? scoringInfo.tokenPerTier[detTier] : 0;
      // tokenAdded doubles as the computed flag: GetResults builds a result only once it is true,
      // and in multiplayer the early return leaves it false, so GetResults returns null there.
      tokenAdded = true;
    }
  }

  public void Reset()
  {
    _api = Singleton<DollhouseAPI>.Instance;

    // Reactivates this object and clears all tiers; with tokenAdded false, the next GetResults
    // runs RunRatingSystem again.
    gameObject.SetActive(true);
    recTier = -1;
    timTier = -1;
    memTier = -1;
    detTier = -1;
    tokenAdded = false;
  }

  public ReviewOutputGroup GetResults(int target)
  {
    ReviewOutputGroup result = null;
    if(!tokenAdded)
    {
      RunRatingSystem();
    }

    if(tokenAdded)
    {
      result = new ReviewOutputGroup();
      ReviewPhrases phraseSelect = null;
      int finalPicks = 0;
      // target 0 to 3 selects recording, time, memories or detections; any other value yields
      // null.
      switch(target)
      {
        case 0:
        {
          // The Collector
          result.publisher = "THE COLLECTOR";
          result.quote = string.Empty;
          // Token and exp are zero when the tier is negative or not below tokenPerTier's length.
          result.tokenCount = (recTier >= 0 && recTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.tokenPerTier[recTier] : 0;
          result.exp = (recTier >= 0 && recTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.expTierList[recTier] : 0;
          // Integer Random.Range excludes its upper bound, so one of the first three ReviewPhrases
          // entries is chosen, and each review array needs at least three.
          phraseSelect = theCollectorReview[Random.Range(0, 3)];
          finalPicks = recTier;
        }
        break;

        case 1:
        {
          // LA Express
          result.publisher = "L.A. EXPRESS";
          result.quote = string.Empty;
          result.tokenCount = (timTier >= 0 && timTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.tokenPerTier[timTier] : 0;
          result.exp = (timTier >= 0 && timTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.expTierList[timTier] : 0;
          phraseSelect = laExpressReview[Random.Range(0, 3)];
          finalPicks = timTier;
        }
        break;

        case 2:
        {
          // Daily Insider / Inquisitor
          result.publisher = "DAILY INSIDER";
          result.quote = string.Empty;
          result.tokenCount = (memTier >= 0 && memTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.tokenPerTier[memTier] : 0;
          result.exp = (memTier >= 0 && memTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.expTierList[memTier] : 0;
          phraseSelect = dailyInsiderReview[Random.Range(0, 3)];
          finalPicks = memTier;
        }
        break;

        case 3:
        {
          // Sunset Times
          result.publisher = "SUNSET TIMES";
          result.quote = string.Empty;
          result.tokenCount = (detTier >= 0 && detTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.tokenPerTier[detTier] : 0;
          result.exp = (detTier >= 0 && detTier < scoringInfo.tokenPerTier.Length) ? scoringInfo.expTierList[detTier] : 0;
          phraseSelect = sunsetTimesReview[Random.Range(0, 3)];
          finalPicks = detTier;
        }
        break;

        default:
        {
          result = null;
        }
        break;
      }

      // A tier outside tokenPerTier discards the result. Tiers 0, 1 and 2 draw from star1, star2
      // and star3; a tier above 2 or an empty phrase list leaves the quote empty while still
      // setting tierLevel.
      if(result != null && phraseSelect != null && finalPicks >= 0 && finalPicks < scoringInfo.tokenPerTier.Length)
      {
        if(finalPicks == 0 && phraseSelect.star1.Length > 0)
        {
          // The phrase value is used as a localization key with an empty default; if no text comes
          // back, the raw value of a separately drawn phrase is used instead.
          result.quote = _api.local.GetStringValue(phraseSelect.star1[Random.Range(0, phraseSelect.star1.Length)].value, string.Empty);
          
          if (result.quote == null || result.quote.Length == 0)
          {
            result.quote = phraseSelect.star1[Random.Range(0, phraseSelect.star1.Length)].value;
          }
        }
        else if(finalPicks == 1 && phraseSelect.star2.Length > 0)
        {
          result.quote = _api.local.GetStringValue(phraseSelect.star2[Random.Range(0, phraseSelect.star2.Length)].value, string.Empty);
          
          if (result.quote == null || result.quote.Length == 0)
          {
            result.quote = phraseSelect.star2[Random.Range(0, phraseSelect.star2.Length)].value;
          }
        }
        else if(finalPicks == 2 && phraseSelect.star3.Length > 0)
        {
          result.quote = _api.local.GetStringValue(phraseSelect.star3[Random.Range(0, phraseSelect.star3.Length)].value, string.Empty);
          
          if (result.quote == null || result.quote.Length == 0)
          {
            result.quote = phraseSelect.star3[Random.Range(0, phraseSelect.star3.Length)].value;
          }
        }

        result.tierLevel = finalPicks;
      }
      else
      {
        result = null;
      }
    }

    return result;
  }
}
