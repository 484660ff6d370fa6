using UnityEngine;

/// <summary>
/// Radio the player toggles with E while inside its trigger. While on, it plays its clip and emits
/// waves, and its first child is turned to targetAngle.
/// </summary>
public class RadioItem : WavableObject
{
    public AudioSource _audioSource;
    public AudioClip _audioClip;
    public float targetAngle = 25f; // Z축 회전 목표 각도
    public float rotationSpeed = 30f; // 초당 회전 속도 (degree/sec)

    bool canOn;
    bool isOn;
    bool isRotating; // 현재 회전 중인지 여부

    bool isTargetDirection; // 현재 회전 방향: true = +목표각도, false = 원래 각도
    Transform childTransform; // 라디오의 하위 오브젝트

    void Start()
    {
        SetWave(new Color(26f / 255f, 253f / 255, 4f / 255), true, true, false);

        _audioSource.clip = _audioClip;

        isOn = false;
        canOn = false;

        // 하위 오브젝트 참조 (첫 번째 자식 사용)
        if (transform.childCount > 0)
        {
            childTransform = transform.GetChild(0); // 첫 번째 자식 오브젝트

        }
        else
        {
            Debug.LogWarning("RadioSystem: 하위 오브젝트가 없습니다.");
        }
    }

    void Update()
    {
        // 상호작용
        if (canOn)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                isRotating = true; // 회전 시작
                // The direction flips together with isOn, so the child sits at targetAngle while
                // on and at 0 while off. Pressing again mid-turn sends it back the other way.
                isTargetDirection = !isTargetDirection; // 회전 방향 반전

                isOn = !isOn;

                if (isOn)
                {
                    MakeNoise();
                }
                else
                {
                    StopNoise();
                }

            }
        }

        // 송출 중
        if (isOn)
        {
            SpawnWaveParticles(0.4f);
        }

        // Without a child transform (Start only logs a warning) there is nothing to turn.
        if (isRotating && childTransform != null)
        {
            float targetZ = isTargetDirection ? targetAngle : 0f; // 현재 회전 방향에 따른 최종 각도 설정
            // MoveTowardsAngle below takes the shorter way round 360. At 30°/s, turning 25° takes
            // about 0.83 s.
            float currentZ = childTransform.localEulerAngles.z;

            // 회전 계산
            float newZ = Mathf.MoveTowardsAngle(currentZ, targetZ, rotationSpeed * Time.deltaTime);
            childTransform.localRotation = Quaternion.Euler(0, 0, newZ);

            // 목표 각도에 도달하면 회전 중지
            if (Mathf.Approximately(newZ, targetZ))
            {
                // MoveTowardsAngle returns the target exactly once it is within one step, so this
                // stop is reached.
                isRotating = false;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            canOn = true;
            Debug.Log("Player is on Radio");
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            canOn = false;
            Debug.Log("Player is out Radio");
        }
    }

    public void MakeNoise()
    {
        _audioSource.Play();
    }

    public void StopNoise()
    {
        _audioSource.Stop();
    }
}
