using UnityEngine;

/// <summary>
/// 分岐点までの道のり（分岐点へ戻る1歩の方向と、分岐点までの歩数）
/// </summary>
public class VectorMap
{
    /// <summary>
    /// StrategyEscape treats a zero direction as already standing on the junction.
    /// </summary>
    public Vector2Int direction;
    public int distance;

    public VectorMap(Vector2Int direction, int distance)
    {
        this.direction = direction;
        this.distance = distance;
    }
}
