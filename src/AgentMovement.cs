/*
 * Moves a 2D enemy on a NavMesh according to an EnemyState2D value set from outside through
 * ChangeState, Alert or Follow. Each Update advances the shared timers and runs the handler for
 * the current state. That handler picks a destination through SetAgentTarget and a facing point
 * through FaceToward. The transform is then turned around Z toward the agent's steering direction.
 * ChangeState zeroes state_timer and wait_timer and clears waiting, so every state's timing starts
 * fresh. A static registry holds each live instance for the nearest-enemy and range queries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using NavMeshPlus.Components;

public class AgentMovement : MonoBehaviour
{
    public float move_speed = 2f;
    public float run_speed = 4f;
    public float rotate_speed = 240f;

    [Header("State")]
    public EnemyState2D state = EnemyState2D.Patrol;

    [Header("Patrol")]
    public float wait_time = 5f;
    public GameObject[] patrol_targets;

    [Header("Alert")]
    public float alert_wait_time = 3f;
    public float alert_walk_time = 10f;
    /// <summary>
    /// Seconds spent walking to last_seen_pos after follow_target becomes null; values of 0.1 or
    /// less skip that walk.
    /// </summary>
    public float memory_duration = 4f; // Time waited before forgetting

    [Header("Follow")]
    public float confusion_wait_time = 2f;
    [Header("Follow")]
    public Transform follow_target;

    public UnityAction onDeath;

    private NavMeshAgent agent;
    private float current_rot_mult = 1f;

    private bool paused;
    private Vector3 alert_target;
    private Vector3 current_rot_target;
    private float state_timer;
    private List<Vector3> path_list = new List<Vector3>();
    private int current_path;
    private bool path_rewind;
    private bool waiting;
    private float wait_timer;
    private Vector3 last_seen_pos;
    private Vector3 random_target;
    private float memory_timer;

    /// <summary>
    /// Filled in Awake and emptied in OnDestroy, so queries only see live instances.
    /// </summary>
    private static List<AgentMovement> enemy_list = new List<AgentMovement>();

    void Awake()
    {
        enemy_list.Add(this);

        agent = GetComponent<NavMeshAgent>();
        agent.speed = move_speed;
        current_rot_target = transform.position + transform.forward;
        // Without a follow target, the alert point defaults to the enemy's own position.
        alert_target = follow_target ? follow_target.position : transform.position;
        random_target = transform.position;

        // Index 0 of path_list is always the spawn position, followed by each non-null patrol
        // target.
        RefreshPatrol();

        //Start path at the second object (First object is original position)
        current_path = 0;
        if (path_list.Count >= 2)
        {
            current_path = 1;
        }
        if (path_list.Count <= 1)
        {
            path_rewind = Mathf.Sign(transform.localScale.x) < 0f; //Go opposite direction of scaling
        }
    }

    void OnDestroy()
    {
        enemy_list.Remove(this);
    }

    void Start()
    {
        // Rotation is done by hand in Update, and updateUpAxis is off so the agent keeps the XY
        // plane instead of rotating the transform.
        agent.updateRotation = false;
        agent.updateUpAxis = false;
    }

    void RefreshPatrol()
    {
        // Positions are copied when this runs, and it is only called from Awake, so waypoints that
        // move later are not followed.
        path_list.Clear();
        path_list.Add(transform.position);
        foreach (GameObject obj in patrol_targets)
        {
            if (obj)
            {
                path_list.Add(obj.transform.position);
            }
        }
    }

    void Update()
    {
        if (paused)
            return;

        state_timer += Time.deltaTime;
        wait_timer += Time.deltaTime;

        // These checks are separate ifs, so exactly the handler for the state held at this point
        // runs.
        if (state == EnemyState2D.Alert)
        {
            UpdateAlert();
        }

        if (state == EnemyState2D.Detect)
        {
            UpdateDetect();
        }

        if (state == EnemyState2D.Patrol)
        {
            UpdatePatrol();
        }

        if (state == EnemyState2D.Chase)
        {
            UpdateFollow();
        }

        if (state == EnemyState2D.Confused)
        {
            UpdateConfused();
        }

        //Rotate toward current rotation target
        Vector3 face_dir = agent.velocity.magnitude == 0f ? (current_rot_target - transform.position) : agent.desiredVelocity;
        // When the agent is stopped it faces current_rot_target; while it moves it faces its
        // desired velocity. Z is dropped so the angle stays in the plane.
        face_dir.z = 0f;

        if (face_dir.magnitude > 0.1f)
        {
            // Atan2 measures from +X, so the sprite's forward axis is its right side. Turn rate is
            // rotate_speed times the multiplier: 240 × 2 = 480 degrees per second while chasing.
            Quaternion to = Quaternion.AngleAxis(Mathf.Atan2(face_dir.y, face_dir.x) * Mathf.Rad2Deg, Vector3.forward);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, to, rotate_speed * current_rot_mult * Time.deltaTime);
        }
    }

    void UpdateAlert()
    {
        // With the defaults it only turns toward the alert point for the first 3 seconds and walks
        // there until 13 seconds. After that no new destination is set, so the last one stays.
        if (state_timer < alert_wait_time)
        {
            FaceToward(alert_target);
        }
        else if (state_timer < alert_wait_time + alert_walk_time)
        {
            SetAgentTarget(alert_target);
        }
    }

    void UpdateDetect()
    {
        FaceToward(alert_target);
    }

    void UpdateConfused()
    {
        if (!waiting)
        {
            Vector3 target = random_target;
            SetAgentTarget(target);
            FaceToward(target);

            Vector3 dir = target - transform.position;
            dir.z = 0f;

            // On reaching the random point within 0.1, it picks the next point at once but waits
            // confusion_wait_time before walking to it.
            if (dir.magnitude < 0.1f)
            {
                waiting = true;
                wait_timer = 0f;
                random_target = GetRandomLookTarget();
            }
        }

        if (waiting && wait_timer > confusion_wait_time)
        {
            waiting = false;
            wait_timer = 0f;
        }
    }

    void UpdateFollow()
    {
        Vector3 target = follow_target ? follow_target.position : transform.position;

        // Speed must be reset here and in UpdatePatrol, because the agent keeps whichever speed
        // was set last.
        agent.speed = run_speed;
        if (follow_target == null) //Forget about the player
        {
            // While the target is lost it heads to last_seen_pos until memory_timer passes
            // memory_duration. After that the target stays its own position, so it stops. Example:
            // memory_duration 4 gives four seconds of pursuit.
            if (memory_duration > 0.1f)
            {
                memory_timer += Time.deltaTime;
                if (memory_timer < memory_duration)
                {
                    target = last_seen_pos;
                }
            }
        }
        SetAgentTarget(target);
        FaceToward(target, 2f);

        // last_seen_pos is refreshed after the destination is set, so it always holds the most
        // recent known position.
        if (follow_target != null)
        {
            last_seen_pos = follow_target.position;
            memory_timer = 0f;
        }
    }

    void UpdatePatrol()
    {
        agent.speed = move_speed;

        //Move toward path target
        if (!waiting && path_list.Count > 1)
        {
            Vector3 target = path_list[current_path];
            SetAgentTarget(target);
            FaceToward(target);

            Vector3 dir = target - transform.position;
            dir.z = 0f;

            if (dir.magnitude < 0.1f)
            {
                waiting = true;
                wait_timer = 0f;
            }
        }

        //Go to next path
        if (waiting && wait_timer > wait_time)
        {
            GoToNextPath();
            waiting = false;
            wait_timer = 0f;
        }
    }

    void GoToNextPath()
    {
        // Ping-pong over the waypoints. With three points and current_path 1 moving forward, it
        // goes to 2, flips at the end to 1, then 0, flips again to 1. The clamp keeps the index
        // inside path_list.
        if (current_path <= 0 || current_path >= path_list.Count - 1)
        {
            path_rewind = !path_rewind; //Reverse
        }
        current_path += path_rewind ? -1 : 1;
        current_path = Mathf.Clamp(current_path, 0, path_list.Count - 1);
    }

    public void SetAlertTarget(Transform target)
    {
        alert_target = target.position;
    }

    public void SetFollowTarget(Transform atarget)
    {
        follow_target = atarget;
        // Clearing the target keeps last_seen_pos and memory_timer, so UpdateFollow can still walk
        // to the last position.
        if (follow_target != null)
        {
            last_seen_pos = follow_target.position;
            memory_timer = 0f;
        }
    }

    public void Alert(Transform target)
    {
        // An alert is ignored during a chase. Stopping in place starts UpdateAlert's turn-only
        // phase where the enemy stands.
        if (state != EnemyState2D.Chase)
        {
            ChangeState(EnemyState2D.Alert);
            SetAlertTarget(target);
            StopMove();
        }
    }

    public void Follow(Transform target)
    {
        ChangeState(EnemyState2D.Chase);
        SetFollowTarget(target);
    }

    public void StopMove()
    {
        SetAgentTarget(transform.position); //Stop moving at current position
    }

    public void FaceToward(Vector3 pos, float speed_mult = 1f)
    {
        current_rot_target = pos;
        current_rot_mult = speed_mult;
    }

    public void Kill()
    {
        if (onDeath != null)
        {
            // Listeners run before the object is destroyed. EnemyState subscribes here and
            // forwards the event.
            onDeath.Invoke();
		}

        Destroy(gameObject);
	}

    public void ChangeState(EnemyState2D state)
    {
        this.state = state;
        state_timer = 0f;
        wait_timer = 0f;
        waiting = false;
        // A fresh random point is chosen on every change, so Confused starts with a new
        // destination.
        random_target = GetRandomLookTarget();
    }

    public void Pause() { paused = true; }

    public void UnPause() { paused = false; }

    public EnemyState2D GetState() { return state; }

    public float GetStateTimer() { return state_timer; }

    public Vector3 GetMove() { return agent.velocity; }

    public bool IsMoving() { return agent.velocity != Vector3.zero; }

    public bool HasReachedTarget()
    {
        // In Alert it measures to alert_target; otherwise to the follow target, or to
        // last_seen_pos once that is null. The 0.5 radius is looser than the 0.1 arrival checks.
        Vector3 target = follow_target ? follow_target.position : last_seen_pos;
        if (state == EnemyState2D.Alert)
        {
            target = alert_target;
        }

        return (target - transform.position).magnitude < 0.5f;
    }

    Vector3 GetRandomLookTarget()
    {
        Vector3 center = transform.position;

        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);

        // A random point on a circle of radius 2 around the current position, in the XY plane.
        Vector3 target = center + dir * 2f;

        return target;
    }

    public bool IsPaused()
    {
        return paused;
    }

    public static AgentMovement GetNearest(Vector3 pos, float range = 999f)
    {
        // range is an upper bound. An enemy counts only if strictly closer, so ties keep the
        // earlier-registered one, and null comes back when none is in range.
        float min_dist = range;
        AgentMovement nearest = null;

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

    public static List<AgentMovement> GetAllInRange(Vector3 pos, float range)
    {
        List<AgentMovement> valid = new List<AgentMovement>();

        foreach (var enemy in enemy_list)
        {
            if ((enemy.transform.position - pos).magnitude < range)
            {
                valid.Add(enemy);
            }
        }

        return valid;
    }

    public static List<AgentMovement> GetAll()
    {
        // Returns the live static list itself, so changes by the caller alter the registry.
        return enemy_list;
    }

    void SetAgentTarget(Vector3 target)
    {
        agent.SetDestination(target);
    }
}
