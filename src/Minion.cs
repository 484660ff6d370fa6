/*
 * An enemy that emits 0.2-strength detection waves toward its target and plays its roar at normal
 * pitch when detecting.
 */
using UnityEngine;

public class Minion : Enemy
{
    protected override void DetectWave()
    {
        SpawnWaveParticles(0.2f, true, enemyState.GetTarget());
	}

    protected override void OnDetect(Transform target)
    {
        base.OnDetect(target);

        roarAudioSource.loop = false;
        roarAudioSource.pitch = 1;
        roarAudioSource.clip = roarClip;
        roarAudioSource.Play();
    }
}
