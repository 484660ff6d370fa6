/*
 * Each class holds one group of gameplay rules checked in GameScene: enemy hearing and chasing,
 * patrol, room and corridor detection, the boss's route and hands, the repair dial, pooling, mimic
 * shape changes, crawler stacks and prop reveal. Tests set public fields or call methods directly
 * to reach a case, then step frames and read state back. Spawn makes a fresh minion from the
 * Spawner's prefab, and Sound takes a pooled "ParticlePosition" object to serve as a wave's
 * source.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, one group a class.</summary>
public class EnemyStateRules : GameTest
{
    static EnemyState2D State(Component enemy) => enemy.GetComponent<AgentMovement>().GetState();

    static SpawnedMinion Spawn(float x, float y) =>
        Object.Instantiate(One<Spawner>().minion, new Vector3(x, y, 0), Quaternion.identity).GetComponent<SpawnedMinion>();

    static Transform Sound(float x, float y) => ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", new Vector3(x, y, 0), Quaternion.identity).transform;

    /// <summary>Quiet waves every period seconds for the given time; returns when the enemy first reached Detect, or -1.</summary>
    static float Hear(EnemyState enemy, float period, float seconds)
    {
        var source = Sound(48, 18);
        for (float t = 0; t < seconds; t += 1 / 60f)
        {
            // Mathf.Repeat falls below one frame's length about once per period, so with period
            // 0.5 a strength-0.3 wave is sent near t = 0, 0.5, 1.0 and so on.
            if (Mathf.Repeat(t, period) < 1 / 60f) enemy.DetectWave(source, 0.3f);
            Host.Step();
            if (State(enemy) == EnemyState2D.Detect) return t;
        }
        return -1;
    }

    [Fact]
    public void SteadyQuietSoundDetectsAfterFiveSecondsAndSparseSoundIsForgotten()
    {
        Load("GameScene");
        var steady = Spawn(40, 18).GetComponent<EnemyState>();
        Host.Step();
        // Quiet waves every half second bring the enemy to Detect after 4.9 to 5.5 s.
        Assert.InRange(Hear(steady, 0.5f, 7f), 4.9f, 5.5f);

        Object.Destroy(steady.gameObject);
        var sparse = Spawn(40, 18).GetComponent<EnemyState>();
        Host.Step();
        // At one wave every 1.5 s, Detect is never reached within 5.9 s; the enemy is left in
        // Alert and falls back to Patrol 0.3 s later.
        Assert.Equal(-1, Hear(sparse, 1.5f, 5.9f));
        Assert.Equal(EnemyState2D.Alert, State(sparse));
        Wait(0.3f);
        Assert.Equal(EnemyState2D.Patrol, State(sparse));
    }

    [Fact]
    public void TouchingThePlayerWaitsThreeSecondsThenChases()
    {
        Load("GameScene");
        var player = One<Player>();
        var enemy = Spawn(30, 18);
        Host.Step();
        // With the minion 0.8 units right of the player, it is in Wait within two frames, still
        // waiting at 2.8 s, and chasing by 3.1 s.
        Place(enemy, player.transform.position.x + 0.8f, player.transform.position.y);
        Host.Step(2);
        Assert.Equal(EnemyState2D.Wait, State(enemy));
        Wait(2.8f);
        Assert.Equal(EnemyState2D.Wait, State(enemy));
        Wait(0.3f);
        Assert.Equal(EnemyState2D.Chase, State(enemy));
    }

    [Fact]
    public void AnEnemyNearAChaserJoinsTheChaseAndAFarOneDoesNot()
    {
        Load("GameScene");
        var chaser = Spawn(40, 18);
        var near = Spawn(43, 18);
        var far = Spawn(40, 4);
        Host.Step();
        var sound = Sound(40, 20);
        // A strength-1 wave puts the first minion in Chase within 2.2 s. The minion 3 units away
        // reaches Detect two frames later and chases the same source after 2.1 s more, while the
        // one 14 units below stays on patrol.
        chaser.GetComponent<EnemyState>().DetectWave(sound, 1);
        Wait(2.2f);
        Assert.Equal(EnemyState2D.Chase, State(chaser));
        Host.Step(2);
        Assert.Equal(EnemyState2D.Detect, State(near));
        Wait(2.1f);
        Assert.Equal(EnemyState2D.Chase, State(near));
        Assert.Same(sound, near.GetComponent<AgentMovement>().follow_target);
        Assert.Equal(EnemyState2D.Patrol, State(far));
    }
}

public class PatrolRules : GameTest
{
    [Fact]
    public void PatrolGoesBackAndForthOverItsPoints()
    {
        Host.LoadScene("GameScene");
        var patrol = One<Minion>().GetComponent<AgentMovement>();
        // With a short wait at each point, every new x at which the minion stands still is
        // recorded, rounded to two places, over 16 s. The start is 26, and the stops after it are
        // 22, 30, 22, 26.
        patrol.wait_time = 0.1f;
        var stops = new List<float> { patrol.transform.position.x };
        for (int i = 0; i < 16 * 60; i++)
        {
            Host.Step();
            float x = (float)System.Math.Round(patrol.transform.position.x, 2);
            if (!patrol.IsMoving() && x != stops[^1]) stops.Add(x);
        }
        Assert.Equal(new float[] { 26, 22, 30, 22, 26, 22 }, stops.Take(6));
    }
}

public class LevelRules : GameTest
{
    [Fact]
    public void ARegionIsARoomOnlyWhenLargeEnoughAndNotElongated()
    {
        Host.LoadScene("GameScene");
        var level = One<RandomPlacement>();
        // A threshold area of 30 gives 7 rooms and a single corridor of 84 entries whose direction
        // is up.
        level.roomThresholdArea = 30;
        Host.Step();
        Assert.Equal(7, level.rooms.Count);
        var corridor = Assert.Single(level.corridors);
        Assert.Equal(84, corridor.Count);
        Assert.Equal(Vector2.up, level.corridorDirections[corridor]);
    }

    [Fact]
    public void ALevelWithNoRoomsOrNoDoorwaysIsStillMadeReady()
    {
        Host.LoadScene("GameScene");
        var level = One<RandomPlacement>();
        // A threshold no region can meet leaves no rooms, and a connect layer of 0 leaves no
        // connections; IsReady is set in both cases.
        level.roomThresholdArea = 100000;
        Host.Step();
        Assert.Empty(level.rooms);
        Assert.True(level.IsReady);

        Host.LoadScene("GameScene");
        level = One<RandomPlacement>();
        level.connectLayer = 0;
        Host.Step();
        Assert.Empty(level.connections);
        Assert.True(level.IsReady);
    }

    [Fact]
    public void WallsMadeWithoutAPrefabStandWhereTheWallsAre()
    {
        Host.LoadScene("GameScene");
        // Without a wall prefab, walls still block: running left for the "A+LeftShift 180" input
        // stops the player near x = 0.
        One<RandomPlacement>().wallTilePrefab = null;
        Host.Step(5);
        Type("A+LeftShift 180");
        Assert.Equal(0, One<Player>().transform.position.x, 0.6);
    }
}

public class BossRules : GameTest
{
    static NullBehavior ReadyBoss(float x, float y)
    {
        var boss = Object.Instantiate(One<EscapeSystem>().nullPrefab, new Vector3(x, y, 0), Quaternion.identity);
        boss.GetComponent<NullAppearanceAnimation>().skipTestTrigger = true;
        return boss.GetComponent<NullBehavior>();
    }

    [Fact]
    public void TheRouteRunsThroughDoorwaysAndAlongTheCorridorCentreLine()
    {
        Load("GameScene");
        Place(One<Player>(), 100, 10);
        var boss = ReadyBoss(45, 12);
        Wait(0.2f);
        var expected = new[] { new Vector2(45, 12), new Vector2(57, 9), new Vector2(70, 9), new Vector2(95, 9), new Vector2(100, 9), new Vector2(100, 10) };
        // The private shortestPath, read by reflection, goes from (45, 12) to (57, 9), runs at y =
        // 9 through (70, 9), (95, 9) and (100, 9), and ends at the player's (100, 10).
        Assert.Equal(expected, Field<List<Vector2>>(boss, "shortestPath"));

        var spine = boss.transform.Find("Spine");
        for (int i = 0; i < 10 * 60; i++)
        {
            Host.Step();
            // For ten seconds, the spine's angle from 0, as DeltaAngle gives it, never exceeds the
            // hand's rotationOffset plus 0.01.
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(spine.localEulerAngles.z, 0)) <= boss.rightHandPositioner.rotationOffset + 0.01f, "a reaching hand leans the spine a little either way");
        }
    }

    [Fact]
    public void WalkingHandsTakeTurnsSupportingTheBody()
    {
        Load("GameScene");
        Place(One<Player>(), 46, 20);
        var boss = ReadyBoss(45, 12);
        Host.Step(3);
        Type("I");
        // With the behaviour disabled after the "I" input, exactly one hand supports on every
        // frame, support changes at least three times in four seconds, and the body ends below y =
        // 10.
        boss.enabled = false;
        var left = boss.leftHandPositioner;
        var right = boss.rightHandPositioner;
        int handovers = 0;
        bool supporting = left.isSupporting;
        for (int i = 0; i < 4 * 60; i++)
        {
            Host.Step();
            if (left.isSupporting != supporting) { handovers++; supporting = left.isSupporting; }
            Assert.NotEqual(left.isSupporting, right.isSupporting);
        }
        Assert.True(handovers >= 3);
        Assert.True(boss.transform.position.y < 10, "the body is walked forward");
    }
}

public class DeviceRules : GameTest
{
    /// <summary>Sets the dial so that, after the next frame's turn, the hand stands at handAngle and the zone at zoneAngle, then presses Space.</summary>
    static void PressAt(float handAngle, float zoneAngle, string zone, float speed)
    {
        GameObject.Find("MiniGame/" + zone).transform.rotation = Quaternion.Euler(0, 0, zoneAngle);
        // The hand is set speed / 60 degrees past handAngle, one frame's turn, so it stands at
        // handAngle when Space is read.
        GameObject.Find("MiniGame/SecondHand").transform.rotation = Quaternion.Euler(0, 0, handAngle + speed / 60);
        Type("Space");
    }

    [Fact]
    public void TheSuccessZoneWrapsPastZeroAndTheSecondDialIsNarrower()
    {
        Load("GameScene");
        var device = All<Device>()[0];
        Place(One<Player>(), device.transform.position.x, device.transform.position.y - 1);
        Type("wait 0.1", "E", "wait 3.4");
        // The hand at 349 and the zone at 5 lie 16 degrees apart across 0: the first dial takes
        // this as a hit and the second fails it, while at 355, 10 degrees apart, the second dial
        // succeeds.
        PressAt(349, 5, "SuccessZone1Circle", device.setMiniGame1Speed);
        Assert.Null(GameObject.Find("MiniGame/FailEffect"));

        Type("wait 4");
        Assert.NotNull(GameObject.Find("MiniGame/SuccessZone2Circle"));
        PressAt(349, 5, "SuccessZone2Circle", device.setMiniGame2Speed);
        Assert.NotNull(GameObject.Find("MiniGame/FailEffect"));

        Type("wait 2.7");
        Assert.NotNull(GameObject.Find("MiniGame/SuccessZone2Circle"));
        PressAt(355, 5, "SuccessZone2Circle", device.setMiniGame2Speed);
        Assert.Null(GameObject.Find("MiniGame/FailEffect"));
        Type("wait 4.2");
        Assert.True(device.isRepairComplete);
    }
}

public class PoolRules : GameTest
{
    [Fact]
    public void APoolReusesReturnedObjectsOnceAndGrowsWhenEmpty()
    {
        Load("GameScene");
        var pool = GameObject.Find("WaveParticlePool").transform;
        int size = pool.childCount, free = pool.Cast<Transform>().Count(t => !t.gameObject.activeSelf);
        // Taking one more object than the pool has free makes it grow by exactly one, and every
        // object handed out is distinct.
        var spawned = Enumerable.Range(0, free + 1).Select(_ => ObjectPoolManager.pm.SpawnFromPool("WaveParticle", Vector3.zero, Quaternion.identity)).ToList();
        Assert.Equal(size + 1, pool.childCount);
        Assert.Equal(free + 1, spawned.Distinct().Count());

        var back = spawned[0];
        // Deactivating one object twice, with a reactivation in between, queues it once: the next
        // spawn returns it, the one after is new, and the pool reaches size + 2.
        back.SetActive(false);
        back.SetActive(true);
        back.SetActive(false);
        Assert.Same(back, ObjectPoolManager.pm.SpawnFromPool("WaveParticle", Vector3.zero, Quaternion.identity));
        Assert.NotSame(back, ObjectPoolManager.pm.SpawnFromPool("WaveParticle", Vector3.zero, Quaternion.identity));
        Assert.Equal(size + 2, pool.childCount);

        // An unknown tag returns null and logs that the pool does not exist.
        Assert.Null(ObjectPoolManager.pm.SpawnFromPool("Nothing", Vector3.zero, Quaternion.identity));
        Assert.Contains("Pool with tag Nothing doesn't exist.", Log.ToString());
    }
}

public class MimicTransformRules : GameTest
{
    [Fact]
    public void OnlyAllowedShapeChangesArePlayed()
    {
        Host.LoadScene("GameScene");
        var mimic = One<Mimic>();
        mimic.enabled = false;
        var animator = mimic.GetComponent<Animator>();
        var change = mimic.GetComponent<MimicTransform>();
        Host.Step();

        // Asking for the radio-to-minion change here leaves the state at Minion without playing
        // that animation.
        change.PlayFromRadioToMinion();
        Host.Step(2);
        Assert.Equal("Minion", change.GetCurrentState());
        Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("From_Radio_To_Minion"));

        change.PlayToRadio();
        Host.Step(2);
        Assert.Equal("Radio", change.GetCurrentState());
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("To_Radio"));

        // From Radio, the change to Generator does not happen: the state is still Radio after 0.6
        // s, and the radio-to-minion change then plays.
        change.PlayToGenerator();
        Wait(0.6f);
        Assert.Equal("Radio", change.GetCurrentState());
        change.PlayFromRadioToMinion();
        Host.Step(2);
        Assert.Equal("Minion", change.GetCurrentState());
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("From_Radio_To_Minion"));
    }
}

public class CrawlerRules : GameTest
{
    [Fact]
    public void MovingRaisesTheStackOnceAPassAndAboveThreeNoAttackStarts()
    {
        Load("GameScene");
        var crawlers = One<CrawlerBehavior>();
        crawlers.crawlerAttackStack = 1;
        crawlers.testTrigger = true;
        Host.Step();
        // At stack 1, the trigger plays audioClips[1] on a temporary source; moving right and then
        // left spawns a crawler and raises the stack to 2.
        Assert.Contains(All<AudioSource>(), s => s.name == "TempAudioSource" && s.clip == crawlers.audioClips[1]);
        Type("wait 3.2", "D 30", "wait 1", "A 30");
        Assert.NotNull(GameObject.Find("Crawler(Clone)"));
        Assert.Equal(2, crawlers.crawlerAttackStack);
        Wait(8f);

        // At a stack above three, the trigger stays set and no sound or crawler appears.
        crawlers.crawlerAttackStack = 4;
        crawlers.testTrigger = true;
        Wait(4f);
        Assert.True(crawlers.testTrigger);
        Assert.DoesNotContain(All<AudioSource>(), s => s.name == "TempAudioSource");
        Assert.Null(GameObject.Find("Crawler(Clone)"));
    }
}

public class RevealRules : GameTest
{
    /// <summary>Sends one loud wave particle at the target from 1.5 units to its left.</summary>
    static void Ring(Component target)
    {
        var particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", target.transform.position - new Vector3(1.5f, 0, 0), Quaternion.identity);
        particle.GetComponent<WaveParticle>().Launch(Vector2.right, 1, Color.white, true, false, particle.transform, false);
    }

    /// <summary>Reveals the target, waits until its fade-out has begun, then reveals it again.</summary>
    static void RingDuringTheFadeOut(Component target, SpriteRenderer sprite)
    {
        Ring(target);
        Wait(0.5f);
        Assert.Equal(1, sprite.color.a);
        // Steps at most 240 frames and stops once alpha drops below 1, so the second wave lands
        // just after the fade-out has begun.
        for (int i = 0; i < 4 * 60 && sprite.color.a >= 1; i++) Host.Step();
        Assert.True(sprite.color.a < 1);
        Ring(target);
        Wait(0.5f);
    }

    [Fact]
    public void ALoudWaveDuringTheFadeOutShowsThePropAgainAndTheBossFadesItFromWhereItIs()
    {
        Load("GameScene");
        var crate = One<FadeObject>();
        RingDuringTheFadeOut(crate, crate.spriteRenderers[0]);
        Assert.Equal(1, crate.spriteRenderers[0].color.a);
        var device = All<Device>()[0];
        RingDuringTheFadeOut(device, device.spriteRenderers[0]);
        Assert.Equal(1, device.spriteRenderers[0].color.a);

        Wait(4f);
        // After four seconds the crate's alpha is 0; the boss placed on it leaves that alpha at 0,
        // and within half a second the crate is deactivated.
        Assert.Equal(0, crate.spriteRenderers[0].color.a);
        var boss = Object.Instantiate(One<EscapeSystem>().nullPrefab, new Vector3(4, 4, 0), Quaternion.identity).GetComponent<NullAppearanceAnimation>();
        boss.skipTestTrigger = true;
        Host.Step();
        Place(boss, crate.transform.position.x, crate.transform.position.y);
        Host.Step();
        Assert.Equal(0, crate.spriteRenderers[0].color.a);
        Wait(0.5f);
        Assert.False(crate.gameObject.activeSelf);
    }
}
