using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Server-authoritative enemy spawner: only the server schedules, spawns and tracks enemies;
/// clients only read activeEnemyCount.
/// </summary>
public class EnemyManager : NetworkBehaviour
{
    [Header("Enemy Groups")]
    [SerializeField] private List<EnemyGroup> enemyGroups = new List<EnemyGroup>();

    [Header("Spawn Settings")]
    [SerializeField] private int maxEnemies = 10;
    [SerializeField] private float spawnInterval = 5f;
    [SerializeField] private float minPlayerDistance = 15f;

    [Tooltip("Find spawn areas in the scene at runtime")]
    [SerializeField] private bool autoFindSpawnAreas = true;
    [Tooltip("If not auto-finding, assign spawn areas here")]
    [SerializeField] private List<SpawnArea> manualSpawnAreas = new List<SpawnArea>();

    [Header("Difficulty Settings")]
    [SerializeField] private float difficultyScaling = 0.1f; // How much difficulty increases per second
    [SerializeField] private float maxDifficulty = 5f; // Cap for difficulty multiplier

    [Header("Position Settings")]
    [Tooltip("The Z position to use for spawned enemies")]
    [SerializeField] private float spawnZPosition = 1f;

    // Runtime variables
    private NetworkVariable<int> activeEnemyCount = new NetworkVariable<int>(0);
    private List<GameObject> activeEnemies = new List<GameObject>();
    private List<SpawnArea> spawnAreas = new List<SpawnArea>();
    /// <summary>
    /// Compared against Time.time, so it is absolute game time in seconds, not a countdown.
    /// </summary>
    private float nextSpawnTime;
    /// <summary>
    /// Always between 1 and maxDifficulty; divides spawnInterval, so it must stay above zero.
    /// </summary>
    private float currentDifficulty = 1f;
    private float gameTimeElapsed = 0f;

    // Public properties
    public int MaxEnemies { get => maxEnemies; set => maxEnemies = value; }
    public float SpawnInterval { get => spawnInterval; set => spawnInterval = value; }

    public override void OnNetworkSpawn()
    {
        // Clients keep their default state and never fill spawnAreas, so every server-only path
        // below relies on this branch having run.
        if (IsServer)
        {
            // Initialize on server
            activeEnemies.Clear();
            activeEnemyCount.Value = 0;
            gameTimeElapsed = 0f;
            currentDifficulty = 1f;

            // Schedule the first spawn
            nextSpawnTime = Time.time + spawnInterval;

            // Find all spawn areas in the scene
            FindSpawnAreas();
        }
    }

    /// <summary>
    /// Rebuilds spawnAreas from scratch; areas added to the scene later are not picked up until
    /// this runs again.
    /// </summary>
    private void FindSpawnAreas()
    {
        // Clear existing list
        spawnAreas.Clear();

        if (!autoFindSpawnAreas)
        {
            // Use manually assigned spawn areas
            foreach (SpawnArea area in manualSpawnAreas)
            {
                if (area != null)
                {
                    spawnAreas.Add(area);
                }
            }
        }
        else
        {
            // Find all SpawnArea instances in the scene
            SpawnArea[] foundAreas = FindObjectsOfType<SpawnArea>();
            foreach (SpawnArea area in foundAreas)
            {
                spawnAreas.Add(area);
            }
        }

        // Log spawn area count for debugging
        Debug.Log($"Found {spawnAreas.Count} spawn areas");
    }

    void Update()
    {
        if (!IsServer)
            return;

        // Update game time and scale difficulty
        gameTimeElapsed += Time.deltaTime;
        // Linear ramp, e.g. with scaling 0.1 and cap 5 the difficulty reaches 2 after 10 seconds
        // and tops out at 5 after 40 seconds.
        currentDifficulty = Mathf.Min(1f + (gameTimeElapsed * difficultyScaling), maxDifficulty);

        // Check if it's time to spawn a new enemy
        if (Time.time > nextSpawnTime && activeEnemies.Count < maxEnemies)
        {
            SpawnEnemy();
            // Interval shrinks with difficulty: 5 seconds at difficulty 1, 2.5 at 2, 1 at the cap
            // of 5. The timer advances even when SpawnEnemy returned early without spawning.
            nextSpawnTime = Time.time + (spawnInterval / currentDifficulty); // Faster spawns at higher difficulty
        }

        // Clean up any destroyed enemies from our list
        CleanupDestroyedEnemies();
    }

