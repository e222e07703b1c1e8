using UnityEngine;
using TMPro;

public class ScoreManager : MonoBehaviour
{
    public TextMeshProUGUI scoreText;
    public int score = 0;
    private int multiplier = 1;

    void Start()
    {
        UpdateScoreText();
    }

    public void SetMultiplier(int value)
    {
        multiplier = value;
    }

    // Points for a collected block count times the multiplier of the path
    public void AddPoints(int points)
    {
        score += points * multiplier;
        UpdateScoreText();
    }

    // A collectible's points count as they are
    public void AddScore(int points)
    {
        score += points;
        UpdateScoreText();
    }

    void UpdateScoreText()
    {
        scoreText.text = "Score: " + score;
    }
}
