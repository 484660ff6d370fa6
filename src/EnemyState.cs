using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Decides state transitions. Patrol goes to Alert on a heard wave. Alert goes to Detect after
/// sustained or loud sound, and Detect goes to Chase after detect_wait_time. Chase goes to Confused
/// when the trail is lost, and the enemy finally returns to Patrol, or stays Confused with
/// dont_return.
/// </summary>
public class EnemyState : MonoBehaviour
{
    [Header("Detection")]
    public float lose_detection_time = 1f; //How quickly you can lose detection (non-linear)
    public bool group_detect = true; //Shared detection between enemies
    public bool dont_return = false; //Don't return to normal, stay confused instead

    [Header("Alert")]
    public float detect_time = 5f; //time to detect when in alert state and not chasing
    public float confused_time = 10f; //time confused when not seeing player

    [Header("Detect")]
    public float detect_wait_time = 2f; //time waiting from detection to chase

    [Header("Chase")]
    public float immediate_detect_volume = 0.6f; //Detect volume that immediately skips detection phase
    public float follow_time = 5f; //Time until losing the player when chasing it

    public UnityAction<Transform> onSeeTarget; //When it sees the target for the first time
    public UnityAction<Transform> onDetectTarget; //When it detects the target
    public UnityAction<Transform> onChaseTarget; //When it chases the target
    public UnityAction<Transform> onAlert; //When it first alerts

    public UnityAction onLoseTarget; //When it loses track of the target
    public UnityAction onDeath;

    private AgentMovement enemy;

    public Transform seen_character;
    public Transform chasing_character;
    private float detected_volume;

    private float detect_timer;
    private float vision_timer;
    private float wave_detect_timer;
    private float wait_timer;

    /// <summary>
    /// A registry separate from the one in AgentMovement.
    /// </summary>
    private static List<EnemyState> enemy_list = new List<EnemyState>();

    void Awake()
    {
        enemy_list.Add(this);
        enemy = GetComponent<AgentMovement>();
        if (enemy != null)
        {
            enemy.onDeath += OnDeath;
        }
    }

    void OnDestroy()
    {
        enemy_list.Remove(this);
    }

    void Start()
    {
        if (enemy != null)
        {
            enemy.ChangeState(EnemyState2D.Patrol);
        }
    }

    void Update()
    {
        // Counts down. While positive the enemy is waiting and shared detection is skipped.
        wait_timer -= Time.deltaTime;

        // Each block re-reads the state, so a transition made in one block lets a later block run
        // in the same frame.
        if (enemy.GetState() == EnemyState2D.Patrol) //When patrolling
        {
            if (seen_character != null)
            {
                Alert(seen_character);
            }

            if (group_detect) //Shared detection between enemies
            {
                DetectOtherEnemies();
            }
        }

        if (enemy.GetState() == EnemyState2D.Alert) //Alert
        {
            Transform target = seen_character;
            // DetectWave resets this, so it holds the seconds since the last heard wave.
            wave_detect_timer += Time.deltaTime;

            //Raise or lower vision timer over time, relies on wave detect timer
            bool strong_detection = wave_detect_timer < lose_detection_time;
            // Rises while waves arrive within lose_detection_time of each other and falls
            // otherwise. With defaults, about 5 s of steady sound is needed to reach Detect.
            vision_timer += strong_detection ? Time.deltaTime : -Time.deltaTime;

            if (target != null)
            {
                enemy.SetAlertTarget(target);
            }
            
            if (target != null && vision_timer > detect_time)
            {
                Detect(target);
                if (onDetectTarget != null)
                    onDetectTarget.Invoke(target);
            }

            // A wave louder than immediate_detect_volume skips the build-up.
            if (target != null && detected_volume > immediate_detect_volume)
            {
                Detect(target);
                if (onDetectTarget != null)
                    onDetectTarget.Invoke(target);
            }

            // Gives up on reaching the sound, or after detect_time + 1 = 6 s by default.
            if (enemy.HasReachedTarget() || enemy.GetStateTimer() > detect_time + 1f)
            {
                ResumeDefault();
            }

            if (group_detect) //Shared detection between enemies
            {
                DetectOtherEnemies();
            }
        }

        if (enemy.GetState() == EnemyState2D.Detect) //Detect
        {
            Transform target = seen_character;

            detect_timer += Time.deltaTime;
            if (detect_timer > detect_wait_time)
            {
                Chase(target);
                if (onChaseTarget != null)
                    onChaseTarget.Invoke(target);
            }
        }

        if (enemy.GetState() == EnemyState2D.Chase) //Chase target
        {
            wave_detect_timer += Time.deltaTime;

            //Raise or lower vision timer over time, relies on wave detect timer
            bool strong_detection = wave_detect_timer < lose_detection_time;
            // The sign is reversed here: vision_timer now counts silence, falling toward 0 while
            // sound stays fresh.
            vision_timer += strong_detection ? -Time.deltaTime : Time.deltaTime;
            vision_timer = Mathf.Max(vision_timer, 0f);

            //Get out of initial detect time, then if sound is lost set default target to null
            if (enemy.GetStateTimer() > 0.5f)
            {
                // Dropping the follow target makes AgentMovement head for last_seen_pos.
                enemy.SetFollowTarget(strong_detection ? seen_character : null);
            }

            //Forget the player after losing it for enough time; the check below then makes the enemy confused
            if (vision_timer > follow_time)
            {
                // With defaults, about 5 s more silence than sound ends the chase.
                ResumeDefault();
            }

            //Get confused when reaching last known target location without the audio data
            if (enemy.HasReachedTarget() && !strong_detection)
            {
                seen_character = null; //Forget about the player completely
                enemy.ChangeState(EnemyState2D.Confused);
            }

            if (seen_character == null)
            {
                enemy.ChangeState(EnemyState2D.Confused);
            }

        }

        if (enemy.GetState() == EnemyState2D.Confused) //Confused target
        {
            Transform chasing = chasing_character;
            if (chasing != null && chasing == seen_character)
            {
                Chase(chasing);
            }
            
            // With dont_return set, the enemy wanders indefinitely.
            if (!dont_return && enemy.GetStateTimer() > confused_time)
            {
                ResumeDefault();
                if (onLoseTarget != null)
                    onLoseTarget.Invoke();
            }

            if (group_detect) //Shared detection between enemies
            {
                DetectOtherEnemies();
            }
        }

        if (enemy.GetState() == EnemyState2D.Wait)
        {
            // Needs both the wait to run out and 0.5 s in the state. If seen_character is null,
            // Chase does nothing and the enemy stays in Wait.
            if (enemy.GetStateTimer() > 0.5f && wait_timer < 0f)
            {
                Chase(seen_character);
                if (onChaseTarget != null)
                    onChaseTarget.Invoke(seen_character);
            }
        }
    }

