using UnityEngine;

/// <summary>
/// Bobs the object gently up and down about where it started. It moves the object by the change
/// of the bob only, so other scripts may move the object too.
/// </summary>
public class SlowBob : MonoBehaviour
{
    public float height = 0.1f;
    public float period = 2f;

    float time;
    float offset;

    void Update()
    {
        time += Time.deltaTime;
        float next = Mathf.Sin(time / period * 2 * Mathf.PI) * height;
        transform.localPosition += new Vector3(0, next - offset, 0);
        offset = next;
    }
}
