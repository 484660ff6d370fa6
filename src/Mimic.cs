/*
 * Disguises an enemy as a random item. Its rotation, proximity detection and attackability stay
 * off, and it sits on the Default layer. A trigger four units larger than the sprite records when
 * the player is near. Pressing E then reports a wave of volume 11 at the player's position, which
 * exceeds the immediate-detect volume. On detection it roars and plays the MimicTransform change
 * into a minion. It also restores its collider size, Enemy layer, turn speed and attackability.
 * When the target is lost, OnLose picks a new disguise.
 */
using UnityEngine;

public class Mimic : Enemy
{
    public Sprite[] itemSprites;
    public Sprite mimicSprties;
    public BoxCollider2D boxCollider;
    public BoxCollider2D triggerCollider;
    private Vector2 mimicSize = new Vector2(1f, 0.7f);

    private bool isPlayerInRange;
    private GameObject detectedPlayer;
    private MimicTransform mimicTransform;
    private int enemyLayer;
    private int defaultLayer;

    protected override void Start()
    {
        base.Start();
        // mimicTransform must be set before ChangeSprite runs, and base.Start must already have
        // set enemyState, because ChangeSprite uses both.
        mimicTransform = GetComponent<MimicTransform>();
        enemyLayer = LayerMask.NameToLayer("Enemy");
        defaultLayer = LayerMask.NameToLayer("Default");
        isAttackable = false;
        ChangeSprite();
    }

    protected override void Update()
    {
        base.Update();
        if (isPlayerInRange)
        {
            // This returns after base.Update, so movement, audio and particles still run.
            if (detectedPlayer == null)
            {
                Debug.Log("No detected Player");
                return;
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                GameObject posParticle = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", detectedPlayer.transform.position, Quaternion.identity);
                enemyState.DetectWave(posParticle.transform, 11);
            }
        }
    }

    protected override void DetectWave()
    {
        SpawnWaveParticles(0.2f, true, enemyState.GetTarget());
    }

    protected override void OnDetect(Transform target)
    {
        base.OnDetect(target);

        // play roar sound
        roarAudioSource.loop = false;
        roarAudioSource.pitch = 2f;
        roarAudioSource.clip = roarClip;
        roarAudioSource.Play();

        // change sprite and reset collider size/pos and change behavior
        switch (mimicTransform.GetCurrentState()){
            // Matches the current disguise by name and plays the matching transition; other names
            // play none.
            case "Radio":
                mimicTransform.PlayFromRadioToMinion();
                break;
            case "Generator":
                mimicTransform.PlayFromGeneratorToMinion();
                break;
        }

        // Returns to the minion collider size, hides the proximity trigger and restores the 240
        // degrees per second turn rate that ChangeSprite set to zero.
        boxCollider.size = mimicSize;
        triggerCollider.enabled = false;
        detect_near_player = true;
        enemyState.GetEnemy().rotate_speed = 240f;
        gameObject.layer = enemyLayer;
        isAttackable = true;
    }
    
    protected override void OnLose()
    {
        ChangeSprite();
        
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInRange = true;
            detectedPlayer = collision.gameObject;
            Debug.Log("In");
        }

    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInRange = false;
            detectedPlayer = null;
            Debug.Log("Out");
        }
    }

    private void ChangeSprite()
    {
        // The index covers all sprites, but only 0 and 1 trigger a transition; other sprites
        // change only the collider sizes.
        int index = Random.Range(0, itemSprites.Length);
        Sprite itemSprite = itemSprites[index];

        Debug.Log(index);

        // change the movement
        switch (index)
        {
            case 0:
                mimicTransform.PlayToRadio();
                break;

            case 1:
                mimicTransform.PlayToGenerator();
                break;
        }
        
        Vector2 targetSize = itemSprite.bounds.size;

        boxCollider.size = targetSize;
        boxCollider.offset = Vector2.zero;

        triggerCollider.enabled = true;
        // The trigger is the sprite bounds plus four units per axis. Example: a 1 by 1 sprite
        // gives a 5 by 5 trigger.
        triggerCollider.size = targetSize + new Vector2(4f, 4f);
        triggerCollider.offset = Vector2.zero;

        // The rotation is reset and the turn speed zeroed, so the disguise stays upright.
        transform.rotation = Quaternion.identity;
        enemyState.GetEnemy().rotate_speed = 0f;
        detect_near_player = false;
        gameObject.layer = defaultLayer;
        isAttackable = false;
    }
}
