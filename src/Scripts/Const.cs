/*
 * Shared enumerations for items, directions, terrain, ornaments, effects, enemies and game state.
 * Several are tied to outside data by their numeric values: sprite sheet indices, button order and
 * score slots. Where members take implicit values, inserting or reordering changes every later
 * number. Aliases such as EMPTY, WALL and Stair add names without adding values.
 */
namespace Const
{
    /// <summary>
    /// アイテムの種類（値 = アイテムID / 100 = Field/Ornaments のスプライト番号）
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Values start at 1 and follow item IDs by integer division: ID 305 / 100 = 3 = Sword.
        /// </summary>
        Herb = 1,   // 草
        Book = 2,   // 巻物
        Sword = 3,  // 剣
        Shield = 4, // 盾
        Ring = 5,   // 腕輪
        Bread = 6,  // パン
        Staff = 7,  // 杖
        Arrow = 8,  // 矢
        Money = 9,  // お金
    }

    /// <summary>
    /// 向き（並びは 3x3 の格子順、プレイヤー画像・方向ボタンの並びと同じ）
    /// </summary>
    public enum DirectionTYPE
    {
        /// <summary>
        /// The grid's centre cell has no member, so the values run 0 to 7 and Right is 4.
        /// </summary>
        UpLeft,
        Up,
        UpRight,
        Left,
        Right,
        DownLeft,
        Down,
        DownRight,
    }

    /// <summary>
    /// 地形の種類（並び = Field/bg の画像番号）
    /// Wall_ の後の数字はテンキー配置で床に接していない方向、Wall_0 は床・道
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Each value is an image index, so new tile kinds can only be appended without shifting
        /// existing images.
        /// </summary>
        Wall_0,
        Wall_123456789,
        Wall_5,
        Wall_25,
        Wall_45,
        Wall_56,
        Wall_58,
        Wall_245,
        Wall_256,
        Wall_258,
        Wall_456,
        Wall_458,
        Wall_568,
        Wall_1245,
        Wall_2356,
        Wall_2456,
        Wall_2458,
        Wall_2568,
        Wall_4568,
        Wall_4578,
        Wall_5689,
        Wall_12456,
        Wall_12458,
        Wall_23456,
        Wall_23568,
        Wall_24568,
        Wall_24578,
        Wall_25689,
        Wall_45678,
        Wall_45689,
        Wall_123456,
        Wall_124568,
        Wall_124578,
        Wall_234568,
        Wall_235689,
        Wall_245678,
        Wall_245689,
        Wall_456789,
        Wall_1234568,
        Wall_1245678,
        Wall_1245689,
        Wall_2345678,
        Wall_2345689,
        Wall_2456789,
        Wall_12345678,
        Wall_12345689,
        Wall_12456789,
        Wall_23456789,
        // ミニマップ用の呼び名：床に接していない岩は空白、歩ける所は道の色
        EMPTY = Wall_123456789,
        WALL = Wall_0,
    }

    /// <summary>
    /// 難易度（値 = ボタンの並び、スコアの添字）
    /// </summary>
    public enum DifficultyType
    {
        /// <summary>
        /// Explicit values are used as array indices; keep them contiguous from 0.
        /// </summary>
        Easy = 0,
        Normal = 1,
        Hard = 2,
    }

    /// <summary>
    /// 装飾（地形の上に置かれる物）の種類
    /// </summary>
    public enum OrnamentType
    {
        Empty,
        None,
        DownStairs,
        /// <summary>
        /// As an alias of DownStairs (2), Stair makes the count restart from it: Goal is 3, Item 4
        /// and Trap 5.
        /// </summary>
        Stair = DownStairs,
        Goal,
        Item,
        Trap,
    }

    public enum MapPartsType
    {
        ALL,
        JUNCTION,
        NO_JUNCTION,
    }

    public enum MapType
    {
        FLOOR,
        PATH,
    }

    public enum CharacterType
    {
        Player,
        Enemy,
    }

    /// <summary>
    /// アイテム・罠・敵の効果の種類
    /// </summary>
    public enum ItemEffectType
    {
        /// <summary>
        /// StatusEffect keeps this type in a serializable field, so inserting a member renumbers
        /// every later one in stored data.
        /// </summary>
        Damage,
        Heal,
        Power,
        Guard,
        Dexterity,
        Evasion,
        Hungry,
        HungryPoisonDamage,
        PoisonDamage,
        Poison,
        Slow,
        Haste,
        Sleep,
        Confuse,
        Dark,
        Sealed,
        Charm,
        Escape,
        Freeze,
        Transform,
        TransformBread,
        Duplicate,
        Warp,
        Teleport,
        Return,
        Levelup,
        SightMap,
        SightItem,
        SightEnemy,
        Enhance,
        IncreaseCount,
        Judge,
        Curse,
        Summon,
        Explosion,
        Death,
        Drain,
        Acid,
        DragonKiller,
        Protection,
        Replace,
        Foothold,
        Pitfall,
    }

    /// <summary>
    /// 敵の攻撃の種類
    /// </summary>
    public enum EnemyType
    {
        Normal,
        Arrow,
        Slow,
        Warp,
        Sleep,
        Confuse,
        Escape,
        Poison,
        Acid,
        Charm,
        Drain,
        Dragon,
        Killer,
        Explosion,
        TransformItem,
    }

    public enum ItemEffectRange
    {
        Ahead,
        Floor,
        Self,
    }

    public enum ItemUseType
    {
        NotForAnotherItem,
        ForAnotherItem,
    }

    public enum DungeonType
    {
        Grid,
        Maze,
        Loop,
        NotLoop,
    }

    public enum AttackResultType
    {
        /// <summary>
        /// Character sets MindsEye when the attacker's dexterity is 100 or more and the hit roll
        /// was skipped.
        /// </summary>
        Normal,
        MindsEye,
    }

    public enum PlayerPlace
    {
        Town,
        Dungeon,
    }

    public enum PlayerReturnType
    {
        None,
        Alive,
        Dead,
        Clear,
        Retire,
    }

    /// <summary>
    /// エフェクトの種類（Effect/effect の番号 1〜9）
    /// </summary>
    public static class EffectType
    {
        /// <summary>
        /// Only these two of the numbers 1 to 9 are named; other effects are chosen by literal
        /// numbers, such as the 1 returned by Character.GetEffectType.
        /// </summary>
        public const int ArrowBody = 3;
        public const int Explosion = 4;
    }
}
