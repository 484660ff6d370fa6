/*
 * Drives one of a monster's two hand targets in a 2D scene, working with a partner instance of the
 * same component to crawl the body forward, turn it, or ease the hands back to rest. Each frame,
 * Update rescales distances and speeds from the body's current x scale. It then applies a state
 * change only when the partner reports the same state, and runs the handler for the current state.
 * Forward crawling alternates roles: one hand pins its target while the body advances, the other
 * reaches ahead, and the roles swap through fields written directly on the partner. Rotation hands
 * phases back and forth the same way, and each hand landing plays a sound and shakes the camera.
 */
using UnityEngine;

public class HandPositioner : AudioObject
{
    /// <summary>
    /// NearWall has no handler in Update, so a hand in that state does not move; Idle switches to
    /// idleNextState once the hand is back at rest.
    /// </summary>
    public enum MonsterState
    {
        Idle,
        MovingForward,
        Rotating,
        NearWall
    }

    /// <summary>
    /// HandMovingIn sends the target to a point on a circle while the body turns. HandRotating
    /// orbits the target with the body, Support pins it, and Complete stops. None has no case, so a
    /// hand in None does nothing in HandleRotating.
    /// </summary>
    public enum RotationPhase
    {
        None,
        HandMovingIn,
        HandRotating,
        Support,
        Complete
    }

    [Header("References")]
    public GameObject monsterObj;
    /// <summary>
    /// Partner instance; Update reads its state every frame and several methods write its fields
    /// directly, so it must be assigned.
    /// </summary>
    public HandPositioner otherHand;
    public Transform target;
    public GameObject player;

    /// <summary>
    /// Captured once in Start; the supporting hand during a turn runs at 1.2 times this, and
    /// ResetState restores it.
    /// </summary>
    private float initialHandRotationSpeed;

    [Header("State")]
    public MonsterState currentState = MonsterState.Idle;
    public MonsterState previousState = MonsterState.Idle;
    public bool isSupporting = false;
    public bool isHandMoving = false;
    public bool isBodyMoving = false;
    public bool isLeftHand = false;

    [Header("Hand Settings")]
    public float handMinDistance = 4f;
    public float handReachDistance = 7f;
    public float angleOffset = 30f;
    public float moveSpeed = 4.5f;
    public float handMoveSpeed = 4.8f;

    [Header("Rotation Settings")]
    public float rotationAngle = 45f; // 목표 회전 각도
    public float rotationSpeed = 37f; // 몬스터 본체의 회전 속도
    public float handRotationSpeed = 40f; // 손의 회전 속도
    public MonsterState idleNextState = MonsterState.NearWall; // idle 상태 이후 전환할 상태

    [Header("Spine Settings")]
    public float rotationOffset = 2f;
    public float spineRotationStartDistance = 5.5f;

    /// <summary>
    /// Hand offset from the body at Start, in world axes; the idle handler rotates it by the body's
    /// current angle to find the rest pose.
    /// </summary>
    private Vector2 initialTargetOffset;
    /// <summary>
    /// Anchor the hand is pinned to while supporting; updated whenever the hand lands.
    /// </summary>
    public Vector2 initialTargetPos;
    private Vector2 desiredHandPos;
    /// <summary>
    /// Read by the partner's StartHandMove, so the reaching hand aims from where this hand will
    /// move the body.
    /// </summary>
    private Vector2 bodyTargetPos; // 몸체의 목표 위치

    [Header("Idle State")]
    public bool isIdleMoveing = false;

    [Header("Move State")]
    public bool isBodyTaskCompleted = false;
    public bool isHandTaskCompleted = false;

    [Header("Rotation State")]
    public RotationPhase rotationPhase = RotationPhase.None;
    /// <summary>
    /// Defaults to counter-clockwise and changes only in RotateTowardsDirection; the keyboard path
    /// reuses whatever value is left.
    /// </summary>
    private bool isRotatingCounterClockwise = true;
    /// <summary>
    /// Degrees turned in the current phase, capped at rotationAngle.
    /// </summary>
    private float currentRotationAngle = 0f;
    private Vector2 rotationTargetDirection; // 회전 목표 방향