    /// <summary>
    /// Adopts the target of any other enemy within 4 units that is chasing one. Skipped while
    /// waiting.
    /// </summary>
    void DetectOtherEnemies()
    {
        if (wait_timer > 0f)
        {
            return;
        }

        float share_range = 4f;
        foreach (var other in AgentMovement.GetAllInRange(transform.position, share_range)) //Other enemies share their info on chase state
        {
            if (other != enemy && other.follow_target != null && other.GetState() == EnemyState2D.Chase)
            {
                Transform target = other.follow_target;

                Detect(target);
                if (target != null && onDetectTarget != null)
                    onDetectTarget.Invoke(target);
            }
        }
    }

    /// <summary>
    /// Only records the latest source and volume. Update acts on them next frame.
    /// </summary>
    public void DetectWave(Transform target, float volume)
    {
        seen_character = target;
        detected_volume = volume;
        wave_detect_timer = 0f; //Resets the wave detection timer
    }

    //Set timer and alert
    public void Alert(Transform target)
    {
        if (enemy != null)
        {
            enemy.Alert(target);
        }
        vision_timer = 0f;
        if (onAlert != null)
            onAlert.Invoke(target);
    }

    //Set timer and detect
    public void Detect(Transform target)
    {
        vision_timer = 0f;

        // A null target only clears vision_timer and leaves the state unchanged.
        if (target != null)
        {
            chasing_character = target;
            seen_character = target;
            if (enemy != null)
            {
                enemy.ChangeState(EnemyState2D.Detect);
            }
        }
    }

    //Set timer and follow
    public void Chase(Transform target)
    {
        if (target != null)
        {
            vision_timer = 0f;
            detect_timer = 0f;
            if (enemy != null)
            {
                enemy.Follow(target);
            }
        }
    }

    //Stop and wait, for 1 sec
    public void Stop()
    {
        ResumeDefault();
        WaitFor(1f);
    }

    /// <summary>
    /// Clears wait_timer too, so shared detection works again at once.
    /// </summary>
    public void ResumeDefault()
    {
        seen_character = null;
        chasing_character = null;
        wait_timer = 0f;

        if (enemy != null)
        {
            if (dont_return)
            {
                enemy.ChangeState(EnemyState2D.Confused);
            }
            else
            {
                enemy.ChangeState(EnemyState2D.Patrol); //Back to patrol
            }
        }
    }

    /// <summary>
    /// The wait ends in Chase, from Update.
    /// </summary>
    public void WaitFor(float time)
    {
        wait_timer = time;
        if (enemy != null)
        {
            enemy.ChangeState(EnemyState2D.Wait);
            enemy.StopMove();
        }
    }

    public AgentMovement GetEnemy()
    {
        return enemy;
    }

    void OnDeath()
    {
        if (onDeath != null)
        {
            onDeath.Invoke();
        }
    }

    public static EnemyState GetNearest(Vector3 pos, float range = 999f)
    {
        float min_dist = range;
        EnemyState nearest = null;

        foreach (var enemy in enemy_list)
        {
            float dist = (enemy.transform.position - pos).magnitude;
            if (dist < min_dist)
            {
                min_dist = dist;
                nearest = enemy;
            }
        }

        return nearest;
    }

    public static List<EnemyState> GetAllInRange(Vector3 pos, float range)
    {
        List<EnemyState> valid = new List<EnemyState>();

        foreach (var enemy in enemy_list)
        {
            if ((enemy.transform.position - pos).magnitude < range)
            {
                valid.Add(enemy);
            }
        }

        return valid;
    }

    public bool IsMoving()
    {
        return enemy.IsMoving();
    }

    public static List<EnemyState> GetAll()
    {
        return enemy_list;
    }

    public Transform GetTarget()
    {
        return chasing_character;
    }
}
