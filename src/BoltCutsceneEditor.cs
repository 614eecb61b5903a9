/*
 * Defines bonus conditions tested against an array of MovieEditorData entries, each with a cut
 * position and a transition. Each requirement class tags itself with a BonusRequirementType in its
 * constructor. SetStrings takes display names by indexing a supplied string array with the class's
 * BonusPiecesType values, and GetConditionString fills a format string with them. Two classes
 * count matching entries against a minimum or a maximum. The other two look for an entry matching
 * one type directly followed by an entry matching another, and pass when that pair is present or
 * absent respectively; null entries never match.
 */
using UnityEngine;
using Dollhouse;

/// <summary>
/// Common shape of every bonus condition; type holds the tag each subclass writes in its
/// constructor.
/// </summary>
public abstract class BaseBonusRequirement
{
  public BonusRequirementType type;

  /// <summary>
  /// Implementations index input with the integer value of their BonusPiecesType fields, so input
  /// needs an element at each such index; until this is called, the display names stay empty.
  /// </summary>
  public abstract void SetStrings(string[] input);
  public abstract bool ConditionsMet(MovieEditorData[] movieList);
  /// <summary>
  /// input is a format string whose placeholders each subclass fills with its own values.
  /// </summary>
  public abstract string GetConditionString(string input);
}

/// <summary>
/// Passes when at least requiredCount non-null entries match requiredType, either by cut position
/// (FRONT, MIDDLE, BACK) or by transition (CUT, BLACK, WHITE, CROSS).
/// </summary>
public class BonusRequirementMinimumCount : BaseBonusRequirement
{
  public BonusPiecesType requiredType;
  public int requiredCount;
  /// <summary>
  /// Display name filled by SetStrings from the entry at requiredType's enum index.
  /// </summary>
  public string typeString = string.Empty;

  public BonusRequirementMinimumCount ()
  {
    type = BonusRequirementType.MIN;
  }

  public override void SetStrings (string[] input)
  {
    typeString = input[(int)requiredType];
  }