    /// <summary>
    /// Only when set does HandleRotating test for reaching rotationTargetDirection and switch to
    /// Complete.
    /// </summary>
    private bool haveTargetDirection = false; // 회전 목표 방향이 있는지 여부

    private GameObject spine;
    private float initialSpineRotationZ;
    private GameObject neck;
    private Vector3 initialScale; // monsterObj의 초기 스케일

    // 초기 크기 기준 값
    private float baseHandMinDistance;
    private float baseHandReachDistance;
    private float baseMoveSpeed;
    private float baseHandMoveSpeed;
    private float baseSpineRotationStartDistance;

    [Header("Test")]
    public bool keyboardTest = true;

    protected override void Start()
    {
        base.Start();
        if (player == null)
        {
            player = GameObject.Find("Player");
        }

        // Base values are stored before the first rescale, so the scale factor starts at exactly
        // 1.
        initialScale = monsterObj.transform.localScale; // 초기 스케일 저장
        baseHandMinDistance = handMinDistance;
        baseHandReachDistance = handReachDistance;
        baseMoveSpeed = moveSpeed;
        baseHandMoveSpeed = handMoveSpeed;
        baseSpineRotationStartDistance = spineRotationStartDistance;
        AdjustVariablesForScale(); // 초기 크기에 따른 변수 조정
        initialTargetPos = target.position;
        initialTargetOffset = target.position - monsterObj.transform.position;
        initialHandRotationSpeed = handRotationSpeed;

        // Matching previousState keeps Update from treating the starting state as a fresh
        // transition on the first frame.
        previousState = currentState;
        spine = monsterObj.transform.Find("Spine")?.gameObject;

        if (spine != null)
        {
            initialSpineRotationZ = spine.transform.localEulerAngles.z;
        }
        else
        {
            Debug.LogError("Spine 오브젝트를 찾을 수 없습니다.");
        }
        neck = monsterObj.transform.Find("Neck")?.gameObject;

        if (neck == null)
        {
            Debug.LogError("Neck 오브젝트를 찾을 수 없습니다.");
        }
    }

    private void Update()
    {
        // Rescaling runs before any movement, so this frame's steps already use the body's current
        // size.
        AdjustVariablesForScale();

        if (keyboardTest)
        {
            // Keys are read while held, so the state is reassigned on every frame the key is down.
            if (Input.GetKey(KeyCode.U))
            {
                currentState = MonsterState.Idle;
            }
            else if (Input.GetKey(KeyCode.I))
            {
                currentState = MonsterState.MovingForward;
            }
            else if (Input.GetKey(KeyCode.O))
            {
                // Clearing the flag means a keyboard-started turn never hits the direction check
                // that ends it.
                haveTargetDirection = false;
                currentState = MonsterState.Rotating;
            }
            else if (Input.GetKey(KeyCode.P))
            {
                currentState = MonsterState.NearWall;
            }
        }
        
        // previousState changes only inside these blocks, so if the partner has not switched yet
        // the check repeats each frame until both hands agree.
        if (previousState != currentState && currentState == MonsterState.Idle && otherHand.currentState == MonsterState.Idle)
        {
            print(isLeftHand.ToString() + ": idle 상태로 변경");
            ResetState();
            previousState = currentState;
            isIdleMoveing = true;
        }
        if (previousState != currentState && currentState == MonsterState.Rotating && otherHand.currentState == MonsterState.Rotating)
        {
            ResetState();
            previousState = currentState;
            print(isLeftHand.ToString() + ": 회전상태로 변경");
            initialTargetPos = target.position;
            // Uses the stored turn direction, because this path has no target direction to derive
            // one from.
            InitializeRotation(isRotatingCounterClockwise);

        }
        if (previousState != currentState && currentState == MonsterState.MovingForward && otherHand.currentState == MonsterState.MovingForward)
        {
            ResetState();
            previousState = currentState;
            print(isLeftHand.ToString() + ": 앞으로 이동상태로 변경");
            initialTargetPos = target.position;
            // After ResetState the left hand supports and computes where the body goes, while the
            // right hand starts reaching.
            if (isSupporting)
            {
                CalculateBodyTargetPos();
                isBodyMoving = true;
            }
            else
            {
                StartHandMove();
            }
        }

        switch (currentState)
        {
            case MonsterState.Idle:
                HandleIdleState();
                break;
            case MonsterState.MovingForward:
                HandleMovingForward();
                break;
            case MonsterState.Rotating:
                HandleRotating();
                break;
            case MonsterState.NearWall:
                // A hand in NearWall stays where it is.
                break;
        }
    }

