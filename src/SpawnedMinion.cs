/*
 * An enemy that finds the player by name when none is assigned. It emits 0.4-strength detection
 * waves and roars on detection. It destroys itself instead of resuming once the target is lost.
 */
using UnityEngine;

public class SpawnedMinion : Enemy
{
    private void Awake()
    {
        // Runs before Enemy.Update, which reads playerPositon every frame.
        if (playerPositon == null)
        {
            playerPositon = GameObject.Find("Player").transform;
        }
    }

    protected override void DetectWave()
    {
        
        SpawnWaveParticles(0.4f, true, enemyState.GetTarget());       
    }


    protected override void OnDetect(Transform target)
    {
        base.OnDetect(target);
        
        roarAudioSource.loop = false;
        roarAudioSource.pitch = 1;
        roarAudioSource.clip = roarClip;
        roarAudioSource.Play();
    }

    protected override void OnLose()
    {
        Destroy(gameObject);
    }
}
