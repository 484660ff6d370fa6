/*
 * Stages a boss entrance. Start hides every child sprite and untags the hierarchy;
 * StartAppearanceAnimaiton, or the Inspector test trigger, then runs a chain of coroutines, each
 * starting the next. The chain waits for randomPlacement, spawns the position prefab, fades its
 * walls in, bursts particles and moves both hand targets. It then fades in the head, arms and body
 * while moving toward firstBodyPos, fades and hides the walls, dips the neck and mouth, and shakes
 * the mouth. Only at the end of that chain does it set IsReady, return the camera to the Player
 * and apply the BossNull tag. leftPosition3 and rightPosition3 are shared: Update pins the hand
 * targets to them, and the shake oscillates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.VirtualTexturing;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class NullAppearanceAnimation : AudioObject
{
    /// <summary>
    /// Becomes true at the end of ShakeMousePosition or through the skip trigger; from then on
    /// Update stops pinning the hand targets.
    /// </summary>
    public bool IsReady { get; private set; }
    /// <summary>
    /// Parallel to originalColors: both lists are appended together in FadeInWalls, so index i of
    /// one belongs to index i of the other.
    /// </summary>
    private List<SpriteRenderer> wallRenderers = new List<SpriteRenderer>(); // 벽 스프라이트 렌더러 리스트

    private List<Color> originalColors = new List<Color>(); // 벽의 원래 색상 리스트

    [Header("references")]
    public NullBehavior nullBehavior;
    public RandomPlacement randomPlacement;
    public AudioMixerGroup outputAudioMixerGroup;

    /// <summary>
    /// Filled in Start with transform.Find, so each part must be a direct child carrying exactly
    /// that name.
    /// </summary>
    private Transform head;
    private Transform body;
    private Transform leftArm1;
    private Transform leftArm2;
    private Transform leftHand;
    private Transform rightArm1;
    private Transform rightArm2;
    private Transform rightHand;
    private Transform leftTarget;
    private Transform rightTarget;
    private Transform neck;
    private Transform mouse;

    /// <summary>
    /// Read from the spawned prefab in FadeInWalls and zero before that; the two position-3 vectors
    /// are also rewritten every frame during ShakeMousePosition.
    /// </summary>
    private Vector3 leftPosition1;
    private Vector3 leftPosition2;
    private Vector3 leftPosition3;
    private Vector3 rightPosition1;
    private Vector3 rightPosition2;
    private Vector3 rightPosition3;
    private Vector3 firstBodyPos;

    private SpriteRenderer[] sprites;
    private SpriteRenderer leftHandSprite;
    private SpriteRenderer rightHandSprite;
    private SpriteRenderer leftArm2Sprite;
    private SpriteRenderer rightArm2Sprite;
    private SpriteRenderer headSprite;
    private SpriteRenderer leftArm1Sprite;
    private SpriteRenderer rightArm1Sprite;
    private SpriteRenderer bodySprite;

    public GameObject positionsPrefab; // WallPosition 프리팹 참조
    private Transform positionsParent;
    /// <summary>
    /// Set once both hand moves finish, which turns on the per-frame pinning in Update.
    /// </summary>
    private bool handMoveDone = false;
    public Transform lightWall;
    public bool setLightWall;
    private List<Transform> lightWallObjects = new List<Transform>();

    [Header("Test")]
    public bool skipTestTrigger;  // Inspector에서 설정할 테스트 트리거
    public bool animationTestTrigger;  // 시작 함수를 대체하는 테스트 트리거

    /// <summary>
    /// Set by either start path, so after any run neither Inspector trigger fires again.
    /// </summary>
    private bool PlayOnce = false;

    public void Awake()
    {
        // randomPlacement 참조를 Inspector에서 설정하지 않았다면, 이름으로 찾습니다.
        if (randomPlacement == null)
        {
            // GameObject.Find matches by object name among active objects, not by tag.
            GameObject randomPlacementObject = GameObject.Find("RandomPlacement");
            if (randomPlacementObject != null)
            {
                randomPlacement = randomPlacementObject.GetComponent<RandomPlacement>();
            }
            else
            {
                Debug.LogError("RandomPlacement 태그를 가진 오브젝트를 찾을 수 없습니다.");
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        // Returning here skips all the setup below, so the part references stay unassigned and the
        // sprites keep their scene alpha.
        if (positionsPrefab == null)
        {
            Debug.LogError("PositionsPrefab이 할당되지 않았습니다. Unity Editor에서 프리팹을 설정해주세요.");
            return;
        }

        head = transform.Find("Head");
        body = transform.Find("Body");
        leftArm1 = transform.Find("LeftArm1");
        leftArm2 = transform.Find("LeftArm2");
        leftHand = transform.Find("LeftHand");
        rightArm1 = transform.Find("RightArm1");
        rightArm2 = transform.Find("RightArm2");
        rightHand = transform.Find("RightHand");
        leftTarget = transform.Find("LeftTarget");
        rightTarget = transform.Find("RightTarget");
        neck = transform.Find("Neck");
        mouse = transform.Find("Mouse");

        // Only alpha is zeroed and the RGB is kept, because every later fade step rewrites alpha
        // alone.
        sprites = GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in sprites)
        {
            var color = sprite.color;
            color.a = 0;
            sprite.color = color;
        }

        leftHandSprite = leftHand.GetComponent<SpriteRenderer>();
        rightHandSprite = rightHand.GetComponent<SpriteRenderer>();
        leftArm2Sprite = leftArm2.GetComponent<SpriteRenderer>();
        rightArm2Sprite = rightArm2.GetComponent<SpriteRenderer>();
        headSprite = head.GetComponent<SpriteRenderer>();
        leftArm1Sprite = leftArm1.GetComponent<SpriteRenderer>();
        rightArm1Sprite = rightArm1.GetComponent<SpriteRenderer>();
        bodySprite = body.GetComponent<SpriteRenderer>();

        // The object stays Untagged while hidden and is retagged BossNull only when the entrance
        // ends.
        ChangeTagForAllChildren(gameObject, "Untagged");
    }

    private void Update()
    {
        // From the hands' arrival until IsReady, the targets are reset to position 3 every frame,
        // so the offsets ShakeMousePosition writes into those vectors appear on the targets.
        if (handMoveDone && !IsReady)
        {
            leftTarget.position = leftPosition3;
            rightTarget.position = rightPosition3;
        }

        // Jumps straight to the finished state: full alpha, the BossNull tag and hidden walls. If
        // FadeInWalls never ran, wallRenderers is empty and that loop does nothing; the camera and
        // hand positions are left untouched.
        if (skipTestTrigger && !PlayOnce)
        {
            skipTestTrigger = false;
            PlayOnce = true;
            IsReady = true;

            foreach (var sprite in sprites)
            {
                Color color = sprite.color;
                color.a = 1;
                sprite.color = color;
            }

            ChangeTagForAllChildren(gameObject, "BossNull");
            foreach (var wall in wallRenderers)
            {
                wall.gameObject.SetActive(false);
            }
        }

        // Runs the same entry as a real start; the PlayOnce it sets blocks a second run from
        // either trigger.
        if (animationTestTrigger && !PlayOnce)
        {
            animationTestTrigger = false; // Trigger 한 번만 실행되도록 초기화
            StartAppearanceAnimaiton();
        }
    }

    public void StartAppearanceAnimaiton()
    {
        // PlayOnce is marked before the coroutine starts, so the skip trigger cannot later
        // override a running entrance.
        this.PlayOnce = true;
        StartCoroutine(FadeInWalls());
    }

    IEnumerator FadeInWalls()
    {
        // Polls once per frame; nothing is spawned until randomPlacement reports ready.
        while (!randomPlacement.IsReady)
        {
            yield return null;
        }

        // The prefab is spawned at the boss's current position with no parent, and its child world
        // positions are read once, right here.
        GameObject positionsObject = Instantiate(positionsPrefab, transform.position, Quaternion.identity);
        positionsParent = positionsObject.transform;

        leftPosition1 = positionsParent.Find("LeftPosition1").position;
        leftPosition2 = positionsParent.Find("LeftPosition2").position;
        leftPosition3 = positionsParent.Find("LeftPosition3").position;
        rightPosition1 = positionsParent.Find("RightPosition1").position;
        rightPosition2 = positionsParent.Find("RightPosition2").position;
        rightPosition3 = positionsParent.Find("RightPosition3").position;
        firstBodyPos = positionsParent.Find("FirstBodyPos").position;

        // Only direct children whose name contains "Wall" and that have a SpriteRenderer are used;
        // each starts black, and its colour is remembered as the fade target.
        foreach (Transform child in positionsParent)
        {
            if (child.name.Contains("Wall"))
            {
                SpriteRenderer wallRenderer = child.GetComponent<SpriteRenderer>();
                if (wallRenderer != null)
                {
                    wallRenderers.Add(wallRenderer);
                    originalColors.Add(wallRenderer.color);
                    wallRenderer.color = Color.black;
                }
            }
        }

        // The camera focuses on the boss for the whole entrance; ShakeMousePosition hands it back
        // to the Player at the end.
        CameraFollow.Get().SetTarget(gameObject);
        Camera.main.orthographicSize = 8f;

        PlaySound(0, 0f);
        CameraShake.Instance.StartShake(0.15f, 3.8f);

        // The fades overlap. With 5 walls, each taking 1.5 s and starting 0.15 s apart, the last
        // starts at 0.6 s and finishes at 2.1 s, close to the 2 s wait started at 0.75 s.
        for (int i = 0; i < wallRenderers.Count; i++)
        {
            StartCoroutine(FadeWallToOriginalColor(wallRenderers[i], originalColors[i]));
            yield return new WaitForSeconds(0.15f);
        }

        yield return new WaitForSeconds(2f);

        StartCoroutine(SpawnWaveParticlesRoutine());
    }

    IEnumerator FadeWallToOriginalColor(SpriteRenderer wallRenderer, Color originalColor)
    {
        // t = elapsed / 1.5; at 0.75 s the colour is halfway between black and the original. The
        // loop stops before t reaches 1, so the colour is assigned exactly after it.
        float fadeDuration = 1.5f;
        float elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            wallRenderer.color = Color.Lerp(Color.black, originalColor, elapsedTime / fadeDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        wallRenderer.color = originalColor;
    }


    IEnumerator SpawnWaveParticlesRoutine()
    {
        // Sixty bursts 0.047 s apart take about 2.8 s, under the camera shake started here, and
        // are followed by a 4 s pause.
        PlayOneShotAtPosition(1, outputAudioMixerGroup, 0.2f);
        CameraShake.Instance.StartShake(0.4f, 6.5f);
        for (int i = 0; i < 60; i++)
        {
            SpawnWaveParticles(4f, Color.red, true);
            yield return new WaitForSeconds(0.047f);
        }

        yield return new WaitForSeconds(4f);

        StartCoroutine(AppearanceAnimation());
    }

    IEnumerator AppearanceAnimation()
    {
        // Each yield waits for the started coroutine, so the left hand finishes its full 1.8 s
        // move before the right hand starts.
        PlaySound(2);
        yield return StartCoroutine(MoveAndFadeTarget(leftTarget, leftPosition1, leftPosition2, leftPosition3, Vector3.right, leftHandSprite, leftArm2Sprite));
        yield return StartCoroutine(MoveAndFadeTarget(rightTarget, rightPosition1, rightPosition2, rightPosition3, Vector3.left, rightHandSprite, rightArm2Sprite));
        handMoveDone = true;
        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(FadeInHeadAndArms());
    }

    IEnumerator FadeInHeadAndArms()
    {
        // Head, upper arms and mouth go from alpha 0 to 0.6. The body starts only after t = 0.2:
        // at t = 0.6, bodyFade = 0.5 and the alpha is 0.2, reaching 0.4 at the end.
        PlayOneShotAtPosition(4, outputAudioMixerGroup, 0f);
        float fadeDuration = 1.5f;
        float elapsedTime = 0f;
        Vector3 startPos = transform.position;

        while (elapsedTime < fadeDuration)
        {
            float t = elapsedTime / fadeDuration;
            SetTransparency(headSprite, t * 0.6f);
            SetTransparency(leftArm1Sprite, t * 0.6f);
            SetTransparency(rightArm1Sprite, t * 0.6f);
            SetTransparency(mouse.GetComponent<SpriteRenderer>(), t * 0.6f);

            if (t > 0.2f)
            {
                float bodyFade = (t - 0.2f) / 0.8f;
                SetTransparency(bodySprite, bodyFade * 0.4f);
            }

            // Only 20% of the path to firstBodyPos is covered here. FinalMoveAndFade lerps from
            // this new position for the remainder.
            transform.position = Vector3.Lerp(startPos, firstBodyPos, t * 0.2f);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        yield return StartCoroutine(FinalMoveAndFade());
    }

    IEnumerator FinalMoveAndFade()
    {
        // Ensures the mid-move camera shake starts once, on the first frame after 0.2 s.
        bool startShake = false;
        float moveDuration = 1f;
        float elapsedTime = 0f;
        Vector3 startPos = transform.position;

        while (elapsedTime < moveDuration)
        {
            if (elapsedTime > 0.2f && !startShake)
            {
                CameraShake.Instance.StartShake(0.25f, 1f);
                startShake = true;
            }

            float t = elapsedTime / moveDuration;
            // The alphas continue from the levels FadeInHeadAndArms reached (0.6, or 0.4 for the
            // body) up to 1, while the walls fade the opposite way.
            transform.position = Vector3.Lerp(startPos, firstBodyPos, t);
            SetTransparency(headSprite, Mathf.Lerp(0.6f, 1f, t));
            SetTransparency(leftArm1Sprite, Mathf.Lerp(0.6f, 1f, t));
            SetTransparency(rightArm1Sprite, Mathf.Lerp(0.6f, 1f, t));
            SetTransparency(bodySprite, Mathf.Lerp(0.4f, 1f, t));
            SetTransparency(mouse.GetComponent<SpriteRenderer>(), Mathf.Lerp(0.6f, 1f, t));

            foreach (var wall in wallRenderers)
            {
                Color color = wall.color;
                // Wall alpha is driven from 1 to 0 regardless of the alpha of the wall's original
                // colour.
                color.a = Mathf.Lerp(1f, 0f, t);
                wall.color = color;
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The position is snapped because the loop ends short of t = 1; the transparent walls are
        // then deactivated.
        transform.position = firstBodyPos;
        foreach (var wall in wallRenderers)
        {
            wall.gameObject.SetActive(false);
        }

        yield return StartCoroutine(MoveNeckAndMouse());
    }

    IEnumerator MoveNeckAndMouse()
    {
        // The neck dips 0.4 and the mouth 0.2 over 1.5 s, holds for 0.3 s, then rises over 0.7 s.
        // ShakeMousePosition later positions the mouth from originalMousePos.
        Vector3 originalNeckPos = neck.position;
        Vector3 originalMousePos = mouse.position;
        Vector3 targetNeckPos = originalNeckPos + new Vector3(0, -0.4f, 0);
        Vector3 targetMousePos = originalMousePos + new Vector3(0, -0.2f, 0);
        float moveDuration = 1.5f;
        float elapsedTime = 0f;

        while (elapsedTime < moveDuration)
        {
            float t = elapsedTime / moveDuration;
            neck.position = Vector3.Lerp(originalNeckPos, targetNeckPos, t);
            mouse.position = Vector3.Lerp(originalMousePos, targetMousePos, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(0.3f);

        moveDuration = 0.7f;
        elapsedTime = 0f;
        while (elapsedTime < moveDuration)
        {
            float t = elapsedTime / moveDuration;
            neck.position = Vector3.Lerp(targetNeckPos, originalNeckPos, t);
            mouse.position = Vector3.Lerp(targetMousePos, originalMousePos, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The shake is started without waiting, so this coroutine ends and the camera shake begins
        // in the same frame.
        StartCoroutine(ShakeMousePosition(originalMousePos));
        CameraShake.Instance.StartShake(0.4f, 5f);
    }

    IEnumerator ShakeMousePosition(Vector3 originalMousePosition)
    {
        PlaySound(5);

        if (setLightWall)
        {
            // Cast<Transform> enumerates the lightWall's direct children, which are then switched
            // on.
            lightWallObjects.AddRange(lightWall.Cast<Transform>());
            foreach (var lightWallObject in lightWallObjects)
            {
                lightWallObject.gameObject.SetActive(true);
            }
        }

        float shakeDuration = 5f;
        float elapsedTime = 0f;
        bool wasBelowOriginal = false; // 이전 프레임에서 파동을 생성했는지 추적
        Vector3 originalLeftPosition3 = leftPosition3;
        Vector3 originalRightPosition3 = rightPosition3;

        while (elapsedTime < shakeDuration)
        {
            // The sine has an amplitude of 0.06 and an angular speed of 20 rad/s, giving a period
            // of about 0.314 s, or roughly 16 cycles in 5 s. A particle wave spawns once per dip,
            // on the first frame offsetY turns negative.
            float offsetY = 0.06f * Mathf.Sin(elapsedTime * 20); // 높이 조정
            mouse.position = originalMousePosition + new Vector3(0, offsetY, 0);

            if (offsetY < 0 && !wasBelowOriginal)
            {
                SpawnWaveParticles(2f, Color.red, false, mouse.position);
                wasBelowOriginal = true;
            }
            else if (offsetY >= 0)
            {
                wasBelowOriginal = false; // 위로 올라가면 플래그 해제
            }

            // The hand targets sway in opposite horizontal directions by half the mouth offset, at
            // most 0.03; Update applies these values each frame.
            leftPosition3 = originalLeftPosition3 + new Vector3(offsetY / 2, 0, 0);
            rightPosition3 = originalRightPosition3 - new Vector3(offsetY / 2, 0, 0);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Restores the exact resting positions, since the last frame leaves an arbitrary sine
        // offset.
        mouse.position = originalMousePosition;
        leftPosition3 = originalLeftPosition3;
        rightPosition3 = originalRightPosition3;

        // The end state: IsReady stops the pinning in Update, the camera follows the object tagged
        // Player, and the whole hierarchy is tagged BossNull.
        IsReady = true;
        CameraFollow.Get().SetTarget(GameObject.FindWithTag("Player"));
        ChangeTagForAllChildren(gameObject, "BossNull");
        Camera.main.orthographicSize = 8f;
    }

    /// <summary>
    /// GetComponentsInChildren&lt;Transform&gt; includes the parent itself and, by default, only
    /// active descendants; the tag must be defined in the project's tag list.
    /// </summary>
    void ChangeTagForAllChildren(GameObject parentObject, string newTag)
    {
        // 부모 오브젝트와 모든 자식 오브젝트의 Transform 컴포넌트를 가져옴
        Transform[] allTransforms = parentObject.GetComponentsInChildren<Transform>();

        // 모든 Transform 컴포넌트 순회
        foreach (Transform t in allTransforms)
        {
            // 해당 Transform이 속한 GameObject의 태그 변경
            t.gameObject.tag = newTag;
        }
    }

    /// <summary>
    /// Runs three timed legs with a snap after each. For 1 s it goes pos1 to pos2 while the hand
    /// alpha rises from 0 to 0.7. For 0.5 s it moves 0.5 units along horizontalDirection, with the
    /// hand going 0.7 to 1 and arm2 going 0 to 0.6. For 0.3 s it goes to pos3 while arm2 rises from
    /// 0.6 to 1.
    /// </summary>
    IEnumerator MoveAndFadeTarget(Transform target, Vector3 pos1, Vector3 pos2, Vector3 pos3, Vector3 horizontalDirection,
                                  SpriteRenderer handSprite, SpriteRenderer arm2Sprite)
    {
        float journeyDuration = 1f;
        float elapsedTime = 0f;
        while (elapsedTime < journeyDuration)
        {
            target.position = Vector3.Lerp(pos1, pos2, elapsedTime / journeyDuration);
            float alpha = elapsedTime / journeyDuration * 0.7f;
            SetTransparency(handSprite, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        target.position = pos2;

        journeyDuration = 0.5f;
        elapsedTime = 0f;
        Vector3 horizontalTarget = pos2 + horizontalDirection * 0.5f;
        while (elapsedTime < journeyDuration)
        {
            float t = elapsedTime / journeyDuration;
            target.position = Vector3.Lerp(pos2, horizontalTarget, t);
            SetTransparency(handSprite, 0.7f + (0.3f * t));
            SetTransparency(arm2Sprite, t * 0.6f);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        target.position = horizontalTarget;

        journeyDuration = 0.3f;
        elapsedTime = 0f;
        while (elapsedTime < journeyDuration)
        {
            float t = elapsedTime / journeyDuration;
            target.position = Vector3.Lerp(horizontalTarget, pos3, t);
            SetTransparency(handSprite, 1f);
            SetTransparency(arm2Sprite, 0.6f + 0.4f * t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        target.position = pos3;
        // An impact sound and a short, light shake mark each hand's arrival.
        PlayOneShotAtPosition(3, outputAudioMixerGroup);
        CameraShake.Instance.StartShake(0.3f, 0.3f);
    }

    /// <summary>
    /// Spawns one pooled particle per entry in directions, pushed outward from position by
    /// colliderRadius / 2 + 0.5 along that direction. A pooled reference object at the centre is
    /// passed to Launch.
    /// </summary>
    public void SpawnWaveParticles(float volume, Color color, bool bounce, Vector3 position)
    {
        foreach (var direction in directions)
        {
            GameObject waveParticleObject = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", position, Quaternion.identity);
            waveParticleObject.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f), direction.y * (colliderRadius / 2 + 0.5f), 0f);
            GameObject referenceObject = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", position, Quaternion.identity);
            waveParticleObject.GetComponent<WaveParticle>().Launch(direction, volume, color, bounce, doReact, referenceObject.transform, false);
        }
    }

    /// <summary>
    /// Replaces alpha only, leaving RGB unchanged.
    /// </summary>
    void SetTransparency(SpriteRenderer sprite, float alpha)
    {
        Color color = sprite.color;
        color.a = alpha;
        sprite.color = color;
    }
}
