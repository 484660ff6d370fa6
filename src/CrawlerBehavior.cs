/*
 * Runs a timed crawler attack event that escalates each time the player moves during it. Update
 * counts time only while `escapeSystem` reports at least one active device and
 * `nullAnimationPlaying` is false. Once a random delay between `minTime` and `maxTime` has passed,
 * it starts `StartCrawlerSequence`. That sequence plays a sound picked by `crawlerAttackStack` at
 * the player's position, fades in the CrawlerEvent image and waits for the sound object to
 * disappear. Below a stack of 3 it sends one crawler past the screen; at 3 it flickers the black
 * panel, damages the player and sends eight crawlers in. Afterwards it rolls a new delay and
 * clears `actionInProgress`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class CrawlerBehavior : AudioObject
{
    [Header("References")]
    public GameObject crawlerPrefab;
    public Canvas canvas;
    public AudioMixerGroup outputAudioMixerGroup;

    [Header("Dependencies")]
    public GameObject player;
    public EscapeSystem escapeSystem;

    [Header("Settings")]
    public float minTime = 240f;
    public float maxTime = 360f;
    /// <summary>
    /// Seconds the single crawler is tracked and the player is watched for movement, and also the
    /// seconds each of the eight special crawlers keeps moving.
    /// </summary>
    public float actionDuration = 6f;

    [Header("Crawler Movement")]
    public float crawlerSpeed = 5f;

    [Header("Test")]
    public bool testTrigger = false;

    /// <summary>
    /// Counted time since the current delay was rolled; it only grows on frames where the null
    /// animation is not playing.
    /// </summary>
    private float timeSinceActivation = 0f;
    private float nextActionTime = 0f;
    /// <summary>
    /// True once a delay has been rolled for the current active period, so Update does not reroll
    /// it every frame.
    /// </summary>
    private bool isCounting = false;
    /// <summary>
    /// Keeps Update from starting another sequence on each frame while one is running, since
    /// `timeSinceActivation` stays past `nextActionTime` until the sequence resets it.
    /// </summary>
    private bool actionInProgress = false;

    /// <summary>
    /// Counts passes in which the player moved. It picks the sound clip, 0 to 2 give the
    /// single-crawler pass, 3 gives the special sequence, and above 3 Update stops scheduling
    /// attacks.
    /// </summary>
    public int crawlerAttackStack = 0;

    private Image crawlerEventImage;
    private Image blackPanelImage;
    /// <summary>
    /// Finds the canvas, its CrawlerEvent and BlackPanel images, the player and the `EscapeSystem`
    /// when they are not assigned. Each image is made transparent and hidden, so later fades start
    /// from alpha 0.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (canvas == null)
        {
            canvas = FindObjectOfType<Canvas>();
            if (canvas == null)
            {
                Debug.LogError("Canvas 오브젝트를 찾을 수 없습니다.");
                return;
            }
        }

        // Looked up by name under the canvas transform, so renaming or moving that child in the
        // hierarchy breaks the lookup.
        Transform crawlerEvent = canvas.transform.Find("CrawlerEvent");
        if (crawlerEvent != null)
        {
            crawlerEventImage = crawlerEvent.GetComponent<Image>();
            if (crawlerEventImage == null)
            {
                Debug.LogError("CrawlerEvent 오브젝트에 Image 컴포넌트를 찾을 수 없습니다.");
            }

            Color color = crawlerEventImage.color;
            color.a = 0f;
            crawlerEventImage.color = color;
        }
        else
        {
            Debug.LogError("Canvas 하위에서 'CrawlerEvent' 오브젝트를 찾을 수 없습니다.");
        }

        Transform blackPanel = canvas.transform.Find("BlackPanel");
        if (blackPanel != null)
        {
            blackPanelImage = blackPanel.GetComponent<Image>();
            if (blackPanelImage == null)
            {
                Debug.LogError("BlackPanel 오브젝트에 Image 컴포넌트를 찾을 수 없습니다.");
            }

            Color color = blackPanelImage.color;
            color.a = 0f;
            blackPanelImage.color = color;
        }
        else
        {
            Debug.LogError("Canvas 하위에서 'BlackPanel' 오브젝트를 찾을 수 없습니다.");
        }
        
        if (player == null)
        {
            player = GameObject.Find("Player");
            if (player == null)
            {
                Debug.LogError("Player 오브젝트를 찾을 수 없습니다.");
            }
        }

        if (escapeSystem == null)
        {
            GameObject gameManager = GameObject.Find("GameManager");  
            if (gameManager != null)
            {
                escapeSystem = gameManager.GetComponent<EscapeSystem>();
                if (escapeSystem == null)
                {
                    Debug.LogError("GameManager에 EscapeSystem 스크립트가 없습니다.");
                }
            }
            else
            {
                Debug.LogError("GameManager 오브젝트를 찾을 수 없습니다.");
            }
        }

        // Both images stay inactive until a sequence turns them on.
        crawlerEventImage.gameObject.SetActive(false);
        blackPanelImage.gameObject.SetActive(false);
    }

    void Update()
    {
        // 오브젝트가 null이면 작업을 중단
        if (escapeSystem == null || player == null)
        {
            return;
        }

        // Past a stack of 3, the timer and the test trigger are both ignored, so no further
        // attacks begin.
        if(crawlerAttackStack > 3)
        {
            isCounting = false;
            return;
        }
        
        if (testTrigger)
        {
            testTrigger = false;
            StartCoroutine(StartCrawlerSequence());
        }

        // When the device count drops to 0, counting stops and the timer resets, so the next
        // activation rolls a fresh delay.
        if (escapeSystem.activeDevicesCount >= 1)
        {
            if (!isCounting)
            {
                isCounting = true;
                nextActionTime = Random.Range(minTime, maxTime);
                timeSinceActivation = 0f;
                Debug.Log("크롤러 행동이 " + nextActionTime + "초 후에 시작됩니다.");
            }

            // While `nullAnimationPlaying` is true the countdown pauses instead of resetting.
            if (escapeSystem.nullAnimationPlaying == false)
            {
                timeSinceActivation += Time.deltaTime;
            }
            if (timeSinceActivation >= nextActionTime && !actionInProgress)
            {
                StartCoroutine(StartCrawlerSequence());
            }
        }
        else
        {
            isCounting = false;
            timeSinceActivation = 0f;
        }
    }

    /// <summary>
    /// Drives one whole attack and is the only place that resets the timer after an attack, so the
    /// next delay is measured from the end of the attack and not from its start.
    /// </summary>
    private IEnumerator StartCrawlerSequence()
    {
        actionInProgress = true;

        // 효과음 재생
        int clipIndex = Mathf.Clamp(crawlerAttackStack, 0, audioClips.Length - 1);
        GameObject tempAudioObject;
        // The temporary object returned through `tempAudioObject` is polled below, and the crawler
        // does not appear until that object no longer exists.
        var sfx = PlayOneShotAtPosition(clipIndex, outputAudioMixerGroup, out tempAudioObject, 0f, player.transform.position, 1f);
        if (sfx == null)
        {
            Debug.LogError("AudioSource를 생성하지 못했습니다.");
            yield break;
        }

        crawlerEventImage.gameObject.SetActive(true);
        // The image fade is started but not awaited, so it runs alongside the sound; the escalated
        // case only reaches alpha 0.3.
        if (crawlerAttackStack < 3)
        {
            if (crawlerEventImage != null)
            {
                StartCoroutine(FadeImage(crawlerEventImage, 0f, 1f, 4f));
            }
        }
        else
        {
            if (crawlerEventImage != null)
            {
                StartCoroutine(FadeImage(crawlerEventImage, 0f, 0.3f, 4f));
            }
        }

        while (tempAudioObject != null)
        {
            yield return null;
        }

        // The branch is checked again after the wait, so it uses the stack value as it is at that
        // moment.
        if (crawlerAttackStack < 3)
        {
            CameraShake.Instance.StartShake(1f, 6f);
            // 이미지 페이드 인 후 페이드 아웃
            yield return StartCoroutine(SpawnAndMoveCrawler()); // 크롤러 동작 시작
        }
        else
        {
            yield return StartCoroutine(SpecialCrawlerSequence());
        }

        // The same reset runs after both branches: a new random delay, the timer back at 0, and
        // `actionInProgress` cleared so Update can fire again.
        isCounting = true;
        timeSinceActivation = 0f;
        nextActionTime = Random.Range(minTime, maxTime);
        actionInProgress = false;

        yield return null;
    }

    /// <summary>
    /// Spawns one crawler at a random off-screen point and turns it toward the player until it
    /// first shows in the camera view. After that its heading stays fixed. This coroutine only sets
    /// rotation and never moves the crawler.
    /// </summary>
    private IEnumerator SpawnAndMoveCrawler()
    {
        GameObject crawler = Instantiate(crawlerPrefab);

        PositionCrawlerOutsideCamera(crawler);

        Vector3 direction = player.transform.position - crawler.transform.position;
        float angle = Mathf.Atan2(direction.y, direction.x);
        // A random heading error of up to 5 degrees either way, so the crawler aims near the
        // player rather than straight at them.
        float offset = Random.Range(-5f, 5f);

        // 크롤러가 카메라 화면에 들어왔는지 추적하는 플래그
        bool hasEnteredCameraView = false;
        Camera mainCamera = Camera.main;

        // 플레이어 이동 감지를 위한 변수
        Vector3 initialPlayerPosition = player.transform.position;
        float timer = 0f;
        bool playerMoved = false;

        while (timer < actionDuration)
        {
            // 플레이어가 이동했는지 체크
            if (!playerMoved && player.transform.position != initialPlayerPosition)
            {
                playerMoved = true;
                crawlerAttackStack++;
                Debug.Log("플레이어가 이동했습니다. 크롤러 공격 스택: " + crawlerAttackStack);
            }

            if (!hasEnteredCameraView)
            {
                Vector3 crawlerPosition = mainCamera.WorldToViewportPoint(crawler.transform.position);

                // Viewport x and y in 0 to 1 with positive z means the crawler is on screen and in
                // front of the camera.
                if (crawlerPosition.x >= 0f && crawlerPosition.x <= 1f &&
                    crawlerPosition.y >= 0f && crawlerPosition.y <= 1f &&
                    crawlerPosition.z > 0f)
                {
                    print("화면안에 들어옴");
                    hasEnteredCameraView = true;

                    // 카메라 안에 들어온 순간 현재 회전값을 고정
                }
                else
                {
                    // 화면 밖에서는 플레이어 방향으로 회전
                    direction = player.transform.position - crawler.transform.position;
                    float newAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + offset;
                    crawler.transform.rotation = Quaternion.Euler(0, 0, newAngle);
                }
            }

            // The pass lasts `actionDuration` seconds whether or not the crawler ever came into
            // view.
            timer += Time.deltaTime;
            yield return null;
        }

        // With an AudioSource, the crawler is destroyed only after its sound fades out over 2
        // seconds, and that fade is not awaited. Without one, it is destroyed at once.
        AudioSource crawlerAudio = crawler.GetComponent<AudioSource>();
        if (crawlerAudio != null)
        {
            StartCoroutine(FadeOutAudio(crawlerAudio, 2f, crawler));
        }
        else
        {
            Destroy(crawler);
        }

        if (crawlerEventImage != null)
        {
            // The event image fades from 1 to 0 over 1 second and is then hidden.
            yield return StartCoroutine(FadeImage(crawlerEventImage, 1f, 0f, 1f));
        }
        crawlerEventImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits 2 seconds, runs the black panel flicker, shows the event image and spawns the eight
    /// crawlers. It returns without waiting for them; their own coroutines hide the images when
    /// they finish.
    /// </summary>
    private IEnumerator SpecialCrawlerSequence()
    {
        yield return new WaitForSeconds(2f); // 2초 대기

        blackPanelImage.gameObject.SetActive(true);
        if (blackPanelImage != null)
        {
            yield return StartCoroutine(BlackPanelFadeSequence());
        }
        if (crawlerEventImage != null)
        {
            StartCoroutine(FadeImage(crawlerEventImage, 0f, 1f, 0.2f));
        }
        
        SpawnCrawlersAroundCamera();

        yield return null;
    }

    /// <summary>
    /// Flickers the panel: 0 to 1 in 0.5 s, down to 0.5, up to 1, down to 0.5 and up to 1, with 0.2
    /// s pauses, then a 2 s hold. That is 4.4 s in all, before the panel fades out while the event
    /// image fades in.
    /// </summary>
    private IEnumerator BlackPanelFadeSequence()
    {
        yield return StartCoroutine(FadeImage(blackPanelImage, 0f, 1f, 0.5f));
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(FadeImage(blackPanelImage, 1f, 0.5f, 0.3f));
        yield return new WaitForSeconds(0.2f);

        yield return StartCoroutine(FadeImage(blackPanelImage, 0.5f, 1f, 0.25f));
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(FadeImage(blackPanelImage, 1f, 0.5f, 0.3f));
        yield return new WaitForSeconds(0.2f);

        yield return StartCoroutine(FadeImage(blackPanelImage, 0.5f, 1f, 0.25f));
        yield return new WaitForSeconds(2f);

        StartCoroutine(FadeImage(blackPanelImage, 1f, 0f, 0.2f));
        if (crawlerEventImage != null)
        {
            StartCoroutine(FadeImage(crawlerEventImage, 0f, 1f, 0.2f));
        }

        // Plays clip index 4 whatever the stack value is, together with the camera shake and the
        // damage.
        PlayOneShotAtPosition(4, outputAudioMixerGroup, 0f, null, 1f);
        CameraShake.Instance.StartShake(1f, 6f);
        DamagePlayer();
    }

    /// <summary>
    /// Places eight crawlers on the sides and corners of a view-sized rectangle centred on the
    /// player, pushed `spawnOffset` units further out. The size comes from `orthographicSize`, so
    /// it matches an orthographic camera. With size 5 and aspect 16/9, height is 10 and width about
    /// 17.78, so the left crawler starts about 28.89 units left of the player.
    /// </summary>
    private void SpawnCrawlersAroundCamera()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("메인 카메라를 찾을 수 없습니다.");
            return;
        }
        
        // 카메라의 현재 화면 크기와 위치 계산
        float cameraHeight = mainCamera.orthographicSize * 2f;
        float cameraWidth = cameraHeight * mainCamera.aspect;
        Vector3 cameraPosition = mainCamera.transform.position;

        // 플레이어 주변 8지점에 크롤러 생성 (화면 밖 거리)
        float spawnOffset = 20f; // 카메라 밖으로 얼마나 떨어져서 생성할지
        List<Vector3> spawnPositions = new List<Vector3>
            {
                new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y, 0f), // 왼쪽 중앙
                new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y, 0f), // 오른쪽 중앙
                new Vector3(player.transform.position.x, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 위쪽 중앙
                new Vector3(player.transform.position.x, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f), // 아래쪽 중앙
                new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 왼쪽 상단
				new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 오른쪽 상단
				new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f), // 왼쪽 하단
				new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f)  // 오른쪽 하단
			};

		// Only the first crawler that has an AudioSource loops its sound; the rest are stopped, so
		// one looping sound plays instead of eight.
		bool audioAssigned = false;
        // 8개의 크롤러 생성
        foreach (var spawnPosition in spawnPositions)
        {
            GameObject crawler = Instantiate(crawlerPrefab);
            crawler.transform.position = spawnPosition;

			AudioSource crawlerAudio = crawler.GetComponent<AudioSource>();
			if (crawlerAudio != null)
			{
				if (!audioAssigned)
				{
					crawlerAudio.loop = true;
					crawlerAudio.Play();
					audioAssigned = true;
                }
				else
				{
					crawlerAudio.Stop();
				}
			}


			// 플레이어를 향해 회전
			Vector3 direction = player.transform.position - crawler.transform.position;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            crawler.transform.rotation = Quaternion.Euler(0f, 0f, angle);

            // 각 크롤러가 이동하도록 코루틴 시작
            StartCoroutine(MoveCrawlerTowardsPlayer(crawler));
        }
    }

    /// <summary>
    /// Moves the crawler along its facing at `crawlerSpeed` for `actionDuration`, then destroys it
    /// and fades out the event image. With 5 units/s over 6 s it travels 30 units, so the left
    /// crawler ends about 1.1 units past the player. All eight instances finish close together, and
    /// each runs the same fade and hides both images.
    /// </summary>
    private IEnumerator MoveCrawlerTowardsPlayer(GameObject crawler)
    {
        // 크롤러가 생성된 방향에 맞춰 이동하도록 설정
        float timer = 0f;

        while (timer < actionDuration)
        {
            // 크롤러는 회전된 방향의 오른쪽으로 이동
            crawler.transform.position += crawler.transform.right * crawlerSpeed * Time.deltaTime;

            timer += Time.deltaTime;
            yield return null;
        }

        Destroy(crawler);
        yield return StartCoroutine(FadeImage(crawlerEventImage, 1f, 0f, 0.5f));
        crawlerEventImage.gameObject.SetActive(false);
        blackPanelImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks one of the same eight off-screen points; the integer `Random.Range` excludes its upper
    /// bound, so the index is 0 to 7. With no main camera the crawler keeps the prefab's position.
    /// </summary>
    private void PositionCrawlerOutsideCamera(GameObject crawler)
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("메인 카메라를 찾을 수 없습니다.");
            return;
        }

        // 카메라의 현재 화면 크기와 위치 계산
        float cameraHeight = mainCamera.orthographicSize * 2f;
        float cameraWidth = cameraHeight * mainCamera.aspect;

        // 플레이어 주변 8지점에 생성 (화면 밖 거리)
        float spawnOffset = 20f; // 카메라 밖으로 얼마나 떨어져서 생성할지
        List<Vector3> spawnPositions = new List<Vector3>
        {
            new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y, 0f), // 왼쪽 중앙
            new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y, 0f), // 오른쪽 중앙
            new Vector3(player.transform.position.x, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 위쪽 중앙
            new Vector3(player.transform.position.x, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f), // 아래쪽 중앙
            new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 왼쪽 상단
			new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y + cameraHeight / 2 + spawnOffset, 0f), // 오른쪽 상단
			new Vector3(player.transform.position.x - cameraWidth / 2 - spawnOffset, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f), // 왼쪽 하단
			new Vector3(player.transform.position.x + cameraWidth / 2 + spawnOffset, player.transform.position.y - cameraHeight / 2 - spawnOffset, 0f)  // 오른쪽 하단
		};

        // 카메라 밖에서 무작위 스폰 지점 선택
        Vector3 spawnPosition = spawnPositions[Random.Range(0, spawnPositions.Count)];
        crawler.transform.position = spawnPosition;
    }

    /// <summary>
    /// Lowers the volume linearly from its starting level to 0 over `duration`, then stops the
    /// source and destroys the crawler. For example, with duration 2 and volume 1, the volume is
    /// 0.5 after 1 second. Lerp clamps, so the loop ends once the timer reaches the duration.
    /// </summary>
    private IEnumerator FadeOutAudio(AudioSource audioSource, float duration, GameObject crawler)
    {
        float startVolume = audioSource.volume;
        float timer = 0f;

        while (audioSource.volume > 0f)
        {
            // Ends the fade early if the source has been destroyed meanwhile.
            if (audioSource == null)
            {
                yield break;
            }

            audioSource.volume = Mathf.Lerp(startVolume, 0f, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }

        audioSource.Stop();
        Destroy(crawler);
    }

    /// <summary>
    /// Changes only the alpha and keeps the image's current colour. The assignment after the loop
    /// lands exactly on `endAlpha`, because the last frame's fraction is below 1. A duration of 0
    /// skips the loop and sets the end alpha at once.
    /// </summary>
    private IEnumerator FadeImage(Image image, float startAlpha, float endAlpha, float duration)
    {
        if (image == null)
        {
            yield break;
        }

        float elapsedTime = 0f;
        Color color = image.color;

        while (elapsedTime < duration)
        {
            color.a = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
            image.color = color;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        color.a = endAlpha;
        image.color = color;
    }

    /// <summary>
    /// Deals 1 damage through the player's `Player` component, once for each special sequence.
    /// </summary>
    private void DamagePlayer()
    {
        Player playerScript = player.GetComponent<Player>();
        if (playerScript != null)
        {
            playerScript.HurtPlayer(1);
        }
        else
        {
            Debug.LogError("Player 스크립트를 찾을 수 없습니다.");
        }
    }
}
