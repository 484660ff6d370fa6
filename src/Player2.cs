/*
 * Moves a top-down player from raw axis input at walk, run or hurt speed. A hit grants one second
 * of invulnerability at a faster speed and calls game over at zero hit points. Each frame runs
 * Run, Move, then CheckHurt.
 */
using UnityEngine;

public class Player2 : MonoBehaviour
{
    public float playerSpeed;
    public int playerHp = 3;

    float normalSpeed = 8f;
    float runSpeed = 13f;
    float hurtSpeed = 16f;

    bool isRun;
    bool isHurt;

    float timeCheck;

    Rigidbody2D playerRb;

    void Start()
    {
        playerSpeed = normalSpeed;

        playerRb = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        Run();
        Move();
        CheckHurt();
    }

    private void Move()
    {
        float xInput = Input.GetAxisRaw("Horizontal");
        float yInput = Input.GetAxisRaw("Vertical");

        // Normalizing keeps diagonals from being faster: (1, 1) becomes about (0.71, 0.71), still
        // speed 8 when walking.
        Vector2 norVec = new Vector2(xInput, yInput).normalized;

        playerRb.velocity = norVec * playerSpeed;
    }

    void Run()
    {
        // Skipped while hurt so the hurt speed of 16 is not replaced.
        if (!isHurt)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                isRun = true;
                playerSpeed = runSpeed;
            }
            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                isRun = false;
                playerSpeed = normalSpeed;
            }
        }
    }

    public void CheckHurt()
    {
        if (isHurt)
        {
            // Time.deltaTime is zero while time is stopped, so the invulnerability timer waits
            // during pause.
            timeCheck += Time.deltaTime;
        }
        if (timeCheck >= 1)
        {
            timeCheck = 0;
            isHurt = false;
            // If Shift is still held, Run sets run speed again on the next frame.
            playerSpeed = normalSpeed;
        }
    }

    public void HurtPlayer(int num)
    {
        if (isHurt)
        {
            Debug.Log("Player has invicibility now.");
            return;
        }
        else
        {
            isHurt = true;
            playerHp -= num;
            Debug.Log("Player's hp: " + playerHp.ToString());

            playerSpeed = hurtSpeed;

            if (playerHp <= 0)
            {
                Debug.Log("Game Over");
                // 게임 오버!
                PlayManager.instance.GameOver();
            }
        }


    }
}
