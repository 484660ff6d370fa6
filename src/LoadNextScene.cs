/*
 * Switches scenes through an intermediate loading screen. The static LoadScene stores the target
 * name and opens "LoadingScene". There, Start runs the coroutine that loads the stored scene
 * asynchronously and reports its progress. The static call must come first, because the coroutine
 * reads nextScene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadNextScene : MonoBehaviour
{
    public static string nextScene;

    private string loadingFront = "Loading (";

    private string loadingEnd = "/100)";

    public TMPro.TMP_Text loadingText;

    void Start()
    {
        StartCoroutine(LoadScene());
    }

    public static void LoadScene(string sceneName)
    {
        nextScene = sceneName;
        SceneManager.LoadScene("LoadingScene");
    }

    IEnumerator LoadScene()
    {
        // Waits one frame so the loading scene can render before the async load starts.
        yield return null;
        AsyncOperation op = SceneManager.LoadSceneAsync(nextScene);

        // With activation held back, Unity stops progress at 0.9, which is why the loop treats 0.9
        // as finished.
        op.allowSceneActivation = false;
        while (!(op.isDone))
        {
            yield return null;
            if (op.progress < 0.9f)
            {
                // For example, a progress of 0.45 shows "Loading (45/100)".
                loadingText.text = loadingFront + ((int)(op.progress * 100f)) + loadingEnd;
            }
            else
            {
                loadingText.text = loadingFront + "100" + loadingEnd;
                op.allowSceneActivation = true;
                yield break;
            }
        }
    }
}
