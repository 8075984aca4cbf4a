/*
 * Registers one builder per scene index with the frame host. Index 1 makes a lone EndGame object,
 * and index 0 builds the whole level in code. Objects come from a chain of helpers: Sprite places
 * an object with a blank sprite, Box adds a collider, layer and tag, and Item, Enemy and
 * LadderPart add each kind's scripts and animator events. Settings held in non-public fields are
 * filled through Set by reflection, before the host calls Awake on the new objects. Register must
 * run before the first step that loads a scene, since that step looks the builder up by index.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds the two scenes as Unity's scene files would: the level (build index 0) and the end (1).
/// Sprites are blank placeholders.
/// </summary>
public static class Level
{
    /// <summary>
    /// Each layer number serves both as GameObject.layer and as a bit position in masks: Ground
    /// with MovingPlatform gives 1 &lt;&lt; 6 | 1 &lt;&lt; 9 = 64 + 512 = 576.
    /// </summary>
    public const int EnemiesLayer = 3;
    public const int GroundLayer = 6;
    public const int PlayerLayer = 7;
    public const int MovingPlatformLayer = 9;
    public const int HazardLayer = 10;

    public static void Register()
    {
        Frames.AddScene(0, BuildLevel);
        Frames.AddScene(1, () => new GameObject("EndGame").AddComponent<EndGame>());
    }

    private static void BuildLevel()
    {
        var player = Box("Player", 0, 0.5f, 0.8f, 1, PlayerLayer).AddComponent<Player>();
        var body = player.gameObject.AddComponent<Rigidbody2D>();
        body.gravityScale = 3;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        // With no trigger given, this footstep event repeats every 0.3 s of animator time while
        // the SpeedX float is above 0. At the host's 0.02 s per frame and speed 1, that is once
        // every 15 frames.
        player.gameObject.AddComponent<Animator>().AddEvent("Footstep", 0.3f, whileAbove: "SpeedX");
        // The moving platform layer is included so the player counts the platform as ground, while
        // the slime's and the bullet's masks below hold only the Ground layer.
        Set(player, "_groundLayer", (LayerMask)(1 << GroundLayer | 1 << MovingPlatformLayer));
        // The check point sits at local y -0.5, the bottom edge of the player's box, which spans y
        // 0 to 1 and starts on the ground top at y 0.
        Set(player, "_checkGround", Child(new GameObject("CheckGround"), player.transform, 0, -0.5f));
        // Parented at z -10, the camera follows the player, and Program takes its position as the
        // centre of the reported view.
        Child(new GameObject("Main Camera"), player.transform, 0, 0, -10).gameObject.AddComponent<Camera>();
        foreach (var sound in new[] { "_footstepsSound", "_jumpSound", "_hurtSound", "_shootSound" })
        {
            Set(player, sound, player.gameObject.AddComponent<AudioSource>());
        }
        Set(player, "_dustParticle", player.gameObject.AddComponent<ParticleSystem>());
        Set(player, "_damageParticle", player.gameObject.AddComponent<ParticleSystem>());
        Set(player, "_ammoesText", Text("Ammo", "2"));
        Set(player, "_coinsText", Text("Coins", "0"));
        Set(player, "_jumpText", Text("JumpPowerUp", "Higher jumps!", false));
        Set(player, "_notEnoughCoinsText", Text("NotEnoughCoins", "Collect 25 coins to finish", false));
        Set(player, "_introduction", Text("Introduction", "Arrows run and climb, Space jumps, Ctrl shoots, E pulls a lever"));
        var onLand = new UnityEvent();
        onLand.AddListener(player.IsOnLandEvent);
        Set(player, "OnLand", onLand);

        var livesBar = new GameObject("LivesBar");
        for (int i = 0; i < 5; i++)
        {
            Child(new GameObject("Heart"), livesBar.transform, i, 0);
        }
        livesBar.AddComponent<LivesBar>();

        // Ground from x -10 to 24 and 28 to 80, and 92 to 102 past the moving platform's gap.
        Box("Ground", 7, -0.5f, 34, 1, GroundLayer);
        Box("Ground", 54, -0.5f, 52, 1, GroundLayer);
        Box("Ground", 97, -0.5f, 10, 1, GroundLayer);
        Box("DeathZone", 45, -10, 150, 2, tag: "DeathZone", trigger: true);
        Box("Hazard", 31, 0.25f, 1, 0.5f, HazardLayer);
        Box("Finish", 96, 1, 1, 2, tag: "Finish", trigger: true);

        var checkpoint = Box("Checkpoint", 34, 1, 1, 2, trigger: true);
        checkpoint.AddComponent<AudioSource>();
        Set(checkpoint.AddComponent<SaveSystem>(), "_saveText", Text("SaveText", "Game saved", false));

        Item("Ammo", 2);
        Item("HitPoint", 3);
        Item("JumpUp", 4);
        // The two rows put 12 coins at x 6 to 17 and 14 at x 37 to 50, 26 in all, one more than
        // the 25 the finish message asks for.
        for (int x = 6; x <= 17; x++)
        {
            Item("Coin", x);
        }
        for (int x = 37; x <= 50; x++)
        {
            Item("Coin", x);
        }

        var rat = Enemy<RatController>("Rat", 20, 0.5f, 1);
        rat.PositionOfPatrolling = 2;
        // The patrol point is made with no parent at world (20, 0.5), so it stays put while the
        // rat moves.
        Set(rat, "_patrollingPoint", Child(new GameObject("RatPoint"), null, 20, 0.5f));
        Set(Enemy<EagleController>("Eagle", 55, 3, 0), "_patrollingPoint", Child(new GameObject("EaglePoint"), null, 55, 3));
        var worm = Enemy<WormController>("Worm", 62, 0.5f, 1);
        Set(worm, "_shootSound", worm.gameObject.AddComponent<AudioSource>());
        Set(worm, "_bulletColor", Color.red);
        Set(worm, "_bulletSprite", new Sprite());
        var slime = Enemy<SlimeController>("Slime", 69, 0.5f, 1);
        slime.GetComponent<Animator>().AddEvent("Move", 1);
        Set(slime, "_leftPoint", 66f);
        Set(slime, "_rightPoint", 72f);
        Set(slime, "_jumpLength", 2f);
        Set(slime, "_jumpHeight", 4f);
        Set(slime, "_groundLayer", (LayerMask)(1 << GroundLayer));

        LadderPart("Ladder", 2.5f, 5, "complete");
        LadderPart("LadderBottom", 0.25f, 0.5f, "bottom");
        LadderPart("LadderTop", 5.25f, 0.5f, "top");

        // Spanning x 24.1 to 27.9 with its top at y 0, the falling platform bridges the gap
        // between ground ending at 24 and ground starting at 28.
        var falling = Box("FallingPlatform", 26, -0.25f, 3.8f, 0.5f, GroundLayer);
        falling.AddComponent<Rigidbody2D>().isKinematic = true;
        Set(falling.AddComponent<FallingPlatform>(), "_fallDelay", 0.5f);

        // The platform is 3 wide. At its left point 81.5 it spans 80 to 83, meeting the ground's
        // end at 80. At its right point 90.5 it spans 89 to 92, meeting the last ground's start.
        var platform = Box("MovingPlatform", 81.6f, -0.25f, 3, 0.5f, MovingPlatformLayer).AddComponent<MovingPlatform>();
        Set(platform, "_leftPoint", 81.5f);
        Set(platform, "_rightPoint", 90.5f);
        Set(platform, "_ableToChangeDirection", true);
        var lever = Sprite("Lever", 77, 0.5f).AddComponent<LeverArm>();
        Child(Text("PressE", "Press E", false).gameObject, lever.transform, 0, 1);
        Set(lever, "_isOnSprite", new Sprite());
        Set(lever, "_platform", platform);

        Set(Sprite("Sky", 0, 4).AddComponent<Parallax>(), "_parallaxStrenght", 0.1f);
        Set(Sprite("Hills", 0, 2).AddComponent<Parallax>(), "_parallaxStrenght", 0.5f);

        // The bullet is built whole, child sprite included, before AddPrefab takes it and its
        // direct children out of the scene's objects. It is therefore never woken or drawn and
        // serves only as the template that Resources.Load returns for "Bullet".
        var bullet = new GameObject("Bullet");
        Set(bullet.AddComponent<Bullet>(), "_groundLayer", (LayerMask)(1 << GroundLayer));
        Child(Sprite("Bullet", 0, 0), bullet.transform, 0, 0);
        var bulletBox = bullet.AddComponent<BoxCollider2D>();
        bulletBox.size = new Vector2(0.2f, 0.2f);
        bulletBox.isTrigger = true;
        bullet.AddComponent<Rigidbody2D>().isKinematic = true;
        Frames.AddPrefab("Bullet", bullet);
    }

    private static void Item(string tag, float x)
    {
        var item = Box(tag, x, 0.5f, 0.5f, 0.5f, tag: tag, trigger: true);
        item.AddComponent<AudioSource>();
        item.AddComponent<Animator>().AddEvent("Destroy", 0.5f, trigger: "PickUp");
        item.AddComponent<CollectableItems>();
    }

    private static T Enemy<T>(string name, float x, float y, float gravityScale) where T : EnemiesController, new()
    {
        var enemy = Box(name, x, y, 1, 1, EnemiesLayer);
        enemy.AddComponent<AudioSource>();
        var body = enemy.AddComponent<Rigidbody2D>();
        body.gravityScale = gravityScale;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        enemy.AddComponent<Animator>().AddEvent("Destroying", 0.5f, trigger: "Death");
        return enemy.AddComponent<T>();
    }

    private static void LadderPart(string name, float y, float height, string part)
    {
        var ladder = Box(name, -5, y, 1, height, trigger: true).AddComponent<Ladder>();
        // The part name must match a member of the field's enum type, or Enum.Parse throws
        // ArgumentException. Set can't do this because the string must first be parsed against
        // that type.
        var field = typeof(Ladder).GetField("_part", BindingFlags.Instance | BindingFlags.NonPublic);
        field.SetValue(ladder, Enum.Parse(field.FieldType, part));
    }

    private static GameObject Box(string name, float x, float y, float width, float height, int layer = 0, string tag = "Untagged", bool trigger = false)
    {
        var gameObject = Sprite(name, x, y);
        gameObject.layer = layer;
        gameObject.tag = tag;
        var box = gameObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return gameObject;
    }

    private static GameObject Sprite(string name, float x, float y)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, y);
        gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite();
        return gameObject;
    }

    private static TextMeshProUGUI Text(string name, string text, bool enabled = true)
    {
        var textMesh = new GameObject(name).AddComponent<TextMeshProUGUI>();
        textMesh.text = text;
        textMesh.enabled = enabled;
        return textMesh;
    }

    private static Transform Child(GameObject gameObject, Transform parent, float x, float y, float z = 0)
    {
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = new Vector3(x, y, z);
        return gameObject.transform;
    }

    // Fills a serialized field, as the scene file does before Awake.
    private static void Set(object target, string field, object value)
    {
        // GetField returns null for an unknown name, which throws NullReferenceException here. A
        // value that is not assignable to the field type makes SetValue throw, which is why the
        // masks are cast to LayerMask and the slime's points are written as float literals.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
