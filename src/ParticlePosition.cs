using UnityEngine;

// 파티클 오브젝트에 부착됩니다.
public class ParticlePosition : MonoBehaviour
{
    public float disableDelay = 2f;

    private void OnEnable()
    {
        // 일정 시간 후 비활성화
        Invoke("DisableAfterDelay", disableDelay);
    }

    private void DisableAfterDelay()
    {
        gameObject.SetActive(false); // 비활성화
    }
}
