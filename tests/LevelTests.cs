/*
 * Covers the level in GameScene: device repair through two timed mini-games, the doors and boss
 * that finished devices unlock, the room and corridor analysis in RandomPlacement, the interactive
 * props, the sound helpers, camera shake and navmesh rebuilding. Beside puts the player one unit
 * below a component. Shown relies on GameObject.Find, which only finds active objects. PressSpace
 * times a Space press against the mini-game dial. Several tests move the player back to 9,9 to
 * leave an interaction's range.
 */
using System.Linq;
using NavMeshPlus.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    static Player Player => One<Player>();

    static void Beside(Component c) => Place(Player, c.transform.position.x, c.transform.position.y - 1);

    static bool Shown(string path) => GameObject.Find(path) != null;

    /// <summary>
    /// Presses Space when the dial's hand, after turning one more frame, is inside the success zone, or, to
    /// fail, far from it.
    /// </summary>
    static void PressSpace(string zone, bool hit, float speed)
    {
        var hand = GameObject.Find("MiniGame/SecondHand").transform;
        var target = GameObject.Find("MiniGame/" + zone).transform;
        for (int i = 0; i < 120; i++)
        {
            // Predicts the hand's angle one frame ahead by subtracting speed/60, then takes the
            // shortest angle to the zone. For example, a hand at 100° with speed 120 and the zone
            // at 95° gives |98 − 95| = 3, which is a hit.
            float off = Mathf.Abs(Mathf.DeltaAngle(hand.eulerAngles.z - speed / 60, target.eulerAngles.z));
            // A hit waits for less than 8°, a miss for more than 90°; after at most 120 frames
            // Space is pressed anyway.
            if (hit ? off < 8 : off > 90) break;
            Host.Step();
        }
        Type("Space");
    }

    [Fact]
    public void ADeviceIsRepairedThroughTwoTimedMiniGames()
    {
        Load("GameScene");
        var device = All<Device>()[0];
        int completions = 0;
        // Counting OnRepairComplete shows that the event fires once, only after the last
        // mini-game, and not again on a second E.
        device.OnRepairComplete += () => completions++;
        Beside(device);
        // Five steps give the footstep wave time to reach the device.
        Host.Step(5);
        Assert.True(device.spriteRenderers[0].color.a > 0, "the footstep wave reveals the device");

        Type("E");
        Assert.True(Shown("Canvas/CompleteGage"));
        var source = device.GetComponent<AudioSource>();
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal(device.audioClips[0], source.clip);
        // The first dial shows 3.4 s after E with the gauge at one third; after a hit and another
        // 4.1 s, the second dial shows at two thirds.
        Wait(3.4f);
        Assert.True(Shown("MiniGame/Circle") && Shown("MiniGame/SuccessZone1Circle"));
        float fill = GameObject.Find("Canvas/CompleteGage").GetComponent<Image>().fillAmount;
        Assert.Equal(1 / 3f, fill, 0.02);

        PressSpace("SuccessZone1Circle", hit: true, device.setMiniGame1Speed);
        Wait(0.7f);
        Assert.False(Shown("MiniGame/Circle"));
        Wait(3.4f);
        Assert.True(Shown("MiniGame/SuccessZone2Circle"));
        fill = GameObject.Find("Canvas/CompleteGage").GetComponent<Image>().fillAmount;
        Assert.Equal(2 / 3f, fill, 0.02);

        // A miss shows the fail effect. After 0.7 s there is a wave and a one-shot of the second
        // clip, and the gauge has lost 0.2.
        PressSpace("SuccessZone2Circle", hit: false, device.setMiniGame2Speed);
        Assert.True(Shown("MiniGame/FailEffect"));
        Wait(0.7f);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == new Color(1, 0.92156863f, 0.015686275f, 4));
        Assert.Contains(All<AudioSource>(), s => s.name == "TempAudioSource" && s.clip == device.audioClips[1]);
        Assert.Equal(fill - 0.2f, GameObject.Find("Canvas/CompleteGage").GetComponent<Image>().fillAmount, 0.02);

        // After 2.1 s the second dial is retried; completion is not immediate, but it arrives
        // within 4.5 s.
        Wait(2.1f);
        PressSpace("SuccessZone2Circle", hit: true, device.setMiniGame2Speed);
        Assert.Equal(0, completions);
        Wait(4.5f);
        Assert.Equal(1, completions);
        Assert.True(device.isRepairComplete);
        Assert.False(Shown("Canvas/CompleteGage"));
        // Only x and y are compared, since the camera keeps its own z; the shake takes the view
        // off the player and it is back 4.5 s later.
        Vector2 view = Camera.main.transform.position;
        Assert.True(view != (Vector2)Player.transform.position, "the camera shakes around the player");
        Wait(1f);
        // The completion effect's renderers copy the device's current alpha.
        Assert.All(device.transform.Find("DeviceComplete(Clone)").GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(device.spriteRenderers[0].color.a, r.color.a));
        Wait(3.5f);
        view = Camera.main.transform.position;
        Assert.True(view == (Vector2)Player.transform.position, "and comes back onto it");

        // A finished device ignores E: no new completion and no gauge.
        Type("E", "wait 1");
        Assert.Equal(1, completions);
        Assert.False(Shown("Canvas/CompleteGage"));

        var other = All<Device>()[1];
        Beside(other);
        // Walking away from another device mid-repair hides its gauge and stops its sound within
        // 0.6 s.
        Type("wait 0.1", "E", "wait 1");
        Place(Player, 9, 9);
        Host.Step();
        Assert.False(Shown("Canvas/CompleteGage"));
        Wait(0.6f);
        Assert.False(other.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void FinishedDevicesOpenTheDoorsAndSpawnTheBossAndTheClearZoneEndsTheGame()
    {
        Load("GameScene");
        // Holding S with LeftShift for 456 frames runs the player south; the closed doors stop it
        // between y −17.5 and −17, short of the clear zone.
        Type("S+LeftShift 456");
        Assert.InRange(Player.transform.position.y, -17.5f, -17f);
        Assert.False(Shown("Canvas/GameClear"), "the closed doors stop the player");
        Place(Player, 9, 9);

        var devices = All<Device>();
        var door1 = GameObject.Find("Door/Door1").transform;
        Vector3 closed = door1.localPosition;
        // After one device the counter reads 1/3. Door 1 is mid-scale at 2 s and fully collapsed
        // at 4.1 s, shifted 3 along x, while door 2 keeps scale 3.
        devices[0].CompleteRepair();
        Host.Step();
        Assert.Equal("1/3", One<PauseManager>().activeDevicesText.text);
        Wait(2f);
        Assert.InRange(door1.localScale.x, 1f, 2f);
        Wait(2.1f);
        Assert.Equal(0, door1.localScale.x);
        Assert.Equal(closed.x - 3, door1.localPosition.x, 3);
        Assert.Equal(3, GameObject.Find("Door/Door2").transform.localScale.x);

        devices[1].CompleteRepair();
        // The boss appears only with the third device: there is none after two devices, and one
        // after three devices and a step, with EscapeSystem flagging its animation.
        Assert.Null(One<NullAppearanceAnimation>());
        devices[2].CompleteRepair();
        Host.Step();
        Assert.Equal("3/3", One<PauseManager>().activeDevicesText.text);
        Assert.NotNull(One<NullAppearanceAnimation>());
        Assert.True(One<EscapeSystem>().nullAnimationPlaying);
        Wait(4.1f);
        Assert.Equal(0, GameObject.Find("Door/Door3").transform.localScale.x);

        // With door 3 open, the same run reaches the clear zone, which stops time and marks the
        // game over.
        Type("S+LeftShift 456");
        Assert.True(Shown("Canvas/GameClear"));
        Assert.Equal(0, Time.timeScale);
        Assert.True(PauseManager.instance.isGameOver);
    }

    [Fact]
    public void TheLevelIsAnalysedAndFurnished()
    {
        Load("GameScene");
        var level = One<RandomPlacement>();
        // The counts pin the layout analysis: 8 regions forming 3 rooms of 24×24 cells and 5
        // corridors, 7 connections, three rightward corridors of 36 cells, and an upward one of 84
        // cells.
        Assert.True(level.IsReady);
        Assert.Equal(8, level.regions.Count);
        Assert.Equal(3, level.rooms.Count);
        Assert.All(level.rooms, r => Assert.Equal(24 * 24, r.Count));
        Assert.Equal(5, level.corridors.Count);
        Assert.Contains(level.corridors, c => c.Count == 19 * 19);
        Assert.Equal(7, level.connections.Count);
        Assert.Equal(3, level.corridors.Count(c => level.corridorDirections[c] == Vector2.right && c.Count == 36));
        Assert.Equal(Vector2.up, level.corridorDirections[level.corridors.Single(c => c.Count == 84)]);

        var devices = All<Device>();
        Assert.Equal(3, devices.Length);
        Assert.All(devices, d => Assert.Contains(d.assignedRoom, level.rooms));
        // There are six detectors, each turned 90° and centred on some connection region, and
        // three radios.
        var detectors = All<DetectorItem>();
        Assert.Equal(6, detectors.Length);
        Assert.All(detectors, d => Assert.Equal(90, d.transform.eulerAngles.z, 3));
        Assert.All(detectors, d => Assert.Contains(level.connections, c => level.GetRegionCenter(c) == (Vector2)d.transform.position));
        Assert.Equal(3, All<RadioItem>().Length);

        // Grid/Wall2 must not be active, the generated Wall needs more than 20 children and Plane
        // at least 8, and the navmesh is baked exactly once on load.
        Assert.False(Shown("Grid/Wall2"));
        Assert.True(level.transform.Find("Wall").childCount > 20);
        Assert.True(level.transform.Find("Plane").childCount >= 8);
        Assert.Equal(1, One<NavMeshSurface>().bakeCount);
    }

    [Fact]
    public void RadiosDetectorsAndPropsReactToThePlayerWavesAndTheBoss()
    {
        Load("GameScene");
        Wait(0.5f);
        var radio = All<RadioItem>()[0];
        var knob = radio.transform.GetChild(0);
        Beside(radio);
        // Using a radio turns its knob to 25° and sends green waves; using it again stops the
        // sound, sets the knob to 0 and ends the waves within 1.5 s.
        Type("wait 0.1", "E", "wait 3");
        Assert.True(radio._audioSource.isPlaying);
        Assert.Equal(25, knob.localEulerAngles.z, 2);
        var green = new Color(26f / 255f, 253f / 255, 4f / 255, 0.4f);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == green);
        Type("E", "wait 1.5");
        Assert.False(radio._audioSource.isPlaying);
        Assert.Equal(0, knob.localEulerAngles.z, 2);
        Assert.DoesNotContain(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == green);

        var detector = All<DetectorItem>()[0];
        // Standing on a detector makes it loop its sound, show itself and send green waves; after
        // one step away the loop is off.
        Place(Player, detector.transform.position.x, detector.transform.position.y);
        Host.Step(5);
        Assert.True(detector._audioSource.isPlaying && detector._audioSource.loop);
        Assert.True(detector.spriteRenderers[0].color.a > 0);
        Assert.Contains(All<WaveParticle>(), p => p.GetComponent<TrailRenderer>().startColor == green);
        Place(Player, 9, 9);
        Host.Step();
        Assert.False(detector._audioSource.loop);

        var crate = One<FadeObject>();
        Assert.Equal(0, crate.spriteRenderers[0].color.a);
        // A crate starts invisible and is fully opaque within 0.5 s of the player coming 3 units
        // away.
        Place(Player, crate.transform.position.x + 3, crate.transform.position.y);
        Wait(0.5f);
        Assert.Equal(1, crate.spriteRenderers[0].color.a);

        var oldRadio = One<RadioSystem>().transform.GetChild(0);
        // Pressing Q twice, a second apart, leaves the RadioSystem knob at 25°.
        Type("Q", "wait 1", "Q", "wait 1");
        Assert.Equal(25, oldRadio.localEulerAngles.z, 2);

        // A boss created directly with skipTestTrigger set is moved over the crate and then the
        // detector, one step each, and both are inactive within 0.5 s.
        var boss = Object.Instantiate(One<EscapeSystem>().nullPrefab, new Vector3(4, 4, 0), Quaternion.identity).GetComponent<NullAppearanceAnimation>();
        boss.skipTestTrigger = true;
        Host.Step();
        foreach (var prop in new Component[] { crate, detector })
        {
            Place(boss, prop.transform.position.x, prop.transform.position.y);
            Host.Step();
        }
        Wait(0.5f);
        Assert.False(crate.gameObject.activeSelf);
        Assert.False(detector.gameObject.activeSelf);
    }

    [Fact]
    public void SoundHelpersCheckTheirClipsFadeOutAndRemoveOneShots()
    {
        Load("GameScene");
        var devices = All<Device>();
        // An empty clip array makes the play helper write its log message and leaves the source
        // silent.
        devices[0].audioClips = new AudioClip[0];
        Beside(devices[0]);
        Type("wait 0.1", "E");
        Assert.Contains("audioClips 배열이 비어 있습니다!", Log.ToString());
        Assert.False(devices[0].GetComponent<AudioSource>().isPlaying);

        var source = devices[1].GetComponent<AudioSource>();
        Beside(devices[1]);
        Type("wait 0.1", "E", "wait 0.5");
        // After the player leaves, the loop fades: at 0.25 s the volume is between 0.3 and 0.7,
        // and by 0.6 s the sound has stopped with the volume back at 1.
        Place(Player, 9, 9);
        Wait(0.25f);
        Assert.True(source.isPlaying);
        Assert.InRange(source.volume, 0.3f, 0.7f);
        Wait(0.35f);
        Assert.False(source.isPlaying);
        Assert.Equal(1, source.volume);

        devices[1].CompleteRepair();
        Host.Step();
        // Completion plays exactly one TempAudioSource with the third clip; it still exists at 1.9
        // s and is destroyed by 2.1 s.
        var oneShot = All<AudioSource>().Single(s => s.name == "TempAudioSource");
        Assert.Equal(devices[1].audioClips[2], oneShot.clip);
        Wait(1.9f);
        Assert.True(oneShot != null);
        Wait(0.2f);
        Assert.True(oneShot == null);
    }

    [Fact]
    public void TheCameraShakesItsContainerAndReturns()
    {
        Load("GameScene");
        var container = GameObject.Find("ShakeContainer").transform;
        Vector3 rest = container.localPosition;
        // A 0.5 shake moves the container by no more than 0.5 from rest; the second StartShake
        // leaves shakeDuration at 1, so it does not replace the running shake's duration.
        CameraShake.Instance.StartShake(0.5f, 1f);
        Host.Step(10);
        Assert.True(container.localPosition != rest);
        Assert.True((container.localPosition - rest).magnitude <= 0.5f);
        CameraShake.Instance.StartShake(3f, 10f);
        Assert.Equal(1f, CameraShake.Instance.shakeDuration);
        // After the shake the offset only shrinks, and by 1.6 s the container is exactly at rest
        // with no rotation.
        Wait(1.1f);
        float offset = (container.localPosition - rest).magnitude;
        Host.Step(10);
        Assert.True((container.localPosition - rest).magnitude <= offset, "returns smoothly");
        Wait(0.5f);
        Assert.True(container.localPosition == rest);
        Assert.True(container.localRotation == Quaternion.identity);

        // After a second Load there must be a single camera that follows and shakes around the new
        // player.
        Load("GameScene");
        Assert.Single(All<Camera>());
        Type("D 30");
        Assert.True((Vector2)Camera.main.transform.position == (Vector2)Player.transform.position, "a new scene's camera follows its player");
        CameraShake.Instance.StartShake(0.5f, 1f);
        Host.Step(10);
        Assert.True((Vector2)Camera.main.transform.position != (Vector2)Player.transform.position, "a new scene's camera shakes around its player");
    }

    [Fact]
    public void HoldingGRebuildsTheNavMeshEachFrame()
    {
        Load("GameScene");
        var surface = One<NavMeshSurface>();
        int bakes = surface.bakeCount;
        // Holding G for 10 frames adds exactly 10 bakes, one per frame.
        Type("G 10");
        Assert.Equal(bakes + 10, surface.bakeCount);
    }
}
