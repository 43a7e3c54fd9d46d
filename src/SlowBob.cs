using UnityEngine;

/// <summary>
/// Bobs the object gently up and down about where it started.
/// </summary>
public class SlowBob : MonoBehaviour
{
    public float height = 0.1f;
    public float period = 2f;

    Vector3 start;
    float time;

    void Awake()
    {
        start = transform.localPosition;
    }

    void Update()
    {
        time += Time.deltaTime;
        transform.localPosition = start + new Vector3(0, Mathf.Sin(time / period * 2 * Mathf.PI) * height, 0);
    }
}