  public override bool ConditionsMet (MovieEditorData[] movieList)
  {
    // Each non-null entry adds at most one to count, because only the one case matching
    // requiredType is tested; a requiredType outside the seven cases leaves count at zero.
    int count = 0;
    for (int i = 0; i < movieList.Length; i++)
    {
      if (movieList[i] != null)
      {
        // Check the current orders
        switch(requiredType)
        {
          // Checks for cut positions
          case BonusPiecesType.FRONT:
          {
            if (movieList[i].cutPosition == MovieCutPositions.FRONT)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.MIDDLE:
          {
            if (movieList[i].cutPosition == MovieCutPositions.MIDDLE)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.BACK:
          {
            if (movieList[i].cutPosition == MovieCutPositions.BACK)
            {
              count++;
            }
          }
          break;

          // Checks for fade types
          case BonusPiecesType.CUT:
          {
            if (movieList[i].transition == MovieTransitions.CUT)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.BLACK:
          {
            if (movieList[i].transition == MovieTransitions.FADE_BLACK)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.WHITE:
          {
            if (movieList[i].transition == MovieTransitions.FADE_WHITE)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.CROSS:
          {
            if (movieList[i].transition == MovieTransitions.CROSSFADE)
            {
              count++;
            }
          }
          break;
        }
      }
    }

    // With requiredCount zero or below this passes even for an empty or all-null array; e.g.
    // requiredCount 2, requiredType BLACK and entries using FADE_BLACK, CUT, FADE_BLACK give count
    // 2 and pass.
    return count >= requiredCount;
  }

  public override string GetConditionString (string input)
  {
    // Placeholder {0} receives the count with an x suffix and {1} the type name, so requiredCount
    // 3 produces "3x".
    return string.Format(input, requiredCount.ToString() + "x", typeString);
  }
}

/// <summary>
/// Counts exactly as BonusRequirementMinimumCount does, but passes when the number of matching
/// entries does not exceed requiredCount.
/// </summary>
public class BonusRequirementMaximumCount : BaseBonusRequirement
{
  public BonusPiecesType requiredType;
  public int requiredCount;
  public string typeString = string.Empty;

  public BonusRequirementMaximumCount ()
  {
    type = BonusRequirementType.MAX;
  }

  public override void SetStrings (string[] input)
  {
    typeString = input[(int)requiredType];
  }

  public override bool ConditionsMet (MovieEditorData[] movieList)
  {
    int count = 0;
    for (int i = 0; i < movieList.Length; i++)
    {
      if (movieList[i] != null)
      {
        // Check the current orders
        switch(requiredType)
        {
          // Checks for cut positions
          case BonusPiecesType.FRONT:
          {
            if (movieList[i].cutPosition == MovieCutPositions.FRONT)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.MIDDLE:
          {
            if (movieList[i].cutPosition == MovieCutPositions.MIDDLE)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.BACK:
          {
            if (movieList[i].cutPosition == MovieCutPositions.BACK)
            {
              count++;
            }
          }
          break;

          // Checks for fade types
          case BonusPiecesType.CUT:
          {
            if (movieList[i].transition == MovieTransitions.CUT)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.BLACK:
          {
            if (movieList[i].transition == MovieTransitions.FADE_BLACK)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.WHITE:
          {
            if (movieList[i].transition == MovieTransitions.FADE_WHITE)
            {
              count++;
            }
          }
          break;

          case BonusPiecesType.CROSS:
          {
            if (movieList[i].transition == MovieTransitions.CROSSFADE)
            {
              count++;
            }
          }
          break;
        }
      }
    }

    // An empty or all-null array gives count 0 and passes for any non-negative requiredCount; e.g.
    // requiredCount 1 with two FRONT entries gives count 2 and fails.
    return count <= requiredCount;
  }

  public override string GetConditionString (string input)
  {
    // Same placeholder layout as the minimum variant: count with x in {0}, type name in {1}.
    return string.Format(input, requiredCount.ToString() + "x", typeString);
  }
}

// Check if done AND'ed
public class BonusRequirementFollowing : BaseBonusRequirement
{
  /// <summary>
  /// An entry matching firstRequiredType must be directly followed by an entry matching
  /// secondRequiredType; the two string fields hold their display names from SetStrings.
  /// </summary>
  public BonusPiecesType firstRequiredType;
  public BonusPiecesType secondRequiredType;
  public string firstString = string.Empty;
  public string secondString = string.Empty;

  public BonusRequirementFollowing ()
  {
    type = BonusRequirementType.AND;
  }

  public override void SetStrings (string[] input)
  {
    firstString = input[(int)firstRequiredType];
    secondString = input[(int)secondRequiredType];
  }

  public override bool ConditionsMet (MovieEditorData[] movieList)
  {
    // Find us the first thing
    bool foundFirst = false;
    // foundFirst means the previous entry matched the first type; foundSecond becomes true only
    // when the entry right after it matches the second type.
    bool foundSecond = false;

    bool validFirst = false;
    bool validSecond = false;

    // The loop stops as soon as both flags are true, so entries after the first matching pair are
    // not examined.
    for (int i = 0; i < movieList.Length && (!foundFirst || !foundSecond); i++)
    {
      // Both per-entry flags are recomputed for every index; a null entry leaves them false and so
      // breaks any chain in progress.
      validFirst = false;
      validSecond = false;

      // Cut position and transition are tested in separate chains, so one entry can match the
      // first type through its position and the second through its transition.
      if (movieList[i] != null)
      {
        // Check for cut positions
        if (movieList[i].cutPosition == MovieCutPositions.FRONT)
        {
          if (firstRequiredType == BonusPiecesType.FRONT)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.FRONT)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].cutPosition == MovieCutPositions.MIDDLE)
        {
          if (firstRequiredType == BonusPiecesType.MIDDLE)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.MIDDLE)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].cutPosition == MovieCutPositions.BACK)
        {
          if (firstRequiredType == BonusPiecesType.BACK)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.BACK)
          {
            validSecond = true;
          }
        }

        // Check for fade types
        if (movieList[i].transition == MovieTransitions.CUT)
        {
          if (firstRequiredType == BonusPiecesType.CUT)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.CUT)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.FADE_BLACK)
        {
          if (firstRequiredType == BonusPiecesType.BLACK)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.BLACK)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.FADE_WHITE)
        {
          if (firstRequiredType == BonusPiecesType.WHITE)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.WHITE)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.CROSSFADE)
        {
          if (firstRequiredType == BonusPiecesType.CROSS)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.CROSS)
          {
            validSecond = true;
          }
        }
      }

      // Do we need to save?
      if (foundFirst)
      {
        // The previous entry matched the first type, so a second-type match here completes the
        // pair; e.g. with FRONT then CROSS, entries (FRONT, CUT) and (MIDDLE, CROSSFADE) set
        // foundFirst at index 0 and foundSecond at index 1.
        if (validSecond)
        {
          foundSecond = true;
        }
        else
        {
          // No pair yet: this entry may start a new one, and validSecond is false on this branch,
          // so foundSecond stays false.
          foundFirst = validFirst;
          foundSecond = validSecond;
        }
      }
      else
      {
        // foundSecond is forced false here, so a single entry matching both types never completes
        // the pair; two consecutive entries are needed, also when both types are the same.
        foundFirst = validFirst;
        foundSecond = false;
      }
    }

    // If we found first & second, we're okay!
    return foundFirst && foundSecond;
  }

