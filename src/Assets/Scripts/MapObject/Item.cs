/*
 * A map item built from a master item id. The constructor derives its capability flags from the
 * item type and looks up its master row. Display name, sort key, colour, description and price
 * then combine that row with the item's own amount, curse, protection and reveal state and with
 * global identification state from DungeonGlobal and GlobalData. Equipping, transformation and
 * status effects are plain references or lists kept on the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Item : Ornament
{
    public ItemData master;
    public Player equipTarget;

    /// <summary>
    /// Holds the enhancement value for swords, shields and rings, the count for arrows and staffs,
    /// and the sum for money, as GetName and GetPrice read it.
    /// </summary>
    int amount = 0;
    bool isProtect = false;
    public bool isCurse = false;
    /// <summary>
    /// Added as a prefix by GetDescriptionName.
    /// </summary>
    public bool IsUnderfoot = false; //足元に置いたアイテムかどうか
    /// <summary>
    /// Compared with the global turn counter by IsFresh.
    /// </summary>
    public int generatedTurnNum = 0;

    /// <summary>
    /// アイテムの種類
    /// </summary>
    public Const.ItemType itemType { get; private set; }

    public List<StatusEffect> statusEffectList = new List<StatusEffect>();
    public Enemy transformTarget { get; private set; } = null;

    public bool isEquipable { get; private set; } //装備できるか
    public bool isUsable { get; private set; } //使用できるか
    public bool isBundlable { get; private set; } //まとめて投げられるか
    public bool isCountable { get; private set; } //個数表記が必要か
    public bool isEnhancable { get; private set; } //強化できるか
    public bool isProtectable { get; private set; } //聖化できるか
    public bool isMoney { get; private set; } //お金かどうか
    public bool isRevealed { get; private set; } //識別されているかどうか

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id"></param>
    public Item(int id, bool isInit = false)
    {
        // With isInit the value becomes -1, so IsFresh only matches it if the turn counter reads
        // -1.
        generatedTurnNum = DungeonGlobal.elapsedTurn;
        if (isInit)
            generatedTurnNum = -1;

        prefabImage = Resources.Load<Image>("Prefabs/MapObject");
        Sprite[] sprites = Resources.LoadAll<Sprite>("Field/Ornaments");

        ornamentType = Const.OrnamentType.Item;

        // The flag blocks below all test this value, so it must be set first.
        itemType = Utility.GetItemType(id);

        //アイテムの使用可能判定
        if (itemType == Const.ItemType.Arrow || itemType == Const.ItemType.Book || itemType == Const.ItemType.Bread || itemType == Const.ItemType.Herb || itemType == Const.ItemType.Staff)
        {
            isUsable = true;
        }
        else
        {
            isUsable = false;
        }

        //アイテムの装備可能判定
        if (itemType == Const.ItemType.Sword || itemType == Const.ItemType.Shield || itemType == Const.ItemType.Ring || itemType == Const.ItemType.Arrow)
        {
            isEquipable = true;
        }
        else
        {
            isEquipable = false;
        }

        //アイテムの強化可能判定
        if (itemType == Const.ItemType.Sword || itemType == Const.ItemType.Shield)
        {
            isEnhancable = true;
        }
        else
        {
            isEnhancable = false;
        }

        //アイテムのまとめ投げ可能判定
        if (itemType == Const.ItemType.Arrow)
        {
            isBundlable = true;
        }
        else
        {
            isBundlable = false;
        }

        //アイテムの数表記
        if (itemType == Const.ItemType.Arrow || itemType == Const.ItemType.Staff)
        {
            isCountable = true;
        }
        else
        {
            isCountable = false;
        }

        //アイテムの既鑑定判定
        if (itemType == Const.ItemType.Sword || itemType == Const.ItemType.Shield || itemType == Const.ItemType.Staff || itemType == Const.ItemType.Ring)
        {
            isRevealed = false;
        }
        else
        {
            isRevealed = true;
        }

        //アイテムの聖水化判定
        if (itemType == Const.ItemType.Sword || itemType == Const.ItemType.Shield || itemType == Const.ItemType.Bread)
        {
            isProtectable = true;
        }
        else
        {
            isProtectable = false;
        }

        //お金判定
        if (itemType == Const.ItemType.Money)
        {
            isMoney = true;
        }
        else
        {
            isMoney = false;
        }

        isCurse = false;
        isProtect = false;

        master = DungeonGlobal.GetItemData(id);
        // The ornaments sheet is indexed by the numeric item type, so every item of one type
        // shares a sprite.
        sprite = sprites[(int)itemType];
    }

    public void SetReveal(bool flag)
    {
        isRevealed = flag;
    }

    public bool IsThrowEffect()
    {
        return master.is_throw_effect;
    }

    public void SetAmount(int amount)
    {
        this.amount = amount;
    }

    public void AddAmount(int addAmount)
    {
        amount += addAmount;
    }

    public int GetAmount()
    {
        return amount;
    }

    public void ConsumeAmount()
    {
        amount--;
    }

    public void Use()
    {
        MyDebug.Log("Use!");
    }

    public bool IsUsable()
    {
        return isUsable;
    }

    public bool IsEquipable()
    {
        return isEquipable;
    }

    public void Equip(Player player)
    {
        equipTarget = player;
    }

    public void Disequip()
    {
        equipTarget = null;
    }

    public bool IsEquip()
    {
        return equipTarget != null;
    }

    public void SetCurse(bool flag)
    {
        isCurse = flag;
    }

    public void SetProtection(bool flag)
    {
        // Protecting an item also clears its curse. Passing false leaves the curse flag as it is.
        isProtect = flag;

        if (flag)
        {
            SetCurse(false);
        }
    }

    public bool IsProtection()
    {
        return isProtect;
    }

    public void SetTransformTarget(Enemy enemy)
    {
        transformTarget = enemy;
    }

    public bool IsTransformed()
    {
        return transformTarget != null;
    }

    /// <summary>
    /// effect_amount is read as a percentage, so 150 gives 1.5.
    /// </summary>
    public float GetArrowCoefficient()
    {
        return master.effect_amount * 0.01f;
    }

    public string GetItemTypeName()
    {
        return DungeonGlobal.GetItemTypeName(itemType);
    }

    /// <summary>
    /// The key is built in digit bands: item type sort order times 10,000,000, then +2,000,000 if
    /// the item is identified (or the player is in town), then +1,000,000 if it is also revealed,
    /// then a 0 to 999 name or id value times 1000, then the amount. Example: type order 3,
    /// identified and revealed, id 305 with numeric type 3, amount 2: 30,000,000 + 3,000,000 + (100
    /// - 5) * 1000 + 2 = 33,095,002.
    /// </summary>
    public int GetSortOrder()
    {
        int value = 0;

        value += DungeonGlobal.GetSortOrder(itemType) * 10000000;

        bool isSortByID = false;

        if (GlobalData.InTown() || DungeonGlobal.IsItemJudged(master.id))
        {
            value += 2000000; //鑑定済みは先に表示する
            isSortByID = true;

            if (isRevealed)
            {
                value += 1000000; //既知は先に表示する
            }
        }

        if (isSortByID)
        {
            // Subtracting type*100 treats ids as grouped in blocks of 100 per type. A lower offset
            // gives a larger value.
            int sortValue = master.id - (int)itemType * 100;
            sortValue = 100 - sortValue; //IDに応じてソートオーダー決定

            value += sortValue * 1000;
        }
        else
        {
            // For unidentified items, the character codes of the mystery name are summed and
            // reduced modulo 1000. Items with the same mystery name therefore group together.
            int sortValue = 0;
            string name = master.mystery_name;

            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];

                sortValue += ch;
            }

            sortValue %= 1000;

            value += sortValue * 1000;
        }

        // Unrevealed swords, shields and rings leave their amount out of the key, so a hidden
        // enhancement value does not change the order.
        if (isRevealed || (itemType != Const.ItemType.Sword && itemType != Const.ItemType.Shield && itemType != Const.ItemType.Ring))
        {
            value += GetAmount();
        }

        return value;
    }

    public string GetTrueName()
    {
        return master.item_name;
    }

    public string GetTrueNameWithColor()
    {
        var str = GetRichText(GetTrueName(), GetColor());
        return str;
    }

    /// <summary>
    /// Gives the type name, ':' and the nickname, or the mystery name followed by the type name,
    /// when in a dungeon with the type unidentified. Otherwise it gives the true name. No amount or
    /// state markers are added.
    /// </summary>
    public string GetOriginName()
    {
        if (GlobalData.InDungeon() && DungeonGlobal.IsItemJudged(master.id) == false)
        {
            if (DungeonGlobal.IsNicknamed(master.id))
            {
                //ニックネーム付きの未鑑定品の表記処理
                return GetItemTypeName() + ":" + DungeonGlobal.GetNickname(master.id);
            }
            else
            {
                //未鑑定品の表記処理
                return master.mystery_name + GetItemTypeName();
            }
        }
        else
        {
            return master.item_name;
        }
    }

    public string GetOriginNameWithColor()
    {
        var str = GetRichText(GetOriginName(), GetColor());
        return str;
    }

    /// <summary>
    /// アイテムの名称取得
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
        string name = master.item_name;

        //未鑑定品
        if (GlobalData.InDungeon() && DungeonGlobal.IsItemNoJudged(master.id))
        {
            if (DungeonGlobal.IsNicknamed(master.id))
            {
                //ニックネーム付きの未鑑定品の表記処理
                name = GetItemTypeName() + ":" + DungeonGlobal.GetNickname(master.id);
            }
            else
            {
                //未鑑定品の表記処理
                name = master.mystery_name + GetItemTypeName();
            }

            if (isRevealed && isCurse)
            {
                name += "[呪]";
            }

            return name;
        }

        //鑑定済み品（表記処理がついている物）
        if (isRevealed)
        {
            if (isEnhancable || itemType == Const.ItemType.Ring)
            {
                //強化、魔法値表記
                if (amount != 0)
                {
                    if (amount >= 1)
                    {
                        name += "+" + amount;
                    }
                    else
                    {
                        name += amount;
                    }
                }
            }
        }

        // Countable and money suffixes are exclusive. A revealed countable item gets "[n]",
        // otherwise money gets its amount as a prefix, as in "500" followed by the name.
        if (isRevealed && isCountable)
        {
            //数表記
            name += "[" + amount + "]";
        }
        else if (isMoney)
        {
            //お金は数表記と合わせる
            name = GetAmount() + name;
        }


        if (isRevealed && isCurse)
        {
            //状態表記
            name += "[呪]";
        }

        if (isRevealed && isProtect)
        {
            //状態表記
            name += "[★]";
        }

        return name;
    }

    public string GetNameWithColor()
    {
        var str = GetRichText(GetName(), GetColor());
        return str;
    }

    string GetRichText(string str, Color color)
    {
        return "<color=" + Utility.GetColorRGBCode(color) + ">" + str + "</color>";
    }


    /// <summary>
    /// アイテムの説明
    /// </summary>
    /// <returns></returns>
    public string GetDescription()
    {
        string description = "";

        //未鑑定品
        if (GlobalData.InDungeon() && DungeonGlobal.IsItemJudged(master.id) == false)
        {
            return "未鑑定のアイテム。";
        }

        if (itemType == Const.ItemType.Sword)
        {
            description += "装備すると攻撃力が" + master.effect_amount + "上がる。\n";
        }
        else if (itemType == Const.ItemType.Shield)
        {
            description += "装備すると防御力が" + master.effect_amount + "上がる。\n";
        }

        description += master.description;

        return description;
    }

    /// <summary>
    /// アイテムの表記名称
    /// </summary>
    /// <returns></returns>
    public string GetDescriptionName()
    {
        // The underfoot prefix is added last, so it comes before the equipped marker, as in
        // "(足元)[E]name".
        string descriptionName = GetName();
        if (IsEquip())
        {
            descriptionName = "[E]" + descriptionName;
        }
        if (IsUnderfoot)
        {
            descriptionName = "(足元)" + descriptionName;
        }
        return descriptionName;
    }

    public bool IsMysteryColor()
    {
        // Outside a dungeon this is always false. Inside, it is true when the item type is
        // unidentified or this item is not revealed.
        if (GlobalData.InDungeon() && (DungeonGlobal.IsItemJudged(master.id) == false || isRevealed == false))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// アイテムの表示色
    /// </summary>
    /// <returns></returns>
    public Color GetColor()
    {
        Color color;

        if (IsMysteryColor())
        {
            // Mystery items are drawn in this green. All others are drawn in white.
            color = new Color(0.3f, 0.8f, 0.3f);
        }
        else
        {
            color = Color.white;
        }

        return color;
    }

    public string GetRGBColorCode()
    {
        return Utility.GetColorRGBCode(GetColor());
    }

    public string GetVerb1()
    {
        return DungeonGlobal.GetVerb1(itemType);
    }

    public string GetVerb2()
    {
        return DungeonGlobal.GetVerb2(itemType);
    }

    /// <summary>
    /// Swords, shields and rings gain 50 per point of amount, plus 100 if protected and minus 100
    /// if cursed. For example, price 500 with amount 3 and protection gives 750. Arrows cost amount
    /// times price. Any result below 10 becomes 10, including a zero-arrow stack.
    /// </summary>
    public int GetPrice()
    {
        int base_price = master.price;

        switch (itemType)
        {
            case Const.ItemType.Sword:
            case Const.ItemType.Shield:
            case Const.ItemType.Ring:
                base_price += GetAmount() * 50;
                if (isProtect)
                {
                    base_price += 100;
                }
                if (isCurse)
                {
                    base_price -= 100;
                }
                break;
            case Const.ItemType.Bread:
                if (isProtect)
                {
                    base_price += 100;
                }
                break;
            case Const.ItemType.Arrow:
                base_price = GetAmount() * base_price;
                break;
            case Const.ItemType.Staff:
                base_price += GetAmount() * 50;
                break;
        }

        base_price = Mathf.Max(10, base_price);

        return base_price;
    }

    public int GetPlayerCellPrice()
    {
        //店での所持金に対して影響が大きいので、その分値段に補正をかけて調整する
        return GetPrice() / (10); //店売りは買取値段の10倍設定に合わせる
    }

    public int GetWaitMs()
    {
        int waitMs = master.wait_ms;

        // Staffs ignore the master wait: 1000 ms, or 0 for damage-effect staffs.
        if (itemType == Const.ItemType.Staff)
        {
            //杖攻撃はディレイ固定値にする
            waitMs = 1000;

            if (master.effect_type == Const.ItemEffectType.Damage)
            {
                waitMs = 0;
            }
        }

        return waitMs;
    }

    public bool IsFresh()
    {
        return generatedTurnNum == DungeonGlobal.elapsedTurn;
    }

    /// <summary>
    /// Round-trips through save data to build a separate Item. The given position is written into
    /// that save data.
    /// </summary>
    public Item Copy(Vector2 position = default(Vector2))
    {
        var saveData = SaveAndLoader.ConvertItemToSaveData(this, position);
        var newItem = SaveAndLoader.ConvertSaveDataToItem(saveData);
        return newItem;
    }

    public override List<StatusEffect> GetStatusEffectList()
    {
        return statusEffectList;
    }

    /// <summary>
    /// Appends without checking for an existing effect of the same type, so duplicates can build
    /// up. RemoveStatusEffect removes all of them at once.
    /// </summary>
    public override bool SetStatusEffect(Const.ItemEffectType effectType, int turnCount = 5)
    {
        StatusEffect statusEffect = new StatusEffect();
        statusEffect.effectType = effectType;
        statusEffect.sprite = Resources.LoadAll<Sprite>("Icon/icon_status");
        statusEffect.turnCount = turnCount;

        GetStatusEffectList().Add(statusEffect);

        return true;
    }

    public override void RemoveAllStatusEffect()
    {
        statusEffectList.Clear();
    }

    public override void RemoveStatusEffect(Const.ItemEffectType effectType)
    {
        statusEffectList.RemoveAll(v => v.effectType == effectType);
    }
}