    private void SpawnEnemy()
    {
        // Check if we have any enemy groups defined
        if (enemyGroups == null || enemyGroups.Count == 0)
        {
            Debug.LogWarning("No enemy groups defined in EnemyManager!");
            return;
        }

        // Check if we have spawn areas available
        if (spawnAreas == null || spawnAreas.Count == 0)
        {
            Debug.LogWarning("No spawn areas found!");
            return;
        }

        // Choose a random enemy group based on weights
        EnemyGroup selectedGroup = GetRandomEnemyGroup();
        if (selectedGroup == null)
            return;

        // Check if selected group has prefabs
        if (selectedGroup.enemyPrefabs.Length == 0)
        {
            Debug.LogWarning($"Enemy group '{selectedGroup.groupName}' has no enemy prefabs!");
            return;
        }

        // Filter spawn areas that allow this group
        List<SpawnArea> eligibleSpawnAreas = new List<SpawnArea>();
        foreach (SpawnArea spawnArea in spawnAreas)
        {
            // Group names are matched exactly and case-sensitively against each area's allowed
            // list.
            if (spawnArea.CanSpawnGroup(selectedGroup.groupName))
            {
                eligibleSpawnAreas.Add(spawnArea);
            }
        }

        // If no eligible spawn areas, we can't spawn
        if (eligibleSpawnAreas.Count == 0)
        {
            Debug.LogWarning($"No valid spawn areas found for group '{selectedGroup.groupName}'");
            return;
        }

        // Choose a random spawn area
        SpawnArea selectedSpawnArea = eligibleSpawnAreas[Random.Range(0, eligibleSpawnAreas.Count)];

        // Choose a random enemy from the group
        int enemyIndex = Random.Range(0, selectedGroup.enemyPrefabs.Length);
        GameObject selectedPrefab = selectedGroup.enemyPrefabs[enemyIndex];

        // Get a position within the chosen spawn area
        Vector3 spawnPos = selectedSpawnArea.GetRandomPosition();

        // Explicitly set the Z position to match the game lane
        spawnPos.z = spawnZPosition;

        // Ensure spawn positions are far enough from players
        spawnPos = EnsureSafePlayerDistance(spawnPos, eligibleSpawnAreas);

        // Double-check that Z is still set correctly after position adjustment
        spawnPos.z = spawnZPosition;

        // Instantiate the enemy with the correct position
        GameObject newEnemy = Instantiate(selectedPrefab, spawnPos, Quaternion.identity);

        // Add orientation component if needed
        if (newEnemy.GetComponent<EnemyOrientation>() == null)
        {
            newEnemy.AddComponent<EnemyOrientation>();
            Debug.Log($"Added orientation component to {newEnemy.name}");
        }

        // Make sure the spawned enemy has the correct Z
        if (newEnemy.transform.position.z != spawnZPosition)
        {
            // Force Z position correction directly on the GameObject
            Vector3 correctedPosition = newEnemy.transform.position;
            correctedPosition.z = spawnZPosition;
            newEnemy.transform.position = correctedPosition;
        }

        // Set up the enemy's difficulty
        EnemyController controller = newEnemy.GetComponent<EnemyController>();
        if (controller != null)
        {
            controller.SetDifficulty(currentDifficulty);
        }

        // Ensure the sprite is visible with proper sorting layer
        EnsureSpriteVisibility(newEnemy);

        // Spawn on network
        NetworkObject netObj = newEnemy.GetComponent<NetworkObject>();
        if (netObj != null)
        {
            // Spawn must precede tracking: only networked enemies count toward maxEnemies and the
            // shared count.
            netObj.Spawn();

            // Add to active enemies list
            activeEnemies.Add(newEnemy);
            activeEnemyCount.Value = activeEnemies.Count;

            Debug.Log($"Spawned {(controller != null ? controller.EnemyType : "enemy")} " +
                     $"from group '{selectedGroup.groupName}' at {spawnPos} (Z={spawnPos.z}), Total: {activeEnemies.Count}");
        }
        else
        {
            Debug.LogError("Enemy prefab is missing NetworkObject component!");
            Destroy(newEnemy); // Only destroy if not properly networked
        }
    }

