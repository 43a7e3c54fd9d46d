using UnityEngine;

/// <summary>
/// Drifts by velocity (units a second) and turns by Rotation (degrees a second).
/// </summary>
public class SpinAround : MonoBehaviour
{
    public Vector2 velocity;
    public float Rotation;

    void Update()
    {
        transform.position += (Vector3)(velocity * Time.deltaTime);
        transform.rotation = transform.rotation * Quaternion.Euler(0, 0, Rotation * Time.deltaTime);
    }
}