    #region 초기화
    /// <summary>
    /// Roles are fixed by side: the left hand always starts as the supporter and the right as the
    /// mover.
    /// </summary>
    public void ResetState()
    {
        isBodyTaskCompleted = false;
        isHandTaskCompleted = false;
        initialTargetPos = target.position;
        desiredHandPos = target.position;
        bodyTargetPos = monsterObj.transform.position;
        rotationPhase = RotationPhase.None;
        currentRotationAngle = 0f;

        handRotationSpeed = initialHandRotationSpeed;

        if (isLeftHand)
        {
            isSupporting = true;
            isBodyMoving = false;
            isHandMoving = false;
        }
        else
        {
            isSupporting = false;
            isBodyMoving = false;
            isHandMoving = true;
        }
    }

    #endregion

    #region 크기, Scale 에 따른 변수 조정
    /// <summary>
    /// Example: if the body's x scale goes from 1 to 2, the factor is 2, handMinDistance becomes 8
    /// and handReachDistance 14; angleOffset and the rotation speeds are not scaled.
    /// </summary>
    private void AdjustVariablesForScale()
    {
        float scaleFactor = monsterObj.transform.localScale.x / initialScale.x; // 초기 크기 대비 스케일 계산

        // 손 이동 거리 조정
        handMinDistance = baseHandMinDistance * scaleFactor;
        handReachDistance = baseHandReachDistance * scaleFactor;

        // 몬스터 몸체 이동 속도 조정
        moveSpeed = baseMoveSpeed * scaleFactor;

        // 손의 이동 속도 조정
        handMoveSpeed = baseHandMoveSpeed * scaleFactor;

        spineRotationStartDistance = baseSpineRotationStartDistance * scaleFactor;
    }

    #endregion

    #region Idle

    /// <summary>
    /// Example: a stored offset of (2,0) with the body at 90 degrees rotates to (0,2). The hand
    /// moves toward body plus that offset while the spine eases back to its rest angle.
    /// </summary>
    private void HandleIdleState()
    {
        float monsterZRotation = monsterObj.transform.eulerAngles.z * Mathf.Deg2Rad;
        Vector2 rotatedOffset = RotateVector(initialTargetOffset, monsterZRotation);

        target.position = Vector2.MoveTowards(target.position, (Vector2)monsterObj.transform.position + rotatedOffset, handMoveSpeed * Time.deltaTime);

        if (spine != null)
        {
            // The blend factor is handMoveSpeed times frame time, about 0.077 at 4.8 and 60 fps,
            // so the spine closes a fixed share of the gap each frame.
            float newRotationZ = Mathf.LerpAngle(spine.transform.localEulerAngles.z, initialSpineRotationZ, handMoveSpeed * Time.deltaTime);
            spine.transform.localEulerAngles = new Vector3(spine.transform.localEulerAngles.x, spine.transform.localEulerAngles.y, newRotationZ);
        }

        // Within 0.01 the hand counts as home; the landing spot becomes the new anchor and the
        // state advances.
        if (Vector2.Distance(target.position, (Vector2)monsterObj.transform.position + rotatedOffset) < 0.01f)
        {
            initialTargetPos = target.position;

            isIdleMoveing = false;
            currentState = idleNextState;
        }
    }

