/*
 * Keeps one map character's state, a CharacterStatus plus facing, freeze, foothold and per-turn
 * flags, and the rules that read or change it. An attack goes Attack, then AttackWithCalculation,
 * which rolls a hit in CalculateAttackDamage, then the fixed-damage Attack overload, then the
 * target's Damage and SubHP, so subclass overrides at any step change the whole chain. Turn time
 * is charged by ChargeTurnCount, spent by ConsumeTurnCount and tested by IsActive. Adding or
 * removing a status effect recomputes turn_num through UpdateTurnNum. Every member except the
 * direction ones reads status, so it must be assigned before they are called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// キャラクタークラス（プレイヤー・敵の基底）
/// </summary>
public class Character : MapObject
{
    const int TurnTime = 100; // 1ターンの時間（turn_num が 100 なら1ターンに1回行動）

    public Const.CharacterType characterType;
    protected CharacterStatus status;
    protected Sprite[] sprites;
    protected int currentSpriteNum; // 歩きの画像番号 0/1
    public bool IsBombed; // 爆発したか

    Const.DirectionTYPE directionType = Const.DirectionTYPE.Down; // 向き
    bool isFreeze;   // 凍結（動けない）
    bool isTurnEnd;  // このターンの行動が終わったか
    bool isWalked;   // このターンに歩いたか
    /// <summary>
    /// IsFoothold is true only while this is above zero; ConsumeFootholdNum does not stop at zero,
    /// so the count can go negative and stay "not held".
    /// </summary>
    int footholdNum; // 足場で動けない残り回数

    public string GetName()
    {
        return status.name;
    }

    //---------- HP ----------

    public int GetHP()
    {
        return status.hp;
    }

    public int GetMaxHP()
    {
        return status.max_hp;
    }

    public float GetHPPercent()
    {
        // Example: hp 30, max_hp 40 gives 0.75; with max_hp 0 the float division gives infinity or
        // NaN instead of throwing.
        return (float)status.hp / status.max_hp;
    }

    public bool IsHPMax()
    {
        return status.hp >= status.max_hp;
    }

    public void AddHP(int hp)
    {
        // Capped at max_hp: hp 35, max 40, AddHP(10) leaves 40.
        status.hp = Mathf.Min(status.hp + hp, status.max_hp);
    }

    public void SubHP(int hp)
    {
        // Floored at 0, so IsDead turns true exactly when the damage reaches the remaining hp.
        status.hp = Mathf.Max(status.hp - hp, 0);
    }

    /// <summary>
    /// 最大HPの追加（isMaxHeal なら全回復）
    /// </summary>
    public void AddMaxHP(int hp, bool isMaxHeal = true)
    {
        status.max_hp += hp;
        if (isMaxHeal)
        {
            status.hp = status.max_hp;
        }
    }

    public virtual void Damage(int damage)
    {
        SubHP(damage);
    }

    public bool IsDead()
    {
        return status.hp <= 0;
    }

    public bool IsAlive()
    {
        return !IsDead();
    }

    //---------- 能力 ----------

    public virtual int GetAttack()
    {
        return status.attack;
    }

    public virtual int GetDefense()
    {
        return status.defense;
    }

    // 当てる確率（%）
    public virtual float GetDexterity()
    {
        return status.dexterity;
    }

    // 避ける確率（%）
    public virtual float GetEvasion()
    {
        return status.evasion;
    }

    // 共通のステータスに防御力はない（プレイヤーが持つ）
    public virtual int GetGuard()
    {
        return 0;
    }

    // 共通のステータスに力はない（プレイヤーが持つ）
    public virtual int GetPower()
    {
        return 0;
    }

    /// <summary>
    /// 経験値表（次のレベルまでの経験値）をたどり、経験値に見合うレベルを返す
    /// </summary>
    public virtual int GetLevel()
    {
        int level = 1;
        int experience = status.experience;
        PlayerExperienceData next;
        // Each table entry holds the experience needed to go from the level before it, so amounts
        // are subtracted in turn. Example: level 2 needs 10 and level 3 needs 20, experience 25
        // becomes 15 at level 2, then 15 < 20 stops there. The loop also stops when the table has
        // no entry for the next level, capping the level at the highest listed one.
        while ((next = DungeonGlobal.masterData.playerExperienceList.Find(v => v.level == level + 1)) != null && experience >= next.experience)
        {
            experience -= next.experience;
            level++;
        }
        return level;
    }

    public int GetExperience()
    {
        return status.experience;
    }

    /// <summary>
    /// 経験値の追加 レベルが上がったら true
    /// </summary>
    public virtual bool AddExperience(int experience)
    {
        // Comparing levels before and after is still true when one gain skips several levels, and
        // false for zero or negative gains.
        int level = GetLevel();
        status.experience += experience;
        return GetLevel() > level;
    }

    public virtual int GetEffectType()
    {
        return 1; // 通常攻撃のエフェクト
    }

    //---------- 攻撃 ----------

    /// <summary>
    /// 攻撃（当たり外れとダメージを計算する）
    /// </summary>
    public virtual ResultAttack Attack(Character character, bool isNoExperience = false)
    {
        return AttackWithCalculation(character, 0.0f, isNoExperience);
    }

    /// <summary>
    /// 決まったダメージの攻撃 経験値はプレイヤーが受け取る
    /// </summary>
    public virtual ResultAttack Attack(Character character, int damage, bool isNoExperience = false)
    {
        // Damage is applied even when it is 0 from a missed roll, so Damage overrides also see
        // misses.
        character.Damage(damage);
        return new ResultAttack(damage);
    }

    /// <summary>
    /// 矢の攻撃（coefficient は矢の威力の倍率）
    /// </summary>
    public ResultAttack AttackByArrow(Character target, float coefficient)
    {
        return AttackWithCalculation(target, coefficient, false);
    }

    // 命中率が100%以上なら心眼で必ず当たる
    ResultAttack AttackWithCalculation(Character target, float coefficient, bool isNoExperience)
    {
        bool isMindsEye = GetDexterity() >= 100f;
        // Goes through the virtual fixed-damage overload, so its subclass overrides also handle
        // calculated damage.
        ResultAttack result = Attack(target, CalculateAttackDamage(target, coefficient, isMindsEye), isNoExperience);
        if (isMindsEye)
        {
            // Overwrites whatever result type the fixed-damage overload set, so a 100%-dexterity
            // attack always reports MindsEye.
            result.resultType = Const.AttackResultType.MindsEye;
        }
        return result;
    }

    /// <summary>
    /// ダメージ計算 外れたら0（計算式はプレイヤー・敵が持つ）
    /// </summary>
    protected virtual int CalculateAttackDamage(Character target, float coefficient = 0.0f, bool isAbsolutelyAim = false)
    {
        // 0 or any negative coefficient means no multiplier, which is how plain attacks pass 0.
        if (coefficient <= 0.0f)
        {
            coefficient = 1.0f;
        }
        if (isAbsolutelyAim || IsAimed(target))
        {
            // Example: attack 12, defense 5, coefficient 1.5 gives floor(10.5) = 10; attack 3
            // against defense 8 still deals 1, so 0 only ever means a miss.
            return Mathf.Max(Mathf.FloorToInt((GetAttack() - target.GetDefense()) * coefficient), 1);
        }
        return 0;
    }

    /// <summary>
    /// 攻撃が当たるか（自分の命中率と相手の回避率）
    /// </summary>
    protected bool IsAimed(Character target)
    {
        // The hit chance is dexterity times the share of evasion that fails. Example: dexterity
        // 90, evasion 20 gives 0.9 × 0.8 = 0.72.
        return Utility.Probability(GetDexterity() / 100f * (1f - target.GetEvasion() / 100f));
    }

    /// <summary>
    /// 投げられた物が自分に当たるか（回避率で避ける）
    /// </summary>
    public bool IsThrowAimedSelf()
    {
        // Evasion 25 dodges 25% of throws, so the throw lands 75% of the time.
        return !Utility.Probability(GetEvasion() / 100f);
    }

    /// <summary>
    /// 隣のマス（8方向）なら攻撃できる
    /// </summary>
    public bool IsAttackable(Vector2 position)
    {
        Vector2 distance = position - GetPosition();
        // Accepts the eight squares at distance one on both axes, diagonals included, and rejects
        // the character's own square.
        return distance != Vector2.zero && Mathf.Abs(distance.x) <= 1 && Mathf.Abs(distance.y) <= 1;
    }

    public bool EqualPosition(Vector2 position)
    {
        return GetPosition() == position;
    }

    //---------- 爆発・凍結・足場 ----------

    public virtual bool IsBomb()
    {
        return false;
    }

    public void Bomb()
    {
        IsBombed = true;
    }

    /// <summary>
    /// 凍結した（火のついた）爆弾で、まだ爆発していない
    /// </summary>
    public bool IsExplosionable()
    {
        return IsBomb() && IsFreeze() && !IsBombed;
    }

    public virtual void SetFreeze(bool flag)
    {
        isFreeze = flag;
    }

    public bool IsFreeze()
    {
        return isFreeze;
    }

    public void SetFootholdNum(int num)
    {
        footholdNum = num;
    }

    public void ConsumeFootholdNum()
    {
        footholdNum--;
    }

    public bool IsFoothold()
    {
        return footholdNum > 0;
    }

    //---------- 向き ----------

    public void SetDirection(Const.DirectionTYPE directionType)
    {
        this.directionType = directionType;
    }

    /// <summary>
    /// マップ上の位置の方を向く
    /// </summary>
    public void SetDirection(Vector2 targetPosition)
    {
        Vector2 step = Utility.GetDirection(GetPosition(), targetPosition);
        directionType = Utility.GetDirectionType(new Vector2(step.x, -step.y)); // 画面の座標系（yは上向き）に直す
    }

    public Const.DirectionTYPE GetDirectionType()
    {
        return directionType;
    }

    // 向いている方向のマップ上の1歩
    public Vector2 GetDirection()
    {
        return Utility.GetDirection(directionType);
    }

    //---------- ターン ----------
    // turn_count は行動できる時間 行動するたびに turn_num だけ減り、0以下なら行動できない
    // 全員が行動できなくなったら1ターン分（TurnTime）を貯める 倍速は turn_num が半分、鈍足は倍

    public virtual bool IsActive()
    {
        return status.turn_count > 0;
    }

    public int GetTurnNum()
    {
        return status.turn_num;
    }

    public void InitTurnCount()
    {
        status.turn_count = TurnTime;
    }

    /// <summary>
    /// 1ターン分を貯め、ステータス異常のターンを進める（切れたら解除）
    /// </summary>
    public void ChargeTurnCount()
    {
        // Adding to the current count carries leftovers over: a slowed character at -100 after
        // acting reaches only 0 and stays inactive this turn.
        status.turn_count += TurnTime;

        // Expired effects are found on a separate FindAll list before removal, because
        // RemoveStatusEffect changes the list being read. An effect set with the default 5 turns
        // is removed on the fifth charge.
        GetStatusEffectList().ForEach(v => v.turnCount--);
        foreach (StatusEffect statusEffect in GetStatusEffectList().FindAll(v => v.turnCount <= 0))
        {
            RemoveStatusEffect(statusEffect.effectType);
        }
    }

    // 1回行動する
    public void ConsumeTurnCount()
    {
        // With 100 charged, turn_num 50 (haste) allows two actions before reaching 0, and turn_num
        // 200 (slow) drops to -100, so the character acts every other turn.
        status.turn_count -= status.turn_num;
    }

    // 残りの行動をやめる
    public void FinishTurnCount()
    {
        // Unlike SetTurnEnd, this also discards the remaining time; SetTurnStart later clears the
        // flags but does not restore turn_count.
        status.turn_count = 0;
        isTurnEnd = true;
    }

    public void SetTurnEnd()
    {
        isTurnEnd = true;
    }

    public bool IsTurnEnd()
    {
        return isTurnEnd;
    }

    public void SetTurnStart()
    {
        isTurnEnd = false;
        isWalked = false;
    }

    public void SetWalked()
    {
        isWalked = true;
    }

    public bool IsWalked()
    {
        return isWalked;
    }

    //---------- ステータス異常 ----------

    public override List<StatusEffect> GetStatusEffectList()
    {
        return status.statusEffectList;
    }

    /// <summary>
    /// ステータス異常付与（付いていればターン数をかけ直す）
    /// </summary>
    public override bool SetStatusEffect(Const.ItemEffectType effectType, int turnCount = 5)
    {
        // Reapplying an effect already present only resets its remaining turns to turnCount,
        // without adding a second entry or adding the turns together.
        StatusEffect statusEffect = GetStatusEffect(effectType);
        if (statusEffect == null)
        {
            statusEffect = new StatusEffect();
            statusEffect.effectType = effectType;
            statusEffect.sprite = Resources.LoadAll<Sprite>("Icon/icon_status");
            GetStatusEffectList().Add(statusEffect);
        }
        statusEffect.turnCount = turnCount;
        UpdateTurnNum();
        return true;
    }

    public override void RemoveStatusEffect(Const.ItemEffectType effectType)
    {
        GetStatusEffectList().RemoveAll(v => v.effectType == effectType);
        UpdateTurnNum();
    }

    public override void RemoveAllStatusEffect()
    {
        GetStatusEffectList().Clear();
        UpdateTurnNum();
    }

    // 鈍足・倍速に合わせて行動する時間を変え、異常が無くなったらアイコンを消す
    void UpdateTurnNum()
    {
        // Rebuilt from max_turn_num every time so Slow and Haste never compound. With base 100:
        // Slow gives 200, Haste 50, both 100; integer halving truncates odd values, 101 becomes
        // 50.
        status.turn_num = status.max_turn_num;
        if (hasStatusEffect(Const.ItemEffectType.Slow))
        {
            status.turn_num *= 2;
        }
        if (hasStatusEffect(Const.ItemEffectType.Haste))
        {
            status.turn_num /= 2;
        }
        // statusEffectImage is inherited; it is hidden here only once the list is empty and is
        // never shown again by this class.
        if (GetStatusEffectList().Count == 0 && statusEffectImage != null)
        {
            statusEffectImage.gameObject.SetActive(false);
        }
    }

    public bool IsSleep()
    {
        return hasStatusEffect(Const.ItemEffectType.Sleep);
    }

    public bool IsConfuse()
    {
        return hasStatusEffect(Const.ItemEffectType.Confuse);
    }

    public bool IsCharm()
    {
        return hasStatusEffect(Const.ItemEffectType.Charm);
    }

    public bool IsSealed()
    {
        return hasStatusEffect(Const.ItemEffectType.Sealed);
    }
}