  public override string GetConditionString (string input)
  {
    // Arguments go second type first: {0} is secondString and {1} is firstString, so the format
    // string must place them that way.
    return string.Format(input, secondString, firstString);
  }
}

// Check if NOT done NAND'ed
public class BonusRequirementNotFollowing : BaseBonusRequirement
{
  /// <summary>
  /// Runs the same scan as BonusRequirementFollowing and negates the result, passing only when no
  /// entry of the first type is directly followed by one of the second.
  /// </summary>
  public BonusPiecesType firstRequiredType;
  public BonusPiecesType secondRequiredType;
  public string firstString = string.Empty;
  public string secondString = string.Empty;

  public BonusRequirementNotFollowing ()
  {
    type = BonusRequirementType.NAND;
  }

  public override void SetStrings (string[] input)
  {
    firstString = input[(int)firstRequiredType];
    secondString = input[(int)secondRequiredType];
  }

  public override bool ConditionsMet (MovieEditorData[] movieList)
  {
    // Find us the first thing
    bool foundFirst = false;
    // An empty or all-null array never sets both flags, so this condition passes for it.
    bool foundSecond = false;

    bool validFirst = false;
    bool validSecond = false;

    // The loop ends on the first adjacent pair found, which is enough to fail the condition.
    for (int i = 0; i < movieList.Length && (!foundFirst || !foundSecond); i++)
    {
      validFirst = false;
      validSecond = false;

      if (movieList[i] != null)
      {
        // Check for cut positions
        if (movieList[i].cutPosition == MovieCutPositions.FRONT)
        {
          if (firstRequiredType == BonusPiecesType.FRONT)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.FRONT)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].cutPosition == MovieCutPositions.MIDDLE)
        {
          if (firstRequiredType == BonusPiecesType.MIDDLE)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.MIDDLE)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].cutPosition == MovieCutPositions.BACK)
        {
          if (firstRequiredType == BonusPiecesType.BACK)
          {
            validFirst = true;
          }

          if (secondRequiredType == BonusPiecesType.BACK)
          {
            validSecond = true;
          }
        }

        // Check for fade types
        if (movieList[i].transition == MovieTransitions.CUT)
        {
          if (firstRequiredType == BonusPiecesType.CUT)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.CUT)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.FADE_BLACK)
        {
          if (firstRequiredType == BonusPiecesType.BLACK)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.BLACK)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.FADE_WHITE)
        {
          if (firstRequiredType == BonusPiecesType.WHITE)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.WHITE)
          {
            validSecond = true;
          }
        }
        else if (movieList[i].transition == MovieTransitions.CROSSFADE)
        {
          if (firstRequiredType == BonusPiecesType.CROSS)
          {
            validFirst = true;
          }
          
          if (secondRequiredType == BonusPiecesType.CROSS)
          {
            validSecond = true;
          }
        }
      }

      // Do we need to save?
      if (foundFirst)
      {
        if (validSecond)
        {
          foundSecond = true;
        }
        else
        {
          foundFirst = validFirst;
          foundSecond = validSecond;
        }
      }
      else
      {
        foundFirst = validFirst;
        foundSecond = false;
      }
    }

    // If we found first & second, we will NOT pass
    return !(foundFirst && foundSecond);
  }

  public override string GetConditionString (string input)
  {
    // Same argument order as the AND variant, with the second name in {0}.
    return string.Format(input, secondString, firstString);
  }
}
