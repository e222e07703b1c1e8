/*
 * Hides the game-over canvas at start and shows it when asked.
 */
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public GameObject gameOverCanvas;

    void Start()
    {
        gameOverCanvas.SetActive(false);
    }

    public void ShowGameOverCanvas()
    {
        gameOverCanvas.SetActive(true);
    }
}
