/*
 * Controls the player. Microphone loudness emits wave particles, held to at most one burst every
 * 0.03 s. FixedUpdate applies normalized input movement unless a knockback is active, and Shift
 * switches to the run speed. An Enemy-layer collision costs HP, pushes the player away and flashes
 * a damage overlay, and CheckHurt's timer ends the knockback after 0.1 s and the invulnerability
 * after 1 s. Footprints are spawned by distance travelled; they alternate feet, are tinted by
 * remaining HP and each emits a wave and a step sound.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug=UnityEngine.Debug;

// 플레이어 게임오브젝트에 추가되는 스크립트입니다.
public class Player : WavableObject
{
    public float normalSpeed = 3f;

    public float runSpeed = 5f;

    public float hurtSpeed = 8f;

    public int playerHp = 3;

    public float distanceBetweenFootprints = 1.5f;

    public float knockbackForce = 3f;
    private bool isLeftFootNext = true;

    public LoudnessCalculator loudnessCalculator;


    /// <summary>
    /// Starting above waveTime means the first frame with sound emits at once; after that, waves
    /// are at least 0.03 s apart.
    /// </summary>
    private float currentWaveTimer = 0.05f;
    private float waveTime = 0.03f;

    public Canvas canvas;
    public GameObject gameOverScreen;
    private Image damagedEventImage;

    private float playerSpeed;
    
    private bool isRun=false;
    private bool isHurt=false;
    private float timeCheck=0f;
    private bool isKnockback=false;
    private Rigidbody2D playerRb;

    public ParticleSystem rightPS;
    public ParticleSystem leftPS;
    private Vector3 lastPosition;

    private int footPrintCount=0;

    public AudioSource _audioSource;
    public AudioSource footPrintAudio;

    public AudioClip hurtClip;
    public AudioClip walkClip;
    public AudioClip runClip;

    // Start is called before the first frame update
    void Start()
    {
        // Always starts at 3 HP whatever the inspector holds, which matches the 3/2/1 cases in
        // SpawnFootprint.
        playerHp = 3;

        if (canvas == null)
        {
            canvas = FindObjectOfType<Canvas>();
            if (canvas == null)
            {
                Debug.LogError("Canvas 오브젝트를 찾을 수 없습니다.");
                return;
            }
        }

        Transform damagedEvent = canvas.transform.Find("DamagedEvent");

        if (damagedEvent != null)
        {
            damagedEventImage = damagedEvent.GetComponent<Image>();

            if (damagedEventImage == null)
            {
                Debug.LogError("DamagedEvent 오브젝트에 Image 컴포넌트를 찾을 수 없습니다.");
            }
        }
        else
        {
            Debug.LogError("Canvas 하위에서 'DamagedEvent' 오브젝트를 찾을 수 없습니다.");
        }

        damagedEventImage.gameObject.SetActive(false);
        SetWave(Color.white, true, true, true);
        playerSpeed = normalSpeed;
        playerRb = GetComponent<Rigidbody2D>();

        // GetComponentsInChildren also returns the player's own collider first, so index 1 is the
        // next one found; at least two CircleCollider2D components must exist.
        Physics2D.IgnoreCollision(GetComponent<CircleCollider2D>(), GetComponentsInChildren<CircleCollider2D>()[1]);
        lastPosition = transform.position;
        // The hurt clip is assigned once so HurtPlayer only has to call Play.
        _audioSource.clip = hurtClip;
    }

    void Update()
    {
        currentWaveTimer += Time.deltaTime;
        float current_loudness = loudnessCalculator.GetCalculatedLoudness();


        // The calculator returns exactly 0.01 for quiet input, which fails this strict check, so
        // silence emits nothing; loud input is capped at volume 1.
        if (current_loudness > 0.01f && currentWaveTimer > waveTime)
        {
            if (current_loudness > 1f) { current_loudness = 1f; }
            SpawnWaveParticles(current_loudness);
            currentWaveTimer = 0f;
        }

        Run();
        CheckHurt();

        // Spacing depends on distance rather than time, so at run speed 5 a step comes every 0.3
        // s, against 0.5 s at speed 3.
        if (Vector3.Distance(lastPosition, transform.position) > distanceBetweenFootprints)
        {
            SpawnFootprint();
            lastPosition = transform.position;
        }
    }

    private void FixedUpdate()
    {
        // Skipping Move keeps it from overwriting the knockback impulse with input velocity.
        if (!isKnockback)
        {
            Move();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        int enemyLayer = LayerMask.NameToLayer("Enemy");
        if (collision.gameObject.layer == enemyLayer)
        {
            // Knockback and the damage overlay run on every enemy hit, even while HurtPlayer
            // ignores the damage during invulnerability.
            isKnockback = true; 
            HurtPlayer(1);
            KnockBack(collision.transform.position);
            StartCoroutine(HandleDamageEffect());
        }
    }

    private void Move()
    {
        float X = Input.GetAxisRaw("Horizontal");
        float Y = Input.GetAxisRaw("Vertical");

        // Normalizing keeps diagonal speed equal to straight speed. With no input the vector is
        // zero, and Atan2(0, 0) gives 0, so the player turns to face +X.
        Vector2 nextVec = new Vector2(X, Y).normalized;
        playerRb.velocity = nextVec * playerSpeed;
        float directionAngle = Mathf.Atan2(nextVec.y, nextVec.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, 0, directionAngle);
    }

    private void Run()
    {
        // While hurt, Shift is ignored and the speed stays at hurtSpeed.
        if (isHurt == false)
        {
            // 왼쪽 쉬프트를 누르면 속도 상승 및 Run으로 상태 변화
            if (Input.GetKey(KeyCode.LeftShift))
            {
                isRun = true;
                playerSpeed = runSpeed;
            }
            // 다시 쉬프트를 떼면 원상복귀
            if (!Input.GetKey(KeyCode.LeftShift))
            {
                isRun = false;
                playerSpeed = normalSpeed;
            }
        }
    }

    public void CheckHurt()
    {
        if (isHurt == true)
        {
            // The timer only advances while hurt, and it resets only when it reaches 1 s.
            timeCheck += Time.deltaTime;
        }
        
        if(timeCheck > 0.1f)
        {
            // About 0.1 s after a hit, Move takes control again.
            isKnockback = false;
        }

        if(timeCheck >= 1f)
        {
            timeCheck = 0f;
            isHurt = false;
            playerSpeed = normalSpeed;
        }
    }

    public void HurtPlayer(int num)
    {
        // isHurt doubles as the invulnerability window, so hits within one second of the last
        // counted hit do no damage.
        if (isHurt == true)
        {
            Debug.Log("Player has invicibility now.");
            return;
        }

        isHurt = true;
        playerHp -= num;
        
        _audioSource.Play();
        Debug.Log("Player's hp: " + playerHp);
        playerSpeed = hurtSpeed;

        // At 0 HP, the game-over screen appears and time is frozen through timeScale.
        if (playerHp <= 0)
        {
            gameOverScreen.SetActive(true);
            PauseManager.instance.isGameOver = true;
            Time.timeScale = 0;
        }
    }

    private void KnockBack(Vector3 targetPos)
    {
        Vector3 delta = transform.position - targetPos;
        // Points from the enemy toward the player, so the impulse pushes the player away.
        Vector2 direction = new Vector2(delta.x, delta.y).normalized;
        playerRb.AddForce(direction * knockbackForce, ForceMode2D.Impulse); // 넉백

        Debug.Log(direction);
    }

    private void SpawnFootprint()
    {
        // 왼발, 오른발 순서로 발자국 소환

        ParticleSystem currentFoot = isLeftFootNext ? leftPS : rightPS;

        Vector3 footPosition = transform.position;

        float currentFootRotation = Mathf.Atan2(transform.up.y, transform.up.x) * Mathf.Rad2Deg + 180f;    // 180f를 더한 이유: flipX를 통해 회전 시 스프라이트 반전을 대비하여 180도 돌려 초기화하기 위함.

        UnityEngine.ParticleSystem.MainModule mainModule = currentFoot.main;

        // At 3 HP all prints are white. At 2 HP, counts 0, 3, 6 … are red. At 1 HP, counts with
        // remainder 0 or 1 are red, so two prints in every three. Any other HP returns early:
        // nothing is emitted or played, the foot does not toggle and the count does not advance.
        switch (playerHp)
        {
            case 3:
                mainModule.startColor = Color.white;
                break;
            case 2:
                mainModule.startColor = (footPrintCount % 3 == 0) ? Color.red : Color.white;
                break;
            case 1:
                mainModule.startColor = (footPrintCount % 3 < 2) ? Color.red : Color.white;
                break;
            default:
                Debug.LogWarning("Invalid playerHp value!");
                return;
        }

        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            position = footPosition,
            rotation = -currentFootRotation
        };

        // 설정된 EmitParams로 파티클 방출
        currentFoot.Emit(emitParams, 1);

        // Running prints also emit a stronger wave (0.8) than walking prints (0.6).
        if (isRun)
        {
            footPrintAudio.clip = runClip;
            SpawnWaveParticles(0.8f);
        }
        else
        {
            footPrintAudio.clip = walkClip;
            SpawnWaveParticles(0.6f);
        }

        footPrintAudio.Play();
        isLeftFootNext = !isLeftFootNext;
        footPrintCount++;

    }

    private IEnumerator HandleDamageEffect()
    {
        print("동작");
        damagedEventImage.gameObject.SetActive(true);

        // The overlay fades in over 0.2 s, holds for 0.5 s and fades out over 1.2 s, about 1.9 s
        // in all.
        yield return StartCoroutine(FadeImage(damagedEventImage, 0f, 0.09411765f, 0.2f));

        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(FadeImage(damagedEventImage, 0.09411765f, 0f, 1.2f));

        damagedEventImage.gameObject.SetActive(false);
    }

    private IEnumerator FadeImage(Image image, float startAlpha, float endAlpha, float duration)
    {
        // A missing image ends the fade at once.
        if (image == null) yield break;

        float elapsedTime = 0f;
        Color color = image.color;

        while (elapsedTime < duration)
        {
            color.a = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
            image.color = color;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Setting the end value makes the final alpha exact rather than the last interpolated
        // step.
        color.a = endAlpha;
        image.color = color;
    }
}