    #endregion

    #region Move

    private void HandleMovingForward()
    { 

            if (isSupporting)
            {
                // The supporting hand is held at its world anchor while the body slides, so the
                // hand appears planted.
                target.position = initialTargetPos;
                if (isBodyMoving)
                {
                    Vector2 currentBodyPos = monsterObj.transform.position;
                    monsterObj.transform.position = Vector2.MoveTowards(currentBodyPos, bodyTargetPos, moveSpeed * Time.deltaTime);

                    // The body stops when it reaches its goal, when it gets within handMinDistance
                    // of the planted hand, or as soon as the partner's reach is done.
                    if (Vector2.Distance(currentBodyPos, bodyTargetPos) < 0.01f || Vector2.Distance(monsterObj.transform.position, target.position) < handMinDistance || otherHand.isHandTaskCompleted)
                    {
                        isBodyTaskCompleted = true;
                        isBodyMoving = false;
                
                    }
                }
            }
            else if (isHandMoving)
            {
                // Recomputed every frame, so the goal follows the partner's body target and the
                // body's current heading.
                StartHandMove();

                Vector2 currentHandPos = target.position;
                target.position = Vector2.MoveTowards(currentHandPos, desiredHandPos, handMoveSpeed * Time.deltaTime);

                // Once the hand is farther out than spineRotationStartDistance, the spine leans by
                // rotationOffset: positive for the left hand, negative for the right.
                if (Vector2.Distance(monsterObj.transform.position, target.position) > spineRotationStartDistance)
                {
                    // 현재 초기 각도에서 rotationOffset을 더한 목표 각도 계산
                    float targetRotationZ = initialSpineRotationZ + (isLeftHand ? rotationOffset : -rotationOffset);

                    // 현재 각도에서 목표 각도로 선형 보간
                    float newRotationZ = Mathf.LerpAngle(spine.transform.localEulerAngles.z, targetRotationZ, handMoveSpeed * Time.deltaTime);

                    // 회전 적용
                    spine.transform.localEulerAngles = new Vector3(spine.transform.localEulerAngles.x, spine.transform.localEulerAngles.y, newRotationZ);
                }

                // The reach also ends early when the partner's body has finished moving.
                if (Vector2.Distance(currentHandPos, desiredHandPos) < 0.01f || otherHand.isBodyTaskCompleted)
                {
                    isHandTaskCompleted = true;
                    // The landing point becomes the anchor this hand will hold when it next
                    // supports.
                    initialTargetPos = target.position;
                    isHandMoving = false;
                    PlaySound(0);
                    AdjustShakeBasedOnDistance();
                }
            }

        // Only a supporting hand sets isBodyTaskCompleted, so this swap is driven by the
        // supporter. It starts reaching, makes the partner the supporter with a new body goal, and
        // clears both flags so the swap fires once per cycle.
        if (isBodyTaskCompleted && otherHand.isHandTaskCompleted)
        {
            isSupporting = false;
            isHandMoving = true;

            otherHand.isSupporting = true;
            otherHand.CalculateBodyTargetPos();
            otherHand.isBodyMoving = true;

            isBodyTaskCompleted = false;
            otherHand.isHandTaskCompleted = false;
        }
    }

    /// <summary>
    /// A negative dot product between heading and body-to-target vector means the target lies
    /// behind the body.
    /// </summary>
    private bool IsTargetBehindMonster()
    {
        Vector2 moveDirection = GetMoveDirection();
        Vector2 toTarget = target.position - monsterObj.transform.position;

        return Vector2.Dot(moveDirection, toTarget) < 0f;
    }

