/*
 * Plays one level frame by frame and checks it. The constructor points
 * Application.persistentDataPath at a fresh temporary folder, registers the level, loads scene 0,
 * runs one frame and keeps the player singleton; Dispose deletes the folder. Each test moves
 * objects with Place, advances time with Run while holding keys, and reads private fields by
 * reflection through Get and UI texts by GameObject name through Text. The tests share static
 * state (Frames, Application, the singletons), so the assembly attribute makes them run one at a
 * time. The worm's two-second interval takes 100 frames, so these counts take one frame as 0.02
 * seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the level as the example builds it, one frame at a time, with keys held.
public class LevelTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and never sees
    /// another test's SaveGame.data.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly Player _player;

    public LevelTests()
    {
        // Set before the scene loads, so the save file is written to and read from this test's
        // folder only.
        Application.persistentDataPath = _folder;
        Level.Register();
        SceneManager.LoadScene(0);
        Run(1);
        // This holds the first player only; tests in which the level reloads read
        // Player.SingletonInstance again.
        _player = Player.SingletonInstance;
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void RunningMovesThePlayerAndTurningFlipsItWithDust()
    {
        Run(50, KeyCode.RightArrow);
        Assert.InRange(_player.transform.position.x, 4.5f, 5.5f);
        // Running straight raises no dust; the dust starts only when the player turns, which is
        // checked after two frames of LeftArrow.
        Assert.False(Get<ParticleSystem>(_player, "_dustParticle").isPlaying);

        Run(2, KeyCode.LeftArrow);
        // A localScale.x of -1 is the player facing left.
        Assert.Equal(-1, _player.transform.localScale.x);
        Assert.True(Get<ParticleSystem>(_player, "_dustParticle").isPlaying);
    }

    [Fact]
    public void JumpingLiftsThePlayerAndLandingClearsJumpingAndFalling()
    {
        var animator = _player.GetComponent<Animator>();
        Run(1, KeyCode.Space);
        Run(30);
        Assert.True(_player.transform.position.y > 2);
        Assert.True(Get<AudioSource>(_player, "_jumpSound").isPlaying);
        // After 31 frames the player is past the peak and coming down, so both flags are set at
        // once.
        Assert.True(animator.GetBool("Jumping") && animator.GetBool("Falling"));

        Run(40);
        // 0.5 is the ground height that Place also uses, so after 40 more frames the player has
        // landed.
        Assert.InRange(_player.transform.position.y, 0.45f, 0.55f);
        Assert.False(animator.GetBool("Jumping") || animator.GetBool("Falling"));
    }

    [Fact]
    public void ShotsFlyTheWayThePlayerFacesSpendAmmoAndKillTheEnemyTheyHit()
    {
        var rat = Find<RatController>();
        Place(_player, 14);
        // One frame facing left comes first, so the shot on the next frame leaves leftward.
        Run(1, KeyCode.LeftArrow);
        Run(1, KeyCode.LeftArrow, KeyCode.LeftControl);
        var leftShot = Find<Bullet>();
        // Ammo starts at 2, so one shot shows 1 and the second shows 0.
        Assert.Equal("1", Text("Ammo").text);
        // Running right afterwards does not turn the earlier shot: it is still left of 13.5, below
        // the 14 it started from.
        Run(5, KeyCode.RightArrow);
        Assert.True(leftShot.transform.position.x < 13.5f);

        Run(1, KeyCode.LeftControl);
        var rightShot = Object.FindObjectsOfType<Bullet>().Single(b => b != leftShot);
        Run(5);
        Assert.True(rightShot.transform.position.x > _player.transform.position.x + 0.4f);
        // 40 more frames let the right-hand shot reach the rat, which patrols around x 20; the
        // bullet that hits is destroyed.
        Run(40);
        Assert.True(Dead(rat));
        Assert.DoesNotContain(rightShot, Object.FindObjectsOfType<Bullet>());
        Assert.Equal("0", Text("Ammo").text);
    }

    [Fact]
    public void ClimbingTheLadderTurnsGravityOffUntilItsTopAndSpaceLeavesIt()
    {
        var body = _player.GetComponent<Rigidbody2D>();
        Place(_player, -5);
        // Two frames without keys come before climbing starts.
        Run(2);
        Run(150, KeyCode.UpArrow);
        Assert.Equal(0, body.gravityScale);
        // After 150 frames of UpArrow the player is held near 4.5, the top of the ladder, with
        // gravity off; Space then brings back the usual gravity scale of 3.
        Assert.InRange(_player.transform.position.y, 4.4f, 4.6f);

        Run(1, KeyCode.Space);
        Assert.Equal(3, body.gravityScale);
        Assert.False(_player.GetComponent<Animator>().GetBool("Climbing"));
    }

    [Fact]
    public void PickUpsDoTheirPartAndAreGoneAfterTheirAnimation()
    {
        // Starting at 4 lets the heart pick-up show as 5; at full health it is not taken.
        _player.HitPoint = 4;
        Run(60, KeyCode.RightArrow);
        // 30 frames with no keys let the pick-up animations finish, so no collectable is left west
        // of x 7.
        Run(30);
        Assert.Equal(3, _player.Ammoes);
        Assert.Equal(5, _player.HitPoint);
        Assert.Equal(1, _player.Coins);
        Assert.True(Text("JumpPowerUp").enabled);
        // The jump power-up sets the private _jumpForce to 1000.
        Assert.Equal(1000f, Get<float>(_player, "_jumpForce"));
        Assert.DoesNotContain(Object.FindObjectsOfType<CollectableItems>(), item => item.transform.position.x < 7);
    }

    [Fact]
    public void AWormsBulletTheHazardAndAnEnemyFromTheSideEachCostAHitPointShownByTheHearts()
    {
        Place(_player, 60);
        // 110 frames covers the worm's first shot at frame 100 and the bullet's flight; HP drops
        // from 5 to 4.
        Run(110);
        Assert.Equal(4, _player.HP);

        // 50 frames, one second, outlasts the immunity after a hurt before the hazard at about x
        // 30 is touched.
        Run(50);
        Place(_player, 29.5f);
        Run(20, KeyCode.RightArrow);
        Assert.Equal(3, _player.HP);

        Place(_player, 12);
        // Another 55 frames of immunity pass before the rat is met from the side, 0.85 left of it.
        Run(55);
        var rat = Find<RatController>();
        Place(_player, rat.transform.position.x - 0.85f);
        Run(2);
        Assert.Equal(2, _player.HP);
        var hearts = LivesBar.SingletonInstance.transform;
        // The LivesBar has five heart children, and the number of active ones equals HP, here 2.
        Assert.Equal(2, Enumerable.Range(0, 5).Count(i => hearts.GetChild(i).gameObject.activeSelf));
    }

    [Fact]
    public void LandingOnAnEnemyKillsItAndBouncesThePlayer()
    {
        var rat = Find<RatController>();
        // Two units above the rat, the player falls onto it within 15 frames, kills it and bounces
        // up, with no loss of HP.
        _player.transform.position = rat.transform.position + new Vector3(0, 2);
        Run(15);
        Assert.True(Dead(rat));
        Assert.False(rat.GetComponent<Collider2D>().enabled);
        Assert.True(_player.GetComponent<Rigidbody2D>().velocity.y > 0);
        Assert.Equal(5, _player.HP);
        // 30 more frames let the death play out, after which the rat is destroyed.
        Run(30);
        Assert.DoesNotContain(rat, Object.FindObjectsOfType<RatController>());
    }

    [Theory]
    [InlineData("Rat", 20, 2)]
    [InlineData("Eagle", 55, 5)]
    public void EnemiesPatrolAroundTheirPointChaseANearPlayerAndGoBack(string name, float point, float reach)
    {
        var enemy = Find<EnemiesController>(name).transform;
        float least = point;
        for (int i = 0; i < 200; i++)
        {
            Run(1);
            least = Math.Min(least, enemy.position.x);
            // For the rat (point 20, reach 2) this keeps it between 17.9 and 22.1 at every frame.
            Assert.InRange(enemy.position.x, point - reach - 0.1f, point + reach + 0.1f);
        }
        // The enemy must reach near the left end, below point - reach + 0.2, and come back at
        // least one unit.
        Assert.True(least < point - reach + 0.2f && enemy.position.x > least + 1);

        for (int i = 0; i < 8; i++)
        {
            // The player is placed 2.5 left of the enemy every 20 frames, so the enemy chases it
            // past its patrol range, for the rat below 16.
            Place(_player, enemy.position.x - 2.5f);
            Run(20);
        }
        Assert.True(enemy.position.x < point - reach - 2);

        float chased = enemy.position.x;
        // At x -8 the player is out of reach, so within 50 frames the enemy turns back right by
        // more than one unit.
        Place(_player, -8);
        Run(50);
        Assert.True(enemy.position.x > chased + 1);
    }

    [Fact]
    public void TheSlimeHopsToOneEndTurnsAndHopsBackOnlyFromTheGround()
    {
        var slime = Find<SlimeController>();
        // 69 starts above the slime's start point, so least is set by the first frames of hopping.
        float least = 69;
        for (int i = 0; i < 300; i++)
        {
            Run(1);
            least = Math.Min(least, slime.transform.position.x);
        }
        // Within 300 frames the slime hops left to 65 to 66; within 200 more it has turned and
        // gone past 70.
        Assert.InRange(least, 65, 66);
        Run(200);
        Assert.True(slime.transform.position.x > 70);

        var body = slime.GetComponent<Rigidbody2D>();
        // Lifted three units, the slime is airborne after one frame, and calling its Move then
        // leaves the velocity unchanged.
        slime.transform.position += new Vector3(0, 3);
        Run(1);
        var flying = body.velocity;
        slime.gameObject.SendMessage("Move");
        Assert.Equal(flying, body.velocity);
    }

    [Fact]
    public void TheWormFacesThePlayerAndShootsEveryTwoSecondsInItsBulletColour()
    {
        var worm = Find<WormController>();
        Assert.Equal(100, FramesUntilAShotFrom(worm));
        // With the player to its left the worm keeps flipX false; at x 66, right of it, flipX
        // turns true.
        Assert.False(worm.GetComponent<SpriteRenderer>().flipX);
        var shot = Find<Bullet>();
        Assert.Equal(Color.red, shot.SpriteRenderer.color);
        Assert.True(Get<AudioSource>(worm, "_shootSound").isPlaying);

        Place(_player, 66);
        Assert.Equal(100, FramesUntilAShotFrom(worm));
        Assert.True(worm.GetComponent<SpriteRenderer>().flipX);
        var second = Object.FindObjectsOfType<Bullet>().Single(b => b != shot);
        Run(5);
        // The second shot goes right: after 5 frames it is past 62.5.
        Assert.True(second.transform.position.x > 62.5f);
    }

    [Fact]
    public void ELeverStartsTheMovingPlatformThatCarriesThePlayer()
    {
        var platform = Find<MovingPlatform>();
        Place(_player, 77.5f);
        Run(1, KeyCode.E);
        // Within one unit of the lever, E sets the platform's SpeedX to 2.5.
        Assert.Equal(2.5f, platform.SpeedX);

        Place(_player, 81.6f);
        Run(10);
        // Standing on the moving platform makes the player its child, so the player moves with it.
        Assert.Same(platform.transform, _player.transform.parent);
        float start = _player.transform.position.x;
        Run(100);
        // 100 frames is two seconds, at 2.5 units per second about 5 units, with 0.2 allowed
        // either way.
        Assert.InRange(_player.transform.position.x - start, 4.8f, 5.2f);
    }

    [Fact]
    public void TheFallingPlatformFallsAfterItsDelayOnceLandedOnAndIsGoneTwoSecondsLater()
    {
        var platform = Find<FallingPlatform>();
        var body = platform.GetComponent<Rigidbody2D>();
        // Dropped from 1.5 onto the platform, the player is moved away after 20 frames; the delay
        // counts from the landing, not from how long the player stays.
        _player.transform.position = new Vector3(26, 1.5f);
        Run(20);
        Place(_player, 12);
        Run(10);
        // Counting from the landing frames: still kinematic at 30, falling by 45, still there at
        // 105, destroyed by 120.
        Assert.True(body.isKinematic);
        Run(15);
        Assert.False(body.isKinematic);
        Assert.True(platform.transform.position.y < -0.3f);
        Run(60);
        Assert.Contains(platform, Object.FindObjectsOfType<FallingPlatform>());
        Run(15);
        Assert.DoesNotContain(platform, Object.FindObjectsOfType<FallingPlatform>());
    }

    [Fact]
    public void TheCheckpointSavesPositionHitPointsAndAmmoAndShowsItsTextForThreeSeconds()
    {
        _player.HitPoint = 3;
        _player.Ammoes = 4;
        Place(_player, 33);
        // Three frames of RightArrow from 33 reach the checkpoint, so the saved x lies between 33
        // and 33.3.
        Run(3, KeyCode.RightArrow);
        var save = JsonDocument.Parse(File.ReadAllText(Path.Combine(_folder, "SaveGame.data"))).RootElement;
        Assert.Equal(3, save.GetProperty("HP").GetInt32());
        Assert.Equal(4, save.GetProperty("Ammoes").GetInt32());
        Assert.InRange(save.GetProperty("Position").GetProperty("x").GetSingle(), 33, 33.3f);
        Assert.True(Text("SaveText").enabled);
        Assert.True(Find<SaveSystem>().GetComponent<AudioSource>().isPlaying);
        // SaveText stays on at 148 frames and is off by 158, matching three seconds, 150 frames.
        Run(145);
        Assert.True(Text("SaveText").enabled);
        Run(10);
        Assert.False(Text("SaveText").enabled);
    }

    [Fact]
    public void DeathReloadsTheLevelBeforeTheCheckpointAndRestoresTheSaveAfterIt()
    {
        // Falling to y -9.5 before any save reloads the scene, so a new Player singleton replaces
        // the old one; HitPoint 0 does the same.
        _player.transform.position = new Vector3(0, -9.5f);
        Run(2);
        var second = Player.SingletonInstance;
        Assert.NotSame(_player, second);
        second.HitPoint = 0;
        Run(2);
        var third = Player.SingletonInstance;
        Assert.NotSame(second, third);

        Place(third, 34);
        Run(1);
        third.Ammoes = 0;
        third.HitPoint = 0;
        // Once the checkpoint at 34 has saved (HP 5, Ammo 2), a death keeps the same Player and
        // restores the saved values and position instead of reloading.
        Run(1);
        Assert.Equal((5, 2, 34f), (third.HitPoint, third.Ammoes, third.transform.position.x));
        third.HitPoint = 1;
        third.transform.position = new Vector3(45, -9.5f);
        Run(2);
        Assert.Same(third, Player.SingletonInstance);
        Assert.Equal((5, 34f), (third.HitPoint, third.transform.position.x));
    }

    [Fact]
    public void TheFinishWith25CoinsLoadsTheEndSceneWhichQuitsFiveSecondsLater()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        _player.Coins = 25;
        Place(_player, 95.2f);
        Run(3);
        Assert.Empty(Object.FindObjectsOfType<Player>());
        Assert.Single(Object.FindObjectsOfType<EndGame>());
        // The end scene quits after five seconds: not at 243 frames, and by 253.
        Run(240);
        Assert.False(quit);
        Run(10);
        Assert.True(quit);
    }

    [Fact]
    public void ABackgroundLayerMovesByItsStrengthTimesTheCameraMove()
    {
        var sky = Find<Parallax>("Sky").transform;
        var hills = Find<Parallax>("Hills").transform;
        var camera = Camera.main.transform;
        var (sky0, hills0, camera0) = (sky.position.x, hills.position.x, camera.position.x);
        Run(40, KeyCode.RightArrow);
        float moved = camera.position.x - camera0;
        Assert.True(moved > 3);
        // The sky moves 0.1 and the hills 0.5 of the camera's move, compared to 3 decimal places.
        Assert.Equal(moved * 0.1f, sky.position.x - sky0, 3);
        Assert.Equal(moved * 0.5f, hills.position.x - hills0, 3);
    }

    [Fact]
    public void TheIntroductionFollowsThePlayerAndHidesAfterEightSeconds()
    {
        var introduction = Text("Introduction");
        Run(20, KeyCode.RightArrow);
        // The introduction keeps to the player's x within 0.11 and sits 2 units above it.
        Assert.Equal(_player.transform.position.x, introduction.transform.position.x, 0.11f);
        Assert.Equal(_player.transform.position.y + 2, introduction.transform.position.y, 0.01f);
        // It is still shown at 395 frames and hidden by 405, eight seconds being 400 frames.
        Run(375);
        Assert.True(introduction.enabled);
        Run(10);
        Assert.False(introduction.enabled);
    }

    [Fact]
    public void NoJumpInTheAirAndNoShotWithoutAmmo()
    {
        var body = _player.GetComponent<Rigidbody2D>();
        Run(1, KeyCode.Space);
        Run(10);
        float rising = body.velocity.y;
        // Space in mid-air gives no second jump: the rising speed keeps falling under gravity.
        Run(1, KeyCode.Space);
        Run(1);
        Assert.True(body.velocity.y < rising);

        _player.Ammoes = 0;
        Run(1, KeyCode.LeftControl);
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
        Assert.False(Get<AudioSource>(_player, "_shootSound").isPlaying);
    }

    [Fact]
    public void AHitPointStaysInTheLevelAtFullHealthAndHPNeverPassesFive()
    {
        Place(_player, 2.8f);
        // At full health the heart pick-up near x 2.8 is not taken and stays in the level.
        Run(60);
        Assert.Equal(5, _player.HitPoint);
        Assert.Contains(Object.FindObjectsOfType<CollectableItems>(), item => item.CompareTag("HitPoint"));
        // The HP setter caps the value at 5.
        _player.HP = 6;
        Assert.Equal(5, _player.HP);
    }

    [Fact]
    public void TheFinishWithFewerThan25CoinsShowsItsMessageForFiveSecondsAndStays()
    {
        _player.Coins = 24;
        Place(_player, 95.2f);
        Run(3);
        Assert.Same(_player, Player.SingletonInstance);
        Assert.True(Text("NotEnoughCoins").enabled);
        // The message is gone by 253 frames, five seconds being 250.
        Run(250);
        Assert.False(Text("NotEnoughCoins").enabled);
    }

    [Fact]
    public void AWormsBulletKillsNoEnemyAndTheShootersOwnBulletHurtsNoOne()
    {
        var rat = Find<RatController>();
        Place(rat, 58);
        // The worm's bullets pass the rat at 58 without killing it, and the rat has moved left in
        // that time.
        Run(170);
        Assert.False(Dead(rat));
        Assert.True(rat.transform.position.x < 58);

        Run(1, KeyCode.LeftControl);
        var shot = Find<Bullet>();
        // The player's own shot, two frames after firing, neither hurts the player nor is
        // destroyed.
        Run(2);
        Assert.Equal(5, _player.HP);
        Assert.Contains(shot, Object.FindObjectsOfType<Bullet>());
    }

    [Fact]
    public void NoSecondHurtWithinTheImmunitySecond()
    {
        // Placed on the hazard every frame for 45 frames, the player loses only one hit point
        // while immune.
        for (int i = 0; i < 45; i++)
        {
            Place(_player, 30.15f);
            Run(1);
        }
        Assert.Equal(4, _player.HP);
        // Ten more frames, 55 in all, end the immunity, so the next touch costs another point.
        Run(10);
        Place(_player, 30.15f);
        Run(1);
        Assert.Equal(3, _player.HP);
    }

    [Fact]
    public void TheCheckpointSavesOnlyOnce()
    {
        Place(_player, 34);
        Run(2);
        string path = Path.Combine(_folder, "SaveGame.data");
        string first = File.ReadAllText(path);
        // Changing ammo and coming back to the checkpoint must not write the file again.
        _player.Ammoes = 7;
        Place(_player, 40);
        Run(2);
        Place(_player, 34);
        Run(2);
        Assert.Equal(first, File.ReadAllText(path));
    }

    [Fact]
    public void TheLeverDoesNothingMoreThanOneUnitAway()
    {
        // At 78.2 the PressE prompt shows, yet E does nothing, as the lever is more than one unit
        // away.
        Place(_player, 78.2f);
        Run(1, KeyCode.E);
        Assert.Equal(0, Find<MovingPlatform>().SpeedX);
        Assert.True(Text("PressE").enabled);
    }

    [Fact]
    public void AStompOrSideHitWithOneContactPointActsAsOneWithTwo()
    {
        var rat = Find<RatController>();
        // A hand-built collision with one contact point: a sideways normal hurts the player, and
        // an upward normal kills the rat.
        _player.gameObject.SendMessage("OnCollisionEnter2D", Hit(rat, new Vector2(-1, 0)));
        Assert.Equal(4, _player.HP);
        _player.gameObject.SendMessage("OnCollisionEnter2D", Hit(rat, Vector2.up));
        Assert.True(Dead(rat));
    }

    [Fact]
    public void AnEagleReturningLeftWithThePlayerOnItsRightFacesLeft()
    {
        var eagle = Find<EagleController>();
        for (int i = 0; i < 6; i++)
        {
            Place(_player, eagle.transform.position.x + 2.5f);
            Run(20);
        }
        // After the chase the player is put 6 units right of the eagle; it flies back left and
        // keeps flipX false, facing left.
        Place(_player, eagle.transform.position.x + 6);
        float chased = eagle.transform.position.x;
        Run(5);
        Assert.True(eagle.transform.position.x < chased);
        Assert.False(eagle.GetComponent<SpriteRenderer>().flipX);
    }

    /// <summary>
    /// The keys are set once and stay held for each of the given frames.
    /// </summary>
    private static void Run(int frames, params KeyCode[] keys)
    {
        Frames.Hold(keys);
        for (int i = 0; i < frames; i++)
        {
            Frames.Step();
        }
    }

    /// <summary>
    /// Sets the position directly at ground height 0.5; the body's velocity is left as it was.
    /// </summary>
    private static void Place(Component component, float x)
    {
        component.transform.position = new Vector3(x, 0.5f);
    }

    /// <summary>
    /// A null name matches any object; First throws if nothing matches.
    /// </summary>
    private static T Find<T>(string name = null) where T : Component
    {
        return Object.FindObjectsOfType<T>().First(c => name == null || c.gameObject.name == name);
    }

    private static TextMeshProUGUI Text(string name)
    {
        return Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.gameObject.name == name);
    }

    /// <summary>
    /// GetField with these flags finds only private fields declared on the runtime type itself, not
    /// on a base class; a wrong name gives null and then a NullReferenceException.
    /// </summary>
    private static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static bool Dead(EnemiesController enemy)
    {
        return enemy.GetComponent<Animator>().GetBool("Death");
    }

    private static Collision2D Hit(Component other, Vector2 normal)
    {
        // Each collision carries one contact point with the given normal.
        return new Collision2D { gameObject = other.gameObject, contacts = new[] { new ContactPoint2D { normal = normal } } };
    }

    private int FramesUntilAShotFrom(WormController worm)
    {
        // Bullets already present are left out, so only a new bullet whose Parent is the worm
        // counts.
        var before = Object.FindObjectsOfType<Bullet>();
        int frames = 0;
        // The cap of 300 frames stops the loop if the worm never shoots; 300 is then returned.
        while (frames < 300 && !Object.FindObjectsOfType<Bullet>().Except(before).Any(b => b.Parent == worm.gameObject))
        {
            Run(1);
            frames++;
        }
        return frames;
    }
}
