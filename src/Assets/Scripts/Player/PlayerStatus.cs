/*
 * Serializable data holder for player-only numbers on top of CharacterStatus, including the
 * inventory, current floor and fractional healing. It also carries parallel key and value lists
 * that Player.PrepareSave fills in place of dictionaries, and Init sets new-game defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable()]
public class PlayerStatus : CharacterStatus
{
	public int level;	//レベル
	public int hungry;	//満腹度 10000 - 0
	public int max_hungry;	//最大満腹度
	public int power;	//MP
	public int max_power;	//力
	public int guard;	//防御力
	public int max_guard;	//防御力の上限
	public int money;	//お金
	public List<Item> itemList;	//アイテム
	public int floor_num;	//現在の階層
	public int step_num;	//現在の歩数

	/// <summary>
	/// Null once the level cap is reached.
	/// </summary>
	public PlayerExperienceData nextLevelInfo;

	public float natural_healing;	//自然回復

	//シリアライズに対応していない辞書型
	public List<PlayerExperienceData> experienceList;
	/// <summary>
	/// Index i here pairs with index i in experienceList; equipkeylist pairs with equipList in the
	/// same way.
	/// </summary>
	public List<int> experienceKeyList;
	public List<Item> equipList;
	public List<Const.ItemType> equipkeylist;

	//ステータスの初期化
	public void Init()
	{
		// Hunger starts full at 10000, which UpdateHungryStatus reads as None; the status effect
		// list is replaced with an empty one.
		this.name = "勇者";
		this.level = 1;
		this.experience = 0;
		this.hp = this.max_hp = 15;
		this.hungry = this.max_hungry = 10000;
		this.power = this.max_power = 7;
		this.guard = this.max_guard = 7;
		this.attack = this.max_attack = 0;
		this.defense = this.max_defense = 0;
		this.money = 0;
		this.evasion = this.max_evasion = 10;
		this.dexterity = this.max_dexterity = 90;
		this.turn_count = 100;
		this.turn_num = 100;
		this.max_turn_num = 100;
		this.floor_num = 1;
		this.step_num = 0;
		this.statusEffectList = new List<StatusEffect>();
	}
}
