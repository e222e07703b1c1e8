using UnityEngine;

public class CombineInfo : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void StartGame()
    {
        Debug.Log("StartGame");
        UnityEngine.SceneManagement.SceneManager.LoadScene("Lvl4");
    }
}
