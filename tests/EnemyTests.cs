/*
 * Exercises the minion, the spawned minion, the spawner and the mimic through the AgentMovement
 * state machine. StepBeside makes a noise next to an enemy for one frame, walking or running, then
 * moves the player back to 9,9. WaitFor steps until a given EnemyState2D appears and fails if it
 * has not appeared within the time limit. The tests chain these helpers to walk each enemy through
 * Patrol, Alert or Detect, Chase and Confused, checking sounds, layers and colliders along the
 * way.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests : GameTest
{
    static Player Player => One<Player>();

    /// <summary>Puts the player beside the enemy for one frame, which leaves a footprint and its wave, then takes it back to the hall.</summary>
    static void StepBeside(Component enemy, float dy, bool running)
    {
        // Shift is held only for the step beside the enemy and released before the player moves
        // back, so only that frame counts as running.
        if (running) Host.Hold(KeyCode.LeftShift);
        Place(Player, enemy.transform.position.x, enemy.transform.position.y + dy);
        Host.Step();
        Host.Release();
        Place(Player, 9, 9);
        Host.Step();
    }

    static EnemyState2D State(Component enemy) => enemy.GetComponent<AgentMovement>().GetState();

    static void WaitFor(Component enemy, EnemyState2D state, float seconds)
    {
        // Allows 60 steps per second and stops as soon as the state matches; for example, 0.5 s
        // allows at most 30 steps, so the assertion fails only on a timeout.
        for (int i = 0; i < seconds * 60 && State(enemy) != state; i++) Host.Step();
        Assert.Equal(state, State(enemy));
    }

    [Fact]
    public void AnEnemyPatrolsHearsDetectsChasesLosesAndPatrolsAgain()
    {
        Load("GameScene");
        var minion = One<Minion>();
        Wait(3.5f);
        // At 3.5 s the minion is exactly at 22,9 and silent; by 14.5 s its x has reached 30.
        Assert.True(minion.transform.position == new Vector3(22, 9, 0));
        Assert.False(minion.GetComponent<AudioSource>().isPlaying);
        Wait(11f);
        Assert.Equal(30, minion.transform.position.x, 0.01);

        // A walking footstep only alerts the minion. It stays in place for 2.5 s, then walks with
        // its walk sound, and is back on patrol within 5 s.
        StepBeside(minion, 3, running: false);
        WaitFor(minion, EnemyState2D.Alert, 0.5f);
        Vector3 heard = minion.transform.position;
        Wait(2.5f);
        Assert.True(heard == minion.transform.position, "turns to the sound first");
        Wait(1f);
        Assert.True(heard != minion.transform.position, "then walks to it");
        Assert.True(minion.GetComponent<AudioSource>().isPlaying, "walk sound while moving");
        WaitFor(minion, EnemyState2D.Patrol, 5f);

        // A running footstep gives Detect with the roar clip at pitch 1. Detect lasts about 1.9 s
        // before Chase, and Confused lasts about 9.5 s before Patrol.
        StepBeside(minion, 3, running: true);
        WaitFor(minion, EnemyState2D.Detect, 0.5f);
        Assert.True(minion.roarAudioSource.isPlaying);
        Assert.Equal(minion.roarClip, minion.roarAudioSource.clip);
        Assert.Equal(1, minion.roarAudioSource.pitch);
        Wait(1.9f);
        Assert.Equal(EnemyState2D.Detect, State(minion));
        WaitFor(minion, EnemyState2D.Chase, 0.2f);
        WaitFor(minion, EnemyState2D.Confused, 5f);
        Wait(9.5f);
        Assert.Equal(EnemyState2D.Confused, State(minion));
        WaitFor(minion, EnemyState2D.Patrol, 1f);

        // Two steps with the minion 5 units beside the player produce a wave whose trail start
        // colour is checked.
        Place(minion, Player.transform.position.x + 5, Player.transform.position.y);
        Host.Step(2);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == new Color(1, 0, 0, 0.1f));
    }

    [Fact]
    public void ASpawnedMinionFindsThePlayerAndRemovesItselfWhenItLosesTheTarget()
    {
        Load("GameScene");
        // The spawner's minion prefab is instantiated directly; after one step it has taken the
        // player's transform as its target.
        var spawned = UnityEngine.Object.Instantiate(One<Spawner>().minion, new Vector3(40, 18, 0), Quaternion.identity).GetComponent<SpawnedMinion>();
        Host.Step();
        Assert.Equal(Player.transform, spawned.playerPositon);

        StepBeside(spawned, 3, running: true);
        WaitFor(spawned, EnemyState2D.Detect, 0.5f);
        Assert.True(spawned.roarAudioSource.isPlaying);
        // Up to 20 s of steps; a destroyed Unity object compares equal to null, so the loop ends
        // as soon as the minion destroys itself.
        for (int i = 0; i < 20 * 60 && spawned != null; i++) Host.Step();
        Assert.True(spawned == null, "removed itself");

        // A shout from out of reach: the spawn heads for it, the chase runs out on the way, and it removes itself too.
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", Voice("far-shout.wav", 1, 2.5f));
        Load("GameScene");
        spawned = UnityEngine.Object.Instantiate(One<Spawner>().minion, new Vector3(40, 18, 0), Quaternion.identity).GetComponent<SpawnedMinion>();
        Wait(0.8f);
        StepBeside(spawned, 3, running: true);
        WaitFor(spawned, EnemyState2D.Chase, 2.5f);
        WaitFor(spawned, EnemyState2D.Confused, 7f);
        Assert.True((spawned.transform.position - Player.transform.position).magnitude > 10, "stopped out of reach");
        for (int i = 0; i < 11 * 60 && spawned != null; i++) Host.Step();
        Assert.True(spawned == null, "removed itself after the chase ran out");
    }

    [Fact]
    public void TheSpawnerSpawnsMinionsOnItsPlaneOnDetection()
    {
        Load("GameScene");
        var spawner = One<Spawner>();
        // The spawner is moved to 72,18 and stepped once before the running footstep, so it
        // detects from that spot.
        Place(spawner, 72, 18);
        Host.Step();
        StepBeside(spawner, -3, running: true);
        WaitFor(spawner, EnemyState2D.Detect, 0.5f);
        var spawned = All<SpawnedMinion>();
        Assert.Equal(3, spawned.Length);
        // The plane is the child sprite whose bounds hold the spawner's spot; all three spawns
        // must lie inside it and one must sit exactly on its left edge.
        var plane = spawner.parentPlane.GetComponentsInChildren<SpriteRenderer>().First(p => p.bounds.Contains(new Vector3(72, 18, 0)));
        Assert.All(spawned, m => Assert.True(plane.bounds.Contains(m.transform.position)));
        Assert.Contains(spawned, m => m.transform.position.x == plane.bounds.min.x);
    }

    [Fact]
    public void TheMimicPosesAsAnItemUntilDetectionAndPosesAgainWhenItLosesTheTarget()
    {
        Load("GameScene");
        Wait(1f);
        var mimic = One<Mimic>();
        var body = mimic.boxCollider;
        // Before detection the mimic is on the Default layer, its box matches one item sprite's
        // size, it cannot rotate, and its form is Radio or Generator.
        Assert.Equal(LayerMask.NameToLayer("Default"), mimic.gameObject.layer);
        Assert.Contains(body.size, mimic.itemSprites.Select(s => (Vector2)s.bounds.size));
        Assert.Equal(0, mimic.GetComponent<AgentMovement>().rotate_speed);
        Assert.Contains(mimic.GetComponent<MimicTransform>().GetCurrentState(), new[] { "Radio", "Generator" });

        Place(Player, 103, 9);
        Host.Step();
        // Pressing E at 103,9 and waiting 0.1 s triggers detection: a roar at pitch 2, the Enemy
        // layer, a fixed 1 by 0.7 box, the trigger collider off, and the Minion form.
        Type("E", "wait 0.1");
        Assert.Equal(EnemyState2D.Detect, State(mimic));
        Assert.True(mimic.roarAudioSource.isPlaying);
        Assert.Equal(2, mimic.roarAudioSource.pitch);
        Assert.Equal(LayerMask.NameToLayer("Enemy"), mimic.gameObject.layer);
        Assert.Equal(new Vector2(1f, 0.7f), body.size);
        Assert.False(mimic.triggerCollider.enabled);
        Assert.Equal("Minion", mimic.GetComponent<MimicTransform>().GetCurrentState());

        // Up to 20 s is allowed to get back to Patrol, which must restore the Default layer, the
        // trigger collider and zero rotation speed.
        Place(Player, 9, 9);
        WaitFor(mimic, EnemyState2D.Patrol, 20f);
        Assert.Equal(LayerMask.NameToLayer("Default"), mimic.gameObject.layer);
        Assert.True(mimic.triggerCollider.enabled);
        Assert.Equal(0, mimic.GetComponent<AgentMovement>().rotate_speed);
    }
}