    private void EnsureSpriteVisibility(GameObject enemy)
    {
        // Check for SpriteRenderer components
        SpriteRenderer[] renderers = enemy.GetComponentsInChildren<SpriteRenderer>();
        if (renderers.Length == 0)
        {
            Debug.LogWarning($"Enemy {enemy.name} has no SpriteRenderers!");
            return;
        }

        // Ensure all sprites are visible with proper sorting
        foreach (SpriteRenderer renderer in renderers)
        {
            // Check sorting layer
            if (string.IsNullOrEmpty(renderer.sortingLayerName) || renderer.sortingLayerName == "Default")
            {
                renderer.sortingLayerName = "Entities";
            }

            // Check sorting order - make enemies appear above background
            if (renderer.sortingOrder == 0)
            {
                renderer.sortingOrder = 10;
            }
        }
    }

    /// <summary>
    /// Weighted pick over enabled groups, e.g. weights 1 and 3 give the second group a 75% chance.
    /// Groups with zero weight are never chosen, though a negative weight reduces the total and
    /// skews the odds.
    /// </summary>
    private EnemyGroup GetRandomEnemyGroup()
    {
        // First calculate total weight
        float totalWeight = 0f;
        foreach (EnemyGroup group in enemyGroups)
        {
            if (group.enabled)
            {
                totalWeight += group.spawnWeight;
            }
        }

        if (totalWeight <= 0f)
        {
            Debug.LogWarning("No enabled enemy groups with positive weights!");
            return null;
        }

        // Pick a random value within the total weight
        float randomValue = Random.Range(0f, totalWeight);
        float currentSum = 0f;

        // Select the group based on the random weight
        foreach (EnemyGroup group in enemyGroups)
        {
            if (!group.enabled)
                continue;

            currentSum += group.spawnWeight;
            // Inclusive bound so a roll equal to totalWeight still lands on the last enabled
            // group.
            if (randomValue <= currentSum)
            {
                return group;
            }
        }

        // Fallback (shouldn't happen but just in case)
        return enemyGroups[0];
    }

    /// <summary>
    /// Tries up to five positions and falls back to the last one even if still too close, so the
    /// spawn is never skipped. Distance is 3D and includes the Z difference to each player.
    /// </summary>
    private Vector3 EnsureSafePlayerDistance(Vector3 spawnPos, List<SpawnArea> eligibleSpawnAreas)
    {
        // Store original Z position
        float originalZ = spawnPos.z;

        // Get all player objects
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");

        // Make several attempts to find a safe position
        int attempts = 5;
        for (int i = 0; i < attempts; i++)
        {
            bool tooClose = false;

            // Check distance to all players
            foreach (GameObject player in players)
            {
                float distance = Vector3.Distance(spawnPos, player.transform.position);
                if (distance < minPlayerDistance)
                {
                    tooClose = true;
                    break;
                }
            }

            if (!tooClose)
            {
                // Restore original Z position before returning
                spawnPos.z = originalZ;
                return spawnPos; // Found a good position
            }

            // If too close, try another random position from a spawn area that allows the group
            SpawnArea randomArea = eligibleSpawnAreas[Random.Range(0, eligibleSpawnAreas.Count)];
            spawnPos = randomArea.GetRandomPosition();
        }

        // If we couldn't find a safe position after attempts, use the last position
        // but with the correct Z coordinate
        spawnPos.z = originalZ;
        return spawnPos;
    }

    /// <summary>
    /// Runs every frame on the server; catches enemies destroyed without calling
    /// RegisterEnemyDeath.
    /// </summary>
    private void CleanupDestroyedEnemies()
    {
        // Remove any null references (destroyed enemies)
        activeEnemies.RemoveAll(enemy => enemy == null);
        activeEnemyCount.Value = activeEnemies.Count;
    }

    // Call this method when an enemy dies
    public void RegisterEnemyDeath(GameObject enemy)
    {
        // Client calls are ignored, so death reporting must happen on the server.
        if (!IsServer)
            return;

        // Remove from active list
        activeEnemies.Remove(enemy);
        activeEnemyCount.Value = activeEnemies.Count;
        Debug.Log($"Enemy destroyed, {activeEnemies.Count} remaining");
    }

    // Get the current active enemy count
    public int GetActiveEnemyCount()
    {
        return activeEnemyCount.Value;
    }
}

[System.Serializable]
public class EnemyGroup
{
    public GameObject[] enemyPrefabs;
    public string groupName = "Enemy Group";
    [Range(0, 10)]
    public float spawnWeight = 1f; // Higher value = more likely to spawn
    public bool enabled = true;
}
