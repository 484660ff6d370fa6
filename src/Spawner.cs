/*
 * An Enemy that, on detecting a target, roars and tops up the Minion-tagged enemies around it. It
 * counts them within detect_for_spawn_range and spawns the shortfall up to spawn_minion_num. Each
 * new minion is placed spawnDistance away in a random direction and then clamped into the bounds
 * of whichever child sprite of parentPlane contains the spawner. If no such plane is found, the
 * roar still plays but nothing spawns.
 */
using UnityEngine;

public class Spawner : Enemy
{
    public float detect_for_spawn_range = 10f;

    public int spawn_minion_num = 3;

    public float spawnDistance = 2.5f;

    public GameObject minion;

    public GameObject parentPlane;

    protected override void DetectWave()
    {
        SpawnWaveParticles(0.4f, Color.red, true, true, enemyState.GetTarget());
    }

    // 적에게 타겟이 감지된 순간 불러와질 메서드입니다.
    protected override void OnDetect(Transform target)
    {
        base.OnDetect(target);
        // Plays the roar once at normal pitch, replacing any clip and loop setting already on the
        // source.
        roarAudioSource.loop = false;
        roarAudioSource.pitch = 1.0f;
        roarAudioSource.clip = roarClip;
        roarAudioSource.Play();


        int cnt = 0;
        // Every Minion-tagged enemy in range counts, whether or not this spawner created it.
        foreach (EnemyState enemyState in EnemyState.GetAllInRange(transform.position, detect_for_spawn_range))
        {
            if (enemyState.gameObject.CompareTag("Minion"))
            {
                cnt += 1;
            }
        }
        if (spawn_minion_num > cnt)
        {
            SpriteRenderer result = GetCurrentPlaneForA();

            Debug.Log("Start Spawn");

            if (result == null)
            {
                Debug.Log("A 오브젝트가 올라가 있는 Plane을 찾을 수 없습니다!");
                return;
            }

            // The loop runs spawn_minion_num − cnt times; for example, a target of 3 with 1 nearby
            // gives i = 1, 0, so 2 minions spawn.
            for (int i = spawn_minion_num - 1 - cnt ;i>=0;i--)
            {
                Vector2 spawnPosition = GenerateRandomPositionAround(transform.position, spawnDistance);

                GameObject spawnedMinion = Instantiate(minion, spawnPosition, Quaternion.identity);
            
                AdjustPositionToOverlapSelectedPlane(spawnedMinion, result);
                Debug.Log("Spawn");
            }
        }
    }

    // 기준 위치를 중심으로 지정 반경 내의 무작위 위치 생성
    private Vector2 GenerateRandomPositionAround(Vector2 center, float radius)
    {
        // 무작위 각도 생성
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad; // 0도 ~ 360도 라디안
        // Points lie on the circle itself rather than inside it; an angle of 90° gives (cx, cy +
        // 2.5).
        float xOffset = center.x + radius * Mathf.Cos(angle); // X축 오프셋
        float yOffset = center.y + radius * Mathf.Sin(angle); // Y축 오프셋

        return new Vector2(xOffset, yOffset);
    }

    private SpriteRenderer GetCurrentPlaneForA()
    {
        if (parentPlane == null)
        {
            Debug.LogWarning("Parent Plane 오브젝트가 설정되지 않았습니다!");
            return null;
        }


        // This array includes parentPlane itself, which is why the loop skips it; when sprites
        // overlap, the first one in hierarchy order wins.
        Transform[] planes = parentPlane.GetComponentsInChildren<Transform>();

        foreach (Transform plane in planes)
        {
            // 부모 자신은 제외
            if (plane == parentPlane.transform)
                continue;

            SpriteRenderer spriteRenderer = plane.GetComponent<SpriteRenderer>();

            if (spriteRenderer != null)
            {
                // A와 SpriteRenderer가 있는 오브젝트의 충돌 여부 확인
                if (spriteRenderer.bounds.Contains(new Vector3(transform.position.x, transform.position.y, 0)))
                {
                    return spriteRenderer; // A가 있는 Plane 반환
                }
            }
        }

        return null; // Plane을 찾지 못한 경우
    }


    private void AdjustPositionToOverlapSelectedPlane(GameObject spawnedB, SpriteRenderer targetPlane)
    {
        Bounds boundsA = targetPlane.bounds;
        Vector3 posB = spawnedB.transform.position;

        // 강제로 A와 겹치도록 강제로 B를 A 내부로 이동
        float adjustX = Mathf.Clamp(posB.x, boundsA.min.x, boundsA.max.x);
        float adjustY = Mathf.Clamp(posB.y, boundsA.min.y, boundsA.max.y);

        spawnedB.transform.position = new Vector3(adjustX, adjustY, 0);
    }
}
