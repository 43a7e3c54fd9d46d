using UnityEngine;

public partial class TileController
{
    void ResolveY(ref Vector2 velocity, ref Vector2 position)
    {
    }

    void ResolveX(ref Vector2 velocity, ref Vector2 position)
    {
    }
}
