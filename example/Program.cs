// The host's part: builds the game's scene as a Unity scene file would, then runs its frames,
// standing in for the player only where the scripts leave it to the player.
using System.Collections.Generic;
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

// A fixed seed gives the same Random draws, and so the same log, on each run.
Random.InitState(1);
Scene.Build();
var player = GameObject.FindGameObjectWithTag("Player");
// Masks are looked up now, while every mask is active, because FindGameObjectWithTag skips
// inactive objects and a taken mask would no longer be found.
var masks = Scene.Masks.Select(GameObject.FindGameObjectWithTag).ToArray();
// Holds every enemy or boss ever seen, and destroyed ones stay in it, which lets the final log
// count those left.
var spawned = new HashSet<GameObject>();
EnemyController target = null;
float nextHit = 0f;
int hits = 0;
// The camera is 20 up and looks at the origin. The view is 2 × 20 × tan 30° ≈ 23.1 high and 23.1 ×
// 16/9 ≈ 41 wide, which puts the viewport corner on the ground at (20.5, 0.0, 11.5).
Debug.Log($"The camera sees up to {Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, 20f))} from the centre");

for (int frame = 1; frame <= 400; frame++)
{
    Engine.Frame(0.1f);
    // HashSet.Add is true only once per object, so each enemy is logged on the frame it first
    // shows.
    foreach (var enemy in Scene.Tagged("Enemy").Concat(Scene.Tagged("Boss")).Where(spawned.Add))
    {
        Debug.Log($"[{Time.time:F1} s] {enemy.tag} enters at {enemy.transform.position}");
    }

    // The player takes a mask every 5 s from 10 s on, and hits the first enemy that comes near:
    // with a stun, with damage over time, then every second until it dies.
    if (frame % 50 == 0 && frame / 50 - 2 is >= 0 and < 4)
    {
        // Frames 100, 150, 200 and 250 give indices 0 to 3, taking fire, water, rock and lightning
        // in turn.
        Debug.Log($"[{Time.time:F1} s] Player takes the {masks[frame / 50 - 2].tag}");
        masks[frame / 50 - 2].SetActive(false);
    }
    // The first target within 3 is kept for good, so once it is destroyed the Contains check below
    // stops all further hits.
    target ??= spawned.FirstOrDefault(enemy => Vector3.Distance(enemy.transform.position, player.transform.position) < 3f)?.GetComponent<EnemyController>();
    if (target != null && Engine.Objects.Contains(target.gameObject) && Time.time >= nextHit)
    {
        hits++;
        Debug.Log($"[{Time.time:F1} s] Player hits the enemy at {target.transform.position}, stun: {hits == 1}, damage over time: {hits == 2}");
        // Each hit deals 10. As the tests use the last two arguments, the first hit also stuns for
        // 1 s and the second burns 30 over 2 s.
        target.TakeDamage(10f, hits == 1 ? 1f : 0f, hits == 2 ? 30f : 0f);
        Debug.Log($"Enemy flash amount: {target.GetComponent<SpriteRenderer>().material.GetFloat(Shader.PropertyToID("_FlashAmount"))}");
        // From a first hit at t, later hits fall at t + 0.5, t + 3.5, t + 4.5 and so on.
        nextHit = Time.time + (hits == 1 ? 0.5f : hits == 2 ? 3f : 1f);
    }
}

Debug.Log("Tiles laid: " + string.Join(", ", Scene.Elements.Append("Death").Select(tag => $"{tag} {Scene.Tagged(tag).Length}")));
Debug.Log("Masks lay at: " + string.Join(", ", masks.Select(mask => $"{mask.tag} {mask.transform.position}")));
Debug.Log($"Enemies spawned, the boss among them: {spawned.Count}, left: {spawned.Count(Engine.Objects.Contains)}");
Debug.Log($"Player health: {player.GetComponent<PlayerController>().health}");
Debug.Log($"Boss came: {spawned.Any(enemy => enemy.tag == "Boss")}");

// The scene: camera, player, the level with its prefabs and masks; fields set as a scene file sets them.
public static class Scene
{
    public static readonly string[] Elements = { "Fire", "Water", "Rock", "Lightning" };
    public static readonly string[] Masks = { "fireMask", "waterMask", "rockMask", "lightningMask" };

    public static LevelManager Build()
    {
        var camera = new GameObject { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 20f, 0f);
        camera.transform.LookAt(Vector3.zero, Vector3.forward);

        var player = new GameObject { tag = "Player" };
        player.AddComponent<PlayerController>();
        player.AddComponent<Collider>();

        var level = new GameObject().AddComponent<LevelManager>();
        // Each name must be a field of LevelManager, otherwise GetField gives null and SetValue
        // throws.
        Engine.SetField(level, "navMeshSurface", level.gameObject.AddComponent<NavMeshSurface>());
        Engine.SetField(level, "gridSize", new Vector2(4f, 4f));
        foreach (var element in Elements)
        {
            Engine.SetField(level, element + "Tiles", new[] { Prefab(element) });
        }
        Engine.SetField(level, "deathPrefab", Prefab("Death"));
        Engine.SetField(level, "enemyPrefabs", new[] { Enemy("Enemy") });
        var boss = Enemy("Boss");
        boss.transform.position = new Vector3(0f, 0f, 15f);
        Engine.SetField(level, "bossPrefab", boss);
        foreach (var mask in Masks)
        {
            Engine.SetField(level, mask, new GameObject { tag = mask });
        }
        return level;
    }

    public static GameObject[] Tagged(string tag) => Engine.Objects.Where(obj => obj.activeSelf && obj.tag == tag).ToArray();

    public static GameObject Prefab(string tag)
    {
        var prefab = new GameObject { tag = tag };
        // The prefab is inactive, so the engine never starts, updates or collides it and Tagged
        // skips it, while copies made by Instantiate come out active.
        prefab.SetActive(false);
        return prefab;
    }

    public static GameObject Enemy(string tag)
    {
        var enemy = Prefab(tag);
        enemy.AddComponent<EnemyController>();
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<Collider>();
        enemy.AddComponent<SpriteRenderer>().material = new Material("_FlashAmount", "_FlashColor");
        return enemy;
    }
}
