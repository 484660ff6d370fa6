/*
 * Drives a chasing monster on a tile map built by RandomPlacement. Once the map data and the
 * appearance animation report ready, a coroutine rebuilds the route every 0.1 s: Dijkstra runs
 * over the map's regions, and the resulting region chain is expanded into world waypoints. Each
 * frame Update compares the monster's region with the player's. In the same region it turns toward
 * the player; otherwise it steers along the waypoints and either turns its body directly or asks
 * both HandPositioners for a hand-driven rotation, then returns them to Idle once both report
 * Complete. Neck and mouth are adjusted afterwards, and touching the player deals 3 damage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NullBehavior : MonoBehaviour
{
    /// <summary>
    /// Says how FollowPath handles the coming change of direction. FirstRun holds until the first
    /// hand rotation is requested, and None means no turn is pending. CurveMovement turns the body
    /// directly at a capped speed. RotateMovement hands the turn to the HandPositioners, except
    /// inside a room, where it is handled like a faster curve.
    /// </summary>
    public enum CornerState
    {
        FirstRun,
        None,
        CurveMovement,
        RotateMovement,
    }
    [Header("References")]
    public NullAppearanceAnimation appearanceAnimation;
    public HandPositioner leftHandPositioner;  // 왼쪽 손 핸들을 가리키는 HandPositioner (스크립트 자체)에 대한 참조. left hand의 위치자를 할당.
    public HandPositioner rightHandPositioner; // 오른쪽 손 핸들을 가리키는 HandPositioner( 스크립트 자체)에 대한 참조. right hand의 위치자를 할당
    public GameObject player; // Player 오브젝트에 대한 참조, 인스펙터 창에서 플레이어 오브젝트를 할당해줌.
    public RandomPlacement randomPlacement;

    [Header("Neck Rotation Settings")]
    public float maxRotationAngle = 15f;      // 목 최대 회전 각도
    public float viewAngle = 45f;             // 플레이어가 보이는 각도 범위
    public float rotationSpeed = 2f;          // 목 회전 속도

    private GameObject neck;                  // 목 오브젝트
    private GameObject mouse;                 // 목에 붙어있는 입 오브젝트
    /// <summary>
    /// Captured once, after Neck is found; every neck target angle in HandleNeckRotation is this
    /// value plus a clamped offset.
    /// </summary>
    private float initialNeckRotationZ;       // 목의 초기 회전값

    [Header("Gizmo")]
    public bool showPathGizmos = true;

    [Header("Move Settings(other Region)")]
    public float angleThreshold = 25f;
    /// <summary>
    /// FollowPath overwrites this with 60 or 30 every time it applies a curve, so an inspector
    /// value only lasts until the first curved turn.
    /// </summary>
    public float smoothRotationSpeed = 30f;
    /// <summary>
    /// Upper bound for the repeat counter, which FollowPath increments once per call until it
    /// reaches this value and resets to 0 when a turn finishes.
    /// </summary>
    public int correction = 30;

    private List<Vector2> walkableAreas;                // 이동 가능한 타일 좌표 리스트
    private List<Vector2> wallAreas;                    // 벽의 좌표 리스트
    private List<List<Vector2>> regions;                // 영역 리스트
    private List<List<Vector2>> rooms;                  // 방
    private List<List<Vector2>> corridors;              // 길 (영역이 아닌 연결 경로)
    private List<List<Vector2>> connections;            // 연결부 리스트
    /// <summary>
    /// Keys are the list instances themselves, and List&lt;T&gt; compares by reference, so lookups
    /// only succeed with the exact region objects RandomPlacement stored.
    /// </summary>
    private Dictionary<List<Vector2>, List<List<Vector2>>> regionConnections; // 영역별 연결된 연결부
    /// <summary>
    /// Maps each connection list instance to the regions it joins; combined with regionConnections
    /// it forms the region adjacency graph.
    /// </summary>
    private Dictionary<List<Vector2>, List<List<Vector2>>> connectionRegions; // 연결부와 연결된 영역

    private List<Vector2> currentRegion; // 몬스터가 위치한 영역
    private List<Vector2> playerRegion;  // 플레이어가 위치한 영역
    /// <summary>
    /// World-space waypoints. The first point is the monster's position when the path was last
    /// built. UpdatePath replaces the whole list every 0.1 s or sets it to null.
    /// </summary>
    private List<Vector2> shortestPath;  // 최단 경로 리스트

    /// <summary>
    /// Indexes into shortestPath. Because the path is rebuilt from the monster's position, index 0
    /// is where the monster stood at the last rebuild.
    /// </summary>
    private int currentPathIndex = 0; // 현재 경로 인덱스
    private Vector2 currentTargetPoint; // 현재 목표 지점

    /// <summary>
    /// Unit direction of the segment from currentPathIndex to the next point, updated only when the
    /// direction changes by more than about 8°.
    /// </summary>
    private Vector2 currentMoveDirection; // 이동 방향(현재)
    /// <summary>
    /// Unit direction of the segment after the current one, used to classify the coming corner by
    /// its angle.
    /// </summary>
    private Vector2 nextMoveDirection;    // 이동 방향(다음)

    private Vector2 monsterFacingDirection; // 몬스터가 바라보는 방향

    /// <summary>
    /// The first FollowPath call sees FirstRun, requests a hand rotation and moves the state to
    /// None.
    /// </summary>
    private CornerState nextCornerState = CornerState.FirstRun;
    /// <summary>
    /// Stays false until the first hand rotation completes inside FollowPath. After that,
    /// FollowPath reclassifies the corner on every call.
    /// </summary>
    private bool isUpdateCornerState = false;

    [Header("Move Settings(same Region)")]
    private bool hasPerformedAction = false;
    private int repeat = 0;
    /// <summary>
    /// Prevents RotateTowardsDirection from being issued again while a hand rotation requested by
    /// FollowPath is still in progress.
    /// </summary>
    private bool rotationFunctionCalled = false;

    /// <summary>
    /// Axis direction per corridor, keyed by the corridor list instance; MoveWithinCorridor and
    /// MoveToConnection use it to find the corridor's centre line.
    /// </summary>
    private Dictionary<List<Vector2>, Vector2> corridorDirections; // 통로의 이동 방향

    /// <summary>
    /// Set on the first frame the 3-unit forward raycast hits the Wall layer. It is cleared only
    /// when the ray is clear and both hands have finished rotating.
    /// </summary>
    private bool wallHit = false;

    [Header("Debug")]
    public bool showDebug = false;

    /// <summary>
    /// Resolves the player and RandomPlacement by hierarchy object name when they are not assigned
    /// in the inspector, so that later lookups in Start can see them.
    /// </summary>
    private void Awake()
    {
        if (player == null) // 플레이어 오브젝트를 자동으로 할당(Awake함수에서 활용하는 이유는 게임 시작 시 가장 초기에 실행되어야 다른 참조가 제대로 작동하기에)
        {
            player = GameObject.Find("Player");
        }

        if (randomPlacement == null) // RandomPlacement 초기화
        {
            GameObject randomPlacementObject = GameObject.Find("RandomPlacement");
            if (randomPlacementObject != null)
            {
                randomPlacement = randomPlacementObject.GetComponent<RandomPlacement>();
                if (randomPlacement == null)
                {
                    Debug.LogError("RandomPlacement 오브젝트에서 RandomPlacement 스크립트를 찾을 수 없습니다.");
                    return;
                }
            }
            else
            {
                Debug.LogError("하이어라키에서 'RandomPlacement' 오브젝트를 찾을 수 없습니다.");
            }
        }
    }

    /// <summary>
    /// Repeats the Awake lookups for any reference that is still missing, then starts the
    /// initialization coroutine, which dereferences randomPlacement right away.
    /// </summary>
    void Start()
    {
        if (player == null) // 플레이어 오브젝트를 자동으로 할당
        {
            player = GameObject.Find("Player");
        }

        if (randomPlacement == null) // RandomPlacement 초기화
        {
            GameObject randomPlacementObject = GameObject.Find("RandomPlacement");
            if (randomPlacementObject != null)
            {
                randomPlacement = randomPlacementObject.GetComponent<RandomPlacement>();
                if (randomPlacement == null)
                {
                    Debug.LogError("RandomPlacement 오브젝트에서 RandomPlacement 스크립트를 찾을 수 없습니다.");
                }
            }
            else
            {
                Debug.LogError("하이어라키에서 'RandomPlacement' 오브젝트를 찾을 수 없습니다.");
            }
        }

        StartCoroutine(InitializeAfterRandomPlacement());
    }

    /// <summary>
    /// Deals 3 damage on every entry of a collider tagged Player. The Player component is taken
    /// from the stored player reference, not from the entering collider.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.transform.CompareTag("Player") && player != null)
        {
            Player playerScript = player.GetComponent<Player>();
            playerScript.HurtPlayer(3);
        }
    }

    /// <summary>
    /// Polls once per frame until both RandomPlacement and the appearance animation are ready, then
    /// copies the map collections, locates the Neck and Mouse children and records the neck's
    /// starting angle. If Neck is missing it exits before starting UpdatePathRoutine, so no path is
    /// ever built. A missing Mouse only logs, and HandleNeckRotation then returns early.
    /// </summary>
    private IEnumerator InitializeAfterRandomPlacement()
    {
        while (!randomPlacement.IsReady || !appearanceAnimation.IsReady)
        {
            yield return null; // 준비가 될 때까지 대기
        }

        // RandomPlacement에서 데이터를 가져옴
        walkableAreas = randomPlacement.walkableAreas;
        // These assignments share the instances RandomPlacement holds rather than copying them,
        // which keeps the reference-keyed dictionaries consistent with the region lists returned
        // by FindRegionContainingPosition.
        wallAreas = randomPlacement.wallAreas;
        regions = randomPlacement.regions;
        rooms = randomPlacement.rooms;
        corridors = randomPlacement.corridors;
        connections = randomPlacement.connections;
        regionConnections = randomPlacement.regionConnections;
        connectionRegions = randomPlacement.connectionRegions;
        corridorDirections = randomPlacement.corridorDirections;

        if (neck == null)
        {
            neck = transform.Find("Neck")?.gameObject;
            if (neck == null)
            {
                Debug.LogError("Neck 오브젝트를 찾을 수 없습니다.");
                yield break;
            }
        }

        mouse = transform.Find("Mouse")?.gameObject;
        if (mouse == null)
        {
            Debug.LogError("Mouse 오브젝트를 찾을 수 없습니다.");
        }

        // Read after the Neck null check, because this line dereferences neck.
        initialNeckRotationZ = neck.transform.localEulerAngles.z;

        // 경로 업데이트 루틴을 시작
        StartCoroutine(UpdatePathRoutine());
    }

    /// <summary>
    /// Runs for the lifetime of the behaviour, rebuilding the path on a fixed 0.1 s interval
    /// instead of every frame, since the Dijkstra search and waypoint expansion scan all regions.
    /// </summary>
    public IEnumerator UpdatePathRoutine() // 경로를 지속적으로 업데이트 하는 루틴
    {
        while (true)
        {
            UpdatePath();
            yield return new WaitForSeconds(0.1f); // 0.1초마다 갱신
        }
    }

    void Update()
    {
        // Same readiness gate as the initialization coroutine, so no movement happens before the
        // map data has been copied.
        if (!randomPlacement.IsReady || !appearanceAnimation.IsReady) return;

        if (leftHandPositioner == null || rightHandPositioner == null || player == null) return;

        // NullMonster가 바라보는 방향 계산
        float facingAngle = (transform.eulerAngles.z - 90f) * Mathf.Deg2Rad;
        monsterFacingDirection = new Vector2(Mathf.Cos(facingAngle), Mathf.Sin(facingAngle));

        // Both regions are recomputed every frame, separately from UpdatePath, and compared by
        // reference below. A null region, meaning the position is outside every region, always
        // falls to the path branch.
        currentRegion = FindRegionContainingPosition(transform.position);
        playerRegion = FindRegionContainingPosition(player.transform.position);

        if (currentRegion != null && currentRegion == playerRegion)
        {
            LookAtPlayer();
            HandleNeckRotation();
        }
        else
        {
            // A path needs at least the start point and one target; with fewer points the monster
            // stands still in this frame.
            if (shortestPath != null && shortestPath.Count > 1)
            {
                FollowPath();
                HandleNeckRotation();
            }
        }
    }

    /// <summary>
    /// Turns the monster toward the player when both share a region. While a wall is within 3 units
    /// ahead, it only requests a hand rotation along currentMoveDirection and returns, so no
    /// turning toward the player happens. Otherwise it turns directly at up to 60°/s when the
    /// player is within 90° of the facing direction. It requests one hand rotation when the player
    /// is further round, and returns the hands to Idle when they finish.
    /// </summary>
    void LookAtPlayer()
    {
        // Casts 3 units along the facing direction against the Wall layer only.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, monsterFacingDirection, 3f, LayerMask.GetMask("Wall"));

        if (hit.collider != null)
        {
            if (!wallHit) // 처음 충돌 시
            {
                wallHit = true;

                       // 동작 시작 시 목표 위치 갱신
                leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
                leftHandPositioner.RotateTowardsDirection(currentMoveDirection);
                rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
                rightHandPositioner.RotateTowardsDirection(currentMoveDirection);

                if (showDebug) Debug.Log("Wall에 충돌! 회전 로직 실행.");
            }
            // Returns on every frame the wall is still detected, not just the first, so all
            // turning toward the player is suspended until the ray is clear.
            return;
        }
        else if (wallHit && leftHandPositioner.currentState == HandPositioner.MonsterState.Rotating && rightHandPositioner.currentState == HandPositioner.MonsterState.Rotating
            && leftHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete && rightHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete)
        {
            // 충돌 중단 시 회전 완료 조건과 함께 초기화

               // Idle 상태 진입 시 목표 위치 갱신
            leftHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
            leftHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            rightHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
            rightHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            wallHit = false;

            if (showDebug) Debug.Log("Wall과의 충돌 해제. 초기화 완료.");
        }


        // Unit vector from the monster to the player, in world space.
        Vector2 desiredDirection = (player.transform.position - transform.position).normalized;

        // 회전 속도 제한
        float maxAngleChangePerSecond = 60f; // 초당 최대 회전 각도
        // At 60°/s and 60 frames per second this allows about 1° of turn per frame.
        float maxAngleChange = maxAngleChangePerSecond * Time.deltaTime;

        // 현재 방향에서 목표 방향으로의 회전
        Vector3 newDirection = Vector3.RotateTowards(
            monsterFacingDirection,
            desiredDirection,
            maxAngleChange * Mathf.Deg2Rad, // maxAngleChange를 라디안으로 변환
            0f // 크기(magnitude) 변경 없음
        );

        // 몬스터의 회전값 계산 (Z축 기준)
        float targetRot = Mathf.Atan2(newDirection.y, newDirection.x) * Mathf.Rad2Deg + 90f;

        // 목표 방향을 기반으로 몬스터의 시야각 설정
        float dot = Vector2.Dot(monsterFacingDirection, desiredDirection);

        if (!hasPerformedAction) // 몬스터의 회전을 Rotating phase 상태에서 이루어지게 함.
        {
            // The player is more than 90° away, so instead of a slow body turn both hands are
            // asked once to rotate toward the player. The snapshot of each target position comes
            // before the request.
            if (dot < 0f) // (아직) 플레이어를 바라보고 있지 않음.
            {
                leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
                leftHandPositioner.RotateTowardsDirection(desiredDirection);
                rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
                rightHandPositioner.RotateTowardsDirection(desiredDirection);
                hasPerformedAction = true; // 이번 프레임에서 동작 완료

                if (showDebug) Debug.Log("몬스터가 플레이어를 바라보지 않음. 동작 수행 및 회전 제한.");
            }
            else
            {
                // Direct turn, capped by maxAngleChange, used only while the player is within 90°
                // of the facing direction.
                transform.eulerAngles = new Vector3(0f, 0f, targetRot);
                if (showDebug) Debug.Log("몬스터가 플레이어를 회전하며 바라봅니다.");
            }
        }
        else
        {
            if (showDebug) Debug.Log("회전 제한: 이전 동작 완료 후 재설정 필요.");
        }


        // Handoff after a completed hand rotation: both hands go to Idle with MovingForward queued
        // next and a fresh initialTargetPos. Clearing hasPerformedAction then allows the next
        // rotation request.
        if (leftHandPositioner.currentState == HandPositioner.MonsterState.Rotating && rightHandPositioner.currentState == HandPositioner.MonsterState.Rotating
            && leftHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete && rightHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete)
        {
            // 몬스터가 플레이어를 완전히 바라보면 Idle 상태 진입 시 목표 위치 갱신
            leftHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
            leftHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            rightHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
            rightHandPositioner.currentState = HandPositioner.MonsterState.Idle;

            hasPerformedAction = false; // 다시 동작을 수행할 수 있도록 플래그 초기화

            if (showDebug) Debug.Log("플레이어를 완전히 바라봅니다. 플래그 초기화.");
        }
    }

    /// <summary>
    /// Steers along shortestPath when the player is in another region. It keeps the current and
    /// next segment directions updated and classifies each corner by their angle. Depending on that
    /// class, it turns the body directly or requests one hand rotation. When both hands report a
    /// finished rotation it returns them to Idle and re-arms the corner logic. Returning early in
    /// the turning branches skips the completion check for that frame.
    /// </summary>
    void FollowPath()
    {
        // Same 3-unit Wall raycast as LookAtPlayer, but this branch does not return on a hit, so
        // path steering continues while the hands rotate.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, monsterFacingDirection, 3f, LayerMask.GetMask("Wall"));

        if (hit.collider != null)
        {
            if (!wallHit) // 처음 충돌 시
            {
                wallHit = true;

                // 동작 시작 시 목표 위치 갱신
                leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
                leftHandPositioner.RotateTowardsDirection(currentMoveDirection);
                rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
                rightHandPositioner.RotateTowardsDirection(currentMoveDirection);

                if (showDebug) Debug.Log("Wall에 충돌! 회전 로직 실행.");
            }
        }
        else if (wallHit && leftHandPositioner.currentState == HandPositioner.MonsterState.Rotating && rightHandPositioner.currentState == HandPositioner.MonsterState.Rotating
            && leftHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete && rightHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete)
        {
            // 충돌 중단 시 회전 완료 조건과 함께 초기화

            // Idle 상태 진입 시 목표 위치 갱신
            leftHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
            leftHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            rightHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
            rightHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            wallHit = false;

            if (showDebug) Debug.Log("Wall과의 충돌 해제. 초기화 완료.");
        }

        // Needs at least two points ahead of the index to form a segment.
        if (currentPathIndex + 1 < shortestPath.Count)
        {
            Vector2 currentPosition = shortestPath[currentPathIndex];
            Vector2 nextPosition = shortestPath[currentPathIndex + 1];

            // A dot product below 0.99 means the direction differs by more than about 8.1° (acos
            // 0.99), so small jitter between rebuilt paths does not reset the direction.
            if (Vector2.Dot(currentMoveDirection, (nextPosition - currentPosition).normalized) < 0.99f)
            {
                // 업데이트된 position이 방향 변화가 일어나는 position이면 방향을 업데이트.
                currentMoveDirection = (nextPosition - currentPosition).normalized;
            }
        }

        // Needs three points to form a second segment. With fewer, the next direction equals the
        // current one, an angle of 0°, which classifies as a curve.
        if (currentPathIndex + 2 < shortestPath.Count)
        {
            if (Vector2.Dot(nextMoveDirection, (shortestPath[currentPathIndex + 2] - shortestPath[currentPathIndex + 1]).normalized) < 0.99f)
            {
                nextMoveDirection = (shortestPath[currentPathIndex + 2] - shortestPath[currentPathIndex + 1]).normalized;
            }
        }
        else
        {
            nextMoveDirection = currentMoveDirection;
        }

        // Classification runs only after the first hand rotation has completed. With
        // angleThreshold 25, a 90° corner gives RotateMovement and a 20° bend gives CurveMovement.
        if (currentPathIndex + 2 < shortestPath.Count && isUpdateCornerState)
        {
            if (Vector2.Angle(currentMoveDirection, nextMoveDirection) < angleThreshold)
            {
                // 부드러운 회전
                nextCornerState = CornerState.CurveMovement;
            }
            else
            {
                // 손을 이용한 회전
                nextCornerState = CornerState.RotateMovement;
            }

            // Re-armed so that a RotateMovement corner can issue a fresh hand rotation request.
            rotationFunctionCalled = false;
        }


        // Counts FollowPath calls since the last finished turn, stopping at correction.
        if (repeat < correction)
        {
            repeat++;
        }

        // 목표 방향을 기반으로 몬스터의 시야각 설정
        float dot = Vector2.Dot(monsterFacingDirection, currentMoveDirection);

        // Facing is off by more than about 8°, so some form of turn is applied this frame.
        if (dot < 0.99f)
        {
            // Only the very first turn goes through here. It requests one hand rotation, moves to
            // None and waits for the completion branch below, which starts the corner
            // classification.
            if (nextCornerState == CornerState.FirstRun) // 경로 컨트롤 함수를 처음 실행할 때. RotateTowardsDirection() 메서드를 호출(이 상태를 지나가면 CurveMovement와 RotateMovement 상태로 정확하게 분기됨).
            {
                if (!rotationFunctionCalled)
                {
                    leftHandPositioner.RotateTowardsDirection(currentMoveDirection);
                    rightHandPositioner.RotateTowardsDirection(currentMoveDirection);
                    rotationFunctionCalled = true;
                }

                nextCornerState = CornerState.None;
                return;
            }
            else if (nextCornerState == CornerState.CurveMovement || (nextCornerState == CornerState.RotateMovement && rooms.Contains(FindRegionContainingPosition(transform.position)))) 
                // 1: 경로가 꺾이는 곳에서 부드럽게 회전함.
                // 1-1: room
            {
                if (dot < 0.99f)
                {
                    if (nextCornerState == CornerState.RotateMovement && rooms.Contains(FindRegionContainingPosition(transform.position)))
                    {
                        // Room turns use 60°/s and path curves use 30°/s. At 30°/s a 20° bend
                        // takes about 0.67 s.
                        smoothRotationSpeed = 60f;
                    }
                    else
                    {
                        smoothRotationSpeed = 30f;
                    }
                    float maxAngleChangePerSecond = smoothRotationSpeed; // 경로의 부드러운 회전 값
                    float maxAngleChange = maxAngleChangePerSecond * Time.deltaTime;

                    // 현재 방향에서 목표 방향으로의 회전
                    Vector3 newDirection = Vector3.RotateTowards(
                        monsterFacingDirection,
                        currentMoveDirection,
                        maxAngleChange * Mathf.Deg2Rad,
                        0f
                    );

                    // 몬스터의 회전값 계산 (Z축 기준)
                    float targetRot = Mathf.Atan2(newDirection.y, newDirection.x) * Mathf.Rad2Deg + 90f;
                    // Same inverse of the -90° facing offset as in LookAtPlayer.
                    transform.eulerAngles = new Vector3(0f, 0f, targetRot);

                    return;
                }
                else
                {
                    // The monster is aligned with the path, so the corner state is cleared and the
                    // repeat counter restarts.
                    nextCornerState = CornerState.None;
                    repeat = 0;
                }
            }
            else if (nextCornerState == CornerState.RotateMovement && !rotationFunctionCalled) // 2
            {
                leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
                leftHandPositioner.RotateTowardsDirection(currentMoveDirection);
                rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
                rightHandPositioner.RotateTowardsDirection(currentMoveDirection);
                rotationFunctionCalled = true;
                return;
                // 2: 다음 경로 방향으로 가기 위해 손을 이용한 각도 전환 메서드를 실행
            }
        }
        else if (leftHandPositioner.currentState == HandPositioner.MonsterState.Rotating && rightHandPositioner.currentState == HandPositioner.MonsterState.Rotating
            && leftHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete && rightHandPositioner.rotationPhase == HandPositioner.RotationPhase.Complete)
        {
            // 몬스터가 이동 방향을 완전히 바라보면 Idle 상태 진입 시 목표 위치 갱신
            leftHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            leftHandPositioner.initialTargetPos = leftHandPositioner.target.position;
            leftHandPositioner.currentState = HandPositioner.MonsterState.Idle;
            rightHandPositioner.idleNextState = HandPositioner.MonsterState.MovingForward;
            rightHandPositioner.initialTargetPos = rightHandPositioner.target.position;
            rightHandPositioner.currentState = HandPositioner.MonsterState.Idle;

            rotationFunctionCalled = false;
            nextCornerState = CornerState.None;
            repeat = 0;

            // Runs only on the first completion. It classifies the coming corner at once and
            // switches on per-call classification.
            if (!isUpdateCornerState)
            {
                if (currentPathIndex + 2 < shortestPath.Count)
                {
                    if (Vector2.Angle(currentMoveDirection, nextMoveDirection) < angleThreshold)
                    {
                        nextCornerState = CornerState.CurveMovement;
                    }
                    else
                    {
                        nextCornerState = CornerState.RotateMovement;
                    }

                    rotationFunctionCalled = false;
                }
                isUpdateCornerState = true;
            }
        }
    }


    /// <summary>
    /// Uses the left hand's movement direction as the head direction. Inside half of viewAngle the
    /// neck relaxes back to its initial angle. Outside it, the neck turns toward the player by at
    /// most half of maxRotationAngle. With defaults 45 and 15, a player 40° off the head direction
    /// gives initial + 7.5°, and one 10° off leaves the neck at its initial angle.
    /// </summary>
    void HandleNeckRotation() // 목과 입의 회전을 처리해주는 메서드
    {
        if (neck == null || mouse == null) return;

        // 목의 회전 처리
        Vector2 headDirection = leftHandPositioner.GetMoveDirection(); // 손 핸들을 통해 움직이는 방향 가져오기
        Vector2 toPlayer = player.transform.position - transform.position; // 플레이어와 몬스터 간의 상대 위치 벡터
        // Signed angle, so a positive value means the player is counter-clockwise from the head
        // direction and the clamp keeps that sign.
        float angle = Vector2.SignedAngle(headDirection, toPlayer); // 몬스터의 이동 방향 벡터와 플레이어 간의 상대 위치 벡터 간의 시야각 계산

        // 목의 회전을 제한
        float targetRotationZ;
        if (Mathf.Abs(angle) <= viewAngle / 2) // 플레이어가 시야 각도 내에 있으면
        {
            targetRotationZ = initialNeckRotationZ; // 목은 초기 회전값 유지
        }
        else // 플레이어가 시야 각도 내에 있지 않으면
        {
            // 목 회전 각도를 제한
            targetRotationZ = initialNeckRotationZ + Mathf.Clamp(angle, -maxRotationAngle / 2f, maxRotationAngle / 2f);
        }

        // 목을 부드럽게 회전
        float previousZRotation = neck.transform.localEulerAngles.z;
        // LerpAngle moves the fraction rotationSpeed × deltaTime toward the target each frame,
        // about 0.033 at speed 2 and 60 frames per second. It also handles the 0/360 wrap.
        neck.transform.localEulerAngles = new Vector3(
            neck.transform.localEulerAngles.x,
            neck.transform.localEulerAngles.y,
            Mathf.LerpAngle(previousZRotation, targetRotationZ, rotationSpeed * Time.deltaTime)
        );

        // 목에 붙은 입의 회전 처리
        Vector3 originalPosition = neck.transform.position;
        Vector3 originalPositionForMouse = mouse.transform.position;
        // Raw difference of euler values. If z goes from 359 to 1 this gives -358°, which as a
        // rotation equals +2°, so the orbit below still turns the right way.
        float neckZChangeAmount = (neck.transform.localEulerAngles.z - previousZRotation);

        // Moves the mouth around the neck's world position by the same angle the neck turned this
        // frame, so it stays attached. Its rotation is then set to the neck's plus 90°.
        mouse.transform.position = RotatePointAroundPivot(originalPositionForMouse, originalPosition, new Vector3(0, 0, neckZChangeAmount));
        mouse.transform.rotation = neck.transform.rotation * Quaternion.Euler(0f, 0f, 90f);
    }

    /// <summary>
    /// Rotates the offset from the pivot and adds it back. For example, point (1, 0) around pivot
    /// (0, 0) with angles (0, 0, 90) gives (0, 1).
    /// </summary>
    Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles) // 피봇을 중심으로 회전
    {
        Vector3 dir = point - pivot;
        dir = Quaternion.Euler(angles) * dir;
        return pivot + dir;
    }

    /// <summary>
    /// Rebuilds shortestPath from the monster's current position. If either the monster or the
    /// player is outside every region, for example on a connection tile, it logs and keeps the
    /// previous path unchanged. A failed search or failed expansion sets the path to null, which
    /// stops FollowPath.
    /// </summary>
    void UpdatePath()
    {
        // 현재 플레이어 위치에 따라 영역을 찾음
        currentRegion = FindRegionContainingPosition(transform.position);
        playerRegion = FindRegionContainingPosition(player.transform.position);

        if (currentRegion == null || playerRegion == null)
        {
            Debug.Log("몬스터 또는 플레이어의 위치가 연결부에 존재함.");

            return;
        }

        // 확장된 다익스트라 알고리즘을 사용하여 최단 경로 찾기
        List<List<Vector2>> pathRegions = FindShortestPathRegionsDijkstra(currentRegion, playerRegion);

        if (pathRegions != null)
        {
            // 경로 영역을 기반으로 이동 경로 생성
            List<Vector2> positionsPath = BuildPathPositions(pathRegions);

            if (positionsPath != null)
            {
                shortestPath = positionsPath;
            }
            else
            {
                Debug.LogWarning("경로를 빌드하는 데 실패했습니다.");
                shortestPath = null;
            }
        }
        else
        {
            Debug.LogWarning("몬스터에서 플레이어까지의 경로를 찾을 수 없습니다.");
            shortestPath = null;
        }
    }

    // 주어진 위치가 포함된 영역 찾기
    List<Vector2> FindRegionContainingPosition(Vector2 position)
    {
        foreach (List<Vector2> region in regions)
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            foreach (Vector2 point in region)
            {
                if (point.x < minX) minX = point.x;
                if (point.x > maxX) maxX = point.x;
                if (point.y < minY) minY = point.y;
                if (point.y > maxY) maxY = point.y;
            }

            if (position.x >= minX && position.x <= maxX && position.y >= minY && position.y <= maxY)
            {
                foreach (Vector2 point in region)
                {
                    if (Vector2.Distance(position, point) <= randomPlacement.tileSize)
                    {
                        return region;
                    }    
                }

                // 포함 안됨
            }
        }

        return null; // 어떤 영역에도 포함되지 않음
    }

    // 영역 간 최단 경로 찾기 (확장된 다익스트라 알고리즘 사용) 자료 구조 활용(PriorityQueue)
    List<List<Vector2>> FindShortestPathRegionsDijkstra(List<Vector2> startRegion, List<Vector2> endRegion)
    {
        Dictionary<List<Vector2>, float> distances = new Dictionary<List<Vector2>, float>();
        Dictionary<List<Vector2>, List<List<Vector2>>> previousNodes = new Dictionary<List<Vector2>, List<List<Vector2>>>();
        HashSet<List<Vector2>> visited = new HashSet<List<Vector2>>();
        PriorityQueue<List<Vector2>> queue = new PriorityQueue<List<Vector2>>();

        // 초기 설정
        distances[startRegion] = 0;
        // The path to the start is just the start itself; each neighbour's path below extends a
        // copy of its parent's list.
        previousNodes[startRegion] = new List<List<Vector2>> { startRegion };
        queue.Enqueue(startRegion, 0);

        while (queue.Count > 0)
        {
            List<Vector2> currentRegion = queue.Dequeue();

            if (visited.Contains(currentRegion))
                continue;

            visited.Add(currentRegion);

            // 도착 지점에 도달하면 경로 반환
            if (currentRegion == endRegion)
            {
                // Returning on dequeue, not on discovery, guarantees that the distance of
                // endRegion is final.
                return previousNodes[currentRegion];
            }

            // 인접 영역 탐색
            List<List<Vector2>> adjacentRegions = GetConnectedRegions(currentRegion);

            foreach (List<Vector2> adjacentRegion in adjacentRegions)
            {
                float distance = GetDistanceBetweenRegions(currentRegion, adjacentRegion); // 거리 계산 로직

                float newDist = distances[currentRegion] + distance;

                if (!distances.ContainsKey(adjacentRegion) || newDist < distances[adjacentRegion])
                {
                    distances[adjacentRegion] = newDist;

                    // A new list is built so that updating one region's path never alters its
                    // parent's stored path.
                    List<List<Vector2>> newPath = new List<List<Vector2>>(previousNodes[currentRegion]) { adjacentRegion };
                    previousNodes[adjacentRegion] = newPath;

                    queue.Enqueue(adjacentRegion, newDist);
                }
            }

        }

        return null; // 경로가 없음
    }

    // 영역 간의 거리 계산
    float GetDistanceBetweenRegions(List<Vector2> regionA, List<Vector2> regionB)
    {
        Vector2 centerA = GetRegionCenter(regionA);
        Vector2 centerB = GetRegionCenter(regionB);

        return Vector2.Distance(centerA, centerB);
    }

    // 현재 영역에서 연결된 인접 영역 리스트 반환
    List<List<Vector2>> GetConnectedRegions(List<Vector2> region)
    {
        List<List<Vector2>> adjacentRegions = new List<List<Vector2>>();

        if (regionConnections.TryGetValue(region, out List<List<Vector2>> connections))
        {
            foreach (List<Vector2> connection in connections)
            {
                if (connectionRegions.TryGetValue(connection, out List<List<Vector2>> connectedRegions))
                {
                    foreach (List<Vector2> connectedRegion in connectedRegions)
                    {
                        // Reference comparison, so only the region object itself is excluded.
                        if (connectedRegion != region)
                        {
                            adjacentRegions.Add(connectedRegion);
                        }
                    }
                }
            }
        }

        return adjacentRegions;
    }

    // 경로 내 영역 리스트를 바탕으로 실제 이동 경로(위치 리스트) 생성
    List<Vector2> BuildPathPositions(List<List<Vector2>> pathRegions)
    {
        List<Vector2> path = new List<Vector2>();
        Vector2 currentPosition = transform.position;
        path.Add(currentPosition);

        for (int i = 0; i < pathRegions.Count; i++)
        {
            List<Vector2> currentRegion = pathRegions[i];

            // The last region of a Dijkstra result is the player's region, which is where the path
            // is closed off at the player's position.
            if (i == pathRegions.Count - 1 && currentRegion == playerRegion)
            {
                if(corridors.Contains(currentRegion))
                {
                    if (corridors.Contains(FindRegionContainingPosition(currentPosition)))
                    {
                        path.Add(player.transform.position); // 경로의 마지막 위치로 플레이어의 위치를 추가
                        break; // 플레이어에게 도착
                    }
                    else
                    {
                        List<Vector2> movePath = MoveWithinCorridor(currentPosition, player.transform.position, currentRegion);
                        if (movePath == null)
                        {
                            return null; // 경로 생성 실패
                        }
                        foreach (Vector2 pos in movePath)
                        {
                            // Unity's Vector2 equality is approximate, so points that nearly
                            // coincide with the previous waypoint are also dropped.
                            if (path.Count == 0 || path[path.Count - 1] != pos) // 중복 방지
                            {
                                path.Add(pos);
                            }
                        }
                        break; // 플레이어에게 도착
                    }
                }
                else
                {
                    path.Add(player.transform.position); // Room에서는 플레이어의 위치를 추가
                    break; // 플레이어에게 도착
                }
            }

            if (i + 1 < pathRegions.Count)
            {
                List<Vector2> nextRegion = pathRegions[i + 1];

                // 현재 영역과 다음 영역 간의 연결부 찾기
                List<List<Vector2>> connectionLinks = GetConnectionsBetweenRegions(currentRegion, nextRegion);

                if (connectionLinks.Count > 0)
                {
                    // 연결부 중 하나의 중심을 경로로 추가
                    List<Vector2> connection = connectionLinks[0];
                    Vector2 connectionCenter = GetRegionCenter(connection);
                    
                    if (corridors.Contains(FindRegionContainingPosition(currentPosition)))
                    {
                        path.Add(connectionCenter);
                        currentPosition = connectionCenter;
                    }
                    else
                    {
                        // Here currentRegion is the path region, not the region found at
                        // currentPosition; after the first step, currentPosition is a connection
                        // centre, which may lie outside every region.
                        List<Vector2> movePath = MoveToConnection(currentPosition, connectionCenter, currentRegion);

                        if (movePath == null)
                        {
                            return null; // 경로 생성 실패
                        }

                        foreach (Vector2 pos in movePath)
                        {
                            if (path.Count == 0 || path[path.Count - 1] != pos) // 중복 방지
                            {
                                path.Add(pos);
                            }
                        }
                        currentPosition = connectionCenter; // 현재 위치 업데이트
                    }
                    
                }
                else
                {
                    Debug.LogWarning("영역 간의 연결부를 찾을 수 없습니다.");
                    return null;
                }
            }
        }

        return path;
    }

    /// <summary>
    /// Builds a three-point route along a corridor's centre line: the start projected onto the
    /// line, the end projected onto it, then the actual end. With direction (1, 0) and tile y
    /// values from 2 to 4, the centre line is y = 3. Then (5, 2.2) to (9, 3.8) becomes (5, 3), (9,
    /// 3), (9, 3.8).
    /// </summary>
    List<Vector2> MoveWithinCorridor(Vector2 fromPosition, Vector2 toPosition, List<Vector2> corridorRegion)
    {
        List<Vector2> path = new List<Vector2>();

        // 복도의 이동 방향 가져오기
        if (corridorDirections.TryGetValue(corridorRegion, out Vector2 direction))
        {
            // 방향 벡터 정규화
            direction = direction.normalized;

            // 수직 방향 벡터 계산
            Vector2 perpendicularDirection = new Vector2(-direction.y, direction.x);

            // 복도의 중앙 라인 계산
            float minPerp = float.MaxValue;
            float maxPerp = float.MinValue;

            foreach (Vector2 point in corridorRegion)
            {
                float projection = Vector2.Dot(point, perpendicularDirection);
                if (projection < minPerp)
                    minPerp = projection;
                if (projection > maxPerp)
                    maxPerp = projection;
            }

            // Midpoint of the corridor's extent across its axis, taken from tile centres.
            float perpCenter = (minPerp + maxPerp) / 2;
            // 길 중앙 라인 좌표
            float fromPos = Vector2.Dot(fromPosition, direction);
            Vector2 fromPerp = direction * fromPos + perpendicularDirection * perpCenter;
            path.Add(fromPerp);

            float toPos = Vector2.Dot(toPosition, direction);
            Vector2 toPerp = direction * toPos + perpendicularDirection * perpCenter;
            path.Add(toPerp);
            path.Add(toPosition);
        }
        else
        {
            Debug.LogWarning("길의 이동 방향을 찾을 수 없습니다.");
            return null;
        }

        return path;
    }

    // 두 영역 간에 연결부가 있는지 확인하고 연결부 리스트 반환
    List<List<Vector2>> GetConnectionsBetweenRegions(List<Vector2> regionA, List<Vector2> regionB)
    {
        List<List<Vector2>> connectionsBetween = new List<List<Vector2>>();

        if (regionConnections.TryGetValue(regionA, out List<List<Vector2>> connectionsA))
        {
            foreach (List<Vector2> connection in connectionsA)
            {
                if (connectionRegions.TryGetValue(connection, out List<List<Vector2>> connectedRegions))
                {
                    if (connectedRegions.Contains(regionB))
                    {
                        connectionsBetween.Add(connection);
                    }
                }
            }
        }

        return connectionsBetween;
    }

    // 영역의 중심 좌표를 계산
    Vector2 GetRegionCenter(List<Vector2> region)
    {
        Vector2 sum = Vector2.zero;
        foreach (Vector2 point in region)
        {
            sum += point;
        }
        return sum / region.Count;
    }

    /// <summary>
    /// Routes from a point to a connection centre inside one region. A room goes in a straight
    /// line. A corridor goes along its centre line, exactly as in MoveWithinCorridor. Any other
    /// region returns null, which aborts BuildPathPositions.
    /// </summary>
    List<Vector2> MoveToConnection(Vector2 fromPosition, Vector2 toPosition, List<Vector2> region)
    {
        List<Vector2> path = new List<Vector2>();

        // 현재 영역이 Room인지 Hallway인지 판단
        if (rooms.Contains(region))
        {
            // Room의 경우 직선으로 이동
            path.Add(toPosition);
        }
        else if (corridors.Contains(region))
        {
            // 복도의 이동 방향 가져오기
            if (corridorDirections.TryGetValue(region, out Vector2 direction))
            {
                // 방향 벡터 정규화
                direction = direction.normalized;

                // 수직 방향 벡터 계산
                Vector2 perpendicularDirection = new Vector2(-direction.y, direction.x);

                // 복도의 중앙 라인 계산
                float minPerp = float.MaxValue;
                float maxPerp = float.MinValue;

                foreach (Vector2 point in region)
                {
                    float projection = Vector2.Dot(point, perpendicularDirection);
                    if (projection < minPerp)
                        minPerp = projection;
                    if (projection > maxPerp)
                        maxPerp = projection;
                }

                float perpCenter = (minPerp + maxPerp) / 2;
                // 길 중앙 라인 좌표
                float fromPos = Vector2.Dot(fromPosition, direction);
                Vector2 fromPerp = direction * fromPos + perpendicularDirection * perpCenter;
                path.Add(fromPerp);

                float toPos = Vector2.Dot(toPosition, direction);
                Vector2 toPerp = direction * toPos + perpendicularDirection * perpCenter;
                path.Add(toPerp);
                path.Add(toPosition);
            }
            else
            {
                Debug.LogWarning("길의 이동 방향을 찾을 수 없습니다.");
                return null;
            }
        }
        else
        {
            Debug.LogWarning("알 수 없는 영역 유형입니다.");
            return null;
        }

        return path;
    }

    /// <summary>
    /// Minimal priority queue on an unsorted list: Enqueue appends and Dequeue scans linearly for
    /// the smallest priority. Duplicate items are allowed, which the Dijkstra search relies on for
    /// its stale-entry skipping.
    /// </summary>
    public class PriorityQueue<T>
    {
        private List<KeyValuePair<T, float>> elements = new List<KeyValuePair<T, float>>();

        public int Count
        {
            get { return elements.Count; }
        }

        public void Enqueue(T item, float priority)
        {
            elements.Add(new KeyValuePair<T, float>(item, priority));
        }

        public T Dequeue()
        {
            // Dequeue on an empty queue throws when elements[0] is read, so callers check Count
            // first.
            int bestIndex = 0;
            float bestPriority = elements[0].Value;

            for (int i = 1; i < elements.Count; i++)
            {
                // Strict comparison means that among equal priorities the earliest enqueued item
                // is returned.
                if (elements[i].Value < bestPriority)
                {
                    bestPriority = elements[i].Value;
                    bestIndex = i;
                }
            }

            T bestItem = elements[bestIndex].Key;
            elements.RemoveAt(bestIndex);
            return bestItem;
        }
    }

    /// <summary>
    /// Editor visualisation. It draws the current path in red and a 5-unit view cone around the
    /// left hand's movement direction. A red sphere marks the player, and a yellow 3-unit line
    /// shows the facing direction. Without a left hand it falls back to Vector2.down, which is the
    /// facing direction at z rotation 0.
    /// </summary>
    void OnDrawGizmos()
    {
        // 최단 경로 그리기
        if (showPathGizmos && shortestPath != null && shortestPath.Count > 1)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < shortestPath.Count - 1; i++)
            {
                Gizmos.DrawLine(shortestPath[i], shortestPath[i + 1]);
            }
        }

        if (player == null)
        {
            return;
        }

        // 왼쪽 손 핸들의 이동 방향 가져오기 (leftHandPositioner가 null이 아닌 경우)
        Gizmos.color = Color.cyan;
        Vector2 leftHandDirection = leftHandPositioner != null ? leftHandPositioner.GetMoveDirection() : Vector2.down;

        // 시야각 계산
        float halfAngle = viewAngle / 2f;

        // 왼쪽 손 핸들의 이동 방향을 기준으로 시야 범위의 경계를 계산
        Quaternion leftRotation = Quaternion.Euler(0, 0, halfAngle);
        Quaternion rightRotation = Quaternion.Euler(0, 0, -halfAngle);

        // Rotating the head direction by ±viewAngle/2 marks the band inside which
        // HandleNeckRotation leaves the neck at its initial angle.
        Vector2 leftBoundary = leftRotation * leftHandDirection * 5.0f; // 5m는 시각화 거리
        Vector2 rightBoundary = rightRotation * leftHandDirection * 5.0f;

        // 시야각 경로 기즈모 출력
        Gizmos.DrawLine(transform.position, (Vector2)transform.position + leftBoundary);
        Gizmos.DrawLine(transform.position, (Vector2)transform.position + rightBoundary);

        // 플레이어 위치 기즈모 출력
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(player.transform.position, 0.2f); // 시각적으로 표시할 크기 조정 가능

        // 몬스터의 이동 방향 벡터 시각화
        Gizmos.color = Color.yellow; // 노란색으로 표시
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)(monsterFacingDirection * 3.0f)); // 3m는 예시 거리
    }
}
