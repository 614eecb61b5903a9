/*
 * Serializable record of one challenge's texts, token count, difficulty and best score.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ChallengeInfo {
	public string id;
	public string objectiveString;
	public string timerString;
	public int tokenNumber;

	public int difficulty;
	public int bestScore;
}