    /// <summary>
    /// Example: body at (0,0), heading (0,1), handMinDistance 4 and hand at (0,6) give a goal of
    /// (0,4). A hand within 4 units keeps the body where it is.
    /// </summary>
    private void CalculateBodyTargetPos()
    {
        Vector2 currentBodyPos = monsterObj.transform.position;
        Vector2 moveDirection = GetMoveDirection();

        Vector2 potentialTargetPos = currentBodyPos + moveDirection * handMinDistance; // 손과 몸체의 거리를 유지하도록 예상 위치 계산

        if (Vector2.Distance(currentBodyPos, target.position) > handMinDistance)
        {
            bodyTargetPos = potentialTargetPos;
        }
        else
        {
            bodyTargetPos = currentBodyPos;
        }
    }

    /// <summary>
    /// Example: heading (0,-1), right hand, 30 degree offset rotates the heading to about
    /// (0.5,-0.866). Times 7, that puts the goal about (3.5,-6.06) from the partner's body target;
    /// the left hand mirrors the angle.
    /// </summary>
    public void StartHandMove()
    {
        Vector2 moveDirection = GetMoveDirection();

        float scaledAngleOffset = angleOffset;
        if (isLeftHand)//If it is left hand it is have to be reverse
            scaledAngleOffset = -angleOffset;

        float angleOffsetRad = scaledAngleOffset * Mathf.Deg2Rad;

        Vector2 rotatedDirection = RotateVector(moveDirection, angleOffsetRad);

        desiredHandPos = otherHand.bodyTargetPos + rotatedDirection * handReachDistance;
        isHandMoving = true;
    }

    public Vector2 GetMoveDirection()
    {
        // Subtracting 90 degrees makes a body angle of 0 face (0,-1), so forward is the body's
        // local down.
        float angle = (monsterObj.transform.eulerAngles.z - 90) * Mathf.Deg2Rad;
        Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        return direction.normalized;
    }

    /// <summary>
    /// Standard counter-clockwise rotation by an angle in radians; positive angles turn left.
    /// </summary>
    private Vector2 RotateVector(Vector2 v, float angle)
    {
        float cosAngle = Mathf.Cos(angle);
        float sinAngle = Mathf.Sin(angle);
        return new Vector2(
            v.x * cosAngle - v.y * sinAngle,
            v.x * sinAngle + v.y * cosAngle
        );
    }
    #endregion

    #region Rotation

