/*
 * Plays the clips in audioClips for subclasses of WavableObject, either through the AudioSource on
 * the same object or through short-lived AudioSource objects created per call. PlaySound and
 * StopSound share audioSource and the fadeOutCoroutine handle. StopSound starts a volume fade that
 * ends in Stop, and PlaySound cancels any running fade and restores full volume before switching
 * clips. The PlayOneShotAtPosition overloads do not touch audioSource: each builds a new
 * GameObject, plays one clip on it with optional mixer routing, and schedules its destruction for
 * when the clip ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioObject : WavableObject
{
    [Header("Audio")]
    public AudioClip[] audioClips;

    /// <summary>
    /// Assigned in Start and stays null when the object has no AudioSource; PlaySound and StopSound
    /// then log an error and return.
    /// </summary>
    protected AudioSource audioSource;

    /// <summary>
    /// Handle of the running fade, so a later StopSound or PlaySound can cancel it; null when no
    /// fade is running.
    /// </summary>
    Coroutine fadeOutCoroutine; // 페이드 아웃 코루틴

    /// <summary>
    /// Subclasses that override Start must call this base version, otherwise audioSource is never
    /// assigned.
    /// </summary>
    protected virtual void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.LogError("AudioSource가 필요합니다!");
        }
    }

    protected void PlaySound(int clipIndex = 0, float startTime = 0f)
    {
        // 오디오 소스 체크
        if (audioSource == null)
        {
            Debug.LogError("AudioSource가 없습니다!");
            return;
        }

        // audioClips 체크
        if (audioClips == null || audioClips.Length == 0)
        {
            Debug.LogError("audioClips 배열이 비어 있습니다!");
            return;
        }

        // clipIndex 범위 체크
        if (clipIndex < 0 || clipIndex >= audioClips.Length)
        {
            Debug.LogError($"유효하지 않은 오디오 클립 인덱스입니다! (clipIndex: {clipIndex}, 배열 크기: {audioClips.Length})");
            return;
        }

        // 페이드 아웃 중이면 중단
        if (fadeOutCoroutine != null)
        {
            StopCoroutine(fadeOutCoroutine);
            fadeOutCoroutine = null;
            audioSource.volume = 1f; // 볼륨 초기화
        }

        audioSource.clip = audioClips[clipIndex]; // 선택한 오디오 클립
        // startTime 유효성 체크
        if (startTime >= 0f && startTime <= audioSource.clip.length)
        {
            audioSource.time = startTime;
        }
        else
        {
            Debug.LogWarning($"지정된 시작 시간 {startTime}초가 오디오 클립 길이를 벗어났습니다. 0초부터 재생합니다.");
            audioSource.time = 0f;
        }
        audioSource.Play(); // 오디오 재생
    }

    // 🎶 오디오 재생 중지 (페이드아웃 효과 포함)
    protected void StopSound(float seconds, int specificClipIndex = -1) // 기본값 -1 (조건 없이 StopSound 실행)
    {
        if (audioSource == null)
        {
            Debug.LogError("AudioSource가 없습니다!");
            return;
        }

        if (!audioSource.isPlaying)
        {
            Debug.LogWarning("오디오가 재생 중이 아니므로 페이드 아웃을 수행할 수 없습니다.");
            return;
        }
        
        // 특정 클립 인덱스 조건이 지정된 경우
        if (specificClipIndex >= 0 && (audioSource.clip != audioClips[specificClipIndex]))
        {
            Debug.Log($"현재 재생 중인 오디오 클립은 '{audioSource.clip.name}'입니다. 인덱스 {specificClipIndex}와 일치하지 않아 StopSound를 호출하지 않습니다.");
            return;
        }

        // 페이드 아웃 실행
        if (fadeOutCoroutine != null)
        {
            StopCoroutine(fadeOutCoroutine);
            fadeOutCoroutine = null; // 중지 후 초기화
        }
        fadeOutCoroutine = StartCoroutine(FadeOutAndStopCoroutine(seconds));
    }

    private IEnumerator FadeOutAndStopCoroutine(float duration)
    {
        float startVolume = audioSource.volume;
        float elapsedTime = 0f;

        // Volume falls linearly from its starting level: for startVolume 1 and duration 2, after
        // 0.5 s of frames it is Lerp(1, 0, 0.25) = 0.75. A duration of zero or less skips the loop
        // and stops at once.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, elapsedTime / duration);
            
            if (!audioSource.isPlaying) // 페이드 아웃 중에 재생이 중단되는 경우 처리
            {
                audioSource.volume = 1f; // 볼륨 초기화
                yield break; // 코루틴 종료
            }
            yield return null;
        }

        // Volume is set back to 1 after Stop so the next PlaySound starts at full level.
        audioSource.volume = 0f;
        audioSource.Stop();
        audioSource.volume = 1f; // 볼륨 초기화
        fadeOutCoroutine = null; // 코루틴 완료 후 초기화
        Debug.Log("오디오 정지 완료");
    }


    // 특정 위치에서 오디오 재생 (3D 사운드 아님, 오직 재생 타이밍만 제어, 자동으로 재생 후 파괴, 믹서 라우팅 가능)
    protected void PlayOneShotAtPosition(int clipIndex, AudioMixerGroup outputAudioMixerGroup, float startTime = 0f, Vector3? position = null, float volume = 1f)
    {
        if (audioClips == null || audioClips.Length == 0)
        {
            Debug.LogError("audioClips 배열이 비어 있습니다!");
            return;
        }

        if (clipIndex < 0 || clipIndex >= audioClips.Length)
        {
            Debug.LogError($"유효하지 않은 오디오 클립 인덱스입니다! (clipIndex: {clipIndex}, 배열 크기: {audioClips.Length})");
            return;
        }
        
        // spatialBlend is set to 0 below, so this position only places the temporary object and
        // does not change how the clip sounds.
        Vector3 playPosition = position ?? transform.position; // position이 null이면 transform.position 사용
        
        // 오디오 클립 재생 시간 뒤에 파괴 (한 번만 재생)
        GameObject tempAudio = new GameObject("TempAudioSource") { transform = { position = playPosition } };
        AudioSource newAudioSource = tempAudio.AddComponent<AudioSource>();
        newAudioSource.clip = audioClips[clipIndex];
        newAudioSource.volume = volume;
        newAudioSource.spatialBlend = 0; // 0은 2D, 1은 3D. 3D 사운드를 원하지 않으므로 0 (2D)

        if (outputAudioMixerGroup != null)
        {
            newAudioSource.outputAudioMixerGroup = outputAudioMixerGroup;
        }
        
        // startTime 유효성 체크
        if (startTime >= 0f && startTime <= newAudioSource.clip.length)
        {
            newAudioSource.time = startTime;
        }
        else
        {
            Debug.LogWarning($"지정된 시작 시간 {startTime}초가 오디오 클립 길이를 벗어났습니다. 0초부터 재생합니다.");
            newAudioSource.time = 0f;
        }
        
        newAudioSource.Play(); // 오디오 재생
        // Lifetime is the remaining clip time: a 3 s clip started at 1 s is destroyed after 2 s.
        Destroy(tempAudio, newAudioSource.clip.length - newAudioSource.time); // 남은 시간 뒤 파괴
    }
    
    /// <summary>
    /// Works like the overload above but hands back the created AudioSource and its GameObject, so
    /// the caller can adjust or stop it early. Both are null when the clip array or index is
    /// invalid. The object is still destroyed on the same timer, so these references go stale after
    /// the remaining clip time.
    /// </summary>
    protected AudioSource PlayOneShotAtPosition(int clipIndex, AudioMixerGroup outputAudioMixerGroup, out GameObject tempAudioObject, float startTime = 0f, Vector3? position = null, float volume = 1f)
    {
        tempAudioObject = null; // AudioSource가 할당되지 않은 경우 null을 반환하기 위해

        if (audioClips == null || audioClips.Length == 0)
        {
            Debug.LogError("audioClips 배열이 비어 있습니다!");
            return null;
        }

        if (clipIndex < 0 || clipIndex >= audioClips.Length)
        {
            Debug.LogError($"유효하지 않은 오디오 클립 인덱스입니다! (clipIndex: {clipIndex}, 배열 크기: {audioClips.Length})");
            return null;
        }
        
        Vector3 playPosition = position ?? transform.position;
        
        tempAudioObject = new GameObject("TempAudioSource");
        tempAudioObject.transform.position = playPosition;
        AudioSource newAudioSource = tempAudioObject.AddComponent<AudioSource>();
        
        newAudioSource.clip = audioClips[clipIndex];
        newAudioSource.volume = volume;
        newAudioSource.spatialBlend = 0;

        if (outputAudioMixerGroup != null)
        {
            newAudioSource.outputAudioMixerGroup = outputAudioMixerGroup;
        }
        
        if (startTime >= 0f && startTime <= newAudioSource.clip.length)
        {
            newAudioSource.time = startTime;
        }
        else
        {
            Debug.LogWarning($"지정된 시작 시간 {startTime}초가 오디오 클립 길이를 벗어났습니다. 0초부터 재생합니다.");
            newAudioSource.time = 0f;
        }
        
        newAudioSource.Play();
        Destroy(tempAudioObject, newAudioSource.clip.length - newAudioSource.time);
        
        return newAudioSource;
    }
}
