/*
 * Models one dungeon enemy, built either fresh from master data by id or restored from save data,
 * and holds a Strategy object that the turn logic asks for each step's direction through
 * GetNextPositionBySearch. The stats live in an EnemyStatus that is also stored in the base status
 * field, so both fields refer to the same object. Status effects swap strategies: Escape and Dark
 * install their own strategies, and removing Dark forces a fresh floor search. The attack used
 * each turn is derived from the master attack type, sealing, the ammo left in the held item and
 * per-call random rolls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Enemy : Character
{

    public int id { get; private set; }
    public Strategy strategy { get; private set; }
    public EnemyStatus enemyStatus { get; private set; }
    /// <summary>
    /// Cells currently visible to this enemy, replaced wholesale by UpdateSight and scanned by
    /// InSight; it stays null until UpdateSight is first called.
    /// </summary>
    private List<MapParts> sightList;
    public bool isWalking;

    /// <summary>
    /// Held item; for ranged or special attackers it also serves as ammo, and GetAttackType falls
    /// back to Normal once its amount reaches zero.
    /// </summary>
    public Item item { get; private set; }

    /// <summary>
    /// The eight neighbour offsets, with (0,0) left out, used for random steps and for
    /// GetAroundSafePosition.
    /// </summary>
    private Vector2[] aroundPosition = new Vector2[] {
        new Vector2(-1f, -1f), new Vector2(0f, -1f), new Vector2(1f, -1f),
         new Vector2(-1f, 0f),                     new Vector2(1f, 0f),
        new Vector2(-1f, 1f), new Vector2(0f, 1f), new Vector2(1f, 1f),
    };

    /// <summary>
    /// status must be created and cast into enemyStatus before SetResource, because SetResource
    /// calls enemyStatus.Init; a new enemy always starts with StrategyFloorSearch.
    /// </summary>
    public Enemy(int id) : base()
    { 
        this.characterType = Const.CharacterType.Enemy;
        this.currentSpriteNum = 0;
        this.id = id;
        this.status = new EnemyStatus();
        this.enemyStatus = (EnemyStatus)this.status;
        this.SetResource(id);
        this.SetImage(id);
        this.strategy = new StrategyFloorSearch();
    }

    /// <summary>
    /// Load path: SetResource is skipped, so stats come straight from the saved EnemyStatus and the
    /// item is restored only from save data.
    /// </summary>
    public Enemy(SaveDataEnemy saveDataEnemy, DungeonMap dungeonMap)
    {
        this.characterType = Const.CharacterType.Enemy;
        this.currentSpriteNum = 0;
        this.id = saveDataEnemy.id;
        this.status = saveDataEnemy.enemyStatus;
        this.enemyStatus = (EnemyStatus)this.status;
        this.SetImage(id);
        this.SetPosition(saveDataEnemy.position);
        // Each restored status effect gets the icon sprite sheet loaded again.
        this.enemyStatus.statusEffectList.ForEach(v => v.sprite = Resources.LoadAll<Sprite>("Icon/icon_status"));

        // The strategy is chosen by comparing the saved type name with each candidate's
        // typeof(...).ToString(); if the name matches none of the four, strategy is left
        // unassigned.
        if (saveDataEnemy.strategyType.Equals(typeof(StrategyFloorSearch).ToString()))
        {
            this.strategy = new StrategyFloorSearch(saveDataEnemy.strategyFloorSearch, dungeonMap);
        }
        else if (saveDataEnemy.strategyType.Equals(typeof(StrategyPlayerSearch).ToString()))
        {
            this.strategy = new StrategyPlayerSearch(saveDataEnemy.strategyPlayerSearch, dungeonMap);
        }
        else if (saveDataEnemy.strategyType.Equals(typeof(StrategyEscape).ToString()))
        {
            this.strategy = new StrategyEscape(saveDataEnemy.strategyEscape, dungeonMap);
        }
        else if (saveDataEnemy.strategyType.Equals(typeof(StrategyDark).ToString()))
        {
            this.strategy = new StrategyDark(saveDataEnemy.strategyDark, dungeonMap);
        }

        // A saved item id of 0 means the enemy held nothing, so item stays null.
        if (saveDataEnemy.item.id != 0)
        {
            this.item = SaveAndLoader.ConvertSaveDataToItem(saveDataEnemy.item);
        }
    }

    /// <summary>
    /// Fills stats from master data, then hands out an ammo item by attack type: Arrow gets one of
    /// two item ids depending on whether the enemy id is 3, with amount 5. Warp, Slow, Confuse and
    /// Sleep get amount 4 of their item. Escape gets an item with no amount set, and Poison gets
    /// its item only on a 50% roll.
    /// </summary>
    private void SetResource(int id)
    {
        var master = DungeonGlobal.GetEnemyData(id);
        this.enemyStatus.Init(master);

        if (master.attack_type == Const.EnemyType.Arrow)
        {
            if (id == 3)
            {
                this.item = new Item(801, false);
            }
            else
            {
                this.item = new Item(802, false);
            }
            this.item.SetAmount(5);
        }
        else if (master.attack_type == Const.EnemyType.Warp)
        {
            this.item = new Item(706, false);
            this.item.SetAmount(4);
        }
        else if (master.attack_type == Const.EnemyType.Slow)
        {
            this.item = new Item(704, false);
            this.item.SetAmount(4);
        }
        else if (master.attack_type == Const.EnemyType.Confuse)
        {
            this.item = new Item(703, false);
            this.item.SetAmount(4);
        }
        else if (master.attack_type == Const.EnemyType.Sleep)
        {
            this.item = new Item(702, false);
            this.item.SetAmount(4);
        }
        else if (master.attack_type == Const.EnemyType.Escape)
        {
            this.item = new Item(111, false);
        }
        else if (master.attack_type == Const.EnemyType.Poison && Utility.Probability(0.5f))
        {
            this.item = new Item(110, false);
        }
    }

    private void SetImage(int id)
    {
        // The sprite sheet at Enemy/{id} needs at least three frames: frames 0 and 1 alternate
        // while walking, and frame 2 is used by SetImage(Image).
        this.prefabImage = Resources.Load<Image>("Prefabs/MapObject");
        this.sprites = Resources.LoadAll<Sprite>("Enemy/" + id);
        this.prefabImage.sprite = this.sprites[0];
    }

    public void SetImage(Image image)
    {
        // The image gets frame 2 before base setup, whereas the prefab was given frame 0.
        image.sprite = this.sprites[2];
        base.SetImage(image);
    }

    public override bool IsActive()
    {
        // Frozen or lightly sleeping enemies count as inactive, on top of whatever the base check
        // rules out.
        return base.IsActive() && !this.IsFreeze() && !this.IsLightSleep();
    }

    public void ChangeSpriteByWalk()
    {
        // Toggles between frames 0 and 1: 0 → 1 → 0 on successive steps.
        this.currentSpriteNum = (this.currentSpriteNum + 1) % 2;
        this.image.sprite = this.sprites[this.currentSpriteNum];
    }

    public bool IsCollision(Vector2 position)
    {
        return this.GetPosition().Equals(position);
    }

    /// <summary>
    /// Linear scan comparing each visible cell's position with the target; this needs UpdateSight
    /// to have run first.
    /// </summary>
    public bool InSight(Vector2 position)
    {
        foreach(MapParts map in this.sightList)
        {
            if(map.GetPosition() == position)
            {
                return true;
            }
        }
        return false;
    }


    public override bool IsBomb()
    {
        // Sealing an Explosion enemy stops it from counting as a bomb.
        return this.enemyStatus.attackType == Const.EnemyType.Explosion && !this.hasStatusEffect(Const.ItemEffectType.Sealed);
    }

    public bool IsFreezableBomb()
    {
        // A bomb becomes freezable once GetHPPercent is at or below 0.6.
        return this.IsBomb() && this.GetHPPercent() <= 0.6f;
    }

    public override void SetFreeze(bool flag)
    {
        // Unfreeze requests are ignored for a freezable bomb, so a bomb at 50% HP stays frozen
        // once frozen.
        if (!flag && this.IsFreezableBomb())
        {
            // 時限爆弾は、凍結した場合、解除できない	
            return;
        }
        base.SetFreeze(flag);
    }

    /// <summary>
    /// Damage always wakes a light sleeper first; after HP drops, a bomb that has fallen to 60% or
    /// less freezes itself. For example, with a max of 100 and HP 70, a 15 damage hit leaves 55 and
    /// freezes the bomb.
    /// </summary>
    public override void Damage(int damage)
    {
        if (IsLightSleep())
        {
            SetLightSleep(false);
        }

        base.Damage(damage);

        if (IsFreezableBomb())
        {
            SetFreeze(true);
        }
    }
    protected override int CalculateAttackDamage(Character target, float coefficient = 0.0f, bool isAbsolutelyAim = false)
    {
        // A coefficient of zero or below, including the default, means full damage.
        if (coefficient <= 0.0f)
        {
            coefficient = 1.0f;
        }
        if (isAbsolutelyAim || this.IsAimed(target))
            {
            // Worked example: attack 20, target defense 10, guard 2, random roll 1.0 gives 20 − (7
            // + 2 − 1) = 12. GetRandom then picks between floor(10.8)=10 and floor(13.2)=13, and
            // any hit deals at least 1. A miss returns 0.
            float damage = (this.GetAttack() - ((target.GetDefense() * 0.7f + target.GetGuard()) - UnityEngine.Random.Range(0.0f, 2.0f))) * coefficient;
            damage = Utility.GetRandom(Mathf.FloorToInt(damage * 0.9f), Mathf.FloorToInt(damage * 1.1f));
            return (int) Mathf.Max(damage, 1);
        }
        else
            {
            return 0;
        }
    }

    public bool IsStrategyDarkAttackable(Vector2 targetPosition)
    {
        // True only while the Dark strategy is active and the target sits exactly on the cell
        // ahead in its current direction.
        return this.strategy is StrategyDark && (this.strategy as StrategyDark).IsAttackable(this, targetPosition);
    }
    public bool IsAttackable(DungeonMap dungeonMap, Vector2 position, Const.EnemyType attackType)

    {
        // Dead, finished, frozen or sleeping enemies never attack, whatever the attack type.
        if(IsDead() || IsTurnEnd() || IsFreeze() || IsLightSleep() || IsSleep())
        {
            return false;
        }

        if(this.strategy is StrategyEscape)
        {
            // 逃げている敵は、攻撃できない
            return false;
        }

        if(this.strategy is StrategyDark)
        {
            if(IsStrategyDarkAttackable(position) == false)
            {
                return false;
            }

            // A darkened enemy must have the target directly ahead and also meet the normal
            // adjacency and reachability checks.
            return IsAttackable(position) && Utility.IsReachable(dungeonMap, this.GetPosition(), position);
        }
        else
        {
            // 矢攻撃の場合、射線を遮るものがなければ攻撃可能
            // ドラゴンは矢のアイテムが無くても、遠距離から攻撃する
            if (attackType == Const.EnemyType.Arrow || attackType == Const.EnemyType.Slow || attackType == Const.EnemyType.Warp ||
                attackType == Const.EnemyType.Confuse || attackType == Const.EnemyType.Sleep || attackType == Const.EnemyType.Dragon)
            {
                // The ranged types here must see the target, and then only a clear line for an
                // arrow matters, not adjacency.
                if (this.InSight(position))
                {
                    return Utility.IsReachableArrow(dungeonMap, this.GetPosition(), position);
                }
                else
                {
                    // 視界外の場合は攻撃できない
                    return false;
                }
            }
            else
            {
                // Melee attacks need the base adjacency check plus a reachable step from this cell
                // to the target.
                return IsAttackable(position) && Utility.IsReachable(dungeonMap, this.GetPosition(), position);
            }
        }
        
    }

    public Vector2Int GetNextPositionBySearch(DungeonMap dungeonMap, Vector2 beforePlayerPosition, Player player, List<Enemy> enemies)
    {
        // Returns the step offset chosen by the current strategy, and it is not an absolute cell;
        // the strategies shown return direction vectors.
        return this.strategy.GetNextPosition(dungeonMap, this, beforePlayerPosition, player, enemies);
    }

    public Vector2Int GetRandomPosition(DungeonMap dungeonMap, Vector2 beforePlayerPosition, Player player, List<Enemy> enemies)
    {
        // Ignores every argument and returns one of the eight offsets uniformly, which may point
        // into a wall or another character.
        return Vector2Int.RoundToInt(this.aroundPosition[UnityEngine.Random.Range(0, this.aroundPosition.Length)]);
    }

    public Vector2 GetRandomMovableDirection(DungeonMap dungeonMap, Player player, List<Enemy> enemies)
    {        
        MyDebug.LogWarning("ランダムな開いてる場所に移動");

        var aroundPositions = Utility.GetAroundPositions(GetPosition());
        // Keeps only neighbour cells that can be stepped into and are occupied by neither the
        // player nor any enemy in the list.
        aroundPositions = aroundPositions.FindAll(v =>
            Utility.IsReachable(dungeonMap, GetPosition(), v)
            && player.EqualPosition(v) == false
            && enemies.Exists(v2 => v2.EqualPosition(v)) == false
            );

        if (aroundPositions.Count >= 1)
        {
            var nextPosition = aroundPositions[UnityEngine.Random.Range(0, aroundPositions.Count)];
            return Utility.GetDirection(GetPosition(), nextPosition);
        }
        else
        {
            // A zero vector signals that every neighbour is blocked, and callers get no move.
            return new Vector2(0, 0);
        }
    }

    public Vector2 GetAroundSafePosition(DungeonMap dungeonMap)
    {
        var safePositions = new List<Vector2>();
        foreach (var around in this.aroundPosition)
        {
            // Collects offsets whose target cell has field type Wall_0; the result is an offset
            // relative to this enemy, not a position.
            if (dungeonMap.GetFieldType((int)(this.GetX() + around.x), (int)(this.GetY() + around.y)) == Const.FieldType.Wall_0)
            {
                safePositions.Add(around);
            }
        }
        if (safePositions.Count == 0)
        {
            // When no neighbour qualifies the zero offset is returned, so Walk(dungeonMap) leaves
            // the enemy in place.
            return new Vector2(0, 0);
        }
        return safePositions[UnityEngine.Random.Range(0, safePositions.Count)];
    }
    public void Walk(DungeonMap dungeonMap)
    {
        var nextDirection = GetAroundSafePosition(dungeonMap);
        this.Walk(nextDirection);
    }

    public void Walk(Vector2 nextDirection)
    {
        // Adds the offset to the current coordinates and truncates each sum to int.
        this.SetPosition((int)(this.GetX() + nextDirection.x), (int)(this.GetY() + nextDirection.y));
    }

    public void UpdateSight(List<MapParts> sightList)
    {
        // Stores the list reference as given; InSight reads it on later calls.
        this.sightList = sightList;
    }

    public void SetStrategy<T>(bool isForce) where T : Strategy, new()
    {
        // The junction the enemy was heading for is kept only when switching from player search to
        // floor search, so the patrol resumes from the same junction.
        var isSetJunction = false;
        MapParts junction = null;
        if (this.strategy.GetType() == typeof(StrategyPlayerSearch) && typeof(T) == typeof(StrategyFloorSearch))
        {
            isSetJunction = true;
            junction = (this.strategy as StrategyPlayerSearch).junction;
        }


        // An existing strategy of the same type is kept, along with its counters, unless isForce
        // asks for a fresh one.
        if (this.strategy.GetType() != typeof(T))
        {
            this.strategy = new T();
        } else if (isForce)
        {
            this.strategy = new T();
        }

        // In the carry-over case the types always differ, so a new StrategyFloorSearch has just
        // been created and the cast below succeeds; a null junction is passed on as well, and it
        // is picked again lazily.
        if (isSetJunction)
        {
            if (junction != null)
            {
                MyDebug.LogWarning("junctionの引き継ぎ：" + junction.GetPosition());
            } else
            {
                MyDebug.LogWarning("引き継ぐjunctionがない");
            }

            (this.strategy as StrategyFloorSearch).SetJunction(junction);
        }
    }

    public override int GetEffectType()
    {
        return enemyStatus.effectType;
    }

    public Const.EnemyType GetOriginAttackType()
    {
        // Like GetAttackType for sealing, but the master type is returned without ammo checks or
        // random rolls.
        if (IsSealed())
        {
            return Const.EnemyType.Normal;
        }
        return enemyStatus.attackType;
    }

    public bool IsDragon()
    {
        return enemyStatus.attackType == Const.EnemyType.Dragon;
    }

    public bool IsTransformItem()
    {
        return enemyStatus.attackType == Const.EnemyType.TransformItem;
    }

    public bool IsEscape()
    {
        return enemyStatus.attackType == Const.EnemyType.Escape;
    }

    // ステータス異常によって、無効化する攻撃があるため
    public Const.EnemyType GetAttackType()
    {
        // Sealing turns every attack normal before any type-specific rule is looked at.
        if (IsSealed())
        {
            return Const.EnemyType.Normal;
        }


        // Arrow attacks are never rolled: Arrow is used whenever ammo remains.
        if (enemyStatus.attackType == Const.EnemyType.Arrow)
        {
            // 弾数が無くなったら、通常攻撃になる
            if (this.item == null || this.item.GetAmount() <= 0)
            {
                return Const.EnemyType.Normal;
            }
            return this.enemyStatus.attackType;
        }
        else if (enemyStatus.attackType == Const.EnemyType.Slow || enemyStatus.attackType == Const.EnemyType.Warp ||
          enemyStatus.attackType == Const.EnemyType.Confuse || enemyStatus.attackType == Const.EnemyType.Sleep)
        {
            // Range(0,100) yields 0–99, so values 0–75 (76 of 100) give a normal attack and the
            // special attack is tried only 24% of the time, and then still needs ammo.
            if(UnityEngine.Random.Range(0, 100) <= 75)
            {
                // 大体は、通常攻撃
                return Const.EnemyType.Normal;
            }

            // 弾数が無くなったら、通常攻撃になる
            if (this.item == null || this.item.GetAmount() <= 0)
            {
                return Const.EnemyType.Normal;
            }
            return this.enemyStatus.attackType;
        }
        else if(enemyStatus.attackType == Const.EnemyType.Dragon || enemyStatus.attackType == Const.EnemyType.Poison ||
            enemyStatus.attackType == Const.EnemyType.Acid || enemyStatus.attackType == Const.EnemyType.Charm ||
            enemyStatus.attackType == Const.EnemyType.Killer)
        {
            // Values 0–65 give a normal attack, so these types use their special attack 34% of the
            // time, with no ammo needed.
            if (UnityEngine.Random.Range(0, 100) <= 65)
            {
                // 大体は、通常攻撃
                return Const.EnemyType.Normal;
            }

            return this.enemyStatus.attackType;
        }
        else if(enemyStatus.attackType == Const.EnemyType.Drain)
        {
            // One roll split three ways: 0–40 normal (41%), 41–70 Charm (30%), 71–99 Drain (29%).
            var rand = UnityEngine.Random.Range(0, 100);
            if (rand <= 40)
            {
                // 大体は、通常攻撃
                return Const.EnemyType.Normal;
            }
            else if(rand <= 70)
            {
                return Const.EnemyType.Charm;
            }
            return this.enemyStatus.attackType;
        }
        else if(this.enemyStatus.attackType == Const.EnemyType.TransformItem || this.enemyStatus.attackType == Const.EnemyType.Explosion)
        {
            // These two types always attack normally through this method.
            return Const.EnemyType.Normal;
        }
        else
        {
            return this.enemyStatus.attackType;
        }
    }

    public void Kill()
    {
        // Sets HP directly, bypassing Damage, so there is no wake-up and no bomb freeze.
        this.status.hp = 0;
    }

    public void SetItem(Item item)
    {
        this.item = item;
    }

    public bool HasItem()
    {
        return this.item != null;
    }

    public bool HasConsumedItem()
    {
        // True only for a held item flagged countable.
        return HasItem() && this.item.isCountable;
    }

    public void RemoveItem()
    {
        this.item = null;
    }

    public bool IsLightSleep()
    {
        return enemyStatus.isLightSleep;
    }
    public void SetLightSleep(bool flag)
    {
        enemyStatus.isLightSleep = flag;
        // Every change of light sleep, on or off, also resets the turn count.
        InitTurnCount();
    }
    public bool WakeUpFromLightSleepAtRandom()
    {
        // Values 0–49 out of 0–99, so the enemy wakes on half the calls.
        if(UnityEngine.Random.Range(0, 100) < 50)
        {
            SetLightSleep(false);
            return true;
        } else
        {
            return false;
        }
    }

    public override void RemoveStatusEffect(Const.ItemEffectType effectType)
    {
        base.RemoveStatusEffect(effectType);
        if(effectType == Const.ItemEffectType.Dark)
        {
            // Losing darkness always resets to a fresh floor search, with no junction carried
            // over.
            SetStrategy<StrategyFloorSearch>(true);
        }
    }

    public override bool SetStatusEffect(Const.ItemEffectType effectType, int turnCount = 5)
    {
        // Any new status effect wakes a light sleeper, and the strategy switches for Escape and
        // Dark happen before the base call, whatever it returns.
        SetLightSleep(false);
        if(effectType == Const.ItemEffectType.Escape)
        {
            SetStrategy<StrategyEscape>(true);
        }
        if(effectType == Const.ItemEffectType.Dark)
        {
            SetStrategy<StrategyDark>(true);
        }
        return base.SetStatusEffect(effectType, turnCount);
    }

    public float GetDrapRate()
    {
        // dropRate is stored as a percentage, so 25 becomes 0.25.
        return enemyStatus.dropRate / 100f;
    }

    public void AddPlayerScent(float playerScent)
    {
        // Scent only accumulates while floor searching; other strategies ignore it.
        if (this.strategy.GetType() == typeof(StrategyFloorSearch))
        {
            (this.strategy as StrategyFloorSearch).AddPlayerScent(playerScent);
        }
    }
}
