using UnityEngine;

/// <summary>
/// Each Q press swings the first child between 0 and targetAngle degrees at rotationSpeed degrees
/// per second.
/// </summary>
public class RadioSystem : WavableObject
{
    public float targetAngle = 25f; // 회전할 목표 각도
    public float rotationSpeed = 30f; // 회전 속도

    private bool isRotating = false;
    /// <summary>
    /// Starts true, so the first press toggles it to false and rotates toward 0.
    /// </summary>
    private bool isTargetDirection = true; // 초기 회전 방향
    private Transform childTransform; // 하위 오브젝트의 Transform

    void Start()
    {
        // 첫 번째 하위 오브젝트 가져오기
        if (transform.childCount > 0)
        {
            childTransform = transform.GetChild(0);
        }
        else
        {
            Debug.LogWarning("RadioSystem: 하위 오브젝트가 없습니다.");
        }
    }

    void Update()
    {
        if (childTransform == null)
        {
            return; // 하위 오브젝트가 없으면 종료
        }

        // 키 입력 처리
        if (Input.GetKeyDown(KeyCode.Q))
        {
            isRotating = true;
            isTargetDirection = !isTargetDirection; // 방향 토글
        }

        // 회전 처리
        if (isRotating)
        {
            float target = isTargetDirection ? targetAngle : 0f;
            // MoveTowardsAngle handles the 0/360 wrap of localEulerAngles and does not overshoot,
            // so the Approximately check is reached.
            float currentAngle = Mathf.MoveTowardsAngle(childTransform.localEulerAngles.z, target, rotationSpeed * Time.deltaTime);

            // 회전 적용
            childTransform.localRotation = Quaternion.Euler(0, 0, currentAngle);

            // 회전 완료 체크
            if (Mathf.Approximately(currentAngle, target))
            {
                isRotating = false;
            }
        }
    }
}
