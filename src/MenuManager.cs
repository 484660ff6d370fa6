/*
 * Keeps one shared MenuManager and gives UI buttons scene changes, popup toggles and quitting;
 * only a popup whose GameObject is named exactly "Pause" stops and restarts game time.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("MenuManager already exist.");
            // A later copy destroys its whole GameObject, so the first instance stays.
            Destroy(this.gameObject);
        }
    }

    public void ChangeScene(string name)
    {
        // Time scale is reset first so a scene left from the paused menu does not start frozen.
        Time.timeScale = 1;
        LoadNextScene.LoadScene(name);
    }

    public void LoadPopup(GameObject gameobject)
    {
        gameobject.SetActive(true);

        if (gameobject.name.Equals("Pause"))
        {
            Time.timeScale = 0;
        }
    }

    public void ClosePopup(GameObject gameobject)
    {
        gameobject.SetActive(false);

        if (gameobject.name.Equals("Pause"))
        {
            Time.timeScale = 1;
        }
    }
    public void ExitGame()
    {
        Application.Quit();
    }

}
