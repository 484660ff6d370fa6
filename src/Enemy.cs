/*
 * Base for sound-driven enemies, built on an EnemyState component and the EnemyState2D enum. Start
 * subscribes to EnemyState events. Each Update plays a looping walk sound and throttled wave
 * particles while the agent moves, and emits detection waves through the virtual DetectWave while
 * detected. It also reports the player to EnemyState when the player is within the detection
 * radius. Collisions feed wave particles into EnemyState.DetectWave, and touching the player puts
 * EnemyState into Wait. Subclasses override DetectWave, OnDetect and OnLose.
 */
using UnityEngine;
using TMPro;

public enum EnemyState2D
{
    /// <summary>
    /// Wait is entered through EnemyState.WaitFor, which chases seen_character after its timer runs
    /// out.
    /// </summary>
    Patrol, Alert, Detect, Chase, Confused, Wait
}

[RequireComponent(typeof(EnemyState))]
public class Enemy : WavableObject
{
    protected EnemyState enemyState;
    private bool detected = false;
    protected bool isAttackable = true;

    // Detect if the player is inside the enemy
    public bool detect_near_player = true; 
    private float _detectionRadius;
    
    // Audio
    protected AudioSource walkAudioSource;
    public AudioSource roarAudioSource; 
    public AudioClip walkClip;
    public AudioClip roarClip;
    public Transform playerPositon;
    private bool isWalkAudioPlaying;

    private float time = 0.05f;
    private float wavetime = 0.03f;
    public float _optimizationRadius = 20f;
    protected bool isSpawnParticle = true;

    protected virtual void Start()
    {
        enemyState = GetComponent<EnemyState>();
        enemyState.onDeath += OnDeath;
        enemyState.onAlert += OnAlert;
        enemyState.onSeeTarget += OnSeen;
        enemyState.onDetectTarget += OnDetect;
        enemyState.onChaseTarget += OnChase;
        enemyState.onLoseTarget += OnLose;      
        SetWave(Color.red, false, doReact, isLightWall);

        // Example: a colliderRadius of 2 gives a detection radius of 2.
        _detectionRadius = (colliderRadius / 2) + 1;
        walkAudioSource = GetComponent<AudioSource>();
        walkAudioSource.clip = walkClip;
    }

    protected virtual void Update()
    {
        time += Time.deltaTime;
		// Particles are spawned only while the player is within _optimizationRadius, 20 units by
		// default.
		isSpawnParticle = (playerPositon.position - transform.position).magnitude < _optimizationRadius;
        // time throttles spawning to once per wavetime, 0.03 seconds, and is reset after each
        // burst.
        if (enemyState.IsMoving()&& time>wavetime)
        {
            if (!isWalkAudioPlaying)
            {
                walkAudioSource.loop = true;
                walkAudioSource.pitch = 4;
                walkAudioSource.clip = walkClip;
                walkAudioSource.Play();
                isWalkAudioPlaying = true;
            }
            
			if (isSpawnParticle)
			{
				SpawnWaveParticles(0.1f);

            }
			
			time = 0;
        }

		// Clearing the flag lets the walk loop restart the next time the agent moves.
		if (!enemyState.IsMoving())
        {
            isWalkAudioPlaying = false;
            walkAudioSource.Stop();
        }
        
		if (detected && time > wavetime)
        {
            if (isSpawnParticle)
            {
                DetectWave();
			}

            time = 0;
		}

        if (detect_near_player)
        {
            if ((playerPositon.position - transform.position).magnitude < _detectionRadius) // player position inside itself
            {
                GameObject posParticle = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", playerPositon.position, Quaternion.identity);
                // Volume 1 exceeds the default immediate_detect_volume of 0.6, so an alerted enemy
                // goes straight to Detect.
                enemyState.DetectWave(posParticle.transform, 1);
            }
        }
    }

    protected void OnAlert(Transform target)
    {
        detected = false;
    }

    protected void OnSeen(Transform target)
    {

    }

    /// <summary>
    /// Subclasses call this first and then play their roar.
    /// </summary>
    protected virtual void OnDetect(Transform target)
    {
        detected = true;
        walkAudioSource.Stop();
    }

    protected void OnChase(Transform target)
    {
        detected = false;
    }
    
    protected virtual void OnLose()
    {
        detected = false;
    }

    protected void OnDeath()
    {

    }

    protected virtual void DetectWave()
    {
        
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.CompareTag("WaveParticle"))
        {
            WaveParticle wp = coll.gameObject.GetComponent<WaveParticle>();
            float wave_vol = wp.GetParticleVol();
            bool wave_react = wp.GetParticleReact();
            Transform particleSource = wp.GetParticleSourcePosition();

            // Only particles flagged to react pass their source and volume to EnemyState.
            if (wave_react)
            {
                enemyState.DetectWave(particleSource, wave_vol);
            }
        }

		if (coll.gameObject.CompareTag("Player") && isAttackable)
		{
			// Touching the player while attackable halts the enemy for 3 seconds, then EnemyState
			// chases seen_character.
			enemyState.WaitFor(3f); //Attack target
		}
	}
}
