using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Positions are drawn from this collider's size, so the component must always be present.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class SpawnArea : MonoBehaviour
{
    [Header("Spawn Settings")]
    [Tooltip("Name for this spawn area")]
    public string areaName = "Spawn Area";

    [Tooltip("Which spawn groups can use this area")]
    public List<string> allowedGroupNames = new List<string>();

    /// <summary>
    /// When true, allowedGroupNames is ignored entirely.
    /// </summary>
    [Tooltip("Set to -1 to use all groups")]
    public bool allowAllGroups = true;

    [Header("Visualization")]
    public Color gizmoColor = Color.green;
    [Range(0f, 1f)]
    public float fillOpacity = 0.2f;

    private BoxCollider2D boxCollider;

    /// <summary>
    /// Runs in the editor, possibly before Awake, so the collider is fetched here before it is
    /// used.
    /// </summary>
    private void OnValidate()
    {
        // Make sure we have a reference to the collider
        if (!boxCollider)
        {
            boxCollider = GetComponent<BoxCollider2D>();
        }

        // Ensure it's configured as a trigger
        boxCollider.isTrigger = true;

        // Use the gameObject name as area name if none is set
        if (string.IsNullOrEmpty(areaName))
        {
            areaName = gameObject.name;
        }
    }

    private void Awake()
    {
        // Cache the collider
        boxCollider = GetComponent<BoxCollider2D>();
        boxCollider.isTrigger = true;
    }

    /// <summary>
    /// Uses the collider's size but not its offset, so an offset collider gives points centered on
    /// the transform pivot rather than on the drawn box. Rotation and scale apply through
    /// TransformPoint.
    /// </summary>
    public Vector3 GetRandomPosition()
    {
        // Get size of the box collider
        Vector2 size = boxCollider.size;

        // Generate a random point within the box
        Vector2 randomPoint = new Vector2(
            Random.Range(-size.x / 2, size.x / 2),
            Random.Range(-size.y / 2, size.y / 2)
        );

        // Convert to world space
        return transform.TransformPoint(randomPoint);
    }

    public bool CanSpawnGroup(string groupName)
    {
        if (allowAllGroups)
            return true;

        // Exact, case-sensitive match; an empty list blocks every group when allowAllGroups is
        // false.
        return allowedGroupNames.Contains(groupName);
    }


    private void OnDrawGizmos()
    {
        // Cache the collider if needed
        if (!boxCollider)
        {
            boxCollider = GetComponent<BoxCollider2D>();
        }

        // Nothing to draw without a collider
        if (!boxCollider)
            return;

        // Store the current matrix
        Matrix4x4 matrix = Gizmos.matrix;

        // Set the transform matrix for the gizmos to this object's transform
        Gizmos.matrix = transform.localToWorldMatrix;

        // Generate color with opacity
        Color fillColor = new Color(
            gizmoColor.r,
            gizmoColor.g,
            gizmoColor.b,
            fillOpacity
        );

        // Draw the solid rectangle (fill)
        Gizmos.color = fillColor;
        // Drawn in local space under the transform matrix set above, so offset, rotation and scale
        // match the collider.
        Gizmos.DrawCube(boxCollider.offset, boxCollider.size);

        // Draw the wire frame
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireCube(boxCollider.offset, boxCollider.size);

        // Restore the original matrix
        Gizmos.matrix = matrix;

        // Draw an icon above the area for extra visibility
        Gizmos.DrawIcon(transform.position + Vector3.up * (boxCollider.size.y * 0.6f), "SpawnArea", true);
    }
}
