/*
 * Logs a message and then loads the scene named Lvl3 when StartGame is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class AIInfo : MonoBehaviour
{

    void Start()
    {
    }
    void Update()
    {
    }

    public void StartGame()
    {
        Debug.Log("StartGame");
        SceneManager.LoadScene("Lvl3");
    }
}
