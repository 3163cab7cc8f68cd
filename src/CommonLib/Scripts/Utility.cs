/*
 * Shared static helpers for the game. A table of eight map steps, in Const.DirectionTYPE order
 * with y pointing down, backs the direction lookups, the neighbour lists, the step checks and the
 * arrow line checks. Other helpers turn grid positions into UI positions and measure the screen's
 * safe area. The rest convert lists and arrays, decode item ids, format colours and wrap Unity's
 * random numbers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 共通の便利関数
/// </summary>
public static class Utility
{
    // 1マスの大きさと、view座標(0, 0)のマスの位置（DungeonManager.GetViewPositionByRawPosition の逆）
    public const float CellSize = 154.28f;
    /// <summary>
    /// 231.42 is 1.5 × 154.28, one and a half cells.
    /// </summary>
    public static readonly Vector2 RawOrigin = new Vector2(-231.42f, 231.42f);

    // 基準の画面の縦横比（縦 / 横）
    const float BaseAspectRatio = 16f / 9f;

    // 方向ごとのマップ上の1歩（Const.DirectionTYPE の並び、マップのyは下向き）
    static readonly Vector2[] directions = {
        new Vector2(-1, -1),
        new Vector2(0, -1),
        new Vector2(1, -1),
        new Vector2(-1, 0),
        new Vector2(1, 0),
        new Vector2(-1, 1),
        new Vector2(0, 1),
        new Vector2(1, 1),
    };

    // =============================
    // 変換
    // =============================

    /// <summary>
    /// リストを、要素の public フィールド keyName の値をキーにした辞書にする
    /// </summary>
    public static Dictionary<TKey, TValue> ConvertDictionaryByKey<TKey, TValue>(this List<TValue> list, string keyName)
    {
        // The key is read by reflection from a public field. If no such field exists, field is
        // null and GetValue throws. A key that appears twice makes Add throw. The value is
        // unboxed, so TKey must be the field's exact type: an int field read as long throws.
        var field = typeof(TValue).GetField(keyName);
        var dictionary = new Dictionary<TKey, TValue>();
        foreach (var value in list)
        {
            dictionary.Add((TKey)field.GetValue(value), value);
        }
        return dictionary;
    }

    /// <summary>
    /// 1次元配列を height 行 width 列の2次元配列にする（行ごとに並んだ配列）
    /// </summary>
    public static T[,] Make2DArray<T>(T[] array, int height, int width)
    {
        var result = new T[height, width];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The array is read row by row. Example: with width 3, result[1, 1] is array[4].
                // An array shorter than height × width throws, and extra elements are ignored.
                result[y, x] = array[y * width + x];
            }
        }
        return result;
    }

    /// <summary>
    /// アイテムIDからアイテムの種類を返す（IDの百の位以上が種類）
    /// </summary>
    public static Const.ItemType GetItemType(int id)
    {
        // Example: id 305 gives type 3, and 99 gives 0.
        return (Const.ItemType)(id / 100);
    }

    /// <summary>
    /// リッチテキスト用のカラーコード（#RRGGBB）
    /// </summary>
    public static string GetColorRGBCode(Color color)
    {
        // Alpha is dropped. Example: (1, 0.5, 0) gives 255, 128 (127.5 rounds to the even 128) and
        // 0, which is "#FF8000".
        return string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255));
    }

    // =============================
    // 乱数
    // =============================

    /// <summary>
    /// min 以上 max 未満のランダムな整数
    /// </summary>
    public static int GetRandom(int min, int max)
    {
        // Unity's integer Range excludes max. When min equals max it returns min.
        return Random.Range(min, max);
    }

    /// <summary>
    /// probability（0〜1）の確率で true
    /// </summary>
    public static bool Probability(float probability)
    {
        // With probability 0 it is never true, because the drawn value is never below 0.
        return Random.Range(0f, 1f) < probability;
    }

    // =============================
    // 方向
    // =============================

    /// <summary>
    /// 向きのマップ上の1歩（yは下向き）
    /// </summary>
    public static Vector2 GetDirection(Const.DirectionTYPE directionType)
    {
        // The enum's number is the table index, so the enum and the table must keep the same
        // order.
        return directions[(int)directionType];
    }

    /// <summary>
    /// from から to へ向かう1歩（各成分 -1, 0, 1）
    /// </summary>
    public static Vector2 GetDirection(Vector2 from, Vector2 to)
    {
        // Example: from (2, 5) to (7, 3) gives (1, -1). Equal points give (0, 0).
        return new Vector2(System.Math.Sign(to.x - from.x), System.Math.Sign(to.y - from.y));
    }

    /// <summary>
    /// 画面の座標系（yは上向き）のベクトルが指す向き。0ベクトルは下向き
    /// </summary>
    public static Const.DirectionTYPE GetDirectionType(Vector2 vector)
    {
        // マップの座標系（yは下向き）の1歩に直して探す
        var step = new Vector2(System.Math.Sign(vector.x), -System.Math.Sign(vector.y));
        int index = System.Array.IndexOf(directions, step);
        // The zero vector is not in the table, so IndexOf gives -1 and Down is returned.
        return index >= 0 ? (Const.DirectionTYPE)index : Const.DirectionTYPE.Down;
    }

    /// <summary>
    /// 攻撃範囲の種類ごとの、攻撃する方向のリスト
    /// </summary>
    public static List<Vector2> GetDirectionList(Const.ItemEffectRange effectRange, Vector2 direction)
    {
        switch (effectRange)
        {
            // Floor returns all eight steps, in table order, as a new list the caller may change.
            case Const.ItemEffectRange.Floor:
                // 周囲すべて
                return new List<Vector2>(directions);
            case Const.ItemEffectRange.Self:
                // 自分の位置
                return new List<Vector2> { Vector2.zero };
            default:
                // 前方
                return new List<Vector2> { direction };
        }
    }

    /// <summary>
    /// 前方3方向（direction と、その左右45度）
    /// </summary>
    public static List<Vector2> GetAhead3Direction(Vector2Int direction)
    {
        // The first and third entries are the direction turned 45 degrees each way. Example: (1,
        // 0) gives (1, -1), (1, 0), (1, 1). (1, 1) gives (1, 0), (1, 1), (0, 1).
        return new List<Vector2> {
            new Vector2(System.Math.Sign(direction.x + direction.y), System.Math.Sign(direction.y - direction.x)),
            direction,
            new Vector2(System.Math.Sign(direction.x - direction.y), System.Math.Sign(direction.x + direction.y)),
        };
    }

    /// <summary>
    /// マンハッタン距離
    /// </summary>
    public static float GetManhattan(Vector2 vector)
    {
        return Mathf.Abs(vector.x) + Mathf.Abs(vector.y);
    }

    // =============================
    // 周囲
    // =============================

    /// <summary>
    /// 周囲8マスの座標
    /// </summary>
    public static List<Vector2> GetAroundPositions(Vector2 position)
    {
        // The positions come in table order and never include position itself.
        return new List<Vector2>(System.Array.ConvertAll(directions, v => position + v));
    }

    /// <summary>
    /// 周囲のランダムな座標（isDiagonal が false なら上下左右のみ）
    /// </summary>
    public static Vector2 GetRandomAroundPosition(Vector2 position, bool isDiagonal)
    {
        // Without diagonals, only the four cells that share x or y with position remain. The list
        // is never empty, so the index is always valid.
        var aroundPositions = GetAroundPositions(position).FindAll(v => isDiagonal || v.x == position.x || v.y == position.y);
        return aroundPositions[Random.Range(0, aroundPositions.Count)];
    }

    /// <summary>
    /// 周囲の、床でキャラクターのいないランダムな座標。無ければ Vector2.zero
    /// </summary>
    public static Vector2 GetRandomAroundPosition(Vector2 position, bool isDiagonal, DungeonMap dungeonMap, Player player, List<Enemy> enemies)
    {
        var aroundPositions = GetAroundPositions(position).FindAll(v =>
            (isDiagonal || v.x == position.x || v.y == position.y)
            && dungeonMap.IsSpace(v)
            && !ExistsCharacter(v, player, enemies));
        if (aroundPositions.Count == 0)
        {
            return Vector2.zero;
        }
        return aroundPositions[Random.Range(0, aroundPositions.Count)];
    }

    /// <summary>
    /// 座標にプレイヤーか敵がいるか
    /// </summary>
    public static bool ExistsCharacter(Vector2 position, Player player, List<Enemy> enemies)
    {
        return player.GetPosition() == position || enemies.Exists(v => v.GetPosition() == position);
    }

    /// <summary>
    /// target が character の周囲8マスにいるか
    /// </summary>
    public static bool IsExistAroundPosition(Character character, Character target)
    {
        // Exact Vector2 equality, and a target on the same cell does not count.
        return GetAroundPositions(character.GetPosition()).Contains(target.GetPosition());
    }

    /// <summary>
    /// 2人が同じ部屋にいるか
    /// </summary>
    public static bool IsSameFloor(DungeonMap dungeonMap, Character character1, Character character2)
    {
        var mapParts = dungeonMap.GetMapParts(character1.GetPosition());
        // A corridor cell fails InFloor first, so two characters in the same corridor give false
        // here but true in IsSameMapAggregate.
        return mapParts.InFloor() && IsSameMapAggregate(dungeonMap, character1, character2);
    }

    /// <summary>
    /// 2人が同じ部屋または同じ通路にいるか
    /// </summary>
    public static bool IsSameMapAggregate(DungeonMap dungeonMap, Character character1, Character character2)
    {
        return dungeonMap.GetMapParts(character1.GetPosition()).IsSameMapAggregate(dungeonMap.GetMapParts(character2.GetPosition()));
    }

    // =============================
    // 移動・射線
    // =============================

    /// <summary>
    /// from から隣の to へ進めるか（to が床で、斜めなら壁の角を横切らない）
    /// </summary>
    public static bool IsReachable(DungeonMap dungeonMap, Vector2 from, Vector2 to)
    {
        var direction = GetDirection(from, to);
        if (!dungeonMap.IsSpace(to))
        {
            return false;
        }
        if (direction.x == 0 || direction.y == 0)
        {
            return true;
        }
        // A diagonal step needs both orthogonal neighbours to be space. Example: from (2, 2) to
        // (3, 3) needs (3, 2) and (2, 3).
        return dungeonMap.IsSpace(new Vector2(from.x + direction.x, from.y)) && dungeonMap.IsSpace(new Vector2(from.x, from.y + direction.y));
    }

    /// <summary>
    /// from から to へ矢が届くか（縦・横・斜めの一直線上で、間に壁がない）
    /// </summary>
    public static bool IsReachableArrow(DungeonMap dungeonMap, Vector2 from, Vector2 to)
    {
        var delta = to - from;
        // Only straight lines and exact diagonals pass. Example: a delta of (2, 1) is false.
        if (delta.x != 0 && delta.y != 0 && Mathf.Abs(delta.x) != Mathf.Abs(delta.y))
        {
            return false;
        }
        var direction = GetDirection(from, to);
        // Only the cells strictly between the two points are checked, never to itself. Example:
        // from (1, 1) to (4, 4) checks (2, 2) and (3, 3). When from equals to, the loop never runs
        // and the result is true.
        for (var position = from + direction; position != to; position += direction)
        {
            if (!dungeonMap.IsSpace(position))
            {
                return false;
            }
        }
        return true;
    }

    // =============================
    // 画面
    // =============================

    /// <summary>
    /// view座標（マス目）の画面上の位置（anchoredPosition）。isCenter ならマスの中心、そうでなければ左上の角
    /// </summary>
    public static Vector2 GetRawPosition(Vector2 viewPosition, bool isCenter = false)
    {
        // Example: view (1, 2) with isCenter gives (-77.14, 539.98) + (77.14, -77.14) = (0,
        // 462.84).
        var rawPosition = viewPosition * CellSize + RawOrigin;
        if (isCenter)
        {
            rawPosition += new Vector2(0.5f, -0.5f) * CellSize;
        }
        return rawPosition;
    }

    public static Vector2 GetRawPosition(float x, float y, bool isCenter = false)
    {
        return GetRawPosition(new Vector2(x, y), isCenter);
    }

    /// <summary>
    /// ノッチ（画面の欠け）があるか
    /// </summary>
    public static bool IsNotch()
    {
        var safeArea = Screen.safeArea;
        // Any inset on any side, or a safe area smaller than the screen, counts as a notch.
        return safeArea.x > 0 || safeArea.y > 0 || safeArea.width < Screen.width || safeArea.height < Screen.height;
    }

    /// <summary>
    /// 画面上端のノッチで隠れる割合
    /// </summary>
    public static float GetTopNotchRatio()
    {
        // Unity's safe area y is measured from the bottom, so the top inset is what lies above y +
        // height. Example: a 2436 px screen with y 102 and height 2202 gives 132 / 2436, about
        // 0.054.
        return (Screen.height - Screen.safeArea.y - Screen.safeArea.height) / Screen.height;
    }

    /// <summary>
    /// 画面下端のノッチで隠れる割合
    /// </summary>
    public static float GetBottomNotchRatio()
    {
        return Screen.safeArea.y / Screen.height;
    }

    /// <summary>
    /// コンテンツを表示できる領域（ノッチを除いた画面）の大きさ（ピクセル）
    /// </summary>
    public static Vector2 GetContentsArea()
    {
        return new Vector2(Screen.safeArea.width, Screen.safeArea.height);
    }

    /// <summary>
    /// コンテンツ領域の縦横比（縦 / 横）
    /// </summary>
    public static float GetContentsAspectRatio()
    {
        var area = GetContentsArea();
        // Height over width, comparable with BaseAspectRatio.
        return area.y / area.x;
    }

    /// <summary>
    /// 1dp あたりのピクセル数
    /// </summary>
    public static float GetScalingByDPI()
    {
        return Screen.dpi / 160f;
    }

    /// <summary>
    /// ダンジョンの操作ボタンの拡大率（基準より横長の画面では、縦に収まるよう縮める）
    /// </summary>
    public static float GetDungeonButtonScale()
    {
        // Example: a 1080 x 2340 area gives 2.17 / 1.78, capped at 1. A 1536 x 2048 area gives
        // 1.33 / 1.78, a scale of 0.75.
        return Mathf.Min(1f, GetContentsAspectRatio() / BaseAspectRatio);
    }
}
