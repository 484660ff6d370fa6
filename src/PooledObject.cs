using UnityEngine;

// 오브젝트 폴링에서 사용되는 오브젝트에 부착됩니다.
public class PooledObject : MonoBehaviour
{
    // 오브젝트가 비활성화되면, 실행되는 이벤트입니다.
    public System.Action<PooledObject> onDisableAction;

    // 오브젝트가 비활성화되면, 이벤트에 등록된 함수가 실행됩니다.
    private void OnDisable()
    {
        // Fires on every disable. It is null while no pool is subscribed.
        onDisableAction?.Invoke(this);
    }
}