    private void HandleRotating()
    {
        Vector2 monsterForward = GetMoveDirection(); // 몬스터의 현재 방향
        float rotationStep = rotationSpeed * Time.deltaTime; // 본체의 회전 속도
        float handRotationStep = handRotationSpeed * Time.deltaTime; // 손의 회전 속도

        // 목표 각도 만큼만 회전하도록 계산
        float remainingRotation = Mathf.Min(rotationAngle - currentRotationAngle, rotationStep);
        float actualRotation = monsterObj.transform.eulerAngles.z + (isRotatingCounterClockwise ? remainingRotation : -remainingRotation);

        switch (rotationPhase)
        {
            case RotationPhase.HandMovingIn:
                // The body keeps turning while the hand travels, so both finish the move together.
                if (isHandMoving)
                {
                    Vector2 currentHandPos = target.position;
                    target.position = Vector2.MoveTowards(currentHandPos, desiredHandPos, handMoveSpeed * Time.deltaTime);

                    // Arrival uses a looser 0.1 threshold than forward moves.
                    if (Vector2.Distance(currentHandPos, desiredHandPos) < 0.1f)
                    {
                        isHandMoving = false;
                        rotationPhase = RotationPhase.HandRotating;
                    }

                    if (currentRotationAngle < rotationAngle)
                    {
                        remainingRotation = Mathf.Min(rotationAngle - currentRotationAngle, rotationStep);
                        actualRotation = monsterObj.transform.eulerAngles.z + (isRotatingCounterClockwise ? remainingRotation : -remainingRotation);
                        monsterObj.transform.rotation = Quaternion.Euler(0f, 0f, actualRotation);
                        currentRotationAngle += remainingRotation;
                    }
                }
                break;

            case RotationPhase.HandRotating:
                if (currentRotationAngle < rotationAngle)
                {
                    remainingRotation = Mathf.Min(rotationAngle - currentRotationAngle, rotationStep);
                    // The hand gets its own speed but the same cap, while the counter advances by
                    // the body's step only.
                    float remainingHandRotation = Mathf.Min(rotationAngle - currentRotationAngle, handRotationStep);
                    actualRotation = monsterObj.transform.eulerAngles.z + (isRotatingCounterClockwise ? remainingRotation : -remainingRotation);
                    monsterObj.transform.rotation = Quaternion.Euler(0f, 0f, actualRotation);
                    RotateHandTarget(remainingHandRotation);
                    currentRotationAngle += remainingRotation;
                }
                else
                {
                    // Once the full angle is turned, this hand lands and pins itself, and the
                    // partner starts moving in. SetDesiredHandPosition also resets the partner's
                    // turned angle.
                    PlaySound(0);
                    AdjustShakeBasedOnDistance();
                    rotationPhase = RotationPhase.Support;
                    otherHand.rotationPhase = RotationPhase.HandMovingIn;
                    initialTargetPos = target.position;
                    otherHand.isHandMoving = true;
                    otherHand.SetDesiredHandPosition();
                }
                break;

            case RotationPhase.Support:
                target.position = initialTargetPos;
                break;

            case RotationPhase.Complete:
                break;
        }
        // A dot product above 0.999 means the heading is within about 2.6 degrees of the goal; the
        // heading was sampled before this frame's turn.
        if (Vector2.Dot(monsterForward, rotationTargetDirection) > 0.999f && haveTargetDirection)
        {
            rotationPhase = RotationPhase.Complete;
            isHandMoving = false;
            haveTargetDirection = false;
        }
    }

    /// <summary>
    /// Ignored while already turning toward a direction; otherwise it resets this hand and starts a
    /// turn toward the given direction.
    /// </summary>
    public void RotateTowardsDirection(Vector2 direction)
    {
        if (currentState != MonsterState.Rotating || !haveTargetDirection)
        {
            rotationTargetDirection = direction.normalized; // 회전할 목표 방향 설정
            haveTargetDirection = true;

            currentState = MonsterState.Rotating;
            ResetState();

            // Adding 90 mirrors GetMoveDirection: direction (0,-1) gives -90 + 90 = 0, which is
            // the angle that faces (0,-1).
            float desiredAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90; // 목표 방향의 각도
            float angleDifference = Mathf.DeltaAngle(monsterObj.transform.eulerAngles.z, desiredAngle);

            // DeltaAngle returns the shortest signed difference, so a positive value means turning
            // counter-clockwise is shorter.
            isRotatingCounterClockwise = angleDifference > 0; // 시계 방향 또는 반시계 방향으로 회전 설정
            InitializeRotation(isRotatingCounterClockwise);
        }
    }

    /// <summary>
    /// The hand on the turning side leads: the left hand for counter-clockwise, the right for
    /// clockwise. The other hand supports with a 1.2 times hand speed, 48 from 40.
    /// SetDesiredHandPosition reads the field rather than this parameter.
    /// </summary>
    private void InitializeRotation(bool isRotatingCounterClockwise)
    {
        rotationPhase = RotationPhase.None;
        isHandMoving = false;
        currentRotationAngle = 0f;

        if (isRotatingCounterClockwise)
        {
            if (isLeftHand)
            {
                rotationPhase = RotationPhase.HandMovingIn;
                 handRotationSpeed = initialHandRotationSpeed;
                SetDesiredHandPosition();
            }
            else
            {
                rotationPhase = RotationPhase.Support;
                handRotationSpeed = initialHandRotationSpeed * 1.2f;
            }
        }
        else
        {
            if (!isLeftHand)
            {
                rotationPhase = RotationPhase.HandMovingIn;
                handRotationSpeed = initialHandRotationSpeed;
                SetDesiredHandPosition();
            }
            else
            {
                rotationPhase = RotationPhase.Support;
                handRotationSpeed = initialHandRotationSpeed * 1.2f;
            }
        }
    }

