/*
 * On the first title load of a session, shows a start screen for three seconds. It then fades a
 * black overlay up and back down, switching to the title canvas while it is black. Later loads go
 * straight to the title with the overlay hidden. isFirst is static, so it survives scene changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TitleManager : MonoBehaviour
{
    public GameObject titleCanvas;
    public GameObject startCanvas;
    public UnityEngine.UI.Image blackCanvas;

    public static bool isFirst = true;

    float time = 0;

    bool isFadeOut = false;
    bool isFadeIn = false;

    float colorAlpha = 0;

    void Start()
    {
        Debug.Log("isFirst: " + isFirst.ToString());

        if (isFirst)
        {
            startCanvas.SetActive(true);
            titleCanvas.SetActive(false);
            blackCanvas.color = new Color(blackCanvas.color.r, blackCanvas.color.g, blackCanvas.color.b, colorAlpha);
        }
        else
        {
            startCanvas.SetActive(false);
            titleCanvas.SetActive(true);
            blackCanvas.gameObject.SetActive(false);
        }

    }

    void Update()
    {
        if (isFirst)
        {
            time += Time.deltaTime;
            // isFirst stays true until FadeOut finishes, so this check keeps passing during the
            // first fade.
            if (time > 3)
            {
                ChangeCanvas();
            }
        }
    }

    public void ChangeCanvas()
    {
        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn()
    {
        // FadeOut must finish, swapping the canvases under full black, before the overlay is faded
        // back down.
        yield return StartCoroutine("FadeOut");

        while (!isFadeIn)
        {
            if (colorAlpha >= 0)
            {
                colorAlpha -= Time.deltaTime * 0.01f;
                blackCanvas.color = new Color(blackCanvas.color.r, blackCanvas.color.g, blackCanvas.color.b, colorAlpha);
                yield return null;
            }
            else
            {
                // The loop ends here once alpha drops below zero.
                break;
            }
        }
        yield return null;

        isFadeIn = true;
    }

    IEnumerator FadeOut()
    {
        while (!isFadeOut)
        {
            if (colorAlpha <= 1)
            {
                // Alpha changes by 0.01 per second, so a full fade from 0 to 1 takes about 100
                // seconds.
                colorAlpha += Time.deltaTime * 0.01f;
                blackCanvas.color = new Color(blackCanvas.color.r, blackCanvas.color.g, blackCanvas.color.b, colorAlpha);
                yield return null;
            }
            else
            {
                // The loop ends here once alpha passes 1.
                break;
            }
        }
        yield return null;

        startCanvas.SetActive(false);
        titleCanvas.SetActive(true);

        isFadeOut = true;
        isFirst = false;
    }
}
