/*
 * Marks a spawn location and returns random points on a flat disc around it, drawing the disc as
 * an editor gizmo.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    [SerializeField] private bool playerSpawn = true;
    [SerializeField] private bool enemySpawn = false;
    [SerializeField] private float spawnRadius = 2f;
    [SerializeField] private Color gizmoColor = Color.green;

    public bool IsPlayerSpawn => playerSpawn;
    public bool IsEnemySpawn => enemySpawn;

    public Vector3 GetRandomPosition()
    {
        // The point lies within spawnRadius of the transform (2 units by default), and z stays at
        // the transform's own z.
        Vector2 randomCircle = Random.insideUnitCircle * spawnRadius;
        return transform.position + new Vector3(randomCircle.x, randomCircle.y, 0f);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(transform.position, spawnRadius);
        
        // A point flagged as both player and enemy spawn shows only the player icon.
        if (playerSpawn)
            Gizmos.DrawIcon(transform.position, "Player Spawn", true);
        else if (enemySpawn)
            Gizmos.DrawIcon(transform.position, "Enemy Spawn", true);
    }
}
