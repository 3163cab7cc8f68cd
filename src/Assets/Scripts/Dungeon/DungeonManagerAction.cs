/*
 * Sets up a dungeon floor, either restored from save data or newly generated, and turns the
 * player's inputs into game turns: item use, throwing, shooting, equipping, attacking and walking.
 * Many actions set isUpdate to block further input, push a Turn or TurnMove onto the shared
 * queues, and call ProcessTurn, often after a CWaitForTurn delay. SetDamage runs a damage
 * coroutine with two callbacks. The first writes the hit messages. The second handles death,
 * drops, explosions, level-ups and escape warps before it calls the caller's callback. When the
 * player dies, the game is saved and a rebirth window offers to continue, return to town or end
 * the run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class DungeonManager : MonoBehaviour {

	/// <summary>
	/// Restores a saved floor. The four turn queues are cleared and the container is emptied first,
	/// so nothing from an earlier floor is left in them. Global state, the map, the minimap and the
	/// ornaments come back before the player, because player sight and image parenting need them.
	/// Enemies are rebuilt after the player, and the active character list is built only once both
	/// exist.
	/// </summary>
	private void LoadDungeonInit(SaveData saveData) {
		turnQueue.Clear();
		turnPlayerQueue.Clear();
		turnMoveQueue.Clear();
		turnMoveAfterAttackQueue.Clear();
		// DetachChildren unparents the old map objects from the container instead of destroying
		// them.
		mapObjectsContainer.transform.DetachChildren();
		SaveDataDungeon saveDataDungeon = saveData.saveDataDungeon;
		SaveDataDungeonMap saveDataDungeonMap = saveData.saveDataDungeonMap;
		SaveDataPlayer saveDataPlayer = saveData.saveDataPlayer;
		SaveDataEnemies saveDataEnemies = saveData.saveDataEnemies;
		// DungeonGlobal is initialised here, before SetupHierarchy reads hierarchy state from it.
		DungeonGlobal.Init(saveDataDungeon);
		dungeonMap = new DungeonMap(saveDataDungeonMap);
		SetDungeonMiniMap();

		Generator.GenerateOrnaments(dungeonMap);

		player = new Player(saveDataPlayer);
		// SetupHierarchy reads the player's floor number, so it must come after the player is
		// constructed.
		SetupHierarchy();
		Image player_image = Generator.InstantiateObjectImage(player.GetPrefab());
		player.SetImage(player_image);
		player.SetPosition(saveDataPlayer.position);
		UpdatePlayerSight(player.GetPosition());
		player.GetImage().transform.SetParent(mapObjectsContainer.transform);
		// Making the image the last sibling draws the player above the other objects in the
		// container.
		player.GetImage().transform.SetAsLastSibling();
		beforePlayerPosition = player.GetPosition();

		foreach(SaveDataEnemy saveDataEnemy in saveDataEnemies.enemies) {
			Enemy enemy = new Enemy(saveDataEnemy, dungeonMap);
			GenerateEnemy(enemy, false, false, true, true);
			UpdateEnemySight(enemy);
		}
		activeCharacterList = GetActiveCharacters();

		DoMonsterHouseLogic();
		RenderStatus();
	}

	/// <summary>
	/// The minimap image is sized at 10 UI units per tile, so a 40x30 map gives a 400x300 rect.
	/// Turning the GameObject off and on again re-runs its enable handling after the material
	/// texture is swapped.
	/// </summary>
	private void SetDungeonMiniMap() {
		this.dungeonMiniMapRenderer = new DungeonMiniMapRenderer(this.dungeonMap.mapSizeWidth, this.dungeonMap.mapSizeHeight);
		this.imageMap.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(dungeonMap.mapSizeWidth * 10, dungeonMap.mapSizeHeight * 10);
		this.imageMap.material.mainTexture = this.dungeonMiniMapRenderer.getTexture();
		this.imageMap.gameObject.SetActive(false);
		this.imageMap.gameObject.SetActive(true);
	}

	private void UpdateEnemySprite() {
		foreach (Enemy enemy in enemies) {
			if (enemy.IsAlive()) {
				// Enemies that are asleep, frozen or lightly asleep keep their current walk frame,
				// but every living enemy still gets its status-effect sprite refreshed.
				if (!enemy.hasStatusEffect(Const.ItemEffectType.Sleep) && !enemy.IsFreeze() && !enemy.IsLightSleep()) {
					enemy.ChangeSpriteByWalk();
				}
				enemy.ChangeStatusEffectSprite();
			}
		}
	}

	private void UpdateItemStatusEffect() {
		List<MapParts> items = dungeonMap.GetMapPartsIncludeOrnament().FindAll(v => v.GetOrnamentType() == Const.OrnamentType.Item);
		foreach (MapParts mapParts in items) {
			Item item = mapParts.ornament as Item;
			// The status sprite of an item on the floor changes only while item sight is active
			// and the item is transformed.
			if (dungeonMap.IsSightItem() && item.IsTransformed()) {
				item.ChangeStatusEffectSprite();
			}
		}
	}

	private void OpenItemMenu() {
		if (dungeonUIManager.IsOpenedItemList()) {
			dungeonUIManager.CloseItemList();
			return;
		}
		dungeonUIManager.ShowItemList(player.itemList, useActionList);
	}

	private void NameItem(Item item) {
		itemNameWindow.Open(item);
		MyDebug.Log("名前");
	}

	/// <summary>
	/// Swaps the held item with the one underfoot. The floor ornament is removed before the held
	/// item's ornament is generated, so the tile keeps a single ornament. The swap takes a turn
	/// after one second.
	/// </summary>
	private void ExchangeItem(Item havingItem, Item puttingItem, MapParts puttingItemMapParts) {
		player.RemoveItem(havingItem);
		player.AddItem(puttingItem);
		Generator.RemoveOrnament(puttingItemMapParts);
		Generator.GenerateOrnament(havingItem);
		puttingItemMapParts.SetOrnament(havingItem);
		UpdateOrnamentPosition(puttingItemMapParts);
		dungeonUIManager.Message("手持ちの" + havingItem.GetNameWithColor() + "と足元の" + puttingItem.GetNameWithColor() + "を入れ替えた。");
		StartCoroutine(CWaitForTurn(1f, () => {
			ProcessTurn(false);
		}));
	}

	private void PickUpItem(Item item) {
		var mapParts = dungeonMap.GetMapParts(player.GetPosition());
		// When the inventory is full, the item stays on the tile, two messages are shown, and no
		// turn is processed here.
		if (player.IsItemGainable(item)) {
			player.AddItem(item);
			dungeonUIManager.Message(item.GetNameWithColor() + "を拾った。");
			Generator.RemoveOrnament(mapParts);
		} else {
			dungeonUIManager.Message("アイテムがいっぱいでこれ以上拾えない。");
			dungeonUIManager.Message(item.GetNameWithColor() + "の上に乗った。");
		}
	}

	private void UseItem(Item item) {
		dungeonUIManager.HideMessage();
		switch (item.itemType) {
			case Const.ItemType.Staff:
				isUpdate = true;
				if (IsTutorialStaff()) {
					TutorialStaff(() => {
						ShotStaff(item);
					});
				} else {
					ShotStaff(item);
				}
				return;
			case Const.ItemType.Arrow:
				isUpdate = true;
				// An arrow stack lying underfoot is removed from the floor before the shot only
				// when one or fewer arrows remain. For example, an amount of 1 is removed, while
				// an amount of 3 stays.
				if (dungeonMap.IsItem(player.GetPosition(), item) && item.GetAmount() <= 1) {
					Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
				}
				ShotArrow(item);
				return;
			default:
				if (item.master.use_type == Const.ItemUseType.NotForAnotherItem) {
					isUpdate = true;
					if (dungeonMap.IsItem(player.GetPosition(), item)) {
						Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
					}
					UseConsumeItem(item);
				} else if (item.master.use_type == Const.ItemUseType.ForAnotherItem) {
					// The choice list leaves out the item being used. The underfoot item is added
					// unless it is money or is the item being used. Its IsUnderfoot flag is set
					// only while the list is open, and it is cleared on both confirm and cancel.
					// Cancelling also clears player.isAttacked.
					List<Item> list = player.itemList.FindAll(i => !item.Equals(i));
					Item underfootItem = dungeonMap.GetItem(player.GetPosition());
					if (underfootItem != null && !underfootItem.isMoney && !dungeonMap.IsItem(player.GetPosition(), item)) {
						underfootItem.IsUnderfoot = true;
						list.Add(underfootItem);
					}
					dungeonUIManager.ShowItemListBySelect(list, targetItem => {
						isUpdate = true;
						if (dungeonMap.IsItem(player.GetPosition(), item)) {
							Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
						}
						if (underfootItem != null) {
							underfootItem.IsUnderfoot = false;
						}
						UseConsumeItem(item, targetItem);
					}, () => {
						if (underfootItem != null) {
							underfootItem.IsUnderfoot = false;
						}
						player.isAttacked = false;
					});
				}
				return;
		}
	}

	/// <summary>
	/// Shows the use message and plays the motion. An unidentified book or herb is identified, and
	/// the game waits its judge_wait_ms, converted to seconds. The effect is then applied with the
	/// player as both actor and target. Afterwards the item is removed from the inventory, or from
	/// the floor if it was used from there, and a turn follows after the item's own wait.
	/// </summary>
	private void UseConsumeItem(Item item, Item targetItem = null) {
		dungeonUIManager.Message(item.GetOriginNameWithColor() + "を" + item.GetVerb2() + "。");
		StartCoroutine(PlayerExAnimation(player.GetMotionSpriteNum(item.itemType), () => {
			float wait = 0;
			if (item.itemType == Const.ItemType.Book || item.itemType == Const.ItemType.Herb) {
				if (DungeonGlobal.IsItemNoJudged(item.master.id)) {
					// The name is captured before JudgeItem so the message can show both the old
					// and the identified name.
					string judgeBeforeName = item.GetOriginNameWithColor();
					DungeonGlobal.JudgeItem(item.master.id);
					dungeonUIManager.Message(judgeBeforeName + "は" + item.GetOriginNameWithColor() + "だった。");
					wait = item.master.judge_wait_ms;
				}
			}
			StartCoroutine(CWaitForTurn(wait / 1000f, () => {
				UseStaff(item, player, player, () => {
					switch (item.itemType) {
						case Const.ItemType.Herb:
							// Herbs also feed the player: 500 hunger, or 100 more maximum hunger
							// when already full, with no message.
							AddHungry(500, 100, false);
							break;
					}
					if (player.HasItem(item)) {
						player.RemoveItem(item);
					} else if (dungeonMap.IsItem(player.GetPosition(), item)) {
						Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
					}
					StartCoroutine(CWaitForTurn(item.GetWaitMs() / 1000f, () => {
						ProcessTurn(false);
					}));
				}, false, targetItem);
			}));
		}));
	}

	/// <summary>
	/// Looks for the nearest tile without an ornament before checking curses. So a cursed equipped
	/// item with nowhere to go shows the no-space message, not the curse one.
	/// </summary>
	private void PutItem(Item item) {
		MapParts currentMapParts = dungeonMap.GetMapParts(player.GetPosition());
		MapParts mapParts = dungeonMap.GetNearestNoOrnamentMapParts(currentMapParts, Const.MapPartsType.ALL, false);
		if (mapParts == null) {
			dungeonUIManager.Message(item.GetOriginNameWithColor() + "を置く場所がない。");
			return;
		}
		if (player.IsEquip(item) && item.isCurse) {
			dungeonUIManager.Message(item.GetOriginNameWithColor() + "は呪われていて外せない。");
			return;
		}
		Generator.GenerateOrnament(item);
		mapParts.SetOrnament(item);
		UpdateOrnamentPosition(mapParts);
		dungeonUIManager.Message(item.GetOriginNameWithColor() + "を地面に置いた。");
		player.RemoveItem(item);
		isUpdate = true;
		StartCoroutine(CWaitForTurn(0.5f, () => {
			ProcessTurn(false);
		}));
	}

	private void UseStaff(Item item, Character actor, Character target, UnityAction callback, bool isThrow = false, Item targetItem = null) {
		// A thrown item without a throw effect deals plain damage. Every other use copies the
		// master's effect fields into an EffectData and calls the overload.
		if (isThrow && !item.IsThrowEffect()) {
			SetThrowDamage(actor, target, item, callback);
		} else {
			EffectData effectData = new EffectData() {
				effect_type = item.master.effect_type,
				effect_amount = item.master.effect_amount,
				effect_amount2 = item.master.effect_amount2,
				effect_range = item.master.effect_range,
				effect_range_amount = item.master.effect_range_amount
			};
			UseStaff(effectData, item, actor, target, callback, isThrow, targetItem);
		}
	}

	private void ShowAttackMessage(Character actor) {
		dungeonUIManager.HideMessage();
		string actorName = actor.GetName();
		dungeonUIManager.Message(actorName + "の攻撃!");
	}

	/// <summary>
	/// Computes throw damage. Money deals its amount divided by 10 in integer division, so 250
	/// gives 25 and 5 gives 0. An enhanceable item deals effect_amount plus its amount, with a
	/// floor of 1, so 3 + (-5) gives 1. Anything else deals 1 or 2, because the int Random.Range
	/// excludes its upper bound.
	/// </summary>
	private void SetThrowDamage(Character actor, Character target, Item item, UnityAction callback) {
		int amount = 0;
		if (item.isMoney) {
			amount = item.GetAmount() / 10;
		} else if (item.isEnhancable) {
			amount = item.master.effect_amount + item.GetAmount();
			if (amount <= 0)
				amount = 1;
		} else {
			amount = UnityEngine.Random.Range(1, 3);
		}
		ResultAttack result = actor.Attack(target, amount, false);
		ShowAttackMessage(actor);
		SetDamage(CCharacterAttack, actor, target, () => {
			callback();
		}, result);
	}

	private void SetDamage(CDamageAction damageAction, Character actor, Character target, UnityAction callback, ResultAttack attackResult = null, bool isNoExperience = false) {
		// When no result is passed in, the attack is rolled here. Throws pass a result they have
		// already computed.
		if (attackResult == null)
			attackResult = actor.Attack(target, isNoExperience);
		bool isInstantDeath = false;
		// A damage of exactly 9999 suppresses the numeric damage message.
		if (attackResult.damage == 9999) {
			isInstantDeath = true;
		}
		StartCoroutine(damageAction(actor, target, attackResult.damage, () => {
			if (attackResult.damage == 0) {
				dungeonUIManager.Message("ミス！ダメージを与えられなかった。");
			} else {
				if (attackResult.resultType == Const.AttackResultType.MindsEye) {
					dungeonUIManager.Message("心眼必中！！");
				}
				if (target.characterType == Const.CharacterType.Enemy) {
					if (!isInstantDeath) {
						dungeonUIManager.Message(target.GetName() + "に" + attackResult.damage + "のダメージを与えた！");
					}
				} else if (target.characterType == Const.CharacterType.Player) {
					if (!isInstantDeath) {
						dungeonUIManager.Message(attackResult.damage + "のダメージを受けた！");
					}
					// The player turns toward the attacker only when no next direction is pending,
					// that is, while the value is still the zero vector.
					if (nextDirectionPosition == default(Vector2)) {
						nextDirectionPosition = actor.GetPosition();
						SetNextDirection();
					}
					if (target.IsDead()) {
						dungeonUIManager.Message(target.GetName() + "は死んでしまった！");
					}
					RenderStatus();
				}
			}
		}, () => {
			// Runs after the damage animation. For a dead player, the caller's callback goes to
			// ShowRebirthPopup and runs only if the player chooses to continue.
			if (target.IsDead()) {
				if (target.characterType == Const.CharacterType.Player) {
					ShowRebirthPopup(callback);
					return;
				} else if (target.characterType == Const.CharacterType.Enemy) {
					Enemy enemy = target as Enemy;
					if (!isNoExperience) {
						dungeonUIManager.Message(target.GetName() + "を倒した！");
						dungeonUIManager.Message(target.GetExperience() + "の経験値を獲得した。");
						DungeonGlobal.AddDefeatedEnemy(1);
					}

					if (!target.IsBombed) { // 爆弾死をする場合、アイテムのドロップをさせない
						// The drop chance comes from the enemy's rate. An enemy's own item drops
						// first; a used-up consumable with an amount of 0 or less is discarded,
						// and a random item drops instead. With no free tile nearby, nothing is
						// placed.
						if (Utility.Probability(enemy.GetDrapRate())) {
							Item item = null;
							MapParts mapParts = dungeonMap.GetNearestNoOrnamentMapParts(dungeonMap.GetMapParts(target.GetPosition()), Const.MapPartsType.NO_JUNCTION, true);
							if (enemy.HasConsumedItem() && enemy.item.GetAmount() <= 0) {
								enemy.RemoveItem();
							}
							if (enemy.HasItem()) {
								item = enemy.item;
								// A carried item is revealed on drop when its kind has already
								// been identified.
								if (DungeonGlobal.IsItemJudged(item.master.id)) {
									item.SetReveal(true);
								}
							} else {
								item = DungeonItemGenerator.GenerateRandomItem(false);
							}
							if (mapParts != null) {
								DungeonItemGenerator.Generate(dungeonMap, mapParts, item, false);
								Generator.GenerateOrnament(mapParts.ornament);
								UpdateOrnamentPosition(mapParts);
							}
						}
					}
					// A defeated enemy leaves both character lists and its image is destroyed.
					enemies.Remove(enemy);
					activeCharacterList.Remove(target);
					Destroy(target.GetImage().gameObject);
				}
			}
			// Exactly one follow-up runs. A target that can explode is frozen and bombed, and an
			// explosion turn is inserted into turnQueue before the callback runs. Otherwise the
			// code handles a level-up, then an escape warp for enemies, then a plain callback.
			if (target.IsAlive() && target.IsExplosionable()) {
				target.SetFreeze(true);
				target.Bomb();
				InterruptCurrentTurn(new Turn(AttackByExplosion, target, null), turnQueue);
				callback();
			} else if (attackResult.isLevelUp) {
				LevelUp(() => {
					callback();
				});
			} else if (target.IsAlive() && target.characterType == Const.CharacterType.Enemy) {
				Enemy enemy = target as Enemy;
				// A surviving enemy whose original attack type is Escape warps away through a Warp
				// effect that has no item.
				if (enemy.GetOriginAttackType() == Const.EnemyType.Escape) {
					UseStaff(new EffectData {
						effect_type = Const.ItemEffectType.Warp
					}, null, enemy, enemy, () => {
						callback();
					});
				} else {
					callback();
				}
			} else {
				callback();
			}
		}));
	}

	private void ShowRebirthPopup(UnityAction callback) {
		// Saves before the death motion. The window opens one second after the motion ends, and
		// each choice leads to its own path.
		SaveAndLoader.Save(dungeonMap, player, enemies, 0);
		StartCoroutine(PlayerExAnimation(player.GetDeadmotion(), () => {
			StartCoroutine(CWaitForTurn(1f, () => {
				rebirthWindow.Open((rebirthType) => {
					switch (rebirthType) {
						case RebirthWindow.RebirthType.Continue:
							ContinueGame(callback);
							break;
						case RebirthWindow.RebirthType.Return:
							ReturnToTown();
							break;
						case RebirthWindow.RebirthType.None:
							DeadEnd();
							break;
					}
				});
			}));
		}));
	}

	/// <summary>
	/// Revives the player and saves again. It ends the turn count of every active character and
	/// clears the list, shows 999 recovered, plays the level-up motion, and then resumes the
	/// interrupted flow through the callback.
	/// </summary>
	private void ContinueGame(UnityAction callback) {
		player.Rebirth();
		SaveAndLoader.Save(dungeonMap, player, enemies, 0);
		activeCharacterList.ForEach(v => v.FinishTurnCount());
		activeCharacterList.Clear();
		UpdateView();
		dungeonUIManager.ClearMessage();
		dungeonUIManager.Message("HP、満腹度、ちからが全回復した！");
		damageNumber.Show(GetViewPosition(player.GetPosition()), 999, true, () => { });
		StartCoroutine(PlayerExAnimation(player.GetLevelUpmotion(), () => {
			StartCoroutine(CWaitForTurn(1f, () => {
				callback();
			}));
		}));
	}

	/// <summary>
	/// Possessions are cleared, global data is saved, and dungeon slot 0 is deleted before the Town
	/// scene loads.
	/// </summary>
	private void DeadEnd() {
		GlobalData.playerReturnType = Const.PlayerReturnType.Dead;
		GlobalData.posessionItemList.Clear();
		SaveAndLoader.SaveGlobalData();
		SaveAndLoader.DeleteDungeonSaveData(0);
		GlobalData.ChangeScene("Town");
	}

	private float GetRotation(Const.DirectionTYPE directionType) {
		// The direction's enum value indexes this 8-entry table, so a value of 2 returns 0. A
		// value outside 0 to 7 throws IndexOutOfRangeException.
		float[] rotation = { 90, 45, 0, 135, 315, 180, 225, 270 };
		return rotation[(int)directionType];
	}

	private void ThrowItem(Item item) {
		// Equipped cursed items cannot be thrown. Confusion randomises the direction after the
		// throw turn is queued but before ProcessTurn runs it.
		if (player.IsEquip(item) && item.isCurse) {
			dungeonUIManager.Message(item.GetOriginNameWithColor() + "は呪われていて外せない。");
			return;
		}
		isUpdate = true;
		turnPlayerQueue.Enqueue(new Turn(AttackByThrow, item, player, null));
		player.isAttacked = true;
		if (player.IsConfuse()) {
			SetRandomDirection();
		}
		ProcessTurn(false);
	}

	/*
	 * 杖を振る
	 */
	private void ShotStaff(Item item) {
		isUpdate = true;
		if (player.IsConfuse()) {
			SetRandomDirection();
		}
		turnPlayerQueue.Enqueue(new Turn(AttackByStaff, item, player, null));
		player.isAttacked = true;
		ProcessTurn(false);
	}

	/*
	 * 装備している矢があれば弓として使用する
	 */
	private void ShotEquipArrow() {
		// Does nothing while an action is in progress or when no arrow is equipped.
		if (isUpdate || !player.HasEquipItemType(Const.ItemType.Arrow)) {
			return;
		}
		Item arrow = player.equipList[Const.ItemType.Arrow];
		ShotArrow(arrow);
	}

	/*
	 * 矢を弓で打つ
	 */
	private void ShotArrow(Item item) {
		isUpdate = true;
		turnPlayerQueue.Enqueue(new Turn(AttackByArrow, item, player, null));
		player.isAttacked = true;
		if (player.IsConfuse()) {
			SetRandomDirection();
		}
		ProcessTurn(false);
	}

	/// <summary>
	/// Toggles equipment. A curse blocks removal, and it also blocks replacing a cursed item of the
	/// same type. Equipping reveals the item and, for arrows, shows the shoot button with the stack
	/// count. Every branch, including a blocked one, takes a turn after 0.7 seconds.
	/// </summary>
	private void EquipItem(Item item) {
		if (item.IsEquip()) {
			if (item.isCurse) {
				dungeonUIManager.Message(item.GetNameWithColor() + "は呪われていて外せない。");
			} else {
				dungeonUIManager.Message(item.GetNameWithColor() + "を外した。");
				if (item.itemType == Const.ItemType.Arrow) {
					buttonShotArrow.gameObject.SetActive(false);
				}
				player.Disequip(item);
			}
		} else {
			Item equippedItem = player.GetEquip(item.itemType);
			if (equippedItem != null && equippedItem.isCurse) {
				dungeonUIManager.Message(equippedItem.GetNameWithColor() + "は呪われていて外せない。");
			} else {
				item.SetReveal(true);
				dungeonUIManager.Message(item.GetNameWithColor() + "を装備した。");
				if (item.isCurse) {
					dungeonUIManager.Message(item.GetNameWithColor() + "は呪われていた！");
				}
				if (item.itemType == Const.ItemType.Arrow) {
					buttonShotArrow.gameObject.SetActive(true);
					buttonShotArrow.GetComponentInChildren<Text>().text = item.GetAmount().ToString();
				}
				player.Equip(item);
			}
		}
		isUpdate = true;
		StartCoroutine(CWaitForTurn(0.7f, () => {
			ProcessTurn(false);
		}));
	}

	/// <summary>
	/// When the player is full, the maximum rises. Otherwise hunger is added and shown divided by
	/// 100, so 500 reads as 5.
	/// </summary>
	private void AddHungry(int addHungry, int addMaxHungry, bool isShowMessage = true) {
		if (player.IsSatiety()) {
			player.AddMaxHungry(addMaxHungry, true);
			if (isShowMessage) {
				dungeonUIManager.Message("最大満腹度が" + addMaxHungry + "増えた。");
			}
		} else {
			player.AddHungry(addHungry);
			if (isShowMessage) {
				dungeonUIManager.Message("満腹度が" + addHungry / 100 + "回復した。");
			}
		}
		RenderStatus();
	}

	private void AddPower(int addPower, int addMaxPower) {
		// A negative value always lowers power. A positive one raises the maximum only when power
		// is already full and addMaxPower is positive; otherwise it adds addPower with a
		// full-recovery message.
		if (addPower < 0) {
			player.AddPower(addPower);
		} else {
			if (player.IsPowerMax() && addMaxPower > 0) {
				player.AddMaxPower(addMaxPower, true);
				dungeonUIManager.Message("ちからの最大が" + addMaxPower + "増えた。");
			} else {
				player.AddPower(addPower);
				dungeonUIManager.Message("ちからが全回復した。");
			}
		}
	}
	private void SetupHierarchy() {
		// Sprites are reloaded only when the floor enters a new hierarchy, but the hierarchy's BGM
		// plays on every call.
		if (DungeonGlobal.IsChangeHierarchy(player.GetCurrentFloorNum())) {
			DungeonGlobal.ChangeHierarcy(player.GetCurrentFloorNum());
			int hierarchyNum = DungeonGlobal.GetHierarchyNum();
			fieldSprites = Resources.LoadAll<Sprite>("Field/bg" + hierarchyNum);
		}
		PlayBGM("bgm" + DungeonGlobal.GetHierarchyNum());
	}

	/// <summary>
	/// Generates a new floor. The map size and floor counts come from the hierarchy data, followed
	/// by items, the fixed floor-15 item, traps, and the goal or stairs, all before ornaments are
	/// built. The player is placed at a random spot in the first floor area. The floor is saved to
	/// slot 0 at the end.
	/// </summary>
	private void Init() {
		turnQueue.Clear();
		turnPlayerQueue.Clear();
		turnMoveQueue.Clear();
		turnMoveAfterAttackQueue.Clear();
		mapObjectsContainer.transform.DetachChildren();
		isUpdate = false;
		HierarchyDungeonData hierarchyDungeonData = DungeonGlobal.GetHierarchyDungeonData(player.GetCurrentFloorNum());
		dungeonMap = dungeonMapGenerator.Generate(hierarchyDungeonData.loop_floor_num_min, hierarchyDungeonData.loop_floor_num_max, hierarchyDungeonData.not_loop_floor_num_min, hierarchyDungeonData.not_loop_floor_num_max, hierarchyDungeonData.floor_size_min, hierarchyDungeonData.floor_size_max, hierarchyDungeonData.dungeon_type);
		SetDungeonMiniMap();
		DungeonItemGenerator.GenerateInitDungeon(dungeonMap, hierarchyDungeonData);

        // 15階のみ特定のアイテムを生成
        if (player.GetCurrentFloorNum() == 15)
        {
            DungeonItemGenerator.Generate(dungeonMap, null, new Item(207, false), false);
        }

        DungeonTrapGenerator.GenerateInitDungeon(dungeonMap);
		SetupHierarchy();
		if (DungeonGlobal.IsDeepest(player.GetCurrentFloorNum())) {
			SetGoal();
		} else {
			SetStairs();
		}
		Generator.GenerateOrnaments(dungeonMap);
		player.GetImage().transform.SetParent(mapObjectsContainer.transform);
		player.SetPosition(dungeonMap.mapFloorList[0].GetRandomPosition());
		beforePlayerPosition = player.GetPosition();

		// モンスターハウスの処理
		if (player.GetCurrentFloorNum() >= 3 && Utility.Probability(0.12f)) {
			// From floor 3 on, a monster house appears with a 12% chance. Errors there are logged
			// and shown as a message, and the floor setup carries on.
			try {
				DungeonGenerator.GenerateMonsterHouse(dungeonMap, enemies, player);
				for (var i = 0; i < enemies.Count; i++) {
					var enemy = enemies[i];
					GenerateEnemy(enemy, false, false, false, false);
					UpdateEnemySight(enemy);
					UpdateEnemyStrategy(enemy, false);
				}
				// Enemies transformed into items are dropped from the enemy list once setup is
				// done.
				enemies.RemoveAll(v => v.IsTransformItem());
			} catch (Exception e) {
				MyDebug.LogError(e);
				dungeonUIManager.Message("モンスターハウスでエラー");
			}
		}

		// 初期ダンジョンの敵を生成する
		List<Enemy> initialEnemies = EnemyGenerator.GenerateInitialEnemy(player.GetCurrentFloorNum(), hierarchyDungeonData, true);
		foreach (Enemy enemy in initialEnemies) {
			GenerateEnemy(enemy, true, false, true, false);
			UpdateEnemySight(enemy);
			UpdateEnemyStrategy(enemy, false);
		}

		UpdatePlayerSight(player.GetPosition());
		activeCharacterList = GetActiveCharacters();
		DoMonsterHouseLogic();
		RenderStatus();
		SaveAndLoader.Save(dungeonMap, player, enemies, 0);
	}

	private Const.DirectionTYPE SetRandomDirection() {
		// The int Random.Range(0, 8) gives 0 to 7. The sprite changes only when the direction
		// changes, but the new direction is always returned for callers to use.
		Const.DirectionTYPE newDirectionType = (Const.DirectionTYPE)UnityEngine.Random.Range(0, 8);
		if (player.GetDirectionType() != newDirectionType) {
			player.SetDirection(newDirectionType);
			player.UpdatePlayerDirectionSprite();
		}
		return newDirectionType;
	}

	private void Attack() {
		Vector2 direction = Utility.GetDirection(player.GetDirectionType());
		// An open item list is closed instead of attacking. Input is ignored while busy or dead,
		// and confusion replaces the direction with a random one.
		if (dungeonUIManager.IsOpenedItemList()) {
			dungeonUIManager.CloseItemList();
			return;
		}
		if (isUpdate) {
			return;
		}
		if (player.IsDead()) {
			return;
		}
		if (player.IsConfuse()) {
			direction = Utility.GetDirection(SetRandomDirection());
		}
		// A goal tile in front opens a clear prompt. Yes carries the items revealed and unequipped
		// into GlobalData, adds the money, deletes the dungeon save and loads Result. No only
		// releases input.
		if (dungeonMap.IsGoal(player.GetPosition() + direction)) {
			isUpdate = true;
			dungeonUIManager.Message("不思議な結晶を見つけた！\nダンジョンをクリアしますか？");
			dungeonUIManager.OpenYesNo(() => {
				//持ち物を取り出しておく
				player.itemList.ForEach(v => {
					v.SetReveal(true);
					v.equipTarget = null;
				});
				// ConvertAll with an identity lambda makes a new list holding the same Item
				// references.
				GlobalData.posessionItemList = player.itemList.ConvertAll(v => v);
				GlobalData.money += player.GetPlayerStatus().money;
				GlobalData.playerReturnType = Const.PlayerReturnType.Clear;
				SaveAndLoader.SaveGlobalData();
				SaveAndLoader.DeleteDungeonSaveData(0);
				DungeonGlobal.Player = player;
				GlobalData.ChangeScene("Result");
				isUpdate = false;
			}, () => {
				isUpdate = false;
				dungeonUIManager.HideMessage();
			});
			return;
		}
		// Charm blocks the attack without using a turn.
		if (player.IsCharm()) {
			dungeonUIManager.HideMessage();
			dungeonUIManager.Message("魅了されているので攻撃ができない！");
			return;
		}
		isUpdate = true;
		dungeonUIManager.HideMessage();

		// Traps on the attacked tiles are revealed and shown before the turn runs.
		foreach (var position in player.GetAttackPositionList()) {
			var ornament = dungeonMap.GetMapParts(position).ornament;
			if (ornament != null && ornament.ornamentType == Const.OrnamentType.Trap) {
				((Trap)ornament).SetRevealedFlag(true);
				UpdateOrnamentPosition(dungeonMap.GetMapParts(position));
				ornament.GetImage().gameObject.SetActive(true);
			}
		}

		ProcessTurn(true);
	}

	/// <summary>
	/// num is a direction index, which confusion overrides with a random one. The facing updates
	/// even when the move then fails.
	/// </summary>
	private void Walk(int num) {
		Vector2 update_position = player.GetPosition();
		if (dungeonUIManager.IsOpenedItemList()) {
			dungeonUIManager.CloseItemList();
			return;
		}
		if (player.IsDead()) {
			return;
		}
		dungeonUIManager.HideMessage();
		isUpdate = true;
		if (player.IsConfuse()) {
			num = UnityEngine.Random.Range(0, 8);
		}
		update_position += Utility.GetDirection((Const.DirectionTYPE)num);
		if (player.GetDirectionType() != (Const.DirectionTYPE)num) {
			player.SetDirection((Const.DirectionTYPE)num);
			player.UpdatePlayerDirectionSprite();
		}
		/*
		 * 足場状態か
		 */
		if (player.IsFoothold() && dungeonMap.IsFoothold(player.GetPosition())) {
            // While held on a foothold, a free destination costs a turn without moving and lowers
            // the counter. At zero, the trap may break and be removed. A blocked destination
            // releases input without a turn. Leaving foothold state resets the counter.
            if (dungeonMap.IsSpace(update_position) && !enemies.Exists(v => v.GetPosition() == update_position)) {
					StartCoroutine(CWaitForTurn(0.04f, () => {
						dungeonUIManager.Message(player.GetName() + "は身動きが取れない！");

						player.ConsumeFootholdNum();
						if (!player.IsFoothold()) {
							dungeonUIManager.Message(player.GetName() + "は動けるようになった。");
							if (dungeonMap.GetTrap(player.GetPosition()).ShouldDestroy()) {
								dungeonUIManager.Message("罠は壊れた。");
								Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
							}
						}
						StartCoroutine(CWaitForTurn(0.5f, () => {
							ProcessTurn(false);
						}));
					}));
					return;
			}
			isUpdate = false;
			return;
		} else {
			player.SetFootholdNum(0);
		}
		bool isCollision = false;
		foreach (Enemy enemy in enemies) {
			if (enemy.IsCollision(update_position)) {
				isCollision = true;
				break;
			}
		}
		// Unreachable tiles release input without a turn. An enemy collision does the same, but it
		// is checked only after reachability.
		if (!Utility.IsReachable(dungeonMap, player.GetPosition(), update_position)) {
			isUpdate = false;
			return;
		}
		//プレイヤーが出会った敵を変化させる
		if (isCollision) {
			isUpdate = false;
		} else if (dungeonMap.ExistsTransformItem(update_position)) {
			playerDash.SetActive(false);
			Item transItem = dungeonMap.GetOrnament(update_position) as Item;
			Enemy enemy = transItem.transformTarget;
			enemy.SetPosition(update_position);
            Generator.RemoveOrnament(dungeonMap.GetMapParts(update_position));
			Image image = Generator.InstantiateObjectImage(enemy.GetPrefab());
			enemy.SetImage(image);
			enemies.Add(enemy);
            activeCharacterList.Add(enemy);
            UpdateEnemySight(enemy);
            UpdateEnemyStrategy(enemy, false);
            Vector2 position = GetViewPosition(enemy.GetPosition());
            enemy.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(position, true);
            turnQueue.Enqueue(new Turn(ItemTransformEnemy, transItem, enemy, enemy));
			player.isAttacked = true;
			ProcessTurn(false);
		} else {
			if (playerDash.IsPressed()) {
				playerDash.SetActive(true);
			}
			UpdatePlayerSight(update_position);
			UpdateField();
			// Moving from a path into a room refreshes the whole room view.
			if (dungeonMap.GetMapParts(player.GetPosition()).InPath() && dungeonMap.GetMapParts(update_position).InFloor()) {
				MyDebug.Log("道からフロアに入った");
				UpdatePlayerSightView(update_position);
			}

			// 移動前に敵が見えているかどうかの判定をすると処理がおもくなるため
			// 移動後に見えているかどうかを判定し、プレイヤー視点に変わった時に脈絡なく出現させるといったことを防ぐ
			foreach (Enemy enemy in enemies) {
				// プレイヤーが見える位置にいる場合
				// 見える状態
				if (dungeonMap.IsSightMap() || dungeonMap.IsSightEnemy() || dungeonMap.InPlayerSignt(update_position, enemy.GetPosition())) {
                    SetCharacterActive(enemy, true);
                } else {
                    SetCharacterActive(enemy, false);
                }
			}

			// A dash onto a trap stops at once and moves the player without a move animation turn,
			// and the trap's activation leads into the turn.
			if (playerDash.IsActive() && dungeonMap.ExistsTrap(update_position)) {
				playerDash.SetActive(false);
				player.SetPosition(update_position);
				player.SetWalked();
				UpdateView();
                ActivateTrap(() => {
                    ProcessTurn(false);
                }, false, false);
            } else {
                // The TurnMove captures the old position before SetPosition, so the move animates
                // from the old tile to the new one.
                turnMoveQueue.Enqueue(new TurnMove(MoveCharacter, player, player.GetPosition(), update_position));
				player.SetPosition(update_position);
				player.SetWalked();
				ProcessTurn(false);
			}
		}
	}
}
