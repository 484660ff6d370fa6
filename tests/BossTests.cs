/*
 * Drives the boss through the game scene. SpawnBoss finishes every device so that the scene
 * creates the NullAppearanceAnimation. One test times its entrance stage by stage, and another
 * follows the NullBehavior hunt from path finding to the catch. A third test covers the crawlers,
 * which start after the first finished device and swarm once their attack stack is forced to
 * three. Player is an expression-bodied property that looks the player up on each use, so it stays
 * valid after every Load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BossTests : GameTest
{
    static Player Player => One<Player>();

    /// <summary>
    /// Reads the alpha of the named child's sprite, so a missing child or renderer throws instead
    /// of returning a value; the entrance test uses it to watch each body part fade in.
    /// </summary>
    static float Alpha(Component boss, string part) => boss.transform.Find(part).GetComponent<SpriteRenderer>().color.a;

    static NullAppearanceAnimation SpawnBoss()
    {
        // Completing every device and stepping once is what makes the boss appear. One returns
        // null when no animation exists, as the level tests rely on, so callers depend on this
        // step having spawned it.
        foreach (var device in All<Device>()) device.CompleteRepair();
        Host.Step();
        return One<NullAppearanceAnimation>();
    }

    [Fact]
    public void TheBossMakesItsEntrance()
    {
        Load("GameScene");
        var boss = SpawnBoss();
        var camera = Camera.main;
        Host.Step();
        // The distance tolerance allows for the camera shake that runs during the entrance.
        Assert.True(Vector2.Distance(new Vector2(4, 4), camera.transform.position) <= 0.2f, "the camera is on the boss, shaking at most 0.2");
        Assert.Equal(8, camera.orthographicSize);
        Assert.Equal(0, Alpha(boss, "Head"));
        Assert.Equal("Untagged", boss.tag);
        var walls = GameObject.Find("NullPositions(Clone)").GetComponentsInChildren<SpriteRenderer>();
        Assert.Equal(4, walls.Length);
        Assert.True(walls[0].color.r < 0.1f, "walls start black");

        // Waits add up from the spawn: the checks fall at 3.5 s for the wall colour, 15 s for the
        // hands, 17 s for head, body and position, 20 s for the light wall, and 25 s for
        // readiness.
        Wait(3.5f);
        Assert.Equal(new Color(0.5f, 0.1f, 0.1f), walls[3].color);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == new Color(1, 0, 0, 4));
        Wait(11.5f);
        Assert.Equal(1, Alpha(boss, "LeftHand"), 3);
        Assert.Equal(1, Alpha(boss, "RightHand"), 3);
        Wait(2f);
        Assert.Equal(1, Alpha(boss, "Head"), 3);
        Assert.Equal(1, Alpha(boss, "Body"), 3);
        Assert.Equal(1, Alpha(boss, "Mouse"), 3);
        Assert.Equal(new Vector2(4, 6), (Vector2)boss.transform.position);
        Assert.All(walls, w => Assert.False(w.gameObject.activeSelf));
        Wait(3f);
        Assert.True(boss.transform.Find("LightWall/LightWall1").gameObject.activeSelf);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == new Color(1, 0, 0, 2));
        Assert.False(boss.IsReady);

        // Only once the boss is ready is every child tagged BossNull, unlike the Untagged root
        // seen during the entrance.
        Wait(5f);
        Assert.True(boss.IsReady);
        Assert.All(boss.GetComponentsInChildren<Transform>(), t => Assert.Equal("BossNull", t.tag));
        // One more step after readiness lets the camera move back to the player.
        Host.Step();
        Assert.True(Vector2.Distance(Player.transform.position, camera.transform.position) <= 0.5f, "the camera is back on the player, shaking at most 0.5");
        Assert.False(One<EscapeSystem>().nullAnimationPlaying);
    }

    [Fact]
    public void TheBossHuntsThePlayerAcrossTheRegions()
    {
        Load("GameScene");
        var boss = SpawnBoss();
        var hunt = boss.GetComponent<NullBehavior>();
        // The player is placed at 45,12 before the boss is ready, so the path computed once it is
        // ready must end on that cell.
        Place(Player, 45, 12);
        Wait(1f);
        // One second in there is no path yet; after 25 s in all, the path passes through 19,9 and
        // 32,9.
        Assert.Null(Field<List<Vector2>>(hunt, "shortestPath"));
        Wait(24f);
        Assert.True(boss.IsReady);
        var path = Field<List<Vector2>>(hunt, "shortestPath");
        Assert.Contains(new Vector2(19, 9), path);
        Assert.Contains(new Vector2(32, 9), path);
        Assert.Equal(new Vector2(45, 12), path[^1]);
        Vector3 start = boss.transform.position;
        Wait(7f);
        Assert.True(boss.transform.position.x > start.x + 3, "the hands turn the body, then walk it toward the player");

        // Moving the boss and waiting a second checks that both the body rotation and the neck
        // rotation keep tracking the target from a new spot.
        Place(boss, 40, 18);
        float facing = boss.transform.eulerAngles.z, neck = boss.transform.Find("Neck").localEulerAngles.z;
        Wait(1f);
        Assert.NotEqual(facing, boss.transform.eulerAngles.z);
        Assert.NotEqual(neck, boss.transform.Find("Neck").localEulerAngles.z);

        Type("I");
        Assert.Equal(HandPositioner.MonsterState.MovingForward, hunt.leftHandPositioner.currentState);
        Assert.Equal(HandPositioner.MonsterState.MovingForward, hunt.rightHandPositioner.currentState);
        Type("P");
        Assert.Equal(HandPositioner.MonsterState.NearWall, hunt.leftHandPositioner.currentState);

        // Putting the boss on the player for one step ends the game, with HP at zero and the
        // game-over panel shown.
        Place(boss, Player.transform.position.x, Player.transform.position.y);
        Host.Step();
        Assert.Equal(0, Player.playerHp);
        Assert.NotNull(GameObject.Find("Canvas/GameOver"));
    }

    [Fact]
    public void CrawlersAttackAfterADeviceIsFinishedAndSwarmAtTheThirdStack()
    {
        Load("GameScene");
        var crawlers = One<CrawlerBehavior>();
        All<Device>()[0].CompleteRepair();
        // The wait reaches 239.5 s with no event yet. The loop then steps at most 121 s more, at
        // 60 steps per second, until the panel shows, which puts the start between 240 and 361 s.
        Wait(239.5f);
        Assert.Null(GameObject.Find("Canvas/CrawlerEvent"));
        for (int i = 0; i < 121 * 60 && GameObject.Find("Canvas/CrawlerEvent") == null; i++) Host.Step();
        Assert.InRange(Time.time, 240f, 361f);
        Assert.Contains(All<AudioSource>(), s => s.name == "TempAudioSource" && s.clip == crawlers.audioClips[0]);

        Wait(3.1f);
        var crawler = GameObject.Find("Crawler(Clone)");
        Assert.NotNull(crawler);
        Assert.True(Vector3.Distance(crawler.transform.position, Player.transform.position) > 20);
        var bone = crawler.transform.Find("bone_1/bone_2");
        Quaternion bend = bone.localRotation;
        // Holding D for 30 frames moves the player, so the bone rotation can be compared before
        // and after the crawl.
        Type("D 30");
        Assert.True(bone.localRotation != bend, "the body waves as it crawls");
        Assert.Equal(1, crawlers.crawlerAttackStack);
        Wait(8f);
        Assert.Null(GameObject.Find("Crawler(Clone)"));

        // Forcing the stack to 3 and setting testTrigger starts the third attack at once. About
        // 5.7 s later the black panel is opaque, half a second after that its alpha is 0.5, and
        // 3.5 s later HP has gone from 3 to 2 with 8 crawlers present.
        crawlers.crawlerAttackStack = 3;
        crawlers.testTrigger = true;
        Wait(5.2f);
        var black = GameObject.Find("Canvas/BlackPanel").GetComponent<Image>();
        Wait(0.5f);
        Assert.Equal(1, black.color.a, 2);
        Wait(0.5f);
        Assert.Equal(0.5f, black.color.a, 2);
        Assert.Equal(3, Player.playerHp);
        Wait(3.5f);
        Assert.Equal(2, Player.playerHp);
        Assert.Equal(8, UnityEngine.Object.FindObjectsOfType<CrawlerMovement>().Length);
    }
}
