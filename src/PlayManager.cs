/*
 * Keeps one shared PlayManager; game over and game end each stop time and show their own panel,
 * and neither restores time.
 */
using UnityEngine;

public class PlayManager : MonoBehaviour
{
    public static PlayManager instance;

    public GameObject gameoverObject;
    public GameObject gameendObject;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("GameManager already exist.");
            // A later copy destroys its whole GameObject.
            Destroy(this.gameObject);
        }
    }

    public void GameOver()
    {
        Time.timeScale = 0;
        gameoverObject.SetActive(true);
    }

    public void GameEnd()
    {
        Time.timeScale = 0;
        gameendObject.SetActive(true);
    }
}
