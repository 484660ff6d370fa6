/*
 * Runs a repairable device that the player starts with E while standing near it. While the device
 * is active, a countdown fills an on-screen gauge. At two thirds and one third of the time the
 * countdown stops for a timing mini game, where Space must be pressed while a rotating hand is
 * inside a random success arc. Update drives everything from the shared flags isActivated,
 * isMiniGameActive and isRepairComplete: a mini game clears isActivated, and the success or
 * failure coroutine sets it again, with failure adding two seconds. When time runs out,
 * CompleteRepair raises OnRepairComplete once and fades in a child copy of completePrefab.
 * Separately, wave particle hits fade the spriteRenderers in and out, and a BossNull trigger fades
 * the device out and disables it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Device : AudioObject
{
    [Header("Device Repair")]
    public bool isRepairComplete = false;

    /// <summary>
    /// Passed to PlayOneShotAtPosition for the failure sound and the completion sound.
    /// </summary>
    public AudioMixerGroup outputAudioMixerGroup;
    private GameObject player;
    /// <summary>
    /// Root of the circle mini game. Every mini game part is looked up by name under its transform
    /// in Start.
    /// </summary>
    private GameObject miniGame;

    [Header("UI")]
    public string canvasName = "Canvas";
    [Header("Gage Bar")]
    public string completeGageName = "CompleteGage";
    public string completeGageOutBoxName = "CompleteGageOutBox";
    public string completeGageInBoxName = "CompleteGageInBox";
    /// <summary>
    /// Image whose fillAmount shows repair progress. It stays null if the canvas or child is
    /// missing, and then every gauge update and toggle is skipped.
    /// </summary>
    private Image completeGage;
    private GameObject completeGageOutBox;
    private GameObject completeGageInBox;

    [Header("Circle MiniGame")]
    public string CircleName = "Circle";
    private GameObject circle;
    public string SecondHandName = "SecondHand";
    private Transform secondHand;
    public string successZone1CircleName = "SuccessZone1Circle";
    private GameObject successZone1Circle;
    public string successZone2CircleName = "SuccessZone2Circle";
    private GameObject successZone2Circle;
    public string EffectName = "Effect";
    private GameObject effect;
    public string FailEffectName = "FailEffect";
    private GameObject failEffect;
    public string PanelName = "Panel";
    private GameObject panel;

    [Header("Circle MiniGame Settings")]
    public float setMiniGame1Speed = 600f;
    public float setMiniGame2Speed = 700f;

    /// <summary>
    /// Seconds of active repair needed. With 10, the mini games trigger at about 6.67 and 3.33
    /// seconds remaining.
    /// </summary>
    public float activationTime = 10f;

    /// <summary>
    /// Counts down from activationTime and is not reset by DeactivateDevice, so progress carries
    /// over when the player stops and restarts.
    /// </summary>
    private float remainingTime;
    private bool isActivated = false;
    private bool isMiniGameActive = false;
    /// <summary>
    /// Number of mini games won. It picks which threshold in ProcessActivation may start the next
    /// game and grows only in SuccessMiniGame.
    /// </summary>
    private int miniGameCount = 0;
    /// <summary>
    /// Overwritten by StartMiniGame before ProcessCircleMiniGame reads it.
    /// </summary>
    private float miniGameSpeed = 120f;
    private bool isPlayerInRange = false;

    // -----------------------------

    [Header("Complete Prefab")]
    public GameObject completePrefab;
    /// <summary>
    /// Child instance whose sprite alpha shows repair state: 0 before activation, 0.2 while
    /// repairing and 1 after completion.
    /// </summary>
    private GameObject completePrefabInstance;
    /// <summary>
    /// Holds the running prefab alpha tween so StartTransparencyChange can stop it before starting
    /// another.
    /// </summary>
    private Coroutine transparencyCoroutine = null;

    [Header("Fade")]
    public SpriteRenderer[] spriteRenderers;
    private readonly float fadeDuration = 0.3f;
    private readonly float activeDuration = 3f;
    /// <summary>
    /// True while FadeInAndOutMask runs. A new wave hit uses it to decide whether the running mask
    /// and fade must be stopped first.
    /// </summary>
    private bool isMasking = false;
    private Coroutine maskCoroutine;
    private Coroutine fadeCoroutine;

    // -----------------------------

    // 장치 수리 완료 이벤트
    public delegate void RepairCompleteHandler();
    /// <summary>
    /// Raised once, from CompleteRepair, after isRepairComplete becomes true.
    /// </summary>
    public event RepairCompleteHandler OnRepairComplete;

    public List<Vector2> assignedRoom { get; set; }

    // -----------------------------

    protected override void Start()
    {
        // If no Player-tagged object exists, Start returns here, leaving the prefab, UI and mini
        // game references unset.
        base.Start();

        // Player와 MiniGame 찾기
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player == null)
            {
                Debug.LogError("Player 오브젝트를 찾을 수 없습니다. 하이어라키에 'Player' 태그가 설정된 오브젝트가 있는지 확인하세요.");
                return;
            }
        }

        if (miniGame == null)
        {
            // GameObject.Find matches by name and only returns active objects.
            miniGame = GameObject.Find("MiniGame");
            if (miniGame == null)
            {
                Debug.LogError("MiniGame 오브젝트를 찾을 수 없습니다. 하이어라키에 'MiniGame' 태그가 설정된 오브젝트가 있는지 확인하세요.");
                return;
            }
        }

        // Prefab 조정
        if (completePrefab != null)
        {
            // Parented to the device at its position, so it moves with it. Alpha 0 hides it until
            // ActivateDevice fades it to 0.2.
            completePrefabInstance = Instantiate(completePrefab, transform.position, Quaternion.identity, transform);
            SetPrefabTransparency(0f);
        }
        else
        {
            Debug.LogError("completePrefab이 설정되지 않았습니다.");
        }

        // UI 조정
        GameObject canvas = GameObject.Find(canvasName);
        if (canvas != null)
        {
            // A missing child yields null here instead of throwing.
            completeGage = canvas.transform.Find(completeGageName)?.GetComponent<Image>();
            completeGageOutBox = canvas.transform.Find(completeGageOutBoxName)?.gameObject;
            completeGageInBox = canvas.transform.Find(completeGageInBoxName)?.gameObject;
        }

        // MiniGame 하위 오브젝트 조정
        if (miniGame != null)
        {
            circle = miniGame.transform.Find(CircleName)?.gameObject;
            secondHand = miniGame.transform.Find(SecondHandName);
            successZone1Circle = miniGame.transform.Find(successZone1CircleName)?.gameObject;
            successZone2Circle = miniGame.transform.Find(successZone2CircleName)?.gameObject;
            effect = miniGame.transform.Find(EffectName)?.gameObject;
            failEffect = miniGame.transform.Find(FailEffectName)?.gameObject;
            panel = miniGame.transform.Find(PanelName)?.gameObject;

            // All mini game parts start hidden and are shown only by StartMiniGame.
            circle?.SetActive(false);
            secondHand?.gameObject?.SetActive(false);
            successZone1Circle?.SetActive(false);
            successZone2Circle?.SetActive(false);
            effect?.SetActive(false);
            failEffect?.SetActive(false);
            panel?.SetActive(false);
        }

        if (completeGage != null)
        {
            // The gauge boxes are toggled only when the Image itself was found.
            completeGage.gameObject.SetActive(false);
            completeGageOutBox?.SetActive(false);
            completeGageInBox?.SetActive(false);
        }

        // 나머지 초기화
        remainingTime = activationTime;
        // Hides the wave-hit mask until FadeInAndOutMask raises it.
        SetAlpha(0f);
    }

    // 키 입력, 상태 처리
    void Update()
    {
        // E starts a repair that has not begun and is not complete, or stops one in progress. It
        // is ignored during a mini game and after completion while inactive.
        if (isPlayerInRange && !isMiniGameActive && Input.GetKeyDown(KeyCode.E))
        {
            if (!isActivated && !isRepairComplete)
            {
                // 미수리 상태
                ActivateDevice();
            }
            else if (isActivated)
            {
                // 수리 중
                DeactivateDevice();
            }
        }

        // Catches a coroutine setting isActivated again after the player has left. For example,
        // CircleFailRoutine resumes the countdown 0.6 s later, and this stops the device on the
        // next frame.
        if (!isPlayerInRange && isActivated)
        {
            if (isMiniGameActive)
            {
                StartCoroutine(CircleFailRoutine());
            }
            else
            {
                DeactivateDevice();
            }
        }

        // The countdown only advances while active, outside a mini game and before completion.
        if (isActivated && !isMiniGameActive && !isRepairComplete)
        {
            ProcessActivation();
        }

        if (isMiniGameActive)
        {
            ProcessCircleMiniGame();
        }

        if (completeGage != null && isActivated)
        {
            // With activationTime 10 and remainingTime 4, the fill is 1 - 0.4 = 0.6.
            completeGage.fillAmount = 1 - (remainingTime / activationTime);
        }

        if (isRepairComplete)
        {
            // 하위 오브젝트의 sprite renderer 중 하나의 투명도를 추출해 SetPrefabTransparency(alpha); 에 전달
            // 그렇게 하이어라키 상에서 자식 오브젝트의 투명도가 변경되도록 설정
            SpriteRenderer spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
            // GetComponentInChildren also checks this object itself and searches depth first, so
            // the renderer read here depends on hierarchy order.
            float alpha = spriteRenderer.color.a;
            SetPrefabTransparency(alpha);
        }
    }

    /// <summary>
    /// Shows the gauge, fades the prefab from its current alpha to 0.2 over 1 s, and starts sound 0
    /// looping.
    /// </summary>
    void ActivateDevice()
    {
        isActivated = true;
        Debug.Log("장치 활성화됨");

        if (completeGage != null)
        {
            completeGage.gameObject.SetActive(true);
            completeGageOutBox?.SetActive(true);
            completeGageInBox?.SetActive(true);
        }

        StartTransparencyChange(GetCurrentTransparency(), 0.2f, 1f);

        // 사운드 재생
        audioSource.loop = true;
        PlaySound(0);
    }

    /// <summary>
    /// Hides the gauge and returns the prefab to full alpha when repaired, or to 0 otherwise. It
    /// also ends the looping sound.
    /// </summary>
    void DeactivateDevice()
    {
        isActivated = false;
        Debug.Log("장치 비활성화됨");

        if (completeGage != null)
        {
            completeGage.gameObject.SetActive(false);
            completeGageOutBox?.SetActive(false);
            completeGageInBox?.SetActive(false);
        }

        if (isMiniGameActive)
        {
            StartCoroutine(CircleFailRoutine());
        }

        if (isRepairComplete)
        {
            StartTransparencyChange(GetCurrentTransparency(), 1f, 1f);
        }
        else
        {
            StartTransparencyChange(GetCurrentTransparency(), 0f, 1f);
        }

        audioSource.loop = false;
        StopSound(0.5f);
    }

    /// <summary>
    /// Runs each frame while repairing. For example, with activationTime 10, the first mini game
    /// starts once remainingTime reaches 6.67 and the second at 3.33.
    /// </summary>
    void ProcessActivation()
    {
        remainingTime -= Time.deltaTime;

        // The miniGameCount guards make the games fire in order. StartMiniGame clears isActivated,
        // so this method stops running until the game ends.
        if (remainingTime <= (activationTime * 2f / 3f) && miniGameCount == 0)
        {
            StartMiniGame(1);
        }
        else if (remainingTime <= (activationTime * 1f / 3f) && miniGameCount == 1)
        {
            StartMiniGame(2);
        }

        // The isMiniGameActive check defers completion if the second mini game was started in this
        // same call.
        if (remainingTime <= 0 && !isMiniGameActive)
        {
            // CompleteRepair must come first so DeactivateDevice sees isRepairComplete and fades
            // the prefab to 1 rather than 0.
            CompleteRepair();
            DeactivateDevice();
            Debug.Log("장치 수리 완료");
        }
    }

    // ================================================

    void StartMiniGame(int gameNumber)
    {
        // Clearing isActivated pauses the countdown and gauge. SuccessMiniGame or
        // CircleFailRoutine sets it back.
        isActivated = false;
        isMiniGameActive = true;
        circle?.SetActive(true);
        panel?.SetActive(true);
        secondHand?.gameObject?.SetActive(true);
        effect?.SetActive(true);
        failEffect?.SetActive(false);

        // 회전 속도 설정
        miniGameSpeed = gameNumber == 1 ? setMiniGame1Speed : setMiniGame2Speed;

        // 성공 영역 서클 설정
        successZone1Circle?.SetActive(false);
        successZone2Circle?.SetActive(false);

        // Only the current stage's zone is made active, and IsInSuccessZoneCircle picks the zone
        // by activeSelf.
        if (gameNumber == 1)
        {
            // 성공 영역(랜덤) 설정
            successZone1Circle?.SetActive(true);
            float randomAngle = Random.Range(0f, 360f);
            successZone1Circle.transform.rotation = Quaternion.Euler(0f, 0f, randomAngle);
        }
        else if (gameNumber == 2)
        {
            // 성공 영역(랜덤) 설정
            successZone2Circle?.SetActive(true);
            float randomAngle = Random.Range(0f, 360f);
            successZone2Circle.transform.rotation = Quaternion.Euler(0f, 0f, randomAngle);
        }

        // Each round starts the hand from rotation zero.
        if (secondHand != null) secondHand.rotation = Quaternion.identity;

        Debug.Log("써클 미니게임 시작 - 단계 " + gameNumber);
    }

    void ProcessCircleMiniGame()
    {
        // 시계 방향 회전
        if (secondHand != null) secondHand.Rotate(0, 0, -miniGameSpeed * Time.deltaTime);

        // Each press decides the round at once. Both coroutines clear isMiniGameActive before
        // their first wait, so later presses in the round are ignored.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (IsInSuccessZoneCircle())
            {
                StartCoroutine(SuccessMiniGame());
            }
            else
            {
                StartCoroutine(CircleFailRoutine());
            }
        }
    }

    /// <summary>
    /// Hand and zone angles are in 0 to 360, and the zone is 35 degrees wide in stage 1 and 25 in
    /// stage 2. Example: centre 350, width 35 gives A = (350 - 17.5 + 360) % 360 = 332.5 and B =
    /// 367.5 % 360 = 7.5. Since A &gt; B, the wrap branch runs and a hand at 5 counts as inside.
    /// </summary>
    bool IsInSuccessZoneCircle()
    {
        if (secondHand == null) return false;

        // 현재 시계 침의 각도 (0 ~ 360도)
        float currentHandAngle = secondHand.eulerAngles.z;

        // 성공 영역의 회전 각도
        GameObject activeSuccessZone = successZone1Circle.activeSelf ? successZone1Circle : successZone2Circle;
        float successZoneCenterAngle = activeSuccessZone.transform.eulerAngles.z;

        // 성공 영역의 각도 범위 (예: 25도의 범위)
        float successZoneSize = activeSuccessZone == successZone1Circle ? 35f : 25f;

        // 성공 영역의 시작 각도(A)와 끝 각도(B) 계산
        float A = (successZoneCenterAngle - successZoneSize / 2f + 360f) % 360f; // 성공 영역의 시작 각도
        float B = (successZoneCenterAngle + successZoneSize / 2f) % 360f;       // 성공 영역의 끝 각도

        if (A < B)
        {
            // A와 B가 정상적으로 있는 경우 (예: A = 30, B = 60)
            return currentHandAngle >= A && currentHandAngle <= B;
        }
        else
        {
            // A와 B가 360도 경계를 넘는 경우 (예: A = 330, B = 30)
            return currentHandAngle >= A || currentHandAngle <= B;
        }
    }

    /// <summary>
    /// Stops the hand and input immediately but keeps the success effect visible for 0.6 s. It then
    /// hides the game, resumes the countdown and advances miniGameCount to the next stage.
    /// </summary>
    IEnumerator SuccessMiniGame()
    {
        isMiniGameActive = false;
        yield return new WaitForSeconds(0.6f);
        circle?.SetActive(false);
        panel?.SetActive(false);
        secondHand?.gameObject?.SetActive(false);
        successZone1Circle?.SetActive(false);
        successZone2Circle?.SetActive(false);
        effect?.SetActive(false);
        failEffect?.SetActive(false);

        isActivated = true;
        miniGameCount++;
        Debug.Log("미니게임 성공");
    }

    /// <summary>
    /// Shows the fail effect for 0.6 s, then emits yellow wave particles of volume 4, hides the
    /// game and resumes the countdown with a penalty.
    /// </summary>
    IEnumerator CircleFailRoutine()
    {
        isMiniGameActive = false;
        failEffect?.SetActive(true);

        yield return new WaitForSeconds(0.6f);
        failEffect?.SetActive(false);
        SpawnWaveParticlesWithAngle(4, Color.yellow, true);

        circle?.SetActive(false);
        panel?.SetActive(false);
        secondHand?.gameObject?.SetActive(false);
        successZone1Circle?.SetActive(false);
        successZone2Circle?.SetActive(false);
        effect?.SetActive(false);


        isActivated = true;
        // miniGameCount is unchanged, so the same game is offered again. Failing at 6.67 remaining
        // gives 8.67, and the first game restarts after about 2 s of countdown.
        remainingTime += 2f;
        Debug.Log("미니게임 실패, 시간 증가");
        PlayOneShotAtPosition(1, outputAudioMixerGroup);
    }

    /// <summary>
    /// A BossNull contact stops any running mask fade first, so two coroutines do not write the
    /// alpha at once.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInRange = true;
        }

        if (collision.gameObject.CompareTag("BossNull"))
        {
            // 보스 등장 완료 => 스위치 액터가 사라짐
            // 코루틴이 이미 실행 중이면 중지
            if (isMasking && maskCoroutine != null)
            {
                StopCoroutine(maskCoroutine);
                StopCoroutine(fadeCoroutine);
            }

            // 코루틴 시작
            maskCoroutine = StartCoroutine(FadeOutAndDisable());
        }
    }

    /// <summary>
    /// Leaving stops an active repair, and a running mini game counts as failed.
    /// </summary>
    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInRange = false;

            if (isActivated)
            {
                DeactivateDevice();
            }

            if (isMiniGameActive)
            {
                StartCoroutine(CircleFailRoutine());
            }
        }
    }

    // =============================
    // =============================

    public void CompleteRepair()
    {
        // The guard makes completion happen once: event, prefab fade to 1, camera shake and sound
        // 2.
        if (!isRepairComplete)
        {
            isRepairComplete = true;
            OnRepairComplete?.Invoke(); // 이벤트 발생
            Debug.Log(gameObject.name + "이(가) 활성화되었습니다.");

            StartTransparencyChange(GetCurrentTransparency(), 1f, 1f);
            CameraShake.Instance.StartShake(0.2f, 4f);
            PlayOneShotAtPosition(2, outputAudioMixerGroup);
        }
    }

    /// <summary>
    /// Keeps each renderer's colour and replaces only its alpha, on every renderer under the prefab
    /// instance.
    /// </summary>
    private void SetPrefabTransparency(float alpha)
    {
        if (completePrefabInstance != null)
        {
            foreach (SpriteRenderer spriteRenderer in completePrefabInstance.GetComponentsInChildren<SpriteRenderer>())
            {
                Color color = spriteRenderer.color;
                color.a = alpha;
                spriteRenderer.color = color;
            }
        }
    }

    /// <summary>
    /// Reads the first prefab renderer as representative, or 0 when there is none. It serves as the
    /// start of each new tween, so a tween continues from where the previous one was stopped.
    /// </summary>
    private float GetCurrentTransparency()
    {
        if (completePrefabInstance != null)
        {
            SpriteRenderer spriteRenderer = completePrefabInstance.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                return spriteRenderer.color.a;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Stopping the old tween first keeps one coroutine in charge of the prefab alpha.
    /// </summary>
    private void StartTransparencyChange(float fromAlpha, float toAlpha, float duration)
    {
        // 기존 코루틴을 중지하고 새로운 코루틴을 시작
        if (transparencyCoroutine != null)
        {
            StopCoroutine(transparencyCoroutine);
        }
        transparencyCoroutine = StartCoroutine(ChangeTransparencyCoroutine(fromAlpha, toAlpha, duration));
    }

    /// <summary>
    /// Lerp reaches only values below 1 inside the loop, so the final call sets the exact target. A
    /// duration of 0 skips the loop and jumps straight there.
    /// </summary>
    private IEnumerator ChangeTransparencyCoroutine(float fromAlpha, float toAlpha, float duration)
    {
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float newAlpha = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / duration);
            SetPrefabTransparency(newAlpha);

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // 최종 투명도 설정
        SetPrefabTransparency(toAlpha);
    }

    /// <summary>
    /// An angle of -1 means a random rotation of 0 to 30 degrees. Each entry of the inherited
    /// directions array is rotated by the 2D rotation formula. For example, (1, 0) at 30 degrees
    /// becomes about (0.866, 0.5).
    /// </summary>
    protected void SpawnWaveParticlesWithAngle(float volume, Color c, bool b, float angle = -1)
    {
        if (angle == -1) angle = Random.Range(0f, 30f);

        Vector2[] rotatedDirections = new Vector2[directions.Length];
        for (int i = 0; i < directions.Length; i++)
        {
            float angleInRadians = Mathf.Deg2Rad * angle;
            float cos = Mathf.Cos(angleInRadians);
            float sin = Mathf.Sin(angleInRadians);

            rotatedDirections[i] = new Vector2(
                directions[i].x * cos - directions[i].y * sin,
                directions[i].x * sin + directions[i].y * cos
            );
        }

        foreach (Vector2 dir in rotatedDirections)
        {
            // Each direction takes two pooled objects: a WaveParticle pushed out by colliderRadius
            // / 2 + 0.5, and a ParticlePosition whose transform is passed to Launch.
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(dir.x * (colliderRadius / 2 + 0.5f), dir.y * (colliderRadius / 2 + 0.5f), 0);

            GameObject particlePosition = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", transform.position, Quaternion.identity);
            particle.GetComponent<WaveParticle>().Launch(dir, volume, c, b, doReact, particlePosition.transform, false);
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.CompareTag("WaveParticle"))
        {
            // Only hits above volume 0.1 restart the mask. The running fade is stopped so the new
            // one starts from the current alpha.
            if (coll.gameObject.GetComponent<WaveParticle>().GetParticleVol() > 0.1f)
            {
                if (isMasking)
                {
                    StopCoroutine(maskCoroutine);
                    StopCoroutine(fadeCoroutine);
                }

                maskCoroutine = StartCoroutine(FadeInAndOutMask());
            }
        }
    }

    /// <summary>
    /// The fade-in time scales with the distance left, so a start alpha of 0.5 takes 0.3 * 0.5 =
    /// 0.15 s. The mask then holds for 3 s, not counting frames spent repairing, and fades out over
    /// 0.3 s.
    /// </summary>
    IEnumerator FadeInAndOutMask()
    {
        isMasking = true;

        float startAlpha = spriteRenderers[0].color.a;
        float actualFadeDuration = fadeDuration * (1 - startAlpha);
        // The inner Fade is kept in fadeCoroutine because stopping this outer coroutine does not
        // stop a coroutine it started.
        yield return fadeCoroutine = StartCoroutine(Fade(startAlpha, 1f, actualFadeDuration));

        float elapsedActiveTime = 0f;
        while (elapsedActiveTime < activeDuration)
        {
            if (IsGeneratorRepairing())
            {
                yield return null;
                continue;
            }
            elapsedActiveTime += Time.deltaTime;
            yield return null;
        }

        yield return fadeCoroutine = StartCoroutine(Fade(1f, 0f, fadeDuration));
        isMasking = false;
    }

    /// <summary>
    /// While repairing, the fade neither changes alpha nor advances its time, so it resumes where
    /// it paused.
    /// </summary>
    IEnumerator Fade(float startAlpha, float endAlpha, float duration)
    {
        float elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            if (IsGeneratorRepairing())
            {
                yield return null;
                continue;
            }
            SetAlpha(Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        SetAlpha(endAlpha);
    }

    bool IsGeneratorRepairing()
    {
        // Repairing means the countdown is running or a mini game is open.
        return isActivated || isMiniGameActive;
    }

    void SetAlpha(float alpha)
    {
        if (spriteRenderers != null)
        {
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                Color color = spriteRenderers[i].color;
                color.a = alpha;
                spriteRenderers[i].color = color;
            }
        }
    }

    /// <summary>
    /// Fades from the first renderer's current alpha to 0, then deactivates the device, which also
    /// ends its coroutines.
    /// </summary>
    IEnumerator FadeOutAndDisable()
    {
        isMasking = false;
        yield return StartCoroutine(Fade(spriteRenderers[0].color.a, 0f, fadeDuration));

        gameObject.SetActive(false);
    }
}
