/*
 * Shows and hides a group of sprites by fading their shared alpha in response to collisions. The
 * sprites start invisible. A WaveParticle collision whose volume is above 0.1 fades them in, holds
 * them for three seconds and fades them out again, and each new hit restarts that sequence. A
 * BossNull trigger fades them out from wherever they are and then deactivates the object. The
 * collision handlers share isMasking and the two coroutine handles so that a new sequence can stop
 * the running one and its nested fade first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class FadeObject : MonoBehaviour
{
    /// <summary>
    /// Every renderer gets the same alpha, and the first entry's alpha is read as the current
    /// level, so the array must have at least one element.
    /// </summary>
    public SpriteRenderer[] spriteRenderers;

    private readonly float fadeDuration = 0.3f;

    private readonly float activeDuration = 3f;

    /// <summary>
    /// True from the start of a fade-in until its fade-out finishes, while a mask sequence owns the
    /// sprites.
    /// </summary>
    private bool isMasking = false;

    private Coroutine maskCoroutine;

    private Coroutine fadeCoroutine;

    void Start()
    {
        SetAlpha(0f);
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        // 충돌 객체의 태그가 "WaveParticle"인지 확인
        if (coll.gameObject.CompareTag("WaveParticle"))
        {
            WaveParticle waveParticle = coll.gameObject.GetComponent<WaveParticle>();

            // Quiet particles at 0.1 or below leave the sprites unchanged.
            if (waveParticle.GetParticleVol() > 0.1f)
            {
                // Restarting replaces the running mask and its fade, so repeated hits extend the
                // visible time instead of stacking fades.
                if (isMasking)
                {
                    StopCoroutine(maskCoroutine);
                    StopCoroutine(fadeCoroutine);
                }
                // The handle is kept so the next hit or a BossNull trigger can stop this sequence.
                maskCoroutine = StartCoroutine(FadeInAndOutMask());
            }
        }
    }

    // 충돌 시작했을 경우
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // BossNull 태그 오브젝트와 충돌한 경우 아래 메서드 호출
        if (coll.gameObject.CompareTag("BossNull"))
        {
            if (isMasking && maskCoroutine!=null)
            {
                StopCoroutine(maskCoroutine);
                StopCoroutine(fadeCoroutine);
            }
            // Reuses maskCoroutine for the fade-out so the same stop logic applies to it.
            maskCoroutine = StartCoroutine(FadeOutAndDisable());
        }
    }

    IEnumerator FadeOutAndDisable()
    {
        isMasking = false;
        // Fading from the current alpha avoids a visible jump, for example when the sprites are
        // half faded in.
        yield return StartCoroutine(Fade(spriteRenderers[0].color.a, 0f, fadeDuration));

        gameObject.SetActive(false);
    }

    IEnumerator FadeInAndOutMask()
    {
        isMasking = true;

        float startAlpha = spriteRenderers[0].color.a;
        // Scales the fade-in so it runs at the same rate whatever the starting alpha: from 0.4 it
        // takes 0.3 × 0.6 = 0.18 s, and from 1 it takes 0 s, so Fade skips its loop and just sets
        // full alpha.
        float fadeInDuration = fadeDuration * (1f - startAlpha);

        // The inner fade runs as its own coroutine, so its handle is stored to let the collision
        // handlers stop it along with the outer sequence.
        yield return fadeCoroutine = StartCoroutine(Fade(startAlpha, 1f, fadeInDuration));
        yield return new WaitForSeconds(activeDuration);
        yield return fadeCoroutine = StartCoroutine(Fade(1f, 0f, fadeDuration));

        isMasking = false;
    }

    IEnumerator Fade(float startAlpha, float endAlpha, float duration)
    {
        float elapsedTime = 0f;
        // The lerp factor grows from 0 toward 1 as elapsed time approaches duration; a zero
        // duration skips the loop entirely.
        while (elapsedTime < duration)
        {
            float alpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
            SetAlpha(alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Sets the exact target, because the last loop step usually stops short of endAlpha.
        SetAlpha(endAlpha);
    }

    void SetAlpha(float alpha)
    {
        if (spriteRenderers != null)
        {
            foreach (SpriteRenderer sr in spriteRenderers)
            {
                Color color = sr.color;
                color.a = alpha;
                sr.color = color;
            }
        }
    }
}
