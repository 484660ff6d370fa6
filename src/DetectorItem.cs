using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Detector that loops its clip while the player stands in its trigger. It also fades its sprites
/// in when a loud enough wave particle reaches it.
/// </summary>
public class DetectorItem : WavableObject
{
    public AudioSource _audioSource;
    public AudioClip _audioClip;
    public SpriteRenderer[] spriteRenderers; // SpriteRenderer 배열
    private readonly float fadeDuration = 0.3f;
    private readonly float activeDuration = 3f;

    bool isOn;
    bool isMasking; // 마스킹 중인지 체크
    Coroutine maskCoroutine; // 마스킹 코루틴
    Coroutine fadeCoroutine; // 마스킹 중 실행되는 페이드 코루틴

    void Start()
    {
        SetWave(new Color(26f / 255f, 253f / 255, 4f / 255), true, true, false);

        _audioSource.clip = _audioClip;

        isOn = false;
        SetAlpha(0f); // 초기 알파값을 0으로 설정
    }

    void Update()
    {
        if (isOn)
        {
            SpawnWaveParticles(0.4f);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isOn = true;
            Debug.Log("Player is on Detector");
            MakeNoise();
        }

        // Only particles with volume above 0.1 reveal the detector. Restarting the mask coroutine
        // makes each new wave reset the 3 second hold.
        if (collision.gameObject.CompareTag("WaveParticle") && collision.gameObject.GetComponent<WaveParticle>().GetParticleVol() > 0.1f)
        {
            if (isMasking)
            {
                StopCoroutine(maskCoroutine); // 기존 코루틴 중지
                StopCoroutine(fadeCoroutine);
            }
            maskCoroutine = StartCoroutine(FadeInAndOutMask());
        }

        if (collision.gameObject.CompareTag("BossNull"))
        {
            if (isMasking && maskCoroutine != null)
            {
                StopCoroutine(maskCoroutine); // 기존 코루틴 중지
                StopCoroutine(fadeCoroutine);
            }
            maskCoroutine = StartCoroutine(FadeOutAndDisable());
        }
    }

    /// <summary>
    /// Fades the detector out from its current alpha over fadeDuration. It ends by deactivating
    /// the GameObject, so it stops reacting to triggers.
    /// </summary>
    private IEnumerator FadeOutAndDisable()
    {
        isMasking = false; // 마스킹 상태 초기화

        // SpriteRenderer의 알파 값을 0으로 페이드 아웃
        yield return StartCoroutine(Fade(spriteRenderers[0].color.a, 0f, fadeDuration));

        // 게임 오브젝트 비활성화
        gameObject.SetActive(false);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isOn = false;
            Debug.Log("Player is out Detector");
            MakeNoise();
        }
    }

    public void MakeNoise()
    {
        if (isOn)
        {
            _audioSource.Play();
            _audioSource.loop = true;

        }
        else
        {
            // Turning looping off lets the clip already playing finish instead of cutting it
            // short.
            _audioSource.loop = false;
        }
    }

    IEnumerator FadeInAndOutMask()
    {
        isMasking = true; // 마스킹 중임을 표시

        // Only the first renderer's alpha is read, so spriteRenderers needs at least one element
        // here.
        float startAlpha = spriteRenderers[0].color.a; // 현재 알파 값
        // The fade-in is scaled by how far alpha still has to go. At alpha 0.5 it takes 0.3 × 0.5
        // = 0.15 s. At alpha 1 the duration is 0.
        float fadeInDuration = fadeDuration * (1f - startAlpha); // 현재 알파값에 따라 Fade Duration 조정

        // 현재 알파값에서 1로 페이드 인
        yield return fadeCoroutine = StartCoroutine(Fade(startAlpha, 1f, fadeInDuration));

        // 일정 시간 유지
        yield return new WaitForSeconds(activeDuration);

        // 1에서 0으로 페이드 아웃
        yield return fadeCoroutine = StartCoroutine(Fade(1f, 0f, fadeDuration));

        isMasking = false; // 마스킹 완료
    }

    IEnumerator Fade(float startAlpha, float endAlpha, float duration)
    {
        float elapsedTime = 0f;

        // A zero duration skips the loop and jumps straight to endAlpha, so the division below
        // never sees 0.
        while (elapsedTime < duration)
        {
            SetAlpha(Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        SetAlpha(endAlpha);
    }

    void SetAlpha(float alpha)
    {
        if (spriteRenderers != null)
        {
            foreach (var renderer in spriteRenderers)
            {
                Color color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }
    }
}
