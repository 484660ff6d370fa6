/*
 * Drives GameScene with input and frame steps, then checks the player's footprints, footstep
 * audio, sound waves, damage and wave pooling against expected numbers. Each test loads the scene
 * afresh, so hp or positions set in one test do not carry into the next. A wave's loudness is read
 * from its TrailRenderer start alpha: 0.6 when walking, 0.8 when running and 1 for a loud
 * microphone.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    static Player Player => One<Player>();

    [Fact]
    public void WalkingAndRunningLeaveAlternatingFootprintsWithWaves()
    {
        Load("GameScene");
        var player = Player;
        Vector3 start = player.transform.position;
        Type("D 50");
        // Walking right with "D 50" moves 2.5 units and leaves exactly one footprint, on the left
        // side, in white.
        Assert.Equal(start.x + 2.5f, player.transform.position.x, 0.1);
        Assert.Equal(1, player.leftPS.particleCount);
        Assert.Equal(0, player.rightPS.particleCount);
        Assert.Equal(Color.white, player.leftPS.main.startColor.color);
        Assert.Equal(player.walkClip, player.footPrintAudio.clip);
        Assert.True(player.footPrintAudio.isPlaying);
        Assert.NotEmpty(PlayerWaves());
        Assert.All(PlayerWaves(), p => Assert.Equal(0.6f, p.GetComponent<TrailRenderer>().startColor.a));

        start = player.transform.position;
        Type("W+A 60");
        // Walking 50 covered 2.5, so 60 covers 3; the diagonal "W+A 60" also covers 3 in total,
        // which puts 3 / √2 ≈ 2.12 on each axis, so moving diagonally is no faster.
        Assert.Equal(start.x - 3 / Math.Sqrt(2), player.transform.position.x, 1);
        Assert.Equal(start.y + 3 / Math.Sqrt(2), player.transform.position.y, 1);
        Assert.Equal(1, player.rightPS.particleCount);

        // At hp 2, the last running footprint is the left one when the count is odd, and red when
        // (count − 1) is a multiple of 3. For count 4 the last print is the right one and red,
        // since 3 % 3 == 0; for count 5 it is the left one and white.
        player.playerHp = 2;
        start = player.transform.position;
        Type("wait 1", "LeftShift+DownArrow 60");
        Assert.Equal(start.y - 5, player.transform.position.y, 0.1);
        int count = player.leftPS.particleCount + player.rightPS.particleCount;
        Assert.True(count >= 4);
        var last = count % 2 == 1 ? player.leftPS : player.rightPS;
        Assert.Equal((count - 1) % 3 == 0 ? Color.red : Color.white, last.main.startColor.color);
        Assert.Equal(player.runClip, player.footPrintAudio.clip);
        Assert.NotEmpty(PlayerWaves());
        Assert.All(PlayerWaves(), p => Assert.Equal(0.8f, p.GetComponent<TrailRenderer>().startColor.a));
    }

    [Fact]
    public void ALoudMicrophoneMakesWavesAndSilenceNone()
    {
        Load("GameScene");
        Wait(0.5f);
        Assert.Empty(PlayerWaves());

        Environment.SetEnvironmentVariable("MICROPHONE_WAV", Voice("loud-voice.wav", 0, 3));
        Load("GameScene");
        Wait(0.5f);
        var waves = PlayerWaves();
        // The loud recording yields only whole rings of 12 waves, 15 to 18 rings in half a second,
        // all at full alpha; the load before it, without the recording, makes none.
        Assert.InRange(waves.Length, 12 * 15, 12 * 18);
        Assert.Equal(0, waves.Length % 12);
        Assert.All(waves, p => Assert.Equal(1f, p.GetComponent<TrailRenderer>().startColor.a));
    }

    [Fact]
    public void EnemyContactHurtsKnocksBackAndEndsTheGameAtZero()
    {
        Load("GameScene");
        var player = Player;
        var minion = GameObject.Find("Minion");
        Host.Hold(KeyCode.LeftShift);
        Host.Step();
        Place(minion.transform, 9.8f, 9);
        Host.Step();
        Host.Release();
        // One contact takes one hp, pushes the player toward negative x, away from the minion, and
        // shows Canvas/DamagedEvent.
        Assert.Equal(2, player.playerHp);
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.x < 0, "knocked back away from the enemy");
        Assert.NotNull(GameObject.Find("Canvas/DamagedEvent"));

        Place(minion.transform, 30, 9);
        Host.Step(10);
        Vector3 before = player.transform.position;
        Type("D 30");
        // While hurt, "D 30" covers more than 3.5 units, where walking "D 50" covered only 2.5,
        // and a second contact straight after takes no hp.
        Assert.True(player.transform.position.x - before.x > 3.5f, "hurt speed is 8");
        Place(minion.transform, player.transform.position.x + 0.8f, player.transform.position.y);
        Host.Step();
        Assert.Equal(2, player.playerHp);

        Place(minion.transform, 30, 9);
        Wait(2f);
        // Two seconds later the hurt state is over: the damage banner is gone and walking uses the
        // walk clip again.
        Assert.Null(GameObject.Find("Canvas/DamagedEvent"));
        Type("D 60");
        Assert.Equal(player.walkClip, player.footPrintAudio.clip);
        for (int hp = 1; hp >= 0; hp--)
        {
            Place(minion.transform, player.transform.position.x + 0.8f, player.transform.position.y);
            Host.Step();
            Assert.Equal(hp, player.playerHp);
            Place(minion.transform, 30, 9);
            Wait(1.2f);
        }
        Assert.NotNull(GameObject.Find("Canvas/GameOver"));
        // At 0 hp the game-over screen shows, time stops, and Escape does not open the pause menu.
        Assert.Equal(0, Time.timeScale);
        Type("Escape");
        Assert.Null(GameObject.Find("Canvas/Pause"));
    }

    [Fact]
    public void WavesComeFromThePoolLightWallsAndGoBack()
    {
        Load("GameScene");
        var pool = GameObject.Find("WaveParticlePool").transform;
        Place(Player, 1.5f, 9);
        Host.Step();
        var waves = PlayerWaves();
        // A ring of 12 waves leaves from one shared source marker, and the pool still holds 100
        // children, so the waves come from the pool rather than being added to it.
        Assert.Equal(12, waves.Length);
        var marker = waves[0].GetParticleSourcePosition();
        Assert.All(waves, p => Assert.Same(marker, p.GetParticleSourcePosition()));
        Assert.Equal(100, pool.childCount);

        Host.Step(10);
        Assert.All(waves, p => Assert.True(p.transform.position.x > -0.5f, "the ring turns back at the hall's west wall"));
        // The lights are ordered by their distance from y = 9, so lights[0] is the wall nearest
        // the ring's height.
        var lights = All<HitLight>().OrderBy(l => Mathf.Abs(l.transform.position.y - 9)).Select(l => l.GetComponent<SpriteRenderer>()).ToArray();
        Assert.Equal(3, lights.Length);
        var light = lights[0];
        Assert.InRange(light.color.a, 0.1f, 0.59f);
        Assert.True(lights[1].color.a < light.color.a, "the wave has faded further where it lights a wall further away");
        Wait(0.3f);
        // Lights reach FadeOut within 0.3 s and are gone, with the waves, 1.4 s later; the shared
        // marker stays active for up to 0.3 s more.
        Assert.True(light.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Wait(1.4f);
        Assert.Empty(All<HitLight>());
        Assert.Empty(PlayerWaves());
        Assert.True(marker.gameObject.activeSelf);
        Wait(0.3f);
        Assert.False(marker.gameObject.activeSelf);
        Assert.Equal(100, pool.childCount);

        Place(Player, 9, 7.4f);
        Host.Step();
        // From (9, 7.4) a ring is still made, but it lights no wall within a second.
        Assert.Equal(12, PlayerWaves().Length);
        Wait(1f);
        Assert.Empty(All<HitLight>());
    }
}
