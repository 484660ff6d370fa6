using UnityEngine;

/// <summary>
/// Keeps the camera over its target in x and y. It starts on the player; the boss entrance points it
/// at the boss and back.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    private static CameraFollow instance;

    private GameObject target;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        target = GameObject.FindWithTag("Player");
    }

    public static CameraFollow Get()
    {
        return instance;
    }

    public void SetTarget(GameObject newTarget)
    {
        target = newTarget;
    }

    // 모든 Update 이후에 카메라 이동 (z는 유지)
    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        transform.position = new Vector3(target.transform.position.x, target.transform.position.y, transform.position.z);
    }
}
