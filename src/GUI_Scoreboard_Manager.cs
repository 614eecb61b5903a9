/*
 * Serializable holders: one stores a player's icon, name, score, leader flag and characterID; the
 * other groups a canvas group, images and texts, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class ScoreboardInfo
{
    public Sprite playerIcon;
    public string playerName;
    public int playerScore;
    public bool leader;
    public int characterID;
}

[System.Serializable]
public class ScoreboardComponents
{
    public CanvasGroup canvas;
    public Image background;
    public Image playerImage;
    public Text playerText;
    public Text playerScore;
    public Image leaderStar;
}
