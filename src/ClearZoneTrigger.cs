using UnityEngine;

public class ClearZoneTrigger : MonoBehaviour
{
    [Header("Game Clear Object")]
    public GameObject gameClear; // 게임 클리어 UI 오브젝트

    private void OnTriggerEnter2D(Collider2D other)
    {
        // 플레이어가 클리어 지점에 도달했을 때 실행 (Tag "Player"가 있는 경우)
        if (other.transform.CompareTag("Player") && gameClear != null)
        {
            gameClear.SetActive(true);  // 게임 클리어 UI 활성화
            PauseManager.instance.isGameOver = true;  // 게임 종료 상태 변경
            // Stops all scaled time, including coroutines that wait on deltaTime; something must
            // set timeScale back to 1.
            Time.timeScale = 0f;  // 게임 일시 정지 (시간 흐름 중단)
        }
    }
}
