/*
 * Picks a random reviewer name and a quote from that reviewer's list, returning both in a
 * two-element array in which any null becomes an empty string.
 */
using UnityEngine;

[System.Serializable]
public class ReviewData
{
  public string[] writerLocals; 
  public string[] writer1;
  public string[] writer2;
  public string[] writer3;

  public ReviewData () { }

  public string[] GetRandomQuote(int tier)
  {
    string[] results = new string[2];

    // Randomly pick a reviewer
    int index = Random.Range(0, writerLocals.Length);
    results[0] = writerLocals[index];
    
    // Only indices 0 to 2 have quote lists; a larger index leaves the quote empty.
    switch(index)
    {
      // Get random writer's quote
      case 0:
      {
        results[1] = writer1[Random.Range(0, writer1.Length)];
      }
      break;

      case 1:
      {
        results[1] = writer2[Random.Range(0, writer2.Length)];
      }
      break;

      case 2:
      {
        results[1] = writer3[Random.Range(0, writer3.Length)];
      }
      break;

      default:
      break;
    }

    for (int i = 0; i < results.Length; i++)
    {
      if (results[i] == null)
      {
        results[i] = string.Empty;
      }
    }

    return results;
  }
}
