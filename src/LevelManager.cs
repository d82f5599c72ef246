/*
 * Builds the arena at Start and then runs enemy and boss spawning. Start lays out a gridSize grid
 * of tiles spaced offset units apart and centred on the origin, picking a random prefab for each
 * cell from one of four tile sets by quadrant, and surrounds the grid with four scaled death
 * strips. It then bakes the NavMeshSurface over the new tiles and moves each of the four mask
 * objects to a random spot in its matching quadrant. Update spawns a random enemy prefab beyond
 * the camera's view every spawnCooldown seconds, and instantiates the boss once after all four
 * masks are inactive. Spawn points come from the viewport corners projected into the world and
 * pushed outward by spawnDistanceFromViewport.
 */
using Unity.AI.Navigation;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// World distance between tile centres; also scales the death-strip and mask positions.
    /// </summary>
    private float offset = 10f;

    [Header("Enemy Spawning")]
    [SerializeField] private float spawnCooldown = 5f;
    [SerializeField] private float spawnDistanceFromViewport = 20f;

    

    [SerializeField] private GameObject bossPrefab;
    /// <summary>
    /// Keeps the boss to a single instantiation once its condition holds.
    /// </summary>
    private bool bossSpawned = false;
    [SerializeField] private GameObject[] enemyPrefabs; 
    

    [SerializeField] private GameObject deathPrefab;

    [SerializeField] private NavMeshSurface navMeshSurface;
    [SerializeField] private GameObject[] WaterTiles;
    [SerializeField] private GameObject[] FireTiles;
    [SerializeField] private GameObject[] RockTiles;
    [SerializeField] private GameObject[] LightningTiles;

    /// <summary>
    /// x is the column count along world x and y is the row count along world z.
    /// </summary>
    [SerializeField] private Vector2 gridSize;

    [SerializeField] private GameObject fireMask;
    [SerializeField] private GameObject waterMask;
    [SerializeField] private GameObject rockMask;
    [SerializeField] private GameObject lightningMask;

    /// <summary>
    /// Any inspector value is overwritten in Start, so the first spawn always waits one cooldown.
    /// </summary>
    [SerializeField] private float nextSpawnTime = 0f;

    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;

        nextSpawnTime = Time.time + spawnCooldown;

        // With gridSize.y 10 and offset 10, the top strip sits at z = 50 + 25 = 75.
        GameObject topDeathTile = Instantiate(deathPrefab, new Vector3(0f,0f,(gridSize.y * offset)/2f+25f), deathPrefab.transform.rotation);
        topDeathTile.transform.localScale = new Vector3(gridSize.x+10f,1f,5f);

        GameObject bottomDeathTile = Instantiate(deathPrefab, new Vector3(0f,0f,-(gridSize.y * offset)/2f-25f), deathPrefab.transform.rotation);
        bottomDeathTile.transform.localScale = new Vector3(gridSize.x+10f,1f,5f);
        
        GameObject rightDeathTile = Instantiate(deathPrefab, new Vector3((gridSize.x * offset)/2f+25f,0f,0f), deathPrefab.transform.rotation);
        // The side strips are stretched along z, where the top and bottom ones are stretched along
        // x.
        rightDeathTile.transform.localScale = new Vector3(5f,1f,gridSize.y);
        
        GameObject leftDeathTile = Instantiate(deathPrefab, new Vector3(-(gridSize.x * offset)/2f-25f,0f,0f), deathPrefab.transform.rotation);
        leftDeathTile.transform.localScale = new Vector3(5f,1f ,gridSize.y);

        for(int x = 0; x < gridSize.x; x++){
            for(int y = 0; y < gridSize.y; y++){
                GameObject tileToSpawn = null;

                // Centres the grid on the origin: for gridSize.x 4 and offset 10, columns land at
                // x = -15, -5, 5, 15.
                Vector3 spawnPos = new Vector3(x*offset,0f,y*offset) - new Vector3(gridSize.x*offset/2f-offset/2f,0f,gridSize.y*offset/2f-offset/2f);

                // The quadrant is chosen by comparing the cell index with half the grid size; for
                // an odd size such as 5, half is 2.5, so indices 3 and 4 fall on the upper or
                // right side.
                if(gridSize.x/2f <= x && gridSize.y/2f <= y){
                    // The integer Random.Range excludes its maximum, so any index of the array can
                    // be picked.
                    tileToSpawn = FireTiles[Random.Range(0,FireTiles.Length)];
                } else if(gridSize.x/2f <= x && gridSize.y/2f > y) {
                    tileToSpawn = WaterTiles[Random.Range(0,WaterTiles.Length)];
                } else if(gridSize.x/2f > x && gridSize.y/2f <= y) {
                    tileToSpawn = RockTiles[Random.Range(0,RockTiles.Length)];
                } else {
                    tileToSpawn = LightningTiles[Random.Range(0,LightningTiles.Length)];
                }

                if(tileToSpawn != null){
                    GameObject newTile = Instantiate(tileToSpawn, spawnPos,tileToSpawn.transform.rotation);
                    // Parents each tile under this manager.
                    newTile.transform.parent = transform;
                }
            }
        }

        // Baked after the tile loop so the navigation mesh covers the instantiated tiles.
        navMeshSurface.BuildNavMesh();

        // Region bounds are in grid cells and match the quadrant split used for the tiles.
        PlaceMaskInRegion(fireMask, gridSize.x/2f, gridSize.x, gridSize.y/2f, gridSize.y); // Upper-right
        PlaceMaskInRegion(waterMask, gridSize.x/2f, gridSize.x, 0f, gridSize.y/2f);        // Lower-right
        PlaceMaskInRegion(rockMask, 0f, gridSize.x/2f, gridSize.y/2f, gridSize.y);        // Upper-left
        PlaceMaskInRegion(lightningMask, 0f, gridSize.x/2f, 0f, gridSize.y/2f);           // Lower-left
    }

    private void PlaceMaskInRegion(GameObject mask, float minX, float maxX, float minY, float maxY)
    {
        // A missing mask is skipped.
        if (mask == null) return;

        float randomX = Random.Range(minX, maxX);
        float randomY = Random.Range(minY, maxY);

        // Unlike tiles, masks are measured from the grid corner without a half-cell shift and
        // raised to height 2; randomX 7.5 with gridSize.x 10 and offset 10 gives x = 75 - 50 = 25.
        Vector3 maskPos = new Vector3(randomX * offset, 2f, randomY * offset) -
        new Vector3(gridSize.x * offset / 2f, 0f, gridSize.y * offset / 2f);

        mask.transform.position = maskPos;
    }

    void Update()
    {
        if(Time.time >= nextSpawnTime){
            // Without enemy prefabs nextSpawnTime is not advanced, so this check repeats every
            // frame.
            if(enemyPrefabs != null && enemyPrefabs.Length > 0){
                Debug.Log("Spawning enemies");
                SpawnEnemyOutsideViewport();
                nextSpawnTime = Time.time + spawnCooldown;
            }
        }
        // The boss appears once all four masks are deactivated; bossSpawned stops later frames
        // from repeating it.
        if(fireMask.activeSelf == false && waterMask.activeSelf == false && rockMask.activeSelf == false && lightningMask.activeSelf == false && bossSpawned == false){
            // The boss uses the position and rotation stored on its prefab.
            Instantiate(bossPrefab, bossPrefab.transform.position, bossPrefab.transform.rotation);
            bossSpawned = true;
        }
    }

    void SpawnEnemyOutsideViewport()
    {
        if (mainCamera == null)
            return;

        // Generate a random position outside the camera's viewport
        Vector3 spawnPosition = GetRandomPositionOutsideViewport();
        Instantiate(enemyPrefabs[Random.Range(0, enemyPrefabs.Length)], spawnPosition, Quaternion.identity);
    }

    Vector3 GetRandomPositionOutsideViewport()
    {
        // Calculate the bounds outside the viewport
        Vector3 bottomLeft = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.transform.position.y));
        Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, mainCamera.transform.position.y));

        // Randomly select a side (0: Top, 1: Right, 2: Bottom, 3: Left)
        int side = Random.Range(0, 4);
        Vector3 spawnPosition = Vector3.zero;

        switch (side)
        {
            case 0: // Top
                // The point lies past the top edge and anywhere along a span widened by the spawn
                // distance on both sides, so corners can be chosen too.
                spawnPosition = new Vector3(
                    Random.Range(bottomLeft.x - spawnDistanceFromViewport, topRight.x + spawnDistanceFromViewport),
                    0,
                    topRight.z + spawnDistanceFromViewport
                );
                break;
            case 1: // Right
                // Mirrors the top case: fixed x beyond the right edge, random z across the widened
                // span.
                spawnPosition = new Vector3(
                    topRight.x + spawnDistanceFromViewport,
                    0,
                    Random.Range(bottomLeft.z - spawnDistanceFromViewport, topRight.z + spawnDistanceFromViewport)
                );
                break;
            case 2: // Bottom
                spawnPosition = new Vector3(
                    Random.Range(bottomLeft.x - spawnDistanceFromViewport, topRight.x + spawnDistanceFromViewport),
                    0,
                    bottomLeft.z - spawnDistanceFromViewport
                );
                break;
            case 3: // Left
                spawnPosition = new Vector3(
                    bottomLeft.x - spawnDistanceFromViewport,
                    0,
                    Random.Range(bottomLeft.z - spawnDistanceFromViewport, topRight.z + spawnDistanceFromViewport)
                );
                break;
        }

        return spawnPosition;
    }
}