    /// <summary>
    /// Example: offset (3,4) normalises to (0.6,0.8) and scales to (3.3,4.4) at radius 5.5. A 45
    /// degree counter-clockwise turn moves it to about (-0.78,5.45) from the body. A zero offset
    /// normalises to zero, putting the goal at the body's centre.
    /// </summary>
    private void SetDesiredHandPosition()
    {
        Vector2 targetOffset = target.position - monsterObj.transform.position;

        // 몸체의 크기 변화에 따른 반지름 조정
        targetOffset = targetOffset.normalized * spineRotationStartDistance;

        float angle = rotationAngle * Mathf.Deg2Rad * (isRotatingCounterClockwise ? 1 : -1); // 현재 각도 + 회전 각도
        Vector2 rotatedOffset = RotateVector(targetOffset, angle);

        desiredHandPos = (Vector2)monsterObj.transform.position + rotatedOffset;
        isHandMoving = true;

        currentRotationAngle = 0f; // 회전 각도 초기화
    }

    /// <summary>
    /// Orbits the target about the body's centre. Because the added offset has no z, the target
    /// takes the body's z.
    /// </summary>
    private void RotateHandTarget(float angleDelta)
    {
        float angleDeltaRad = angleDelta * Mathf.Deg2Rad * (isRotatingCounterClockwise ? 1 : -1);
        Vector2 targetOffset = target.position - monsterObj.transform.position;
        Vector2 rotatedOffset = RotateVector(targetOffset, angleDeltaRad);

        target.position = monsterObj.transform.position + (Vector3)rotatedOffset;
    }
    #endregion

    /// <summary>
    /// Within 11.25 units the strength is 0.5, beyond 90 it stays 0.03, and in between it is
    /// linear. For example, 50.625 units gives t = 0.5 and a strength of about 0.265, shaken for
    /// 0.15 seconds.
    /// </summary>
    private void AdjustShakeBasedOnDistance()
    {
        if (player == null || monsterObj == null)
        {
            return;
        }

        float distanceToPlayer = Vector2.Distance(player.transform.position, monsterObj.transform.position);
        float maxDistance = 90f; // 플레이어와의 최대 거리 기준 (조정 가능)
        float minDistance = maxDistance / 8f; // 플레이어와의 최소 거리 기준 (최대 거리의 1/8 지점)

        // 기본 흔들림 강도
        float shakeStrength = 0.03f;

        if (distanceToPlayer <= maxDistance)
        {
            // 거리가 minDistance보다 작으면 최대 흔들림 강도로 설정
            if (distanceToPlayer <= minDistance)
            {
                shakeStrength = 0.5f;
            }
            else
            {
                // 거리에 따른 선형 변화 (minDistance ~ maxDistance 범위)
                float t = (maxDistance - distanceToPlayer) / (maxDistance - minDistance);
                shakeStrength = Mathf.Lerp(0.03f, 0.5f, t);
            }
        }

        // 계산된 흔들림 강도로 카메라 흔들림 시작
        CameraShake.Instance.StartShake(shakeStrength, 0.15f);
    }

    #region draw Gizmos
    /// <summary>
    /// Zero vectors are treated as unset and skipped, so a goal exactly at the origin is also not
    /// drawn.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (target != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(target.position, 0.1f);
        }

        if (desiredHandPos != Vector2.zero)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(desiredHandPos, 0.1f);
        }

        if (bodyTargetPos != Vector2.zero)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(bodyTargetPos, 0.3f);
        }

        if (monsterObj != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(monsterObj.transform.position, handMinDistance);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(monsterObj.transform.position, spineRotationStartDistance);
        }
    }

    #endregion
}
