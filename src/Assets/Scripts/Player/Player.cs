/*
 * Models the player character on top of Character, keeping most persistent numbers in a
 * PlayerStatus object that many members here simply forward to. Equipment sits in a dictionary
 * keyed by item type, and the equipped sword, shield and ring feed modifiers into attack, defense,
 * guard, power, hit, evasion, damage, hunger and status-effect handling. Level thresholds come
 * from master data keyed by level. AddExperience, LevelUp and UpdateNextLevelInfo keep
 * nextLevelInfo on the next level's row, or null at the cap. ProcessTurn drains hunger and accrues
 * fractional natural healing each step, and PrepareSave copies the dictionaries into parallel
 * lists on the status before saving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Player : Character
{
	/// <summary>
	/// The integer order matters: IsSecondNoticeHungry and IsThird1NoticeHungry compare states with
	/// &lt;=, so reordering values changes which notices fire.
	/// </summary>
	public enum HungryState
	{
		None = 0, //満腹
		NoticedFirst = 1, //通知1
		NoticedSecond = 2, //通知2
		NoticedThird1 = 3, //空腹1
		NoticedThird2 = 4, //空腹2
		NoticedThird3 = 5, //空腹3
	}

	/// <summary>
	/// Reads and writes go straight to playerStatus, so playerStatus must be assigned before this
	/// setter runs, as both constructors do.
	/// </summary>
	public List<Item> itemList
	{
		get { return playerStatus.itemList; }
		set { playerStatus.itemList = value; }
	}

	/// <summary>
	/// Keyed by level; when there is no entry for level + 1, IsLevelMax treats the player as
	/// capped.
	/// </summary>
	public Dictionary<int,PlayerExperienceData> experienceList;
	PlayerExperienceData nextLevelInfo
	{
		get { return playerStatus.nextLevelInfo; }
		set { playerStatus.nextLevelInfo = value; }
	}

	/// <summary>
	/// At most one item per type; after Disequip the key stays with a null value, so lookups check
	/// both the key and null.
	/// </summary>
	public Dictionary<Const.ItemType, Item> equipList { get; private set; }

	/// <summary>
	/// Fractional HP carried between turns; Damage resets it to 0.
	/// </summary>
	float natural_healing
	{
		get { return playerStatus.natural_healing; }
		set { playerStatus.natural_healing = value; }
	}
	/// <summary>
	/// The same object as the base status field, cast once so player-only fields can be reached.
	/// </summary>
	PlayerStatus playerStatus;
	public bool isAttacked;
	public HungryState hungryState;
	/// <summary>
	/// Status must be created and cast before itemList is assigned, because that setter writes into
	/// playerStatus; Init runs before UpdateNextLevelInfo so level 1 looks up the row for level 2.
	/// </summary>
	public Player()
	{
		this.characterType = Const.CharacterType.Player;
		status = new PlayerStatus();
		playerStatus = (PlayerStatus)status;

		equipList = new Dictionary<Const.ItemType, Item>();
		itemList = new List<Item>();

		experienceList = Utility.ConvertDictionaryByKey<int, PlayerExperienceData>(DungeonGlobal.masterData.playerExperienceList, "level");

		//初期化
		playerStatus.Init();
		UpdateNextLevelInfo();
		SetImage();
	}

	//データロードの時
	public Player(SaveDataPlayer saveDataPlayer)
	{
		this.characterType = Const.CharacterType.Player;
		this.status = saveDataPlayer.playerStatus;
		playerStatus = saveDataPlayer.playerStatus;
		// Icon sprites are reloaded from Resources onto every saved status effect.
		playerStatus.statusEffectList.ForEach(v => v.sprite = Resources.LoadAll<Sprite>("Icon/icon_status"));

		equipList = new Dictionary<Const.ItemType, Item>();
		// Replaces the list on the loaded status; it is refilled below from the saved item data.
		itemList = new List<Item>();

		this.hungryState = saveDataPlayer.hungryState;

		foreach (SaveDataItem saveDataItem in saveDataPlayer.itemList)
		{
			Item item = SaveAndLoader.ConvertSaveDataToItem(saveDataItem);
			itemList.Add(item);
		}

		// Equip indices are positions in the rebuilt itemList, so items must be added in saved
		// order first; an index past the end throws.
		foreach (int equipItemIndex in saveDataPlayer.equipItemIndexList)
		{
			SetEquip(itemList[equipItemIndex]);
		}

		experienceList = Utility.ConvertDictionaryByKey<int, PlayerExperienceData>(DungeonGlobal.masterData.playerExperienceList, "level");

		UpdateNextLevelInfo();
		SetImage();
	}

	//転生時のメソッド
	public void Rebirth()
	{
		// AddHungry lets hunger reach max + 10 (hungry 200 with max 10000 becomes 10010), while
		// AddPower clamps to max_power.
		AddHP(playerStatus.max_hp);
		AddHungry(playerStatus.max_hungry);
		AddPower(playerStatus.max_power);
	}

	//次のレベルアップまでに必要な経験値
	public int GetExpForNextLevelup()
	{
		// Returns 0 at the level cap; otherwise a row needing 30 with 12 held gives 18.
		if (nextLevelInfo == null) { return 0; }
		return nextLevelInfo.experience - status.experience;
	}

	//次のレベルを更新
	private void UpdateNextLevelInfo()
	{
		// At level 3 this looks up row 4; without a row, nextLevelInfo becomes null and
		// AddExperience stops levelling.
		int nextLevel = playerStatus.level + 1;
		if (experienceList.ContainsKey(nextLevel))
		{
			MyDebug.Log("次のレベルがある : " + nextLevel);
			nextLevelInfo = experienceList[nextLevel];
		}
		else
		{
			MyDebug.Log("次のレベルがない" + nextLevel);
			nextLevelInfo = null;
		}
		MyDebug.Log("レベルマックス : " + IsLevelMax());
	}

	//攻撃範囲の取得
	public int GetAttackRangeAmount()
	{
		// Without a sword, the attack reaches 1 tile.
		Item item = GetEquip(Const.ItemType.Sword);
		if (item == null)
		{
			return 1;
		}
		return item.master.effect_range_amount;
	}

	//攻撃範囲タイプの取得
	public Const.ItemEffectRange GetAttackRange()
	{
		// Without a sword, the attack goes straight ahead.
		Item item = GetEquip(Const.ItemType.Sword);
		if (item == null)
		{
			return Const.ItemEffectRange.Ahead;
		}
		return item.master.effect_range;
	}

	//攻撃範囲のポジションの取得
	public List<Vector2> GetAttackPositionList()
	{
		// Each direction from GetDirectionList is scaled by 1 through the range amount and offset
		// from the player's position; two directions with amount 2 give four tiles, nearest first
		// for each direction.
		Vector2 direction = Utility.GetDirection(GetDirectionType());
		List<Vector2> result = new List<Vector2>();
		int attackRangeAmount = GetAttackRangeAmount();
		foreach (Vector2 rangeDirection in Utility.GetDirectionList(GetAttackRange(), direction))
		{
			for (int i = 1; i <= attackRangeAmount; i++)
			{
				result.Add(rangeDirection * i + this.GetPosition());
			}
		}
		return result;
	}

	//満腹度最大か
	public bool IsSatiety()
	{
		// True at or above max; hunger can sit up to 10 above max.
		return playerStatus.hungry >= playerStatus.max_hungry;
	}

	//満腹度の追加
	public void AddHungry(int hungry)
	{
		// Capped at max_hungry + 10: with max 10000 and hungry 9995, adding 50 gives 10010.
		playerStatus.hungry = Mathf.Min(playerStatus.hungry + hungry, playerStatus.max_hungry+10);
	}

	//最大満腹度の追加
	public void AddMaxHungry(int hungry, bool is_max_heal = true)
	{
		// With is_max_heal, hunger is refilled to the same max + 10 ceiling that AddHungry uses.
		playerStatus.max_hungry += hungry;
		if (is_max_heal)
		{
			playerStatus.hungry = playerStatus.max_hungry + 10;
		}
	}

	//満腹度の取得
	public int GetHungry()
	{
		return playerStatus.hungry;
	}

	//満腹度の減少
	public void SubHungry(int num)
	{
		// Never below 0.
		playerStatus.hungry = Mathf.Max(playerStatus.hungry - num, 0);
	}

	//満腹度最大値の取得
	public int GetMaxHungry()
	{
		return playerStatus.max_hungry;
	}

	//満腹ステート更新
	public void UpdateHungryStatus()
	{
		// Hungry 1500 gives NoticedFirst; at 0 none of these branches runs and the current state
		// is left as it is.
		if (playerStatus.hungry >= 2999)
		{
			hungryState = HungryState.None;
		}
		else if (playerStatus.hungry >= 999)
		{
			hungryState = HungryState.NoticedFirst;
		}
		else if (playerStatus.hungry > 0)
		{
			hungryState = HungryState.NoticedSecond;
		}
	}
	
	
	//満腹ステート処理
	public bool IsFirstNoticeHungry(){
		// Each check below pairs a stage with a hunger threshold; this one is true while the state
		// is None and hunger is at or below 3000.
		return hungryState == HungryState.None && !(playerStatus.hungry > 3000);
	}

	public bool IsSecondNoticeHungry(){
		MyDebug.LogWarning("hungryState : " + (int)hungryState);
		// Using <= also covers None, so a player who drops from above 3000 to 800 between checks
		// still gets this notice.
		return hungryState <= HungryState.NoticedFirst && !(playerStatus.hungry > 1000);
	}

	public bool IsThird1NoticeHungry(){
		// Fires at hunger 0 from None, NoticedFirst or NoticedSecond.
		return hungryState <= HungryState.NoticedSecond && !(playerStatus.hungry > 0);
	}

	public bool IsThird2NoticeHungry(){
		// The later stages need an exact state match and hunger at 0.
		return hungryState == HungryState.NoticedThird1 && !(playerStatus.hungry > 0);
	}

	public bool IsThird3NoticeHungry(){
		return hungryState == HungryState.NoticedThird2 && !(playerStatus.hungry > 0);
	}

	/// <summary>
	/// ProcessTurn skips natural healing while this is true.
	/// </summary>
	public bool IsStarving(){
		return hungryState == HungryState.NoticedThird3 && !(playerStatus.hungry > 0);
	}

	//MP最大か
	public bool IsPowerMax()
	{
		// Exact equality; AddPower clamps to max_power, so the value can meet it exactly.
		return playerStatus.power == playerStatus.max_power;
	}

	//MPの追加
	public void AddPower(int power)
	{
		// Kept between 0 and max_power.
		playerStatus.power = Mathf.Clamp(playerStatus.power + power, 0, playerStatus.max_power);
	}

	//力の追加
	public void AddMaxPower(int power, bool is_max_heal = true)
	{
		// With is_max_heal, current power is refilled to the new maximum.
		playerStatus.max_power += power;
		if (is_max_heal)
		{
			playerStatus.power = playerStatus.max_power;
		}
	}

	//最大力の取得
	public int GetMaxPower()
	{
		// A power ring's bonus comes from GetRingEffect, which uses the ring's own GetAmount for
		// this effect type.
		if (this.HasRingEffect(Const.ItemEffectType.Power))
		{
			return this.GetRingEffect(Const.ItemEffectType.Power) + this.playerStatus.max_power;
		}
		else
		{
			return this.playerStatus.max_power;
		}
	}

	//防御力の取得
	public override int GetGuard()
	{
		// A guard ring adds its master effect_amount.
		if (this.HasRingEffect(Const.ItemEffectType.Guard))
		{
			return this.GetRingEffect(Const.ItemEffectType.Guard) + this.playerStatus.guard;
		}
		else
		{
			return this.playerStatus.guard;
		}
	}

	//力の取得
	public override int GetPower()
	{
		// The ring bonus is added to current power, so the result can exceed max_power.
		if (this.HasRingEffect(Const.ItemEffectType.Power))
		{
			return this.GetRingEffect(Const.ItemEffectType.Power) + this.playerStatus.power;
		}
		else
		{
			return this.playerStatus.power;
		}
	}

	//リング効果があるかどうか
	bool HasRingEffect(Const.ItemEffectType effectType)
	{
		// True only when a ring is equipped and its effect type matches; SetStatusEffect uses this
		// to block matching ailments.
		Item item = this.GetEquip(Const.ItemType.Ring);
		if (item == null) { return false; }
		if (item.master.effect_type != effectType) { return false; }
		return true;
	}

	//リングの効果取得
	int GetRingEffect(Const.ItemEffectType effectType)
	{
		Item item = this.GetEquip(Const.ItemType.Ring);
		if (item == null) { return 0; }
		if (item.master.effect_type != effectType) { return 0; }
		// Power rings use the item instance's amount; every other effect type uses the master
		// effect_amount.
		return (item.master.effect_type == Const.ItemEffectType.Power) ? item.GetAmount() : item.master.effect_amount;
	}

	//レベルを返す
	public override int GetLevel()
	{
		return playerStatus.level;
	}

	//経験値の追加
	public override bool AddExperience(int experience)
	{
		MyDebug.Log("プレイヤーが経験値獲得");
		bool is_level_up = false;
		status.experience += experience;
		// Handles several level-ups from one gain, checking IsLevelMax first so nextLevelInfo is
		// never null inside the loop. With 5 held, a gain of 40, a next row of 20 and the row
		// after it at 30: 45 becomes 25 after one level-up, and 25 < 30 stops the loop. Experience
		// keeps only the remainder past each threshold, and at the cap it just accumulates.
		while (!IsLevelMax() && status.experience >= nextLevelInfo.experience)
		{
			status.experience -= nextLevelInfo.experience;
			LevelUp();
			is_level_up = true;
		}
		return is_level_up;
	}

	//レベル最大
	public bool IsLevelMax()
	{
		return !experienceList.ContainsKey(playerStatus.level + 1);
	}

	//レベルアップ
	void LevelUp()
	{
		// nextLevelInfo still holds the row just reached when its hp is applied, so
		// UpdateNextLevelInfo must run last.
		playerStatus.level++;

		//レベルアップ
		AddMaxHP(nextLevelInfo.hp, false);
		AddHP(nextLevelInfo.hp);

		//次のレベルを更新
		UpdateNextLevelInfo();
	}
	
	/// <summary>
	/// Called once per step: counts the step, drains hunger, then regenerates HP.
	/// </summary>
	public void ProcessTurn()
	{
		playerStatus.step_num++;

		// A hunger shield halves the 10-point drain to 5 and a drain sword doubles it to 20; with
		// both equipped it stays 10.
		float hungryCoefficient = 1.0f;

		//装備による効果
		if (HasEquipReduceHungry()) { hungryCoefficient *= 0.5f; }
		if (HasEquipIncreaseHungry()) { hungryCoefficient *= 2.0f; }

		//満腹度減少
		SubHungry((int)(10 * hungryCoefficient));

		//空腹じゃない場合
		if (!IsStarving() && IsAlive())
		{
			//自然回復
			natural_healing += status.max_hp / 100f;
			// Each turn adds max_hp / 100; with max_hp 15 that is 0.15 a turn, so after 7 turns
			// about 1.05 heals 1 HP.
			if (natural_healing >= 1.0f)
			{
				AddHP(Mathf.FloorToInt(natural_healing));
				// Keeps only the fractional remainder, about 0.05 in that example.
				natural_healing %= 1.0f;
			}
		}
	}

	//現在の階層を取得
	public int GetCurrentFloorNum()
	{
		return playerStatus.floor_num;
	}

	public void GoToNextFloor()
	{
		playerStatus.floor_num++;
	}
	
	//剣による力を加算
	public override int GetAttack()
	{
		// A sword adds its master effect_amount plus its instance amount: base 0, effect 5 and
		// amount 2 give 7.
		Item item = null;
		if (equipList.ContainsKey(Const.ItemType.Sword))
		{
			item = equipList[Const.ItemType.Sword];
		}
		return item == null ? status.attack : status.attack + item.master.effect_amount + item.GetAmount();
	}
	//盾による防御力を加算
	public override int GetDefense()
	{
		Item item = null;
		if (equipList.ContainsKey(Const.ItemType.Shield))
		{
			item = equipList[Const.ItemType.Shield];
		}
		// A shield adds to defense in the same way as the sword does in GetAttack.
		return item == null ? status.defense : status.defense + item.master.effect_amount + item.GetAmount();
	}

	//当てる確率
	public override float GetDexterity()
	{
		if (this.HasRingEffect(Const.ItemEffectType.Dexterity))
		{
			// The ring value acts as a percentage of the base value: 120 makes base 0.9 into 1.08.
			return (this.GetRingEffect(Const.ItemEffectType.Dexterity) / 100f) * base.GetDexterity();
		}
		else
		{
			return base.GetDexterity();
		}
	}

	//避ける確率
	public override float GetEvasion()
	{
		if (this.HasRingEffect(Const.ItemEffectType.Evasion))
		{
			return (this.GetRingEffect(Const.ItemEffectType.Evasion) / 100f) * base.GetEvasion();
		}
		else
		{
			return base.GetEvasion();
		}
	}

	//攻撃 ダメージ計算
	protected override int CalculateAttackDamage(Character target, float coefficient = 0.0f, bool isAbsolutelyAim = false)
	{
		// A coefficient of 0 or less means one is computed here: 1, doubled when a dragon-killer
		// sword hits a dragon enemy; a positive coefficient passed in is used as is and skips that
		// check.
		if (coefficient <= 0.0f)
		{
			coefficient = 1.0f;
			if(HasEquipDragonKiller() && target.characterType == Const.CharacterType.Enemy && ((Enemy)target).IsDragon())
			{
				coefficient *= 2.0f;
			}
		}
		
		if (isAbsolutelyAim || IsAimed(target))
		{
			// With attack 10, power 7, level 4, a roll of 1.0 and target defense 5: 7 + 7 + 2 + 1
			// - 5 = 12. The next line picks between floor(10.8) = 10 and floor(13.2) = 13, the
			// result is at least 1, and a miss returns 0.
			float finalDamage = (GetAttack() * 0.7f + GetPower() + GetLevel() / 2.0f + Random.Range(0.0f, 2.0f) - target.GetDefense()) * coefficient;
			finalDamage = Utility.GetRandom(Mathf.FloorToInt(finalDamage * 0.9f), Mathf.FloorToInt(finalDamage * 1.1f));
			return (int)Mathf.Max(finalDamage, 1);
		}
		return 0;
	}

	// ステータス異常付与
	public override bool SetStatusEffect(Const.ItemEffectType effectType, int turnCount = 5)
	{
		// A ring with the same effect type grants immunity, and the base method is never called.
		if (HasRingEffect(effectType))
		{
			return false;
		}

		return base.SetStatusEffect(effectType, turnCount);
	}
	
	//強化可能なアイテムリスト
	public List<Item> GetEnhancableItemList()
	{
		return itemList.FindAll((item) => item.isEnhancable);
	}

	//アイテムの所持が上限かどうか
	public bool IsItemListLimit()
	{
		// The inventory holds at most 30 entries, and bundled stacks count once.
		return itemList.Count >= 30;
	}

	//アイテム獲得可否
	public bool IsItemGainable(Item item)
	{
		// Money is always gainable, and so is a bundlable item already held, since both skip the
		// list; anything else needs a free slot.
		if (!item.isMoney)
		{
			if (!item.isBundlable || !HasSameItem(item))
			{
				return !IsItemListLimit();
			}
		}
		return true;
	}

	//アイテムの追加
	public void AddItem(Item item)
	{
		// Stacking is checked first, money goes to the wallet instead of the list, and anything
		// else is appended. This method does not check the 30-item cap; IsItemGainable does.
		if (item.isBundlable && HasSameItem(item))
		{
			AddItemAmount(item);
			return;
		}
		if (item.isMoney)
		{
			playerStatus.money += item.GetAmount();
			return;
		}
		itemList.Add(item);
	}

	//アイテムの除外
	public void RemoveItem(Item item)
	{
		// Unequipping first stops equipList from keeping a reference to the removed item.
		Disequip(item);
		itemList.Remove(item);
	}

	//アイテムの交換
	public void ExchangeItem(Item RemoveItem, Item AddItem)
	{
		// The new item takes the old one's slot; an item that is not held gives index -1 and the
		// assignment throws.
		int index = itemList.IndexOf(RemoveItem);
		Disequip(RemoveItem);
		itemList[index] = AddItem;
	}
	
	//攻撃
	public override ResultAttack Attack(Character character, bool isNoExperience = false)
	{
		MyDebug.Log("プレイヤーの攻撃");
		return base.Attack(character, isNoExperience);
	}

	//攻撃
	public override ResultAttack Attack(Character character, int damage, bool isNoExperience = false)
	{
		// Experience is granted only when the target died and isNoExperience is false; the
		// level-up flag is stored on the result.
		ResultAttack result = base.Attack(character, damage, isNoExperience);
		if (character.IsDead() && !isNoExperience)
		{
			result.isLevelUp = this.AddExperience(character.GetExperience());
		}
		return result;
	}

	//ダメージ
	public override void Damage(int damage)
	{
		// Taking damage discards healing progress built up so far.
		natural_healing = 0f;
		base.Damage(damage);
	}
	
	//アイテムの装備を解除する
	public void Disequip(Item item)
	{
		// The entry is set to null rather than removed, so the key stays and PrepareSave will
		// record a null value for it.
		if (IsEquip(item))
		{
			if (equipList.ContainsKey(item.itemType)
			    && equipList[item.itemType] != null)
			{
				equipList[item.itemType].Disequip();
				equipList[item.itemType] = null;
			}
		}
	}

	//画像の更新
	void SetImage()
	{
		// Loads the map-object prefab and the player sprite sheet, and shows the first frame.
		prefabImage = Resources.Load<Image>("Prefabs/MapObject");
		sprites = Resources.LoadAll<Sprite>("Player/player");
		prefabImage.sprite = sprites[0];
	}

	//装備を行う
	public void Equip(Item item)
	{
		SetEquip(item);
	}

	//アイテムが装備しているか
	public bool IsEquip(Item item)
	{
		// Matches only the exact item held in that type's slot, compared with Equals.
		return item != null && equipList.ContainsKey(item.itemType) && item.Equals(equipList[item.itemType]);
	}

	//アイテムタイプに装備しているアイテムの取得
	public Item GetEquip(Const.ItemType itemType)
	{
		if(equipList.ContainsKey(itemType) && equipList[itemType] != null)
		{
			return equipList[itemType];
		}
		return null;
	}

	//装備を更新する
	void SetEquip(Item item)
	{
		// The previously equipped item of the same type is unequipped first; re-equipping the same
		// item calls Disequip, then Equip.
		Const.ItemType itemType = item.itemType;
		//装備している武器を外す
		if (equipList.ContainsKey(itemType)
			&& equipList[itemType] != null)
		{
			equipList[itemType].Disequip();
		}

		equipList[itemType] = item;//装備
		
		if(equipList[itemType] != null){
			equipList[itemType].Equip(this);
		}
	}

	//アイテムタイプの装備を持っているか
	public bool HasEquipItemType(Const.ItemType itemType)
	{
		// An existing key with a null value counts as nothing equipped.
		return itemList != null
			&& equipList.ContainsKey(itemType)
			&& equipList[itemType] != null;
	}

	//アイテムタイプからランダムにアイテムを取得
	public Item GetRandomItemByItemType(Const.ItemType itemType, int excludeItemId = 0)
	{
		// The default excludeItemId of 0 excludes only items whose master id is 0.
		List<Item> items = itemList.FindAll((v) => ((v.itemType == itemType) && (v.master.id != excludeItemId)));
		if (items.Count >= 1)
		{
			int index = Random.Range(0, items.Count);
			return items[index];
		}
		return null;
	}

	//爆発無効効果があるかどうか
	public bool IsExplosionResistance()
	{
		Item item = GetEquip(Const.ItemType.Shield);
		return (item != null && item.master.effect_type == Const.ItemEffectType.Explosion);
	}

	//吸収効果があるかどうか
	public bool IsDrain()
	{
		Item item = GetEquip(Const.ItemType.Sword);
		return (item != null && item.master.effect_type == Const.ItemEffectType.Drain);
	}

	//追加効果（drago_killer）取得
	bool HasEquipDragonKiller()
	{
		Item item = GetEquip(Const.ItemType.Sword);
		return (item != null && item.master.effect_type == Const.ItemEffectType.DragonKiller);
	}

	//ダメージ軽減効果があるかどうか
	public bool HasEquipProtection()
	{
		Item item = GetEquip(Const.ItemType.Shield);
		// Damage protection is tied to a shield with the Acid effect type.
		return (item != null && item.master.effect_type == Const.ItemEffectType.Acid);
	}

	//空腹度減少効果があるかどうか
	public bool HasEquipReduceHungry()
	{
		Item item = GetEquip(Const.ItemType.Shield);
		return (item != null && item.master.effect_type == Const.ItemEffectType.Hungry);
	}

	//空腹度増加効果があるかどうか
	public bool HasEquipIncreaseHungry()
	{
		// A drain sword is what doubles hunger drain in ProcessTurn.
		return IsDrain();
	}

	public override int GetEffectType()
	{
		return 1;
	}
	
	//ステータスの取得
	public PlayerStatus GetPlayerStatus()
	{
		return playerStatus;
	}

	//保存の準備
	public void PrepareSave()
	{
		//シリアライズに対応していない辞書型の処理
		playerStatus.experienceList = new List<PlayerExperienceData>();
		// Rebuilt from scratch on each call; keys and values go into parallel lists, so index i of
		// a key list matches index i of its value list.
		playerStatus.experienceKeyList = new List<int>();
		playerStatus.equipList = new List<Item>();
		playerStatus.equipkeylist = new List<Const.ItemType>();

		foreach (KeyValuePair<int, PlayerExperienceData> pair in this.experienceList)
		{
			playerStatus.experienceKeyList.Add(pair.Key);
			playerStatus.experienceList.Add(pair.Value);
		}

		foreach (KeyValuePair<Const.ItemType, Item> pair in this.equipList)
		{
			playerStatus.equipkeylist.Add(pair.Key);
			playerStatus.equipList.Add(pair.Value);
		}
	}

	//同じアイテムを取得 所持していなければnullが返ってくる
	public Item GetSameItem(Item item)
	{
		foreach (Item _item in itemList)
		{
			// Matches by master id and returns the first match.
			if (_item.master.id == item.master.id) { return _item; }
		}
		return null;
	}
	
	//アイテム所持数
	public int ItemSum()
	{
		return this.itemList.Count;
	}

	//指定したアイテムを所持しているかどうか
	public bool HasItem(Item item)
	{
		return itemList.Contains(item);
	}

	//同じアイテムを所持しているかどうか
	public bool HasSameItem(int itemId)
	{
		return itemList.Exists((v) => (v.master.id == itemId));
	}

	//同じアイテムを所持しているかどうか
	public bool HasSameItem(Item item)
	{
		return GetSameItem(item) != null;
	}

	//アイテム数の追加
	public void AddItemAmount(Item item)
	{
		Item sameItem = GetSameItem(item);
		if (sameItem != null)
		{
			// Merges the incoming amount into the held stack; does nothing if no match is held.
			sameItem.AddAmount(item.GetAmount());
		}
	}

	//アイテムの売値合計
	public int GetItemCellPriceSum()
	{
		int sum = 0;
		foreach(Item item in itemList)
		{
			// Sums GetPrice over every held entry; stacks count as whatever GetPrice returns for
			// them.
			sum += item.GetPrice();
		}
		return sum;
	}

	//アイテムの購入値合計
	public int GetItemPlayerCellPriceSum()
	{
		int sum = 0;
		foreach(Item item in itemList)
		{
			// Same sum, using GetPlayerCellPrice.
			sum += item.GetPlayerCellPrice();
		}
		return sum;
	}

	//プレイヤーの方向画像更新
	public void UpdatePlayerDirectionSprite()
	{
		//向き
		UpdatePlayerSprite((int)GetDirectionType() + currentSpriteNum * 8);

		// The frame drawn above used direction + frame * 8 (direction 3 on frame 1 gives 11);
		// toggling between 0 and 1 alternates two walking frames.
		currentSpriteNum = (currentSpriteNum + 1) % 2;

		//ステータス異常エフェクトの状態を更新
		ChangeStatusEffectSprite();
	}

	//プレイヤーの画像更新
	public void UpdatePlayerSprite(int spriteNum)
	{
		// An index outside the loaded sheet throws.
		GetImage().sprite = sprites[spriteNum];
	}
	
	//アイテム使用モーション
	public int[] GetMotionSpriteNum(Const.ItemType itemType)
	{
		// Each array is a sequence of sprite indices played in order; other item types get an
		// empty array.
		switch (itemType)
		{
			case Const.ItemType.Herb:
				return new int[] { 17, 18, 17, 18 };
			case Const.ItemType.Book:
				return new int[] { 19, 20, 19, 20 };
			case Const.ItemType.Bread:
				return new int[] { 21, 22, 21, 22 };
		}
		return new int[] { };
	}


	//ゲームオーバーモーション
	public int[] GetDeadmotion()
	{
		// Frame 24 is held six times before the sequence advances through 25 to 31.
		return new int[]{24, 24, 24, 24, 24, 24, 25, 26, 27, 28, 29, 30, 31};
	}

	//レベルアップモーション
	public int[] GetLevelUpmotion()
	{
		// A single frame held for seven steps.
		return new int[]{23, 23, 23, 23, 23, 23, 23 };
	}
	
	public bool IsItemUseAnimation;
}
