/// <summary>
/// How many rays of one side hit, and the move that the closest hit allows.
/// </summary>
public struct CorrectionData
{
    public int raysHit;
    public float correctionAmount;
}
