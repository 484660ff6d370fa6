/*
 * Animates a segmented crawler. A sine wave runs down a chain of up to eight nested bones, and
 * each bone carries a pair of leg targets. A leg pair swings extra for a while each time its
 * summed body angle changes direction. Start collects the bones and targets, stores each target's
 * position in its bone's local space, and fills parallel per-bone state lists. Update does nothing
 * until `moveStart` is set; then it rotates the bones, places the leg targets and moves the whole
 * object along its own right vector at `moveSpeed`.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrawlerMovement : MonoBehaviour
{
    private List<Transform> boneList = new List<Transform>();

    /// <summary>
    /// Wave phase speed in radians per second; it also sets the hold period computed in Start.
    /// </summary>
    public float waveSpeed = 9f;
    /// <summary>
    /// Peak wave angle in degrees for each bone.
    /// </summary>
    public float waveAmplitude = 20f;
    /// <summary>
    /// Phase lag in radians between neighbouring bones, which makes the wave travel along the body.
    /// </summary>
    public float waveAngle = 1.2f;
    public float moveSpeed = 20f;
    public bool moveStart = false; // 구덩이에서 나오는 시점

    /// <summary>
    /// Fraction of one wave period spent in the hold phase, and again in the return phase. With
    /// `waveSpeed` 9 the period is 2π/9 ≈ 0.698 s, so each phase lasts about 0.419 s.
    /// </summary>
    public float holdPercentage = 0.6f; // Hold 구간 비율
    /// <summary>
    /// Scales the peak extra leg swing: 20 × 0.7 gives 14 degrees at the end of a hold.
    /// </summary>
    public float targetRotationSpeedMultiplier = 0.7f; // 목표 각도 변환 속도 조정

    // 다리 Target 관련
    private List<Transform> leftLegTargets = new List<Transform>();
    private List<Transform> rightLegTargets = new List<Transform>();

    // 다리 초기 상대 위치 저장
    private List<Vector3> leftLegOffsets = new List<Vector3>();
    private List<Vector3> rightLegOffsets = new List<Vector3>();

    // 본의 이전 각도 저장
    private List<float> previousBodyAngles = new List<float>();
    /// <summary>
    /// All per-bone lists from here down are indexed the same as `boneList`.
    /// </summary>
    private List<bool> wasIncreasings = new List<bool>();

    // Hold 관련 변수
    private List<bool> isHoldings = new List<bool>();
    private List<float> holdTimers = new List<float>();
    private List<bool> isReturnings = new List<bool>();
    private List<float> returnTimers = new List<float>();
    private List<int> holdDirections = new List<int>();
    private List<float> holdTimes = new List<float>();

    void Start()
    {
        // 리스트 초기화
        boneList.Clear();
        leftLegTargets.Clear();
        rightLegTargets.Clear();
        leftLegOffsets.Clear();
        rightLegOffsets.Clear();
        previousBodyAngles.Clear();
        wasIncreasings.Clear();
        isHoldings.Clear();
        holdTimers.Clear();
        isReturnings.Clear();
        returnTimers.Clear();
        holdDirections.Clear();
        holdTimes.Clear();

        // 본과 타겟 오브젝트 탐색
        Transform boneTransform = transform.Find("bone_1");

        // Each bone is searched as a child of the previous one, so the chain must be nested; the
        // search stops at the first missing bone or after eight.
        for (int i = 1; boneTransform != null && i <= 8; i++)
        {
            boneList.Add(boneTransform);
            Debug.Log("Added " + boneTransform.name + " to the list.");

            // 다음 본으로 이동
            boneTransform = boneTransform.Find($"bone_{i + 1}");
        }

        // 본의 개수가 부족할 경우 경고
        if (boneList.Count < 8)
        {
            Debug.LogWarning($"Only found {boneList.Count} bones. Expected 8.");
        }

        for (int index = 0; index < boneList.Count; index++)
        {
            // 역순으로 오브젝트 찾기
            int reverseIndex = boneList.Count - index;
            Transform leftLegTarget = transform.Find($"LeftLegTarget{reverseIndex}");
            Transform rightLegTarget = transform.Find($"RightLegTarget{reverseIndex}");

            if (leftLegTarget != null && rightLegTarget != null)
            {
                leftLegTargets.Add(leftLegTarget);
                rightLegTargets.Add(rightLegTarget);

                // 초기 상대 위치 저장
                Vector3 leftOffset = boneList[index].InverseTransformPoint(leftLegTarget.position);
                Vector3 rightOffset = boneList[index].InverseTransformPoint(rightLegTarget.position);

                leftLegOffsets.Add(leftOffset);
                rightLegOffsets.Add(rightOffset);
            }

            // 상태 초기화
            previousBodyAngles.Add(0f);
            wasIncreasings.Add(true);
            isHoldings.Add(false);
            holdTimers.Add(0f);
            isReturnings.Add(false);
            returnTimers.Add(0f);
            holdDirections.Add(0);

            // 주기 계산
            float cycleTime = (2 * Mathf.PI) / waveSpeed;
            holdTimes.Add(cycleTime * holdPercentage);
        }
    }


    void Update()
    {
        if (!moveStart)
        {
            return;
        }

        // Sin 함수로 본 회전 애니메이션
        float timeOffset = Time.time * waveSpeed;

        float previousAngle = 0f;
        for (int index = 0; index < boneList.Count; index++)
        {
            // Each bone gets its wave angle minus the previous bone's, so the nested rotations add
            // up to the wave angle itself. With wave angles 10 and 15, the second bone turns 5
            // degrees locally and 15 in total.
            float angle = Mathf.Sin(timeOffset + index * waveAngle) * waveAmplitude;
            float localAngle = angle - previousAngle;
            boneList[index].localRotation = Quaternion.Euler(0, 0, localAngle);
            previousAngle = angle;
        }

        // 다리 Target 위치 업데이트
        for (int index = 0; index < boneList.Count; index++)
        {
            // Sums the wave angles of bones 0 to index; only its change from frame to frame is
            // used, to detect turning points.
            float totalBodyAngle = 0f;
            for (int i = 0; i <= index; i++)
            {
                float angle = Mathf.Sin(timeOffset + i * waveAngle) * waveAmplitude;
                totalBodyAngle += angle;
            }

            bool isIncreasing = totalBodyAngle > previousBodyAngles[index];

            // Hold 상태 감지
            if (!isHoldings[index] && !isReturnings[index])
            {
                if (wasIncreasings[index] && !isIncreasing)
                {
                    // 방향 전환 감지: 증가에서 감소로 변화
                    isHoldings[index] = true;
                    holdTimers[index] = 0f;
                    holdDirections[index] = 1; // 증가 상태
                }
                else if (!wasIncreasings[index] && isIncreasing)
                {
                    // 방향 전환 감지: 감소에서 증가로 변화
                    isHoldings[index] = true;
                    holdTimers[index] = 0f;
                    holdDirections[index] = -1; // 감소 상태
                }
            }

            float targetRotation = 0f;

            if (isHoldings[index])
            {
                holdTimers[index] += Time.deltaTime;

                // 보간 비율 계산 (빠르게 목표 값으로 전환)
                float holdFraction = holdTimers[index] / holdTimes[index];
                targetRotation = waveAmplitude * holdFraction * holdDirections[index] * targetRotationSpeedMultiplier;

                if (holdTimers[index] >= holdTimes[index])
                {
                    // Hold 종료
                    isHoldings[index] = false;
                    isReturnings[index] = true; // Return 상태로 전환
                    returnTimers[index] = 0f; // Return 상태 타이머 초기화
                }
            }
            else if (isReturnings[index])
            {
                returnTimers[index] += Time.deltaTime;

                // 보간 비율 계산 (목표 값을 0으로 서서히 되돌림)
                float returnFraction = returnTimers[index] / holdTimes[index];
                targetRotation = waveAmplitude * (1f - returnFraction) * holdDirections[index] * targetRotationSpeedMultiplier;

                if (returnTimers[index] >= holdTimes[index])
                {
                    // Return 상태 종료
                    isReturnings[index] = false;
                    targetRotation = 0f;
                }
            }

            // Saved after detection, so the next frame compares against this frame.
            wasIncreasings[index] = isIncreasing;

            previousBodyAngles[index] = totalBodyAngle;

            Transform bone = boneList[index];
            Transform leftTarget = leftLegTargets[index];
            Transform rightTarget = rightLegTargets[index];

            Vector3 leftOffset = leftLegOffsets[index];
            Vector3 rightOffset = rightLegOffsets[index];

            // The extra swing rotates the offset in bone space only during hold or return;
            // otherwise the targets sit at their cached offsets.
            if (isHoldings[index] || isReturnings[index])
            {
                Quaternion holdRotation = Quaternion.Euler(0, 0, targetRotation);
                leftOffset = holdRotation * leftOffset;
                rightOffset = holdRotation * rightOffset;
            }

            Vector3 adjustedLeftLegPosition = bone.TransformPoint(leftOffset);
            Vector3 adjustedRightLegPosition = bone.TransformPoint(rightOffset);

            leftTarget.position = adjustedLeftLegPosition;
            rightTarget.position = adjustedRightLegPosition;
        }

        // 전체 오브젝트의 회전 값에 따라 이동 방향 결정
        float currentRotation = transform.eulerAngles.z;
        Vector3 moveDirection = Quaternion.Euler(0, 0, currentRotation) * Vector3.right;

        // 현재 회전 방향으로 이동
        transform.position += moveDirection * moveSpeed * Time.deltaTime;
    }
}
