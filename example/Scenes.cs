/*
 * Builds each scene in code. Register names the physics layers and hands Host one builder per
 * scene name. Each builder creates its objects with Obj and fills in the components' fields the
 * way the inspector would. Button objects are mapped to their click actions in Bindings, which
 * Commands uses to find and press them, and sliders call their handler on every value change.
 * Prefabs are built as whole hierarchies before being passed to Host.MakePrefab. Mixer and Sfx are
 * static, so every scene routes its audio sources to the same group and reads the same mixer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NavMeshPlus.Components;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the scenes in code, as the editor's scene files would hold them, with the inspector values the
/// scripts need. Art and sound are blank placeholders. Buttons are bound in Bindings, sliders to their events.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Maps each button object to the action a click runs. It outlives scenes, so entries for
    /// buttons of earlier scenes stay until Game drops the ones that compare equal to null.
    /// </summary>
    public static readonly Dictionary<GameObject, Action> Bindings = new Dictionary<GameObject, Action>();

    // Mixer assets are shared by every scene, as project assets are.
    public static readonly AudioMixer Mixer = new AudioMixer { name = "Mixer" };
    /// <summary>
    /// Every source made by Source, and every component given outputAudioMixerGroup here, plays
    /// through this one group.
    /// </summary>
    public static readonly AudioMixerGroup Sfx = new AudioMixerGroup { name = "SFX" };

    public static void Register()
    {
        // The array index is the layer number: Wall is 6, Connect 7, Enemy 8, Player 9 and
        // WaveParticle 10. Wall, Doorway, the Obj calls and LayerMask.GetMask below all rely on
        // these numbers. Layer 3 is left unnamed.
        string[] layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Wall", "Connect", "Enemy", "Player", "WaveParticle" };
        for (int i = 0; i < layers.Length; i++) Host.SetLayer(i, layers[i]);
        // Layer 10 is WaveParticle, so wave particles pass through one another but still hit other
        // layers.
        Physics2D.IgnoreLayerCollision(10, 10);
        Host.RegisterScene("TitleScene", Title);
        Host.RegisterScene("LoadingScene", Loading);
        Host.RegisterScene("GameScene", Game);
        Host.RegisterScene("PrototypeScene", Prototype);
    }

    static void Title()
    {
        Obj("EventSystem").AddComponent<EventSystem>();
        Add<MixerAudioController>(Obj("AudioController"), c => c.targetMixerGroup = Sfx);
        var menu = Obj("MenuManager").AddComponent<MenuManager>();
        var mic = Obj("Microphone");
        var detector = mic.AddComponent<AudioLoudnessDetector>();
        // Option reads both the detector and the calculator, so both are made before it.
        var calculator = Add<LoudnessCalculator>(mic, c => c.detector = detector);

        var start = Obj("StartCanvas");
        start.AddComponent<Canvas>();
        // The title menu starts hidden, with StartCanvas showing. TitleManager is given both
        // canvases to switch between them.
        var title = Obj("TitleCanvas", active: false);
        title.AddComponent<Canvas>();
        var popup = Obj("OptionsPopup", title.transform, active: false);
        // Option is added before the sliders and buttons because they bind its methods. Its mixer
        // field is not public, so Set writes it by reflection.
        var option = Add<Option>(Obj("Option"), o =>
        {
            o.detector = detector;
            o.calculator = calculator;
            o.volumeText = Text("VolumeText", popup.transform, "");
            o.micSensitivityText = Text("SensitivityText", popup.transform, "");
            Set(o, "audioMixer", Mixer);
        });
        // Each slider calls its handler with no argument, so the new value is dropped and the
        // handler has to read the slider itself.
        option.volumeSlider = Slider("Volume", popup.transform, option.SetVolume);
        option.sensitivitySlider = Slider("Sensitivity", popup.transform, option.SetLoudnessSensibility);
        Button<ButtonEffect>("Save", popup.transform, option.SaveOption);
        Button<ButtonEffect>("Cancel", popup.transform, option.CancelOption);
        Button<ButtonEffect>("Reset", popup.transform, option.ResetOption);
        // The lambda captures popup, so Close always closes this options popup.
        Button<ButtonEffect>("Close", popup.transform, () => menu.ClosePopup(popup));
        Button<ButtonEffect>("Start", title.transform, () => menu.ChangeScene("GameScene"));
        Button<ButtonEffect>("Options", title.transform, () => menu.LoadPopup(popup));
        Button<ButtonEffect>("Exit", title.transform, menu.ExitGame);

        // A fully transparent black image at the scene root, handed to TitleManager.
        var black = Image("BlackCanvas", null, new Color(0, 0, 0, 0));
        Add<TitleManager>(Obj("TitleManager"), t => { t.titleCanvas = title; t.startCanvas = start; t.blackCanvas = black; });
    }

    static void Loading()
    {
        var canvas = Obj("Canvas");
        canvas.AddComponent<Canvas>();
        // The loading text starts at 0 of 100 until LoadNextScene updates it.
        Add<LoadNextScene>(Obj("Loading"), l => l.loadingText = Text("LoadingText", canvas.transform, "Loading (0/100)"));
        var prints = Obj("FootPrints", canvas.transform);
        // Four footprints sit at x 2, 4, 6 and 8 under FootPrints, each with a 0.7-second FadeOut
        // state and no end event. LoadingFootPrints receives them in that order.
        Add<LoadingFootPrints>(prints, f => f.footPrints = Enumerable.Range(1, 4)
            .Select(i => Anim(Obj("FootPrint" + i, prints.transform, i * 2, 0), ("FadeOut", 0.7f, null))).ToArray());
    }

    static void Prototype()
    {
        // Both end-of-play objects start inactive, for PlayManager to show.
        Add<PlayManager>(Obj("PlayManager"), p => { p.gameoverObject = Obj("GameOver", active: false); p.gameendObject = Obj("GameEnd", active: false); });
        var player = Obj("Player2");
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>();
        player.AddComponent<Player2>();
    }

    // A start hall of 19 by 19 tiles (too small to count as a room) and three rooms of 24 by 24 side by side,
    // joined by corridors 12 tiles long and 3 wide through doorways; the exit corridor runs down from the
    // hall past Door1-3 to the clear zone.
    static readonly (int left, int size)[] Rooms = { (0, 19), (33, 24), (71, 24), (109, 24) };

    static void Game()
    {
        foreach (var dead in Bindings.Keys.Where(k => k == null).ToList()) Bindings.Remove(dead);
        Obj("EventSystem").AddComponent<EventSystem>();
        Add<MixerAudioController>(Obj("AudioController"), c => c.targetMixerGroup = Sfx);

        // Level: the wall colliders sit in Grid/Wall2, the doorway colliders in Connections.
        var grid = Obj("Grid");
        var wall2 = Obj("Wall2", grid.transform);
        var connections = Obj("Connections");
        // Each room is walled on all four sides, one tile outside its floor. For room 1, left 33
        // and size 24 give a floor from x 33 to 56 and y 0 to 23. Its top wall is at y 24 and its
        // bottom wall at y -1, both running from x 32 to 57.
        for (int k = 0; k < Rooms.Length; k++)
        {
            int l = Rooms[k].left, r = l + Rooms[k].size - 1, top = Rooms[k].size;
            Wall(wall2, l - 1, top, r + 1, top);
            // The hall's bottom wall leaves x 8 to 10 open at y -1, a Connect doorway into the
            // exit corridor.
            if (k == 0) { Wall(wall2, l - 1, -1, 7, -1); Wall(wall2, 11, -1, r + 1, -1); Doorway(connections, 8, -1, 10, -1); }
            else Wall(wall2, l - 1, -1, r + 1, -1);
            foreach (int x in new[] { l - 1, r + 1 })
            {
                // A side wall has a doorway only where another room lies beyond it: the hall's
                // left side and the last room's right side are solid.
                bool doorway = (x == l - 1 && k > 0) || (x == r + 1 && k < Rooms.Length - 1);
                if (!doorway) { Wall(wall2, x, 0, x, top - 1); continue; }
                // The doorway leaves y 8 to 10 open, the three rows of the corridor.
                Wall(wall2, x, 0, x, 7);
                Wall(wall2, x, 11, x, top - 1);
                Doorway(connections, x, 8, x, 10);
            }
            // Corridor walls run along y 7 and y 11 between the two side walls. From the hall
            // (right wall x 19) to room 1 (left wall x 32) they span x 20 to 31, which is twelve
            // tiles.
            if (k < Rooms.Length - 1) { Wall(wall2, r + 2, 7, Rooms[k + 1].left - 2, 7); Wall(wall2, r + 2, 11, Rooms[k + 1].left - 2, 11); }
        }
        // The exit corridor walls at x 7 and 11 leave x 8 to 10 open from y -2 down to y -29. A
        // cap at y -30 closes it.
        Wall(wall2, 7, -29, 7, -2);
        Wall(wall2, 11, -29, 11, -2);
        Wall(wall2, 7, -30, 11, -30);

        var canvasObject = Obj("Canvas");
        var canvas = canvasObject.AddComponent<Canvas>();
        var ui = canvas.transform;
        // The overlay images start at alpha 0, so they are invisible until a script raises it.
        // CompleteGage starts empty at fill 0.
        Image("DamagedEvent", ui, new Color(1, 0, 0, 0));
        Image("CrawlerEvent", ui, new Color(0.3f, 0, 0, 0));
        Image("BlackPanel", ui, new Color(0, 0, 0, 0));
        Image("CompleteGage", ui, Color.green).fillAmount = 0;
        Image("CompleteGageOutBox", ui, Color.white);
        Image("CompleteGageInBox", ui, Color.black);
        // Pause starts inactive. Its Default page shows when Pause is shown, and Settings stays
        // hidden until swapped in.
        var pause = Obj("Pause", ui, active: false);
        var pauseDefault = Obj("Default", pause.transform);
        var pauseSettings = Obj("Settings", pause.transform, active: false);
        var gameOver = Obj("GameOver", ui, active: false);
        var gameClear = Obj("GameClear", ui, active: false);

        var miniGame = Obj("MiniGame");
        foreach (var part in new[] { "Circle", "SecondHand", "SuccessZone1Circle", "SuccessZone2Circle", "Effect", "FailEffect", "Panel" })
            Image(part, miniGame.transform, Color.white);

        // The rig follows; the camera under it shakes (CameraShake puts its container between the two).
        var rig = Obj("CameraRig", x: 9, y: 9);
        rig.AddComponent<CameraFollow>();
        var camera = Obj("Main Camera", rig.transform);
        // At z -10 the camera sits in front of the z 0 plane everything else uses. The MainCamera
        // tag lets Camera.main find it, and an orthographic size of 8 shows 16 units vertically.
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographicSize = 8f;
        camera.AddComponent<CameraShake>();

        // The door parts sit at local y 4, 0 and -4, which is world y -18, -22 and -26. At 3 wide,
        // each spans the corridor's x 8 to 10.
        var door = Obj("Door", x: 9, y: -22);
        for (int i = 1; i <= 3; i++)
        {
            var part = Sprite(Obj("Door" + i, door.transform, 0, 8 - 4 * i), new Color(0.4f, 0.3f, 0.2f)).gameObject;
            part.transform.localScale = new Vector3(3, 0.5f, 1);
            part.AddComponent<BoxCollider2D>();
        }
        // The clear zone trigger fills the corridor's last row at y -29, past all three door
        // parts.
        var clearZone = Obj("ClearZone", x: 9, y: -29);
        Add<BoxCollider2D>(clearZone, c => { c.isTrigger = true; c.size = new Vector2(3, 1); });
        Add<ClearZoneTrigger>(clearZone, c => c.gameClear = gameClear);
        // (4, 4) lies inside the hall's floor.
        var bossSpawn = Obj("BossSpawn", x: 4, y: 4);

        // Player
        var player = Obj("Player", x: 9, y: 9, tag: "Player", layer: 9);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>();
        // A smaller trigger child of radius 0.4 sits beside the solid circle on the root.
        Add<CircleCollider2D>(Obj("Body", player.transform), c => { c.isTrigger = true; c.radius = 0.4f; });
        var playerDetector = player.AddComponent<AudioLoudnessDetector>();
        var playerCalculator = Add<LoudnessCalculator>(player, c => c.detector = playerDetector);
        // Hurt sounds and footsteps use separate sources, one on the root and one on a child, so
        // one doesn't cut off the other.
        var hurt = Source(player);
        var steps = Source(Obj("Footsteps", player.transform));
        Add<Player>(player, p =>
        {
            p.loudnessCalculator = playerCalculator;
            p.canvas = canvas;
            p.gameOverScreen = gameOver;
            p.leftPS = Obj("LeftFoot", player.transform).AddComponent<ParticleSystem>();
            p.rightPS = Obj("RightFoot", player.transform).AddComponent<ParticleSystem>();
            p._audioSource = hurt;
            p.footPrintAudio = steps;
            // Clip lengths are in seconds, so the walk clip lasts 0.4 s and the run clip 0.3 s.
            p.hurtClip = Clip("Hurt");
            p.walkClip = Clip("Walk", 0.4f);
            p.runClip = Clip("Run", 0.3f);
        });

        // Managers
        var manager = Obj("GameManager");
        var escape = manager.AddComponent<EscapeSystem>();
        var pauseManager = manager.AddComponent<PauseManager>();
        var menu = manager.AddComponent<MenuManager>();
        var pools = manager.AddComponent<ObjectPoolManager>();
        // The pool fields are not public, so Set writes them by name. The pools hold 100 wave
        // particles, 20 hit lights and 50 particle positions.
        Set(pools, "waveParticle", Pool("WaveParticlePool", WaveParticlePrefab(), 100));
        Set(pools, "hitLight", Pool("HitLightPool", HitLightPrefab(), 20));
        // PooledObject goes on first here, and Prefab then adds ParticlePosition.
        Set(pools, "particlePosition", Pool("ParticlePositionPool", Prefab(Add<PooledObject>(Obj("ParticlePosition"), null).gameObject, typeof(ParticlePosition)), 50));
        Source(manager);
        Add<CrawlerBehavior>(manager, c =>
        {
            c.crawlerPrefab = CrawlerPrefab();
            c.canvas = canvas;
            c.outputAudioMixerGroup = Sfx;
            c.player = player;
            c.escapeSystem = escape;
            c.audioClips = new[] { Clip("Crawl1", 3), Clip("Crawl2", 3), Clip("Crawl3", 3), Clip("Crawl4", 3), Clip("Swarm", 2) };
        });

        // These references are filled in after the pause hierarchy exists. ChangeContent(false) is
        // the Settings button's action and ChangeContent(true) the Back button's.
        pauseManager.pause = pause;
        pauseManager.defaultObject = pauseDefault;
        pauseManager.settingObject = pauseSettings;
        pauseManager.escapeSystem = escape;
        pauseManager.activeDevicesText = Text("Devices", pauseDefault.transform, "0/3");
        Button<PauseButtonEffect>("Settings", pauseDefault.transform, () => pauseManager.ChangeContent(false));
        Button<PauseButtonEffect>("Title", pauseDefault.transform, () => menu.ChangeScene("TitleScene"));
        Button<PauseButtonEffect>("Back", pauseSettings.transform, () => pauseManager.ChangeContent(true));
        Button<PauseButtonEffect>("Reset", pauseSettings.transform, pauseManager.ResetPopup);
        // Both end screens get Retry and Title buttons with the same names. Commands tells them
        // apart by which screen is active.
        foreach (var screen in new[] { gameOver, gameClear })
        {
            Button<ButtonEffect>("Retry", screen.transform, () => menu.ChangeScene("GameScene"));
            Button<ButtonEffect>("Title", screen.transform, () => menu.ChangeScene("TitleScene"));
        }

        // Enemies keep to the corridors, clear of the rooms where devices and radios go.
        var enemies = Obj("Enemies");
        var patrol = Obj("PatrolPoints");
        // Minion stands in the corridor from the hall to room 1 (x 20 to 31) and patrols between x
        // 22 and 30 on its middle row.
        var minion = Enemy<Minion>(Obj("Minion", enemies.transform, 26, 9, "Minion", 8), player);
        minion.GetComponent<AgentMovement>().patrol_targets = new[] { Obj("Patrol1", patrol.transform, 22, 9), Obj("Patrol2", patrol.transform, 30, 9) };
        // Spawner stands mid-corridor between room 1 and room 2, whose corridor runs from x 58 to
        // 69.
        var spawner = Enemy<Spawner>(Obj("Spawner", enemies.transform, 64, 9, "Spawner", 8), player);
        // The spawned minion is a bare root object with no player set. It becomes the prefab the
        // spawner is given.
        var spawned = Enemy<SpawnedMinion>(new GameObject("SpawnedMinion") { tag = "Minion", layer = 8 }, null);
        spawner.minion = Prefab(spawned.gameObject);
        // Mimic sits mid-corridor between room 2 and room 3, whose corridor runs from x 96 to 107.
        var mimicObject = Obj("Mimic", enemies.transform, 102, 9, "Mimic", 8);
        Anim(mimicObject, ("To_Radio", 0.5f, null), ("To_Generator", 0.5f, null), ("From_Radio_To_Minion", 0.5f, null), ("From_Generator_To_Minion", 0.5f, null));
        mimicObject.AddComponent<MimicTransform>();
        // The solid box is added before Enemy<Mimic>, so Enemy adds no collider of its own. The
        // second box is the trigger range.
        var mimicBody = mimicObject.AddComponent<BoxCollider2D>();
        var mimicRange = Add<BoxCollider2D>(mimicObject, c => c.isTrigger = true);
        var mimic = Enemy<Mimic>(mimicObject, player);
        mimic.itemSprites = new[] { new Sprite("Radio", 1f, 0.6f), new Sprite("Generator", 1.2f, 1.2f) };
        mimic.mimicSprties = new Sprite("Mimic", 1f, 0.7f);
        mimic.boxCollider = mimicBody;
        mimic.triggerCollider = mimicRange;

        // Level analysis and placement
        var placement = Obj("RandomPlacement");
        Obj("Wall", placement.transform);
        var planes = Obj("Plane", placement.transform);
        // The spawner and RandomPlacement share the same Plane parent.
        spawner.parentPlane = planes;
        var surface = Obj("NavMesh").AddComponent<NavMeshSurface>();
        Add<Test>(surface.gameObject, t => t.surface = surface);
        var boss = BossPrefab();
        Add<RandomPlacement>(placement, p =>
        {
            p.devicePrefab = DevicePrefab();
            p.metalDetectorPrefab = DetectorPrefab();
            p.radioPrefab = RadioPrefab();
            // Wall tiles carry the Wall tag and layer 6, so they fall under the wallLayer mask
            // below.
            p.wallTilePrefab = Prefab(Sprite(Add<BoxCollider2D>(new GameObject("WallTile") { tag = "Wall", layer = 6 }, null).gameObject, Color.gray).gameObject);
            p.gridObject = grid;
            p.PlanePrefab = Prefab(Sprite(new GameObject("Plane"), new Color(0.1f, 0.1f, 0.1f)).gameObject);
            p.escapeSystem = escape;
            // GetMask finds these names only because Register named layers 6 and 7.
            p.wallLayer = LayerMask.GetMask("Wall");
            p.connectLayer = LayerMask.GetMask("Connect");
            p.startingPoint = new Vector2(9, 9);
            p.door = door;
            p.bossNullSpawnPos = bossSpawn;
            p.enemiesPos = enemies;
            p.patrolPos = patrol;
            p.surface = surface;
        });
        // The escape system gets the same boss prefab source, boss spawn point and door that
        // placement uses.
        escape.nullPrefab = boss;
        escape.spawnPoint = bossSpawn.transform;
        escape.door = door;

        // Props
        var prop = Obj("Crate", x: 15, y: 4);
        prop.AddComponent<BoxCollider2D>();
        Add<FadeObject>(prop, f => f.spriteRenderers = new[] { Sprite(prop, new Color(0.6f, 0.5f, 0.3f)) });
        var radio = Obj("OldRadio", x: 3, y: 15);
        Sprite(Obj("Knob", radio.transform), Color.white);
        radio.AddComponent<BoxCollider2D>();
        radio.AddComponent<RadioSystem>();
    }

    /// <summary>
    /// Adds what every enemy shares in a fixed order and adds T last, so its callback can hand T
    /// the Roar child's source. A collider already on g is kept. A null player leaves playerPositon
    /// null.
    /// </summary>
    static T Enemy<T>(GameObject g, GameObject player) where T : Enemy
    {
        g.AddComponent<NavMeshAgent>();
        g.AddComponent<EnemyState>();
        g.AddComponent<AgentMovement>();
        if (g.GetComponent<Collider2D>() == null) g.AddComponent<BoxCollider2D>();
        Source(g);
        Sprite(g, new Color(0.5f, 0, 0));
        var roar = Source(Obj("Roar", g.transform));
        return Add<T>(g, e =>
        {
            e.roarAudioSource = roar;
            e.walkClip = Clip("EnemyWalk");
            e.roarClip = Clip("Roar", 2);
            e.playerPositon = player?.transform;
        });
    }

    /// <summary>
    /// Wave particles sit on layer 10, which Register keeps from colliding with itself. A
    /// bounciness of 1 makes them rebound off walls without losing speed.
    /// </summary>
    static GameObject WaveParticlePrefab()
    {
        var g = new GameObject("WaveParticle") { tag = "WaveParticle", layer = 10 };
        g.AddComponent<Rigidbody2D>();
        Add<CircleCollider2D>(g, c => { c.radius = 0.1f; c.sharedMaterial = new PhysicsMaterial2D { bounciness = 1 }; });
        g.AddComponent<TrailRenderer>();
        // nameof keeps the field name in step with WaveParticle.animVol if that field is renamed.
        g.AddComponent<Animator>().AddState("FadeOut", 1f, "FadeAnimationEnd", nameof(WaveParticle.animVol), 1f, 0f);
        // The scripts go on only after the colliders, trail and animator exist.
        return Prefab(g, typeof(WaveParticle), typeof(PooledObject));
    }

    static GameObject HitLightPrefab()
    {
        var g = new GameObject("HitLight");
        Sprite(g, Color.white);
        Anim(g, ("FadeIn", 0.2f, "FadeInAnimationEnd"), ("FadeOut", 0.5f, "FadeOutAnimationEnd"));
        Add<CircleCollider2D>(g, c => c.isTrigger = true);
        return Prefab(g, typeof(HitLight), typeof(PooledObject));
    }

    static GameObject DevicePrefab()
    {
        var g = new GameObject("Device");
        Source(g);
        // The 4 by 4 trigger is the device's range and the 1.5 by 1.5 box is its solid body. Both
        // sit on the root.
        Add<BoxCollider2D>(g, c => { c.isTrigger = true; c.size = new Vector2(4, 4); });
        Add<BoxCollider2D>(g, c => c.size = new Vector2(1.5f, 1.5f));
        var sprite = Sprite(Obj("Sprite", g.transform), new Color(0.3f, 0.6f, 0.9f));
        // DeviceComplete is its own root, not a child of the device, and is turned into the prefab
        // handed to the device as completePrefab.
        var complete = new GameObject("DeviceComplete");
        Sprite(Obj("Lights", complete.transform), Color.green);
        return Prefab(Add<Device>(g, d =>
        {
            d.audioClips = new[] { Clip("RepairLoop", 2), Clip("RepairFail"), Clip("RepairComplete", 2) };
            d.outputAudioMixerGroup = Sfx;
            d.completePrefab = Prefab(complete);
            d.spriteRenderers = new[] { sprite };
        }).gameObject);
    }

    static GameObject DetectorPrefab()
    {
        var g = new GameObject("MetalDetector");
        Add<BoxCollider2D>(g, c => { c.isTrigger = true; c.size = new Vector2(3, 1); });
        // The four parts sit at x -0.5, 0.5, -1 and 1. The renderer array keeps this order:
        // adjustments first, then fixed parts.
        var renderers = new[] { ("Adjustment1", -0.5f), ("Adjustment2", 0.5f), ("FixedPart1", -1f), ("FixedPart2", 1f) }
            .Select(p => Sprite(Obj(p.Item1, g.transform, p.Item2, 0), new Color(0.1f, 0.9f, 0.1f))).ToArray();
        var source = Source(g);
        return Prefab(Add<DetectorItem>(g, d => { d._audioSource = source; d._audioClip = Clip("Beep", 0.5f); d.spriteRenderers = renderers; }).gameObject);
    }

    static GameObject RadioPrefab()
    {
        var g = new GameObject("Radio");
        Sprite(Obj("Knob", g.transform), Color.white);
        Sprite(g, new Color(0.1f, 0.9f, 0.1f));
        Add<BoxCollider2D>(g, c => { c.isTrigger = true; c.size = new Vector2(3, 3); });
        var source = Source(g);
        // The radio's static loops until stopped.
        source.loop = true;
        return Prefab(Add<RadioItem>(g, r => { r._audioSource = source; r._audioClip = Clip("Static", 2); }).gameObject);
    }

    static GameObject CrawlerPrefab()
    {
        var g = new GameObject("Crawler");
        Source(g).clip = Clip("CrawlerLoop", 2);
        var parent = g.transform;
        // Each bone is parented to the one before, so bone_1 sits at the root's origin and every
        // later bone sits 0.5 further left, ending with bone_8 at x -3.5. The leg targets for bone
        // i stay direct children of the root at x -0.5 times i, 0.5 above and 0.5 below.
        for (int i = 1; i <= 8; i++)
        {
            parent = Sprite(Obj("bone_" + i, parent, i == 1 ? 0 : -0.5f, 0), Color.black).transform;
            Obj("LeftLegTarget" + i, g.transform, -0.5f * i, 0.5f);
            Obj("RightLegTarget" + i, g.transform, -0.5f * i, -0.5f);
        }
        return Prefab(Add<CrawlerMovement>(g, c => c.moveStart = true).gameObject);
    }

    static GameObject BossPrefab()
    {
        var g = new GameObject("Null");
        g.AddComponent<Rigidbody2D>();
        Add<BoxCollider2D>(g, c => { c.isTrigger = true; c.size = new Vector2(3, 3); });
        Source(g);
        foreach (var (name, x, y) in new[] { ("Body", 0f, 0f), ("Head", 0f, 1f), ("Neck", 0f, 0.7f), ("Mouse", 0f, 1.2f), ("Spine", 0f, -0.5f),
                     ("LeftArm1", -0.8f, 0.2f), ("LeftArm2", -1.4f, 0.6f), ("LeftHand", -2f, 1f), ("RightArm1", 0.8f, 0.2f), ("RightArm2", 1.4f, 0.6f), ("RightHand", 2f, 1f) })
            Sprite(Obj(name, g.transform, x, y), new Color(0.9f, 0.9f, 0.9f));
        var leftTarget = Obj("LeftTarget", g.transform, -2, 1);
        var rightTarget = Obj("RightTarget", g.transform, 2, 1);
        var lightWall = Obj("LightWall", g.transform);
        // LightWall1 and LightWall2 start inactive at x -2 and 2, y 4.
        for (int i = 1; i <= 2; i++) Sprite(Obj("LightWall" + i, lightWall.transform, i * 4 - 6, 4, active: false), Color.white);

        // NullPositions is a separate root. Its markers and its four walls at x -3, -1, 1 and 3
        // become the positions prefab.
        var positions = new GameObject("NullPositions");
        foreach (var (name, x, y) in new[] { ("LeftPosition1", -3f, -3f), ("LeftPosition2", -3f, 0f), ("LeftPosition3", -2f, 1f), ("RightPosition1", 3f, -3f),
                     ("RightPosition2", 3f, 0f), ("RightPosition3", 2f, 1f), ("FirstBodyPos", 0f, 2f) })
            Obj(name, positions.transform, x, y);
        for (int i = 1; i <= 4; i++) Sprite(Obj("Wall" + i, positions.transform, i * 2 - 5, -4), new Color(0.5f, 0.1f, 0.1f));

        // NullBehavior is added first so the appearance component can point to it. The hands are
        // linked to it once both exist.
        var behavior = g.AddComponent<NullBehavior>();
        var appearance = Add<NullAppearanceAnimation>(g, a =>
        {
            a.audioClips = new[] { Clip("Rumble", 4), Clip("Burst", 3), Clip("Hands", 3), Clip("HandLand"), Clip("Head"), Clip("Mouth", 5) };
            a.nullBehavior = behavior;
            a.outputAudioMixerGroup = Sfx;
            a.positionsPrefab = Prefab(positions);
            a.lightWall = lightWall.transform;
            a.setLightWall = true;
        });
        // The hands are found by name among the boss's direct children, so these names must match
        // entries of the limb list above.
        var left = Hand(g, "LeftHand", leftTarget, true);
        var right = Hand(g, "RightHand", rightTarget, false);
        // Each hand is given the other, so the pair is linked both ways.
        left.otherHand = right;
        right.otherHand = left;
        behavior.appearanceAnimation = appearance;
        behavior.leftHandPositioner = left;
        behavior.rightHandPositioner = right;
        return Prefab(g);
    }

    static HandPositioner Hand(GameObject boss, string name, GameObject target, bool left)
    {
        // transform.Find matches direct children by name, and a missing child gives null, which
        // throws on .gameObject.
        var hand = boss.transform.Find(name).gameObject;
        Source(hand);
        return Add<HandPositioner>(hand, h => { h.monsterObj = boss; h.target = target.transform; h.isLeftHand = left; h.audioClips = new[] { Clip("Step") }; });
    }

    /// <summary>
    /// Each pool is its own scene object holding its prefab and size.
    /// </summary>
    static ObjectPool Pool(string name, GameObject prefab, int size) =>
        Add<ObjectPool>(Obj(name), p => { p.prefab = prefab; p.size = size; });

    // Helpers standing for the editor: objects, components and inspector values.

    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, string tag = "Untagged", int layer = 0, bool active = true)
    {
        // Tag and layer are set before parenting. SetParent with false keeps the local frame, and
        // localPosition is set afterwards, so x and y are relative to the parent: FootPrint2 lands
        // at x 4 within FootPrints. Deactivation comes last, once the object is fully placed.
        var g = new GameObject(name) { tag = tag, layer = layer };
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// The callback runs after AddComponent has returned, so anything the component runs inside
    /// AddComponent (Awake, in Unity) sees its fields unset. A null callback only adds the
    /// component.
    /// </summary>
    static T Add<T>(GameObject g, Action<T> set) where T : Component
    {
        var c = g.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Reaches fields that aren't public. A name with no such field makes GetField return null, and
    /// the call then throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// The listed scripts are added after the whole hierarchy is built, in the order given, and
    /// then the object is handed to Host.MakePrefab.
    /// </summary>
    static GameObject Prefab(GameObject g, params Type[] scripts)
    {
        foreach (var t in scripts) g.AddComponent(t);
        return Host.MakePrefab(g);
    }

    /// <summary>
    /// Clips are silent mono at 1000 samples a second, so the argument is the length in seconds:
    /// Clip("Walk", 0.4f) has 400 samples. The cast truncates any fraction of a sample.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    static AudioSource Source(GameObject g) => Add<AudioSource>(g, s => s.outputAudioMixerGroup = Sfx);

    static SpriteRenderer Sprite(GameObject g, Color color) => Add<SpriteRenderer>(g, s => s.color = color);

    static Animator Anim(GameObject g, params (string name, float length, string endEvent)[] states)
    {
        var animator = g.AddComponent<Animator>();
        foreach (var s in states) animator.AddState(s.name, s.length, s.endEvent);
        return animator;
    }

    static Image Image(string name, Transform parent, Color color) => Add<Image>(Obj(name, parent), i => i.color = color);

    static TMP_Text Text(string name, Transform parent, string text) => Add<TMP_Text>(Obj(name, parent), t => t.text = text);

    /// <summary>
    /// The label child carries the button's own name. The indexer replaces any action bound earlier
    /// to the same object.
    /// </summary>
    static GameObject Button<T>(string name, Transform parent, Action onClick) where T : Component
    {
        var button = Obj(name, parent);
        button.AddComponent<T>();
        Text("Text (TMP)", button.transform, name);
        Bindings[button] = onClick;
        return button;
    }

    static Slider Slider(string name, Transform parent, Action onChange)
    {
        var slider = Obj(name, parent).AddComponent<Slider>();
        // The value passed by the event is discarded.
        slider.onValueChanged += _ => onChange();
        return slider;
    }

    static void Wall(GameObject parent, int x0, int y0, int x1, int y1)
    {
        // Tiles are centred on whole coordinates. The object sits at the midpoint and is scaled by
        // the tile count, so Wall(-1, 19, 19, 19) is centred at (9, 19) with width 21 and covers x
        // -1.5 to 19.5.
        var wall = Obj($"Wall_{x0}_{y0}", parent.transform, (x0 + x1) / 2f, (y0 + y1) / 2f, "Wall", 6);
        wall.transform.localScale = new Vector3(x1 - x0 + 1, y1 - y0 + 1, 1);
        wall.AddComponent<BoxCollider2D>();
        Sprite(wall, Color.gray);
    }

    static void Doorway(GameObject parent, int x0, int y0, int x1, int y1)
    {
        // Doorways sit on layer 7, Connect. They are triggers with no sprite, so they stay
        // invisible and don't block movement.
        var doorway = Obj($"Doorway_{x0}_{y0}", parent.transform, (x0 + x1) / 2f, (y0 + y1) / 2f, "Untagged", 7);
        doorway.transform.localScale = new Vector3(x1 - x0 + 1, y1 - y0 + 1, 1);
        doorway.AddComponent<BoxCollider2D>().isTrigger = true;
    }
}
