/*
 * Counts repaired devices and opens doors as they finish. Devices are added through
 * RegisterDevice, which subscribes to OnRepairComplete. Each completion raises the count,
 * refreshes PauseManager and, for the first three, shrinks Door1, Door2 or Door3 to zero width.
 * When the count reaches the number of registered devices, nullPrefab is spawned at spawnPoint and
 * its appearance animation started, and Update clears nullAnimationPlaying once it reports
 * IsReady. OnDestroy removes the subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EscapeSystem : MonoBehaviour
{
    [Header("References")]
    private List<Device> devices = new List<Device>(); // 수리가 필요한 Device들
    public GameObject nullPrefab;
    public Transform spawnPoint;
    public GameObject door;
    public RandomPlacement randomPlacement;
    [Header("State")]
    public int activeDevicesCount = 0; // 완료된 Device 수

    private Transform door1, door2, door3;

    private NullAppearanceAnimation appearanceAnimation;
    /// <summary>
    /// True from CreateNull until the spawned animation reports IsReady.
    /// </summary>
    public bool nullAnimationPlaying;

    void Start()
    {
        if (door == null)
        {
            door = GameObject.Find("Door");
            if (door == null)
            {
                Debug.LogError("하이어라키에서 'Door' 오브젝트를 찾을 수 없습니다.");
                return;
            }
        }

        // Transform.Find looks up these doors by name under the Door object.
        door1 = door.transform.Find("Door1");
        door2 = door.transform.Find("Door2");
        door3 = door.transform.Find("Door3");

        if (door1 == null || door2 == null || door3 == null)
        {
            Debug.LogError("Door 하위에서 Door1, Door2, Door3 오브젝트를 찾을 수 없습니다.");
            return;
        }

        if (randomPlacement == null)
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

    void Update()
    {
        if (appearanceAnimation != null && appearanceAnimation.IsReady && nullAnimationPlaying)
        {
            nullAnimationPlaying = false;
        }
    }

    // Device를 등록하고 수리 완료 이벤트를 구독하는 메서드
    public void RegisterDevice(Device device)
    {
        // A repeated registration is ignored, so the handler is never subscribed twice and one
        // completion cannot count twice.
        if (!devices.Contains(device))
        {
            devices.Add(device);
            device.OnRepairComplete += HandleDeviceActivated;
        }
    }

    private void HandleDeviceActivated()
    {
        activeDevicesCount++;
        Debug.Log($"활성화된 장치 수: {activeDevicesCount}");
        PauseManager.instance.UpdateDevicesCount();

        // A fourth or later completion opens no door.
        if (activeDevicesCount == 1)
        {
            StartCoroutine(OpenDoor(door1));
        }
        else if (activeDevicesCount == 2)
        {
            StartCoroutine(OpenDoor(door2));
        }
        else if (activeDevicesCount == 3)
        {
            StartCoroutine(OpenDoor(door3));
        }

        // With three devices registered, the third completion opens Door3 and spawns the boss in
        // the same call.
        if (activeDevicesCount == devices.Count)
        {
            CreateNull();
        }
    }

    private void CreateNull()
    {
        if (nullPrefab != null)
        {
            // spawnPoint must be assigned whenever nullPrefab is.
            GameObject spawnedNull = Instantiate(nullPrefab, spawnPoint.position, Quaternion.identity);
            appearanceAnimation = spawnedNull.GetComponent<NullAppearanceAnimation>();
            if (appearanceAnimation != null)
            {
                appearanceAnimation.StartAppearanceAnimaiton();
            }
            else
            {
                Debug.LogError("NullAppearanceAnimation 스크립트를 찾을 수 없습니다.");
            }
            nullAnimationPlaying = true;
        }
    }

    /// <summary>
    /// Over 4 s, shrinks the door's x scale to 0 while sliding it left by its original width. For
    /// example, scale x 2 at x 5 ends at scale 0 and x 3.
    /// </summary>
    IEnumerator OpenDoor(Transform door)
    {
        float duration = 4f;
        float elapsedTime = 0f;

        Vector3 initialScale = door.localScale;
        Vector3 initialPosition = door.localPosition;

        Vector3 targetScale = new Vector3(0, initialScale.y, initialScale.z);
        Vector3 targetPosition = initialPosition - new Vector3(initialScale.x, 0, 0);

        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            door.localScale = Vector3.Lerp(initialScale, targetScale, t);
            door.localPosition = Vector3.Lerp(initialPosition, targetPosition, t);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // 최종 위치, 스케일 보정
        door.localScale = targetScale;
        door.localPosition = targetPosition;
        Debug.Log(door.name + " 닫힘 완료");
    }

    void OnDestroy()
    {
        // 이벤트 구독 해지
        foreach (Device device in devices)
        {
            // Unsubscribing keeps the devices' events from calling into this destroyed component.
            device.OnRepairComplete -= HandleDeviceActivated;
        }
    }
}
