/*
 * Serializable record of a stage's ID, level number, title and best score.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StagesInformation {
	public string id;
	public int levelNum;
	public string titleName;

	public int bestScore;
}
