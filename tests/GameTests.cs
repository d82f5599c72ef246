/*
 * Xunit checks of the game's scripts through the stub engine, advanced in frames of 0.1 s, so 10
 * frames are 1 s. Spawn instantiates an active enemy on the x axis, 10 from the player by default,
 * and tests run a frame after it so its Start has run. Private fields of the scripts are set with
 * Engine.SetField to build each case.
 */
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The engine's state is static: one test at a time, each on a new scene built as the start builds it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private readonly LevelManager level;
    private readonly GameObject player;

    public GameTests()
    {
        // Every GameObject adds itself to the static list, so the last test's objects would
        // otherwise stay in play.
        Engine.Objects.Clear();
        level = Scene.Build();
        player = GameObject.FindGameObjectWithTag("Player");
    }

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(0.1f);
        }
    }

    private static EnemyController Spawn(float x = 10f) =>
        Object.Instantiate(Scene.Enemy("Enemy"), new Vector3(x, 0f, 0f), Quaternion.identity).GetComponent<EnemyController>();

    [Fact]
    public void LevelLaysEachQuarterBakesItAndHidesAMaskInIt()
    {
        Random.InitState(3);
        Run(1);

        // Gives the signs of x and z for each element's quarter, and that element's mask lies in
        // the same quarter within 20 along each axis.
        foreach (var (element, right, up) in new[] { ("Fire", 1, 1), ("Water", 1, -1), ("Rock", -1, 1), ("Lightning", -1, -1) })
        {
            Assert.Equal(4, Scene.Tagged(element).Length);
            Assert.All(Scene.Tagged(element), tile => Assert.True(tile.transform.parent == level.transform && tile.transform.position.x * right > 0f && tile.transform.position.z * up > 0f));
            var mask = GameObject.FindGameObjectWithTag(element.ToLower() + "Mask").transform.position;
            Assert.True(mask.x * right is >= 0f and <= 20f && mask.z * up is >= 0f and <= 20f);
        }
        Assert.Equal(16, level.GetComponent<NavMeshSurface>().bakedTiles.Length);
        Assert.Equal("(0.0, 0.0, 45.0) (14.0, 1.0, 5.0), (0.0, 0.0, -45.0) (14.0, 1.0, 5.0), (45.0, 0.0, 0.0) (5.0, 1.0, 4.0), (-45.0, 0.0, 0.0) (5.0, 1.0, 4.0)",
            string.Join(", ", Scene.Tagged("Death").Select(tile => $"{tile.transform.position} {tile.transform.localScale}")));
    }

    [Fact]
    public void MissingMaskIsSkipped()
    {
        Engine.SetField(level, "fireMask", null);

        // Start lays the level; Update then reads every mask and throws.
        Assert.Throws<System.NullReferenceException>(() => Engine.Frame(0.1f));
        // The lightning mask was still moved off the origin, so the null fire mask did not stop
        // the laying.
        Assert.NotEqual(Vector3.zero, GameObject.FindGameObjectWithTag("lightningMask").transform.position);
    }

    [Fact]
    public void EnemyComesAfterTheCooldownOutsideTheView()
    {
        // No enemy by 4.9 s, one by 5.2 s, and no second one by 9.2 s.
        Run(49);
        Assert.Empty(Scene.Tagged("Enemy"));
        Run(3);
        var position = Assert.Single(Scene.Tagged("Enemy")).transform.position;
        // The view reaches 20.5 to each side and 11.5 up and down; enemies come 20 beyond it, less a frame's walk.
        Assert.True(System.Math.Abs(position.x) >= 40f || System.Math.Abs(position.z) >= 31f);
        Run(40);
        Assert.Single(Scene.Tagged("Enemy"));

        Engine.SetField(level, "enemyPrefabs", new GameObject[0]);
        Run(60);
        Assert.Single(Scene.Tagged("Enemy"));
    }

    [Fact]
    public void BossComesOnceWhenAllMasksAreTaken()
    {
        var masks = Scene.Masks.Select(GameObject.FindGameObjectWithTag).ToArray();
        foreach (var left in masks)
        {
            foreach (var mask in masks)
            {
                // Three masks are taken and one is left, for each choice of the one left, and no
                // boss comes.
                mask.SetActive(mask == left);
            }
            Run(1);
            Assert.Empty(Scene.Tagged("Boss"));
        }
        masks[3].SetActive(false);
        // With all four taken the boss comes within 1 s, and only one shows over those 10 frames.
        Run(10);
        Assert.Single(Scene.Tagged("Boss"));
    }

    [Fact]
    public void EnemyChasesFacesAndTurnsToTheCamera()
    {
        var enemy = Spawn();
        var agent = enemy.GetComponent<NavMeshAgent>();
        Engine.SetField(enemy, "updateRate", 1f);
        Run(2);
        // The enemy at x = 10 heads for the player at the origin, flips to a scale x of −1, and
        // turns as the camera does.
        Assert.Equal(player.transform.position, agent.destination);
        Assert.Equal(-1f, enemy.transform.localScale.x);
        var camera = Camera.main.transform.rotation;
        Assert.True(Vector3.Distance(camera * Vector3.forward, enemy.transform.rotation * Vector3.forward) < 1e-4f);
        Assert.True(Vector3.Distance(camera * Vector3.up, enemy.transform.rotation * Vector3.up) < 1e-4f);

        player.transform.position = new Vector3(20f, 0f, 0f);
        // After the player moves to x = 20 the flip follows within 0.2 s, but the destination only
        // by 1.2 s.
        Run(2);
        Assert.Equal(1f, enemy.transform.localScale.x);
        Assert.Equal(Vector3.zero, agent.destination);
        Run(10);
        Assert.Equal(player.transform.position, agent.destination);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HitFlashesTheEnemy(bool flashShader)
    {
        var enemy = Spawn();
        var sprite = enemy.GetComponent<SpriteRenderer>();
        // The false case swaps in a material with no properties, standing for a sprite without the
        // flash shader.
        sprite.material = flashShader ? sprite.material : new Material();
        sprite.color = Color.red;
        Run(1);

        enemy.TakeDamage(30f);
        Assert.Equal(70f, enemy.health);
        // With the shader a hit sets the flash amount to 1 and keeps the red, and without it the
        // sprite turns white.
        Assert.Equal(flashShader ? 1f : 0f, sprite.material.GetFloat(Shader.PropertyToID("_FlashAmount")));
        Assert.Equal(flashShader ? Color.red : Color.white, sprite.color);
        enemy.TakeDamage(30f);
        Run(3);
        Assert.Equal(0f, sprite.material.GetFloat(Shader.PropertyToID("_FlashAmount")));
        Assert.Equal(Color.red, sprite.color);
    }

    [Fact]
    public void StunStopsTheEnemyForItsLength()
    {
        var enemy = Spawn();
        Run(1);
        enemy.TakeDamage(0f, 1f);
        var stunnedAt = enemy.transform.position;
        // A stun of 1 holds the enemy for the 10 frames of 1 s, and by 1.3 s it walks again.
        Run(10);
        Assert.Equal(stunnedAt, enemy.transform.position);
        Run(3);
        Assert.NotEqual(stunnedAt, enemy.transform.position);
    }

    [Fact]
    public void DamageOverTimeTakesItsTotalOverTwoSecondsAndCanKill()
    {
        var enemy = Spawn();
        var burnt = Spawn(-10f);
        Run(1);

        enemy.TakeDamage(0f, 0f, 40f);
        // 90 now and 20 over time pass its 100 health, so it is gone within 1 s.
        burnt.TakeDamage(90f, 0f, 20f);
        Run(10);
        // After 1 s part of the 40 is taken, and after 3 s all of it.
        Assert.InRange(enemy.health, 70f, 90f);
        Assert.DoesNotContain(burnt.gameObject, Engine.Objects);
        Run(20);
        Assert.InRange(enemy.health, 59.9f, 60.1f);

        enemy.TakeDamage(60f);
        Assert.DoesNotContain(enemy.gameObject, Engine.Objects);
    }

    [Fact]
    public void TouchingEnemyHurtsThePlayerUntilItLeaves()
    {
        var health = player.GetComponent<PlayerController>();
        var rock = new GameObject { tag = "Rock" };
        // The rock sits 0.5 from the enemy, within their summed radii of 1, so the two touch from
        // the start.
        rock.AddComponent<Collider>().transform.position = new Vector3(30f, 0f, 0f);
        var enemy = Spawn(30.5f);
        Run(2);
        Assert.Equal(100f, health.health);

        player.transform.position = enemy.transform.position;
        Run(1);
        // On the player it deals 10 damage on entering, then 10 more after about 1 s.
        Assert.Equal(90f, health.health);
        Run(11);
        Assert.Equal(80f, health.health);

        player.transform.position = new Vector3(-50f, 0f, 0f);
        Run(20);
        Assert.Equal(80f, health.health);
    }
}
