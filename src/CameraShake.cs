/*
 * Shakes the camera by moving a parent container around it rather than moving the camera itself,
 * and exposes this through a static Instance. Start inserts the container between the camera and
 * its old parent and records the container's local pose. StartShake runs ShakeRoutine, which
 * jitters that pose every frame and then hands over to EndShake, which eases it back and clears
 * isShaking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; } // Singleton Instance

    public float shakeIntensity = 0.5f; // Shake strength
    public float shakeDuration = 1.0f; // Shake duration

    private Vector3 originalPosition;
    private Quaternion originalRotation;

    private bool isShaking = false;

    private GameObject shakeContainer; // New parent object

    /// <summary>
    /// The first instance keeps Instance; any later instance destroys its own GameObject and skips
    /// the rest of Awake.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject); // Prevent multiple instances
            return;
        }

        DontDestroyOnLoad(gameObject); // Persist between scenes
    }

    private void Start()
    {
        shakeContainer = new GameObject("ShakeContainer");

        // MainCamera의 부모 설정
        shakeContainer.transform.parent = transform.parent;
        shakeContainer.transform.position = transform.position;
        shakeContainer.transform.rotation = transform.rotation;

        transform.parent = shakeContainer.transform;
        // The container is now the camera's root, so it is the one kept between scenes.
        DontDestroyOnLoad(shakeContainer);

        originalPosition = shakeContainer.transform.localPosition;
        originalRotation = shakeContainer.transform.localRotation;
    }

    public void StartShake(float intensity, float duration)
    {
        // Requests that arrive while a shake or its return phase is running are ignored, not
        // queued or extended.
        if (!isShaking)
        {
            shakeIntensity = intensity;
            shakeDuration = duration;
            StartCoroutine(ShakeRoutine());
        }
    }

    private IEnumerator ShakeRoutine()
    {
        isShaking = true;
        float elapsedTime = 0f;

        while (elapsedTime < shakeDuration)
        {
            shakeContainer.transform.localPosition = originalPosition + (Random.insideUnitSphere * shakeIntensity);
            // The intensity also sets the random pitch and yaw in degrees, so 0.5 gives up to half
            // a degree on each axis; roll stays at 0.
            shakeContainer.transform.localRotation = originalRotation * Quaternion.Euler(Random.Range(-shakeIntensity, shakeIntensity),
                Random.Range(-shakeIntensity, shakeIntensity), 0);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(EndShake()); // 부드럽게 원래 자리 복귀
    }

    private IEnumerator EndShake()
    {
        float fadeOutDuration = 0.5f; // 흔들림 끝난 후 부드럽게 복귀
        float elapsed = 0f;

        // t grows each frame while the start point is the current pose, so the pose closes on the
        // original faster as the phase proceeds. The final assignments below snap it exactly into
        // place.
        while (elapsed < fadeOutDuration)
        {
            float t = elapsed / fadeOutDuration;
            shakeContainer.transform.localPosition = Vector3.Lerp(shakeContainer.transform.localPosition, originalPosition, t);
            shakeContainer.transform.localRotation = Quaternion.Lerp(shakeContainer.transform.localRotation, originalRotation, t);

            elapsed += Time.deltaTime;
            yield return null;
        }

        shakeContainer.transform.localPosition = originalPosition;
        shakeContainer.transform.localRotation = originalRotation;
        isShaking = false;
    }
}
