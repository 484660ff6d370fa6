/*
 * Builds a tile map of the level at Start by flood-filling a grid from startingPoint with
 * Physics2D wall probes. It then splits the walkable tiles into connection pieces, which are the
 * tiles under connectLayer colliders, and the regions between them. Regions are classified as
 * rooms or corridors by size and shape, and each corridor gets an axis. Devices go into rooms,
 * metal detectors across connection pieces, and radios into rooms or corridors, each under
 * distance rules against walls, the door, the boss spawn point, enemy and patrol markers and
 * objects already placed. Last, it rebuilds walls as merged boxes, lays plane objects over every
 * region, bakes the NavMesh and sets IsReady; each step reads the shared collections filled by the
 * steps before it, so the order in Start must be kept.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.AI;
using System.Collections;
using NavMeshPlus.Components;
using UnityEngine.Tilemaps;

/// <summary>
/// Runs the whole generation once from Start; the public collections below stay readable afterwards
/// by other components and by the gizmo drawing.
/// </summary>
public class RandomPlacement : MonoBehaviour
{
    [Header("References")]
    public GameObject devicePrefab;
    public GameObject metalDetectorPrefab;
    public GameObject radioPrefab;
    /// <summary>
    /// When left empty, walls are built as bare GameObjects with a gray SpriteRenderer and a
    /// BoxCollider2D instead.
    /// </summary>
    public GameObject wallTilePrefab;
    /// <summary>
    /// Its child named Wall2 is deactivated whenever a merged wall object is created.
    /// </summary>
    public GameObject gridObject;
    /// <summary>
    /// Instantiated once for every rectangle that a room, corridor or connection is split into.
    /// </summary>
    public GameObject PlanePrefab;
    public EscapeSystem escapeSystem; // EscapeSystem 참조 추가

    [Header("Layers")]
    public LayerMask wallLayer; // 벽 레이어
    /// <summary>
    /// Colliders on this mask carve walkable tiles out into connection pieces, which keep rooms and
    /// corridors apart as separate regions.
    /// </summary>
    public LayerMask connectLayer; // 연결부 레이어

    [Header("Settings")]
    public Vector2 startingPoint; // 플러드 필 시작점
    /// <summary>
    /// Off by default, so corridor radios are only placed when this is switched on.
    /// </summary>
    public bool placeInCorridors = false;

    [Header("Counts")]
    public int deviceCount = 3; // 배치할 Device 수
    public int detectorCount = 6; // 메탈 디텍터 수
    public int radioCount = 3;  // 라디오 수
    /// <summary>
    /// Grid step for the fill, the adjacency searches, wall sizes and rectangle sizes; tile
    /// coordinates are compared as exact values in hash sets, so all tiles must lie on the same
    /// lattice.
    /// </summary>
    public float tileSize = 1f; // 타일 크기
    public float gizmoSize = 0.5f; // 기즈모 크기

    [Header("Metal Detector Settings")]
    public float detectorScaleFactor = 1f; // 메탈 디텍터 크기 조정 인자

    [Header("Region Settings")]
    public float roomThresholdArea = 400f; // 넓은 방으로 간주할 최소 영역
    /// <summary>
    /// Longer side over shorter side of a region's bounding box; above this a region is a corridor
    /// even when it is large.
    /// </summary>
    public float corridorAspectRatio = 5f; // 통로로 간주할 종횡비

    [Header("Generator")]
    public float minWallDistance = 4.5f; // 벽과의 최소 거리
    /// <summary>
    /// Minimum spacing between devices, checked against all devices placed so far in any room.
    /// </summary>
    public float farEnoughDevice = 5f; // 서로 간의 최소 거리

    /// <summary>
    /// Filled by PlaceDevices and read again by FindValidRadioPosition, so devices have to be
    /// placed before radios.
    /// </summary>
    private List<Vector2> devicePositions = new List<Vector2>();// Device 위치 저장 리스트

    [Header("Detector")]
    public float minDetectorDistance = 5f; // 서로 간의 최소 거리
    /// <summary>
    /// Filled by PlaceMetalDetectors and read by the radio checks, so detectors are also placed
    /// before radios.
    /// </summary>
    private List<Vector2> detectorPositions = new List<Vector2>();// Detector 위치 저장 리스트

    [Header("Radio")]
    public bool placeInRooms = true;
    /// <summary>
    /// Capped at the number of rooms; each chosen room gets one search, so fewer radios may appear.
    /// </summary>
    public int radiosInRooms = 3;
    public int radiosInCorridors = 1;
    public float minWallDistanceRadio = 2f;
    /// <summary>
    /// Spacing checked against every radio placed so far, in rooms and corridors alike.
    /// </summary>
    public float minDistanceFromOtherRadios = 3f;
    public float minDistanceFromDevice = 5f; // Device와의 최소 거리
    public float minDistanceFromDetector = 5f; // Detector와의 최소 거리
    /// <summary>
    /// Only the connections that touch the radio's own region are checked, using the mean position
    /// of each connection's tiles.
    /// </summary>
    public float minDistanceFromConnectionCenter = 2f;
    /// <summary>
    /// Shared by devices, detectors and radios.
    /// </summary>
    public float minDistanceFromDoor = 30f;
    /// <summary>
    /// Devices and radios must keep this distance from bossNullSpawnPos; detectors are not checked
    /// against it.
    /// </summary>
    public float minDistanceFromBossNullSpawnPos = 22f;
    /// <summary>
    /// Applies to every descendant of enemiesPos and of patrolPos, with the same distance for both.
    /// </summary>
    public float minDistanceFromEnemies = 4f;

    [Header("Door && Null && Enemy Spawn Limit")]
    public GameObject door;
    public GameObject bossNullSpawnPos;
    public GameObject enemiesPos;
    public GameObject patrolPos;

    [Header("Gizmo")]
    public bool showRegions = false;
    public bool showWalls = true;
    public bool showRooms = true;
    public bool showCorridors = true;
    public bool showConnections = false;
    public bool showDirectionArrows = false;

    [Header("NavMesh")]
    public NavMeshSurface surface;
    /// <summary>
    /// Becomes true only after the NavMesh bake at the end of Start.
    /// </summary>
    public bool IsReady { get; private set; } = false;

    /// <summary>
    /// After SeparateConnections this holds only tiles not covered by any connectLayer collider.
    /// </summary>
    public List<Vector2> walkableAreas { get; private set; } = new List<Vector2>();
    /// <summary>
    /// The first wall-layer point found beyond each walkable edge; every point appears once because
    /// the fill tests each point only once.
    /// </summary>
    public List<Vector2> wallAreas { get; private set; } = new List<Vector2>();
    /// <summary>
    /// Each region is a 4-connected group of walkable tiles bounded by walls and connection pieces.
    /// </summary>
    public List<List<Vector2>> regions { get; private set; } = new List<List<Vector2>>();
    /// <summary>
    /// rooms and corridors hold the same list objects as regions, and every region ends up in
    /// exactly one of them.
    /// </summary>
    public List<List<Vector2>> rooms { get; private set; } = new List<List<Vector2>>();
    public List<List<Vector2>> corridors { get; private set; } = new List<List<Vector2>>();
    /// <summary>
    /// One list per connectLayer collider that covered at least one tile, kept as collected.
    /// </summary>
    public List<List<Vector2>> initialConnections { get; private set; } = new List<List<Vector2>>();
    /// <summary>
    /// Connection tiles regrouped by adjacency, so these pieces need not match the colliders one to
    /// one.
    /// </summary>
    public List<List<Vector2>> connections { get; private set; } = new List<List<Vector2>>();
    /// <summary>
    /// Keyed by list reference, so lookups must use the same list objects stored in regions; every
    /// region has an entry, which may be empty.
    /// </summary>
    public Dictionary<List<Vector2>, List<List<Vector2>>> regionConnections { get; private set; } = new Dictionary<List<Vector2>, List<List<Vector2>>>();
    /// <summary>
    /// A connection gets an entry only when some region touches it.
    /// </summary>
    public Dictionary<List<Vector2>, List<List<Vector2>>> connectionRegions { get; private set; } = new Dictionary<List<Vector2>, List<List<Vector2>>>();
    /// <summary>
    /// Holds Vector2.right or Vector2.up; a corridor with no connection gets no entry.
    /// </summary>
    public Dictionary<List<Vector2>, Vector2> corridorDirections { get; private set; } = new Dictionary<List<Vector2>, Vector2>();

    private void Start()
    {
        // Each following step reads what earlier steps filled: connections need the fill, regions
        // need connections removed, directions need the classification, and radios need device and
        // detector positions.
        FloodFill(startingPoint);
        SeparateConnections();
        FindConnectedRegions();
        ClassifyRegions();
        DetermineCorridorDirections();
        PlaceDevices();
        PlaceMetalDetectors();
        PlaceRadios();
        // Walls are merged after placement; the placement checks use the wall tile list, not these
        // objects.
        PlaceWalls();
        CreateRegionObjects(rooms, "Rooms");
        CreateRegionObjects(corridors, "Corridors");
        CreateRegionObjects(connections, "Connections");
        // Baked after every wall and plane object exists, so the mesh is built from the finished
        // layout.
        surface.BuildNavMesh();
        IsReady = true;
    }

    /// <summary>
    /// Breadth-first search over the tile grid: each dequeued point becomes walkable, and each
    /// unseen neighbour is either recorded as a wall or queued. For example, with tileSize 1 and
    /// start (0,0) in a 3 by 3 room enclosed by wall colliders, the nine floor tiles are walkable
    /// and the twelve points just outside the sides become wall tiles.
    /// </summary>
    private void FloodFill(Vector2 start)
    {
        Queue<Vector2> queue = new Queue<Vector2>();
        HashSet<Vector2> visited = new HashSet<Vector2>();

        queue.Enqueue(start);
        visited.Add(start);

        int maxIterations = 100000; // 최대 탐색 횟수 설정
        int iterationCount = 0;

        while (queue.Count > 0)
        {
            // Counts dequeued tiles; past 100000 the fill stops and the map is only partly
            // explored.
            if (iterationCount++ > maxIterations)
            {
                Debug.LogError("탐색 최대 횟수를 초과했습니다. 무한 루프를 방지하기 위해 탐색을 중단합니다.");
                break;
            }

            Vector2 current = queue.Dequeue();
            walkableAreas.Add(current);

            // Only the four orthogonal steps are followed, so floor areas that touch only at a
            // corner are not joined.
            Vector2[] directions = { new Vector2(0, tileSize), new Vector2(0, -tileSize), new Vector2(-tileSize, 0), new Vector2(tileSize, 0) };
            foreach (var direction in directions)
            {
                Vector2 neighbor = current + direction;
                // Floor and wall points both go into visited, so each point is probed once.
                if (!visited.Contains(neighbor))
                {
                    visited.Add(neighbor);
                    if (Physics2D.OverlapPoint(neighbor, wallLayer) != null) // 벽 레이어 체크
                    {
                        wallAreas.Add(neighbor);
                    }
                    else
                    {
                        queue.Enqueue(neighbor);
                    }
                }
            }
        }
    }

    private void RaycastFloodFill(Vector2 start)
    {
        Queue<Vector2> queue = new Queue<Vector2>();
        HashSet<Vector2> visited = new HashSet<Vector2>();

        float raycastDistance = tileSize * 1.5f; // 레이캐스팅 거리

        queue.Enqueue(start);
        visited.Add(start);

        while (queue.Count > 0)
        {
            Vector2 current = queue.Dequeue();
            walkableAreas.Add(current);

            Vector2[] directions = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
            foreach (var dir in directions)
            {
                Vector2 neighbor = current + dir * tileSize;

                // Check if the neighbor has already been visited
                if (!visited.Contains(neighbor))
                {
                    visited.Add(neighbor);

                    // Perform a 2D raycast in the specified direction
                    RaycastHit2D hit = Physics2D.Raycast(current, dir, raycastDistance, wallLayer);

                    // If the raycast hits a wall, mark it as a wall area
                    if (hit.collider != null)
                    {
                        wallAreas.Add(neighbor);
                    }
                    else // If no wall is hit, enqueue the neighbor for further exploration
                    {
                        queue.Enqueue(neighbor);
                    }
                }
            }
        }
    }

    private void SeparateConnections()
    {
        // The box is centred on this object and spans 100000 units on each side, so every
        // connectLayer collider within that area is collected.
        Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position, new Vector2(100000, 100000), 0f, connectLayer);
        foreach (var collider in colliders)
        {
            List<Vector2> connectedTiles = new List<Vector2>();
            // Loops over a copy because tiles are removed from walkableAreas inside the loop; a
            // tile claimed by an earlier collider is already gone, so no tile lands in two pieces.
            foreach (var tile in new List<Vector2>(walkableAreas))
            {
                if (collider.OverlapPoint(tile))
                {
                    connectedTiles.Add(tile);
                    walkableAreas.Remove(tile);
                }
            }
            // A collider that covers no walkable tile adds no piece.
            if (connectedTiles.Count > 0)
            {
                initialConnections.Add(connectedTiles);
            }
        }

        SeparateFromConnectedConnections(initialConnections);
    }

    /// <summary>
    /// Pools all collider tiles and splits them again into 4-connected pieces. Two door colliders
    /// whose tiles touch therefore become one connection, and one collider covering two separate
    /// strips becomes two.
    /// </summary>
    private void SeparateFromConnectedConnections(List<List<Vector2>> initialConnections)
    {
        HashSet<Vector2> allInitialConnections = new HashSet<Vector2>();

        // 초기 연결 오브젝트의 타일을 모두 모아놓는다.
        foreach (var connection in initialConnections)
        {
            foreach (var tile in connection)
            {
                allInitialConnections.Add(tile);
            }
        }

        // 연결부 리스트를 구성하는 과정
        while (allInitialConnections.Count > 0)
        {
            // Any remaining tile seeds the next piece; the order depends on the hash set's
            // enumeration.
            Vector2 start = GetFirst(allInitialConnections); // remainingInitialConnections에서 아무 타일이나 선택
            List<Vector2> connection = new List<Vector2>(); // 연결된 타일들을 담을 리스트
            Queue<Vector2> queue = new Queue<Vector2>(); // BFS를 위한 큐

            queue.Enqueue(start);
            allInitialConnections.Remove(start); // remainingInitialConnections에서 제거
            connection.Add(start);

            // BFS를 통해 연결된 타일들을 찾아 하나의 연결부로 묶는다.
            while (queue.Count > 0)
            {
                Vector2 current = queue.Dequeue(); // 큐에서 타일 하나를 꺼낸다.
                Vector2[] directions = { new Vector2(0, tileSize), new Vector2(0, -tileSize), new Vector2(-tileSize, 0), new Vector2(tileSize, 0) };

                // 연결된 타일들을 순회하며 초기 연결 오브젝트의 타일이면 connection 리스트에 추가한다.
                foreach (var direction in directions)
                {
                    Vector2 neighbor = current + direction; // 현재 타일의 주변 타일

                    // Removing the tile from the pool on discovery means it is queued only once
                    // and cannot join a later piece.
                    if (allInitialConnections.Contains(neighbor)) // allInitialConnections에 포함되면
                    {
                        allInitialConnections.Remove(neighbor); // allInitialConnections에서 제거
                        queue.Enqueue(neighbor); // 큐에 추가
                        connection.Add(neighbor); // 현재 연결된 타일 리스트에 추가
                    }
                }
            }

            if (connection.Count > 0) // connection 리스트가 비어있지 않으면
            {
                connections.Add(connection); // connections 리스트에 추가
            }
        }
    }

    /// <summary>
    /// Breadth-first grouping of the remaining walkable tiles into regions, recording along the way
    /// which connection pieces each region touches. Every neighbour of every region tile is
    /// searched for in every connection list, so the cost grows with tile count times total
    /// connection tiles.
    /// </summary>
    private void FindConnectedRegions()
    {
        HashSet<Vector2> remainingTiles = new HashSet<Vector2>(walkableAreas);

        while (remainingTiles.Count > 0)
        {
            Vector2 start = GetFirst(remainingTiles);
            List<Vector2> region = new List<Vector2>();
            List<List<Vector2>> connectedConnections = new List<List<Vector2>>();
            Queue<Vector2> queue = new Queue<Vector2>();

            queue.Enqueue(start);
            remainingTiles.Remove(start);
            region.Add(start);

            while (queue.Count > 0)
            {
                Vector2 current = queue.Dequeue();
                Vector2[] directions = { new Vector2(0, tileSize), new Vector2(0, -tileSize), new Vector2(-tileSize, 0), new Vector2(tileSize, 0) };

                foreach (var direction in directions)
                {
                    Vector2 neighbor = current + direction;

                    // Connection tiles were removed from walkableAreas, so the fill stops at them
                    // and at walls.
                    if (remainingTiles.Contains(neighbor))
                    {
                        remainingTiles.Remove(neighbor);
                        queue.Enqueue(neighbor);
                        region.Add(neighbor);
                    }

                    // Runs for every neighbour, so a connection touching the region on any side is
                    // recorded in both directions.
                    foreach (var connection in connections)
                    {
                        if (connection.Contains(neighbor))
                        {
                            if (!connectedConnections.Contains(connection))
                            {
                                connectedConnections.Add(connection);
                            }

                            if (!connectionRegions.ContainsKey(connection))
                            {
                                connectionRegions[connection] = new List<List<Vector2>>();
                            }

                            // List.Contains compares list references here, so the same region is
                            // added to a connection only once.
                            if (!connectionRegions[connection].Contains(region))
                            {
                                connectionRegions[connection].Add(region);
                            }
                        }
                    }
                }
            }

            regions.Add(region);
            // The entry is written even when the list is empty, which DetermineCorridorDirections
            // relies on when it indexes the dictionary directly.
            regionConnections[region] = connectedConnections;
        }
    }

    /// <summary>
    /// Returns whatever element the set enumerates first; Vector2.zero comes back only for an empty
    /// set, and every caller checks Count first.
    /// </summary>
    private Vector2 GetFirst(HashSet<Vector2> set)
    {
        foreach (var item in set)
        {
            return item;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Uses tile count as the area and the bounding box, in world units with both end tiles
    /// included, for the shape. For example, 25 by 20 tiles with tileSize 1 gives area 500 and
    /// ratio 1.25, so a room; 3 by 100 tiles gives area 300, so a corridor.
    /// </summary>
    private void ClassifyRegions()
    {
        foreach (var region in regions)
        {
            int area = region.Count;

            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            foreach (var tile in region)
            {
                if (tile.x < minX) minX = tile.x;
                if (tile.x > maxX) maxX = tile.x;
                if (tile.y < minY) minY = tile.y;
                if (tile.y > maxY) maxY = tile.y;
            }

            float width = maxX - minX + tileSize;
            float height = maxY - minY + tileSize;

            // Always at least 1, so a tall strip and a wide strip score the same.
            float aspectRatio = width > height ? width / height : height / width;

            if (area >= roomThresholdArea && aspectRatio <= corridorAspectRatio)
            {
                rooms.Add(region);
            }
            else
            {
                corridors.Add(region);
            }
        }
    }

    private void DetermineCorridorDirections()
    {
        foreach (var corridor in corridors)
        {
            // This local hides the connections field; every region has an entry from
            // FindConnectedRegions, so the indexer does not miss.
            List<List<Vector2>> connections = regionConnections[corridor];
            if (connections.Count == 0)
            {
                Debug.LogError("오류: 길 영역에는 최소 하나 이상의 연결부가 필요합니다.");
                continue;
            }

            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            foreach (var tile in corridor)
            {
                if (tile.x < minX) minX = tile.x;
                if (tile.x > maxX) maxX = tile.x;
                if (tile.y < minY) minY = tile.y;
                if (tile.y > maxY) maxY = tile.y;
            }

            // Unlike ClassifyRegions, these are distances between tile centres. A vertical strip
            // one tile wide and ten high gives width 0 and height 9, so up; a tie also gives up.
            float width = maxX - minX;
            float height = maxY - minY;

            Vector2 direction = width > height ? Vector2.right : Vector2.up;
            corridorDirections[corridor] = direction;

            // Handle sub-corridors
            if (corridor.Count <= roomThresholdArea && connections.Count == 2)
            {
                Vector2 conn1 = connections[0][0];
                Vector2 conn2 = connections[1][0];

                if (Mathf.Approximately(conn1.x, conn2.x))
                {
                    corridorDirections[corridor] = Vector2.up;
                }
                else if (Mathf.Approximately(conn1.y, conn2.y))
                {
                    corridorDirections[corridor] = Vector2.right;
                }
            }
        }
    }

    /// <summary>
    /// Retries random room picks until deviceCount devices exist or 10000 attempts are used. Each
    /// accepted position is recorded in devicePositions before the next search, so later devices
    /// keep their distance from it.
    /// </summary>
    private void PlaceDevices()
    {
        if (escapeSystem == null)
        {
            Debug.LogError("EscapeSystem이 연결되지 않았습니다. EscapeSystem을 설정해 주세요.");
            return;
        }

        // This local counts placed devices; this.deviceCount is the target from the Inspector.
        int deviceCount = 0; // 배치된 Device 수
        int attempts = 0; // 시도 횟수
        int maxAttempts = 10000; // 최대 시도 횟수 제한 (무한 루프 방지)

        // The attempt cap stops the loop when the rooms cannot hold deviceCount devices under the
        // distance rules; a level with no room places none.
        while (rooms.Count > 0 && deviceCount < this.deviceCount && attempts < maxAttempts)
        {
            attempts++;

            // 랜덤하게 방 선택
            var randomRoom = rooms[UnityEngine.Random.Range(0, rooms.Count)];

            // 해당 방에서 유효한 위치 찾기
            Vector2 devicePosition = FindValidPositionInRoom(randomRoom, devicePositions);

            // 유효한 위치를 찾고 Device가 배치되었을 때만 설치
            if (devicePosition != Vector2.zero && IsFarEnoughFromDoor(devicePosition) && IsFarEnoughFromSpawnPos(devicePosition) && IsFarEnoughFromEnemiesOrPatrol(devicePosition, enemiesPos) && IsFarEnoughFromEnemiesOrPatrol(devicePosition, patrolPos))
            {
                // Device 설치
                var device = Instantiate(devicePrefab, devicePosition, Quaternion.identity);
                devicePositions.Add(devicePosition);
                deviceCount++;

                // A prefab without a Device component is still counted as placed but is neither
                // registered nor given a room.
                var deviceInstance = device.GetComponent<Device>();
                if (deviceInstance != null)
                {
                    escapeSystem.RegisterDevice(deviceInstance); // Device 등록
                    deviceInstance.assignedRoom = randomRoom;
                }
            }
            else
            {
                Debug.LogWarning($"조건 미충족으로 디바이스 설치 실패: 시도 {attempts}회");
                // 조건 미충족 시 설치하지 않고 계속 시도
            }
        }

        // 배치 실패 시 오류 로그 출력
        if (deviceCount < this.deviceCount)
        {
            Debug.LogError($"디바이스 설치 실패: {this.deviceCount - deviceCount}개의 디바이스를 설치하지 못했습니다.");
        }
        else
        {
            Debug.Log($"디바이스 설치 완료: {deviceCount}/{this.deviceCount}");
        }
    }



    /// <summary>
    /// Picks distinct random connections whose tile-mean centres are far enough from the door and
    /// from centres already picked, then builds one detector per pick sized to span that
    /// connection. Each pick also goes into detectorPositions for the later radio checks.
    /// </summary>
    private void PlaceMetalDetectors()
    {
        int attempts = 0;
        int maxAttempts = 5000;

        List<List<Vector2>> selectedConnections = new List<List<Vector2>>();
        List<Vector2> tempDetectorPositions = new List<Vector2>();

        // The loop is bounded by attempts because there may not be enough connections far enough
        // from the door and from each other to reach detectorCount; a level with none places none.
        while (connections.Count > 0 && selectedConnections.Count < this.detectorCount && attempts < maxAttempts)
        {
            attempts++;

            // Random.Range with an int max excludes the max.
            var randomConnection = connections[UnityEngine.Random.Range(0, connections.Count)];
            // Re-drawing an already chosen connection still uses up an attempt.
            if (!selectedConnections.Contains(randomConnection))
            {
                Vector2 connectionCenter = GetRegionCenter(randomConnection);
                bool isValidPosition = true;

                foreach (var pos in tempDetectorPositions)
                {
                    if (Vector2.Distance(connectionCenter, pos) < minDetectorDistance)
                    {
                        isValidPosition = false;
                        break;
                    }
                }

                if (!IsFarEnoughFromDoor(connectionCenter))
                {
                    isValidPosition = false;
                }

                if (isValidPosition)
                {
                    selectedConnections.Add(randomConnection);
                    tempDetectorPositions.Add(connectionCenter);
                    // tempDetectorPositions and detectorPositions get the same centres here; only
                    // detectorPositions lives on after this method.
                    detectorPositions.Add(connectionCenter);
                }
            }
        }

        foreach (var connection in selectedConnections)
        {
            Vector2 detectorPosition = GetRegionCenter(connection);
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            foreach (var tile in connection)
            {
                if (tile.x < minX) minX = tile.x;
                if (tile.x > maxX) maxX = tile.x;
                if (tile.y < minY) minY = tile.y;
                if (tile.y > maxY) maxY = tile.y;
            }

            // Both sides include the end tiles. For a connection 5 tiles wide and 2 high with
            // tileSize 1 and detectorScaleFactor 1: regionSize 5, stretch 1, t 4.
            float width = maxX - minX + tileSize;
            float height = maxY - minY + tileSize;
            float regionSize = Mathf.Max(width, height);
            float stretch = detectorScaleFactor * tileSize;
            float t = regionSize - stretch;

            Quaternion rotation = Quaternion.identity;
            // The stretch is applied along the prefab's local x, so a taller connection rotates
            // the detector by 90 degrees to lay that axis vertically.
            if (height > width)
            {
                rotation = Quaternion.Euler(0f, 0f, 90f);
            }

            GameObject detector = Instantiate(metalDetectorPrefab, detectorPosition, rotation);
            // Transform.Find with a plain name looks only at direct children.
            Transform adjustment1 = detector.transform.Find("Adjustment1");
            Transform adjustment2 = detector.transform.Find("Adjustment2");
            Transform fixedPart1 = detector.transform.Find("FixedPart1");
            Transform fixedPart2 = detector.transform.Find("FixedPart2");

            // All four parts must exist; otherwise the detector keeps its prefab size.
            if (adjustment1 != null && adjustment2 != null && fixedPart1 != null && fixedPart2 != null)
            {
                // With t 4 from the example above, t1 is about 1.975: each adjustment grows by
                // about 0.988 in x and moves that far outward, and each fixed part moves about
                // 1.975 outward. A negative t shrinks the parts instead.
                float t1 = t / 2.025f;
                adjustment1.localScale += new Vector3(t1 / 2, 0, 0);
                adjustment1.localPosition += new Vector3(-t1 / 2, 0, 0);
                fixedPart1.localPosition += new Vector3(-t1, 0, 0);
                adjustment2.localScale += new Vector3(t1 / 2, 0, 0);
                adjustment2.localPosition += new Vector3(t1 / 2, 0, 0);
                fixedPart2.localPosition += new Vector3(t1, 0, 0);
            }
        }
    }

    /// <summary>
    /// Chooses up to radiosInRooms distinct rooms and, when enabled, up to radiosInCorridors
    /// distinct corridors, then makes one position search in each. placedRadios is shared by both
    /// passes, so corridor radios also keep their distance from room radios.
    /// </summary>
    private void PlaceRadios()
    {
        // Diagnostic tallies only; they are logged at the end and never change placement.
        Dictionary<string, int> failureCounts = new Dictionary<string, int>
        {
            { "minDistanceFromDevice", 0 },
            { "minDistanceFromOtherRadios", 0 },
            { "minDistanceFromConnectionCenter", 0 },
            { "minDistanceFromDetector", 0 },
            { "minWallDistance", 0 },
            { "minDistanceFromDoor", 0 },
            { "minDistanceFromSpawnPos", 0 }
        };

        // Positions accepted in this call; the search for each later radio keeps its distance from
        // all of them.
        List<Vector2> placedRadios = new List<Vector2>();
        int radiosPlaced = 0;

        if (placeInRooms && rooms.Count > 0)
        {
            List<List<Vector2>> selectedRooms = new List<List<Vector2>>();
            // Terminates because the target never exceeds the number of rooms, so enough distinct
            // rooms can always be drawn.
            while (selectedRooms.Count < Mathf.Min(this.radiosInRooms, rooms.Count))
            {
                var randomRoom = rooms[UnityEngine.Random.Range(0, rooms.Count)];
                if (!selectedRooms.Contains(randomRoom))
                {
                    selectedRooms.Add(randomRoom);
                }
            }

            foreach (var room in selectedRooms)
            {
                Vector2 radioPosition = FindValidRadioPosition(room, placedRadios, failureCounts);
                if (radioPosition != Vector2.zero && IsFarEnoughFromDoor(radioPosition) && IsFarEnoughFromSpawnPos(radioPosition) && IsFarEnoughFromEnemiesOrPatrol(radioPosition, enemiesPos) && IsFarEnoughFromEnemiesOrPatrol(radioPosition, patrolPos))
                {
                    Instantiate(radioPrefab, radioPosition, Quaternion.identity);
                    placedRadios.Add(radioPosition);
                    radiosPlaced++;
                }
                else
                {
                    // Any failure of the combined test above raises both keys, including the case
                    // where no tile was found at all.
                    failureCounts["minDistanceFromDoor"]++;
                    failureCounts["minDistanceFromSpawnPos"]++;
                }
            }
        }

        if (placeInCorridors && corridors.Count > 0)
        {
            List<List<Vector2>> selectedCorridors = new List<List<Vector2>>();
            while (selectedCorridors.Count < Mathf.Min(this.radiosInCorridors, corridors.Count))
            {
                var randomCorridor = corridors[UnityEngine.Random.Range(0, corridors.Count)];
                if (!selectedCorridors.Contains(randomCorridor))
                {
                    selectedCorridors.Add(randomCorridor);
                }
            }

            foreach (var corridor in selectedCorridors)
            {
                Vector2 radioPosition = FindValidRadioPosition(corridor, placedRadios, failureCounts);
                if (radioPosition != Vector2.zero && IsFarEnoughFromDoor(radioPosition) && IsFarEnoughFromSpawnPos(radioPosition) && IsFarEnoughFromEnemiesOrPatrol(radioPosition, enemiesPos) && IsFarEnoughFromEnemiesOrPatrol(radioPosition, patrolPos))
                {
                    Quaternion radioRotation = Quaternion.identity;
                    // Vertical corridors turn the radio by 90 degrees; corridors with no direction
                    // entry keep the identity rotation.
                    if (corridorDirections.TryGetValue(corridor, out Vector2 direction) && Mathf.Approximately(direction.x, 0f) && Mathf.Abs(direction.y) > 0f)
                    {
                        radioRotation = Quaternion.Euler(0f, 0f, 90f);
                    }
                    Instantiate(radioPrefab, radioPosition, radioRotation);
                    placedRadios.Add(radioPosition);
                    radiosPlaced++;
                }
                else
                {
                    failureCounts["minDistanceFromDoor"]++;
                    failureCounts["minDistanceFromSpawnPos"]++;
                }
            }
        }

        Debug.Log($"총 라디오 배치 성공: {radiosPlaced}");
        Debug.Log("라디오 배치 실패 조건:");
        foreach (var kvp in failureCounts)
        {
            Debug.Log($"  {kvp.Key}: {kvp.Value}번 실패");
        }
    }

    /// <summary>
    /// Samples up to 5000 random tiles of the region and returns the first one that passes every
    /// spacing rule, or Vector2.zero when none does. Each check loop stops at its first violation,
    /// but later loops still run, so one rejected sample can raise several counters.
    /// </summary>
    private Vector2 FindValidRadioPosition(List<Vector2> region, List<Vector2> placedRadios, Dictionary<string, int> failureCounts)
    {
        int maxAttempts = 5000;

        for (int attempts = 0; attempts < maxAttempts; attempts++)
        {
            Vector2 position = region[UnityEngine.Random.Range(0, region.Count)];
            bool isValidPosition = true;

            foreach (var pos in this.devicePositions)
            {
                if (Vector2.Distance(position, pos) < this.minDistanceFromDevice)
                {
                    failureCounts["minDistanceFromDevice"]++;
                    isValidPosition = false;
                    break;
                }
            }

            foreach (var pos in placedRadios)
            {
                if (Vector2.Distance(position, pos) < this.minDistanceFromOtherRadios)
                {
                    failureCounts["minDistanceFromOtherRadios"]++;
                    isValidPosition = false;
                    break;
                }
            }

            // Connection centres are recomputed for every sample; only connections touching this
            // region are checked.
            if (regionConnections.TryGetValue(region, out var connectedConnections))
            {
                foreach (var connection in connectedConnections)
                {
                    Vector2 connectionCenter = GetRegionCenter(connection);
                    if (Vector2.Distance(position, connectionCenter) < this.minDistanceFromConnectionCenter)
                    {
                        failureCounts["minDistanceFromConnectionCenter"]++;
                        isValidPosition = false;
                        break;
                    }
                }
            }

            foreach (var pos in this.detectorPositions)
            {
                if (Vector2.Distance(position, pos) < this.minDistanceFromDetector)
                {
                    failureCounts["minDistanceFromDetector"]++;
                    isValidPosition = false;
                    break;
                }
            }

            // Scans every wall tile in the level, so each sample costs time in proportion to the
            // wall count.
            foreach (var wallPos in this.wallAreas)
            {
                if (Vector2.Distance(position, wallPos) < this.minWallDistanceRadio)
                {
                    failureCounts["minWallDistance"]++;
                    isValidPosition = false;
                    break;
                }
            }

            if (isValidPosition)
            {
                Debug.Log("라디오 배치 성공");
                return position;
            }
        }

        Debug.LogWarning("라디오를 위한 유효한 위치를 찾을 수 없습니다.");
        return Vector2.zero;
    }

    /// <summary>
    /// Samples up to 5000 random tiles of the room, with repeats allowed, and returns the first
    /// tile that is clear of all walls by minWallDistance and of every placed device by
    /// farEnoughDevice; otherwise it returns Vector2.zero.
    /// </summary>
    private Vector2 FindValidPositionInRoom(List<Vector2> room, List<Vector2> placedDevices)
    {
        int maxAttempts = 5000;

        for (int attempts = 0; attempts < maxAttempts; attempts++)
        {
            Vector2 position = room[UnityEngine.Random.Range(0, room.Count)];
            bool isValidPosition = true;

            foreach (var wallPos in this.wallAreas)
            {
                if (Vector2.Distance(position, wallPos) < this.minWallDistance)
                {
                    isValidPosition = false;
                    break;
                }
            }

            foreach (var pos in placedDevices)
            {
                if (Vector2.Distance(position, pos) < this.farEnoughDevice)
                {
                    isValidPosition = false;
                    break;
                }
            }

            if (isValidPosition)
            {
                return position;
            }
        }

        return Vector2.zero;
    }
    /// <summary>
    /// The door's position is converted to Vector2, so its z value plays no part; door must be
    /// assigned or this call throws.
    /// </summary>
    private bool IsFarEnoughFromDoor(Vector2 position)
    {
        float distance = Vector2.Distance(position, door.transform.position);
        if (distance < minDistanceFromDoor)
        {
            Debug.Log($"Door와의 최소 거리 조건 실패: {distance} < {minDistanceFromDoor}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same rule as the door check, measured against bossNullSpawnPos with
    /// minDistanceFromBossNullSpawnPos.
    /// </summary>
    private bool IsFarEnoughFromSpawnPos(Vector2 position)
    {
        float distance = Vector2.Distance(position, bossNullSpawnPos.transform.position);
        if (distance < minDistanceFromBossNullSpawnPos)
        {
            Debug.Log($"보스생성위치와의 최소 거리 조건 실패: {distance} < {minDistanceFromBossNullSpawnPos}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// An empty marker root passes. Otherwise each descendant transform, nested at any depth, must
    /// be at least minDistanceFromEnemies away; this overload of GetComponentsInChildren skips
    /// inactive objects.
    /// </summary>
    private bool IsFarEnoughFromEnemiesOrPatrol(Vector2 position, GameObject parentObject)
    {
        if (parentObject == null)
        {
            Debug.Log("parentObject가 null입니다. true 반환.");
            return true;
        }

        // 하위 오브젝트들 순회
        foreach (Transform child in parentObject.GetComponentsInChildren<Transform>())
        {
            // 자기 자신 제외
            if (child == parentObject.transform)
                continue;

            float distance = Vector2.Distance(position, child.transform.position);
            if (distance < minDistanceFromEnemies)
            {
                Debug.Log($"하위 오브젝트 {child.name}와의 최소 거리 조건 실패: {distance} < {minDistanceFromEnemies}");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Greedily turns wall tiles into straight runs. From any remaining tile it first collects the
    /// vertical run through it, then the horizontal run if the vertical run is one tile, then a
    /// single tile. Claimed tiles leave the set, so in an L of tiles (0,0), (0,1), (0,2), (1,0),
    /// (2,0), starting at (0,0) gives a vertical run of three, and (1,0) and (2,0) later form a
    /// horizontal run of two.
    /// </summary>
    private void PlaceWalls()
    {
        HashSet<Vector2> remainingWalls = new HashSet<Vector2>(wallAreas);

        while (remainingWalls.Count > 0)
        {
            Vector2 start = GetFirst(remainingWalls);
            remainingWalls.Remove(start);

            // 세로 방향으로 인접한 벽 타일들 확인
            List<Vector2> verticalWall = new List<Vector2>();
            verticalWall.Add(start);
            Vector2 current = start;

            // Walks up, then down from the start, removing each tile as it is claimed.
            while (remainingWalls.Contains(current + new Vector2(0, tileSize)))
            {
                current += new Vector2(0, tileSize);
                verticalWall.Add(current);
                remainingWalls.Remove(current);
            }

            current = start;
            while (remainingWalls.Contains(current + new Vector2(0, -tileSize)))
            {
                current += new Vector2(0, -tileSize);
                verticalWall.Add(current);
                remainingWalls.Remove(current);
            }

            // Vertical runs win; a tile in a vertical run is never offered to a horizontal one.
            if (verticalWall.Count > 1)
            {
                CreateWallObject(verticalWall);
                continue; // 다음 반복으로 넘어가서 다시 처리
            }

            // 가로 방향으로 인접한 벽 타일들 확인
            List<Vector2> horizontalWall = new List<Vector2>();
            horizontalWall.Add(start);
            current = start;

            while (remainingWalls.Contains(current + new Vector2(tileSize, 0)))
            {
                current += new Vector2(tileSize, 0);
                horizontalWall.Add(current);
                remainingWalls.Remove(current);
            }

            current = start;
            while (remainingWalls.Contains(current + new Vector2(-tileSize, 0)))
            {
                current += new Vector2(-tileSize, 0);
                horizontalWall.Add(current);
                remainingWalls.Remove(current);
            }

            if (horizontalWall.Count > 1)
            {
                CreateWallObject(horizontalWall);
                continue; // 다음 반복으로 넘어가서 다시 처리
            }

            // 단일 벽 타일
            List<Vector2> singleWall = new List<Vector2>();
            singleWall.Add(start);
            CreateWallObject(singleWall);
        }
    }

    /// <summary>
    /// Sizes and places one box for a run of wall tiles at the mean of their positions. Vertical
    /// runs of three or more are extended by one tile at an end when wallAreas holds a tile just
    /// beyond that end or diagonally beside it, so the box reaches into a meeting wall.
    /// </summary>
    private void CreateWallObject(List<Vector2> wallPositions)
    {
        Vector2 wallObjectPosition = GetRegionCenter(wallPositions);

        float wallWidth = tileSize;
        float wallHeight = tileSize;

        // A single tile keeps a tileSize by tileSize box.
        if (wallPositions.Count > 1)
        {
            bool isVertical = true;
            bool isHorizontal = true;
            float firstX = wallPositions[0].x;
            float firstY = wallPositions[0].y;

            // Exact comparison is enough for runs from PlaceWalls, since their steps change only
            // one coordinate.
            foreach (var position in wallPositions)
            {
                if (position.x != firstX)
                {
                    isVertical = false;
                }
                if (position.y != firstY)
                {
                    isHorizontal = false;
                }
            }

            if (isVertical)
            {
                wallHeight = tileSize * wallPositions.Count;
                if (wallPositions.Count > 2)
                {
                    // 위쪽 끝 타일 확인
                    Vector2 top = wallPositions[0];
                    Vector2 bottom = wallPositions[0];
                    foreach (var pos in wallPositions)
                    {
                        if (pos.y > top.y)
                        {
                            top = pos;
                        }
                        if (pos.y < bottom.y)
                        {
                            bottom = pos;
                        }
                    }

                    // For example, a run from (5,0) to (5,4) with a wall tile at (4,5) grows from
                    // height 5 to 6, and its centre moves up from (5,2) to (5,2.5).
                    Vector2 topExt = top + new Vector2(0, tileSize);
                    bool topLeftExists = wallAreas.Contains(topExt + new Vector2(-tileSize, 0));
                    bool topRightExists = wallAreas.Contains(topExt + new Vector2(tileSize, 0));
                    // wallAreas is the full list, so a tile already used in another run still
                    // counts here.
                    if (wallAreas.Contains(topExt) || topLeftExists || topRightExists)
                    {
                        wallHeight += tileSize;
                        wallObjectPosition += new Vector2(0, tileSize / 2);
                    }

                    // 아래쪽 끝 타일 확인
                    Vector2 bottomExt = bottom - new Vector2(0, tileSize);
                    bool bottomLeftExists = wallAreas.Contains(bottomExt + new Vector2(-tileSize, 0));
                    bool bottomRightExists = wallAreas.Contains(bottomExt + new Vector2(tileSize, 0));
                    if (wallAreas.Contains(bottomExt) || bottomLeftExists || bottomRightExists)
                    {
                        wallHeight += tileSize;
                        wallObjectPosition -= new Vector2(0, tileSize / 2);
                    }
                }
            }
            else if (isHorizontal)
            {
                // Horizontal runs are never extended at their ends.
                wallWidth = tileSize * wallPositions.Count;
            }
            else
            {
                // Shape is not linear, create individual wall tiles
                foreach (var position in wallPositions)
                {
                    // Each tile becomes its own object through CreateSingleWallTile, without the
                    // Wall parent or the Wall2 step.
                    CreateSingleWallTile(position);
                }
                return;
            }
        }

        GameObject wallObject = wallTilePrefab != null ? Instantiate(wallTilePrefab, wallObjectPosition, Quaternion.identity) : new GameObject("WallTile");
        // A new GameObject starts at the origin, so the position is set here too.
        wallObject.transform.position = wallObjectPosition;
        // The extra 0.01 makes neighbouring boxes overlap slightly; a three-tile vertical run with
        // tileSize 1 gets scale 1.01 by 3.01.
        wallObject.transform.localScale = new Vector3(wallWidth + 0.01f, wallHeight + 0.01f, 1);

        // Wall 오브젝트의 하위에 배치
        Transform wallTransform = transform.Find("Wall");
        if (wallTransform != null)
        {
            // Passing true keeps the wall's world position and size by adjusting its local values
            // to the parent.
            wallObject.transform.SetParent(wallTransform, true);
        }
        else
        {
            Debug.LogWarning("Wall이라는 이름의 오브젝트를 찾을 수 없습니다.");
        }


        // BoxCollider2D 추가 (없으면 추가)
        BoxCollider2D collider = wallObject.GetComponent<BoxCollider2D>();
        if (collider == null)
        {
            collider = wallObject.AddComponent<BoxCollider2D>();
        }
        // A unit collider in local space is scaled by the object's localScale, so it covers the
        // whole wall.
        collider.size = new Vector2(1f, 1f);

        if (wallTilePrefab == null)
        {
            SpriteRenderer spriteRenderer = wallObject.AddComponent<SpriteRenderer>();
            spriteRenderer.color = Color.gray;
        }

        // Grid 오브젝트에서 "Wall2" 찾기
        if (gridObject != null)  // gridObject는 Grid 오브젝트를 참조합니다.
        {
            // Runs for every merged wall; after the first call it only sets the same state again.
            Transform wall2Transform = gridObject.transform.Find("Wall2");
            if (wall2Transform != null)
            {
                wall2Transform.gameObject.SetActive(false);  // Wall2 오브젝트를 비활성화
            }
            else
            {
                Debug.LogWarning("Wall2 오브젝트를 찾을 수 없습니다.");
            }
        }
        else
        {
            Debug.LogError("Grid 오브젝트를 찾을 수 없습니다.");
        }
    }

    /// <summary>
    /// Builds one tile-sized wall with its collider and, without a prefab, a gray sprite. Unlike
    /// CreateWallObject it sets no parent and leaves Wall2 as it is.
    /// </summary>
    private void CreateSingleWallTile(Vector2 position)
    {
        GameObject wallTile = wallTilePrefab != null ? Instantiate(wallTilePrefab, position, Quaternion.identity) : new GameObject("WallTile");
        wallTile.transform.position = position;
        wallTile.transform.localScale = new Vector3(tileSize, tileSize, 1);

        // BoxCollider2D 추가 (없으면 추가)
        BoxCollider2D collider = wallTile.GetComponent<BoxCollider2D>();
        if (collider == null)
        {
            collider = wallTile.AddComponent<BoxCollider2D>();
        }
        collider.size = new Vector2(tileSize, tileSize);

        if (wallTilePrefab == null)
        {
            SpriteRenderer spriteRenderer = wallTile.AddComponent<SpriteRenderer>();
            spriteRenderer.color = Color.gray;
        }
    }

    /// <summary>
    /// Requires a direct child named Plane; without it nothing is created for this group. Each
    /// region is split into rectangles, and each rectangle gets one plane object named after
    /// regionType.
    /// </summary>
    private void CreateRegionObjects(List<List<Vector2>> regions, string regionType)
    {
        Transform planeTransform = transform.Find("Plane");

        if (planeTransform == null)
        {
            Debug.LogError("Plane이라는 이름의 오브젝트를 찾을 수 없습니다.");
            return;
        }

        foreach (var region in regions)
        {
            List<Rect> partitions = PartitionRegionIntoRectangles(region);
            foreach (var rect in partitions)
            {
                CreatePlaneObject(rect, planeTransform, regionType); // regionType 매개변수 추가
            }
        }
    }

    /// <summary>
    /// Sweeps the region column by column in x order and merges consecutive columns whose lowest
    /// and highest y match into one rectangle. Tiles are centres, so edges sit half a tile out. For
    /// example, columns x=0,1,2 each covering y 0 to 3, then x=3 covering y 0 to 1, give
    /// Rect(-0.5,-0.5,3,4) and Rect(2.5,-0.5,1,2) with tileSize 1. An empty region yields no
    /// rectangles.
    /// </summary>
    private List<Rect> PartitionRegionIntoRectangles(List<Vector2> region)
    {
        List<Rect> rectangles = new List<Rect>();
        List<Vector2> sortedRegion = new List<Vector2>(region);
        // Sorting by x then y places each column's tiles next to each other, which the grouping
        // loops below depend on.
        sortedRegion.Sort((a, b) =>
        {
            if (a.x != b.x)
                return a.x.CompareTo(b.x);
            else
                return a.y.CompareTo(b.y);
        });

        int i = 0;
        while (i < sortedRegion.Count)
        {
            Vector2 current = sortedRegion[i];
            float startX = current.x;

            // Collecting Y positions for current X
            List<float> yPositions = new List<float>();
            while (i < sortedRegion.Count && Mathf.Approximately(sortedRegion[i].x, startX))
            {
                yPositions.Add(sortedRegion[i].y);
                i++;
            }

            yPositions.Sort();

            // Only the ends of the column are kept, so a gap inside a column lies inside the
            // rectangle.
            float startY = yPositions[0];
            float endY = yPositions[yPositions.Count - 1];
            int j = i;
            while (j < sortedRegion.Count)
            {
                float nextX = sortedRegion[j].x;
                List<float> nextYPositions = new List<float>();
                int k = j;
                while (k < sortedRegion.Count && Mathf.Approximately(sortedRegion[k].x, nextX))
                {
                    nextYPositions.Add(sortedRegion[k].y);
                    k++;
                }

                nextYPositions.Sort();
                // The first column whose span differs ends the current rectangle and begins the
                // next one.
                if (!Mathf.Approximately(startY, nextYPositions[0]) || !Mathf.Approximately(endY, nextYPositions[nextYPositions.Count - 1]))
                {
                    break;
                }

                j = k;
            }

            float xMin = current.x - tileSize / 2;
            float yMin = startY - tileSize / 2;
            // sortedRegion[j - 1] is the last tile of the last merged column, which gives the
            // right edge.
            float width = sortedRegion[j - 1].x - xMin + tileSize / 2;
            float height = endY - startY + tileSize;

            Rect rect = new Rect(xMin, yMin, width, height);
            rectangles.Add(rect);

            i = j;
        }

        return rectangles;
    }

    private void CreatePlaneObject(Rect rect, Transform parent, string regionType)
    {
        // SetParent keeps the world position, and the position is then set directly in world
        // space; the scale is local, relative to the Plane child.
        GameObject planeObject = Instantiate(PlanePrefab);
        planeObject.transform.SetParent(parent);

        Vector2 position = new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2);
        planeObject.transform.position = new Vector3(position.x, position.y, 0); // Z축 위치를 0으로 설정
        planeObject.transform.localScale = new Vector3(rect.width, rect.height, 1);

        // regionType에 따라 Plane 오브젝트의 name 속성을 설정
        planeObject.name = $"{regionType}_Plane_{rect.x}_{rect.y}";
    }

    /// <summary>
    /// Draws the computed tiles in the editor; the collections are empty until Start has run in
    /// play mode.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (showWalls)
        {
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            foreach (var wall in wallAreas)
            {
                Gizmos.DrawCube(new Vector3(wall.x, wall.y, 0), new Vector3(gizmoSize, gizmoSize, gizmoSize));
            }
        }

        // When showRegions is on it replaces the room and corridor colours, giving each region its
        // own hue.
        if (showRegions)
        {
            int index = 0;
            foreach (var region in regions)
            {
                Gizmos.color = GetUniqueColor(index++);
                foreach (var tile in region)
                {
                    Gizmos.DrawCube(new Vector3(tile.x, tile.y, 0), new Vector3(gizmoSize, gizmoSize, gizmoSize));
                }
            }
        }
        else
        {
            if (showRooms)
            {
                Gizmos.color = new Color(0, 0, 1, 0.5f);
                foreach (var room in rooms)
                {
                    foreach (var tile in room)
                    {
                        Gizmos.DrawCube(new Vector3(tile.x, tile.y, 0), new Vector3(gizmoSize, gizmoSize, gizmoSize));
                    }
                }
            }

            if (showCorridors)
            {
                Gizmos.color = new Color(0, 1, 0, 0.5f);
                foreach (var corridor in corridors)
                {
                    foreach (var tile in corridor)
                    {
                        Gizmos.DrawCube(new Vector3(tile.x, tile.y, 0), new Vector3(gizmoSize, gizmoSize, gizmoSize));
                    }
                }
            }
        }

        if (showConnections)
        {
            foreach (var connection in connections)
            {
                // A connection that touches no region falls back to the default colour.
                var connectedRegions = connectionRegions.ContainsKey(connection) ? connectionRegions[connection] : new List<List<Vector2>>();
                Gizmos.color = GetConnectionColor(connectedRegions);

                foreach (var tile in connection)
                {
                    Gizmos.DrawCube(new Vector3(tile.x, tile.y, 0), new Vector3(gizmoSize, gizmoSize, gizmoSize));
                }
            }
        }

        if (showDirectionArrows)
        {
            DrawDirectionArrows();
        }
    }

    /// <summary>
    /// Draws a double-headed arrow through each corridor's tile mean along its axis, gizmoSize
    /// times 2 long on each side, with heads 0.5 back and 0.3 to the side.
    /// </summary>
    private void DrawDirectionArrows()
    {
        foreach (var corridor in corridors)
        {
            if (corridorDirections.TryGetValue(corridor, out Vector2 direction))
            {
                Vector2 start = GetRegionCenter(corridor);
                float arrowSize = gizmoSize * 2;
                Vector2 end = start + direction.normalized * arrowSize;
                Vector2 oppositeEnd = start - direction.normalized * arrowSize;

                // Calculate perpendicular direction
                Vector2 perpendicularDirection = new Vector2(-direction.y, direction.x).normalized;

                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(start, end); // Draw main arrow line
                Gizmos.DrawLine(end, end - direction.normalized * 0.5f + perpendicularDirection * 0.3f); // Arrowhead
                Gizmos.DrawLine(end, end - direction.normalized * 0.5f - perpendicularDirection * 0.3f); // Arrowhead

                Gizmos.DrawLine(start, oppositeEnd); // Draw opposite direction arrow line
                Gizmos.DrawLine(oppositeEnd, oppositeEnd + direction.normalized * 0.5f + perpendicularDirection * 0.3f); // Arrowhead
                Gizmos.DrawLine(oppositeEnd, oppositeEnd + direction.normalized * 0.5f - perpendicularDirection * 0.3f); // Arrowhead
            }
        }
    }

    /// <summary>
    /// Arithmetic mean of the tile positions; for tiles (0,0), (1,0), (2,0) it returns (1,0). The
    /// mean of an L- or U-shaped group can fall outside its tiles, and an empty list gives NaN
    /// components because the division is 0 by 0.
    /// </summary>
    public Vector2 GetRegionCenter(List<Vector2> region)
    {
        Vector2 center = Vector2.zero;
        foreach (var tile in region)
        {
            center += tile;
        }
        return center / region.Count;
    }

    /// <summary>
    /// One region gives that region's colour at alpha 0.2. Two or more compare only the first two
    /// regions: blue for room to room, green for corridor to corridor, pink for mixed, and magenta
    /// when there is none.
    /// </summary>
    private Color GetConnectionColor(List<List<Vector2>> connectedRegions)
    {
        if (connectedRegions.Count == 1)
        {
            // 오직 하나의 구역에만 연결된 연결부: 구역 색상을 유지하면서 더 밝게
            return GetRegionColor(connectedRegions[0], 0.2f);
        }
        else if (connectedRegions.Count >= 2)
        {
            // 두 개 이상의 구역에 연결된 연결부: 색상을 혼합
            bool isFirstRegionRoom = rooms.Contains(connectedRegions[0]);
            bool isSecondRegionRoom = rooms.Contains(connectedRegions[1]);

            if (isFirstRegionRoom && isSecondRegionRoom)
            {
                // 방과 방에 연결
                return new Color(0f, 0f, 1f, 0.2f); // 파란색 계열의 밝은 색
            }
            else if (!isFirstRegionRoom && !isSecondRegionRoom)
            {
                // 통로와 통로에 연결
                return new Color(0f, 1f, 0f, 0.2f); // 초록색 계열의 밝은 색
            }
            else
            {
                // 방과 통로에 연결
                return new Color(1f, 0.5f, 0.5f, 0.2f); // 분홍색 계열의 밝은 색
            }
        }

        return new Color(1f, 0f, 1f, 0.2f); // 기본 연결 구역 색상 (보라색 밝은 색)
    }

    private Color GetRegionColor(List<Vector2> region, float alpha)
    {
        if (rooms.Contains(region))
        {
            return new Color(0, 0, 1, alpha); // 방 색상
        }
        else if (corridors.Contains(region))
        {
            return new Color(0, 1, 0, alpha); // 통로 색상
        }

        return new Color(1f, 0f, 1f, alpha); // 기본 연결 구역 색상 (보라색 밝은 색)
    }

    private Color GetUniqueColor(int index)
    {
        // Hue advances by 0.618034 per index, wrapped to [0,1), so indices 0, 1 and 2 get hues 0,
        // about 0.618 and about 0.236, and neighbouring regions stand apart.
        return Color.HSVToRGB((index * 0.618034f) % 1, 0.5f, 1);
    }
}
