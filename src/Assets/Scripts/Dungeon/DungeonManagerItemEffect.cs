/*
 * Applies the effect of a used, read or thrown item from an actor to a target, or to the target
 * item, and reports completion through a callback. UseStaff picks one branch per effect_type; each
 * branch changes shared state such as enemies, activeCharacterList, the turn queues, the dungeon
 * map, the player's inventory and status, and messages. Most branches invoke the callback directly
 * or after an animation coroutine or wait. HungryPoisonDamage and Drain call UseStaff again with
 * effect_type rewritten on the same effectData object, chaining two effects. ReturnToTown moves
 * the inventory and money into global data, saves, deletes the dungeon save and loads the Town
 * scene after one second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public partial class DungeonManager : MonoBehaviour {

	/// <summary>
	/// isThrow changes only the Damage branch, which then resolves hits at once and animates them
	/// as an arrow; targetItem is read by the item-targeting effects (Enhance, IncreaseCount,
	/// TransformBread, Judge, Curse removal, Protection) and is left null by callers of the other
	/// effects.
	/// </summary>
	void UseStaff(EffectData effectData, Item useItem, Character actor, Character target, UnityAction callback, bool isThrow = false, Item targetItem = null) {
	
		// The player is marked as having attacked whenever the player is the actor, whatever the
		// effect type.
		if(actor.characterType == Const.CharacterType.Player) {
			player.isAttacked = true;
		}

		if(effectData.effect_type == Const.ItemEffectType.Damage) {
			List<Vector2> targetPositions = new List<Vector2>();
			List<Character> targets = new List<Character>();
			bool isNeedDamageEffect = true;

			// When the player uses the effect on itself, the hit tiles are found from the player's
			// position and facing instead of from the target.
			if(actor.characterType == Const.CharacterType.Player && target.characterType == Const.CharacterType.Player) {

				// Confusion may change the facing before Ahead reads it, so a confused player can
				// hit a tile other than the one intended.
				if(player.IsConfuse()) {
					SetRandomDirection();
				}

				if(effectData.effect_range == Const.ItemEffectRange.Ahead) {
					// The tile in front is position plus the facing offset, e.g. standing at (5,5)
					// facing (1,0) hits (6,5).
					targetPositions.Add(actor.GetPosition() + Utility.GetDirection(player.GetDirectionType()));
				} else if(effectData.effect_range == Const.ItemEffectRange.Floor) {
					// Floor range plays one shared effect later in place of a damage animation on
					// each tile.
					isNeedDamageEffect = false;
					MapParts mapParts = dungeonMap.GetMapParts(actor.GetPosition());
					// Inside a room every tile of that room is a target; the surrounding tiles are
					// then added as well, which covers corridor tiles next to the player.
					if(mapParts.InFloor()) {
						mapParts.GetMapAggregate().mapPartsList.ForEach((parts) => {
							targetPositions.Add(parts.GetPosition());
						});
					}
					foreach(Vector2 aroundPosition in Utility.GetAroundPositions(mapParts.GetPosition())) {
						// The Contains check keeps positions unique, so an enemy can match at most
						// one position and is hit at most once.
						if(!targetPositions.Contains(aroundPosition)) {
							targetPositions.Add(aroundPosition);
						}
					}
				}

				// Enemies are collected by position match; an empty tile adds nothing.
				foreach(Vector2 position in targetPositions) {
					foreach(Enemy enemy in enemies) {
						if(enemy.GetPosition() == position) {
							targets.Add(enemy);
						}
					}
				}
			} else {
				// Any other actor and target pair simply hits the given target.
				targetPositions.Add(target.GetPosition());
				targets.Add(target);
			}

			if(isNeedDamageEffect) {
				// ダメージ表示
				foreach(Vector2 pos in targetPositions) {
					damageEffectManager.Play(GetViewPosition(pos), 4);
				}
			}

			// With no one hit, a 0.6 second wait keeps the pacing before the callback.
			if(targets.Count >= 1) {
				if(isThrow) {
					foreach(Character target2 in targets) {
						// Random.Range on ints excludes the upper bound, so the +1 makes
						// effect_amount2 inclusive, e.g. amounts 10 and 15 roll 10 to 15.
						int randomValue = Random.Range(effectData.effect_amount, effectData.effect_amount2 + 1);
						ResultAttack result = actor.Attack(target2, randomValue);
						// The callback is passed to SetDamage for each target, so with several
						// targets it runs once per target.
						SetDamage(CCharacterAttackArrow, actor, target2, () => {
							callback.Invoke();
						}, result);
					}
				} else {
					// Positions are captured first so the Floor effect is queued ahead of all
					// attacks and shows every hit tile at once.
					List<Vector2> targetsPosition = targets.ConvertAll((v) => { return v.GetPosition(); });
					if(effectData.effect_range == Const.ItemEffectRange.Floor) {
						turnQueue.Enqueue(new TurnEffect(ShowEffect, actor, 4, targetsPosition));
					}
					foreach(Character target2 in targets) {
						int randomValue = Random.Range(effectData.effect_amount, effectData.effect_amount2 + 1);
						// Floor attacks go to the end of turnQueue, after the effect. Other ranges
						// interrupt the current turn: in turnPlayerQueue when the player acts,
						// otherwise in turnQueue.
						if(effectData.effect_range == Const.ItemEffectRange.Floor) {
							turnQueue.Enqueue(new Turn(AttackByCustom, actor, target2, randomValue));
						} else if(actor.characterType == Const.CharacterType.Player) {
							InterruptCurrentTurn(new Turn(AttackByCustom, actor, target2, randomValue), turnPlayerQueue);
						} else {
							InterruptCurrentTurn(new Turn(AttackByCustom, actor, target2, randomValue), turnQueue);
						}
					}

					// The callback runs as soon as the attacks are queued; the damage itself is
					// applied later when those turns run.
					callback.Invoke();
				}
			} else {
				StartCoroutine(CWaitForTurn(0.6f, () => {
					callback.Invoke();
				}));
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Slow) {
			target.SetStatusEffect(Const.ItemEffectType.Slow, effectData.effect_amount);
			dungeonUIManager.Message(target.GetName() + "に鈍足の効果を与えた！");

			// Removing the target from activeCharacterList drops its pending action. A slowed
			// player also has a turn count consumed.
			activeCharacterList.Remove(target);
			if(target.characterType == Const.CharacterType.Player) {
				target.ConsumeTurnCount();
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Haste) {
			target.SetStatusEffect(effectData.effect_type, effectData.effect_amount);
			dungeonUIManager.Message(target.GetName() + "に倍速の効果を与えた！");

			// Haste on the player finishes the turn count of every active character, clears the
			// list, then charges the player's turn count.
			if(target.characterType == Const.CharacterType.Player) {
				activeCharacterList.ForEach((v) => {
					v.FinishTurnCount();
				});
				activeCharacterList.Clear();
				target.ChargeTurnCount();
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Sleep) {
			// A false return from SetStatusEffect means the effect was resisted. The message then
			// names the player's equipped ring as the blocker, here and in the other status
			// branches.
			if(target.SetStatusEffect(Const.ItemEffectType.Sleep, effectData.effect_amount)) {
				dungeonUIManager.Message(target.GetName() + "に睡眠の効果を与えた！");
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "が睡眠を防いだ。");
			}
			// Sleep also drops the target's pending action; Confuse and Sealed below do not.
			activeCharacterList.Remove(target);
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Confuse) {
			if(target.SetStatusEffect(Const.ItemEffectType.Confuse, effectData.effect_amount)) {
				dungeonUIManager.Message(target.GetName() + "に混乱の効果を与えた！");
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "が混乱を防いだ。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Sealed) {
			if(target.SetStatusEffect(Const.ItemEffectType.Sealed, effectData.effect_amount)) {
				dungeonUIManager.Message(target.GetName() + "に封印の効果を与えた！");
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "が封印を防いだ。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Transform) {
			// The index is read before anything is removed, so the non-item branch can place the
			// new enemy in the same slot of enemies.
			int index = enemies.IndexOf((Enemy)target);
			Enemy transformEnemy = EnemyGenerator.GenerateRandomEnemy();

			// A new enemy whose origin attack type is TransformItem is created through the other
			// GenerateEnemy call and the old entry is removed instead of replaced in place;
			// UpdateField then refreshes the field.
			if(transformEnemy.GetOriginAttackType() == Const.EnemyType.TransformItem) {
				enemies.Remove((Enemy)target);
				transformEnemy.SetPosition(target.GetPosition());
				GenerateEnemy(transformEnemy, false, false, true);
				activeCharacterList.Remove(target);
				((Enemy)target).Kill();
				Destroy(target.GetImage().gameObject);
				UpdateField();

				ShowEffect(actor, 5, new List<Vector2>() { target.GetPosition() });
				StartCoroutine(CWaitForTurn(0.3f, () => {
					callback.Invoke();
				}));
			} else {
				// Otherwise the new enemy takes the old slot, gets sight and strategy refreshed,
				// and its image is set at the old view position before CTransform animates the
				// change.
				enemies[index] = transformEnemy;
				transformEnemy.SetPosition(target.GetPosition());
				GenerateEnemy(transformEnemy);
				UpdateEnemySight(transformEnemy);
				UpdateEnemyStrategy(transformEnemy);

				Vector2 pos = GetViewPosition(target.GetPosition());
				transformEnemy.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(pos);

				dungeonUIManager.Message(target.GetName() + "は" + transformEnemy.GetName() + "に変化した！");
				activeCharacterList.Remove(target);
				((Enemy)target).Kill();
				Destroy(target.GetImage().gameObject);

				ShowEffect(actor, 5, new List<Vector2>() { target.GetPosition() });
				StartCoroutine(CTransform(target, () => {
					callback.Invoke();
				}));
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Duplicate) {
			// Vector2.zero serves as the result meaning no free tile, and in that case nothing is
			// created.
			Vector2 emptyPosition = Utility.GetRandomAroundPosition(target.GetPosition(), true, dungeonMap, player, enemies);
			if(emptyPosition != Vector2.zero) {
				// The copy is a new Enemy built from the target's id. Its image starts on the
				// target's tile and CMove slides it to the free tile before the callback.
				Enemy duplicateEnemy = new Enemy(((Enemy)target).id);
				duplicateEnemy.SetPosition(emptyPosition);
				GenerateEnemy(duplicateEnemy, false, false, true);
				UpdateEnemySight(duplicateEnemy);
				UpdateEnemyStrategy(duplicateEnemy);

				Vector2 pos = GetViewPosition(target.GetPosition());
				duplicateEnemy.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(pos);
				dungeonUIManager.Message(target.GetName() + "は分裂した！");

				StartCoroutine(CMove(duplicateEnemy, target.GetPosition(), emptyPosition, () => {
					callback.Invoke();
				}));
			} else {
				callback.Invoke();
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Warp) {
			StartCoroutine(CWarp(target, () => {
				// The new position is set only inside the CWarp completion, after the animation,
				// and is chosen with the player and enemies passed in.
				target.SetPosition(dungeonMap.GetRandomSafePositionInFloor(player, enemies));
				UpdateView();
				callback.Invoke();
			}));
		} else if(effectData.effect_type == Const.ItemEffectType.Heal) {
			if(target.characterType == Const.CharacterType.Player) {
				// On a player already at full HP, maximum HP rises by effect_amount2 instead. For
				// amounts 25 and 2: at full HP max HP rises by 2, otherwise HP is restored by 25.
				if(target.IsHPMax()) {
					target.AddMaxHP(effectData.effect_amount2);
					dungeonUIManager.Message("最大HPが" + effectData.effect_amount2 + "増えた。");
					RenderStatus();
					StartCoroutine(CWaitForTurn(0.7f, () => {
						callback.Invoke();
					}));
				} else {
					target.AddHP(effectData.effect_amount);
					dungeonUIManager.Message("HPが" + effectData.effect_amount + "回復した。");
					RenderStatus();
					// ダメージ表示
					damageNumber.Show(GetViewPosition(target.GetPosition()), effectData.effect_amount, true, () => {
						callback.Invoke();
					});
				}
			} else {
				
				// Other characters always recover effect_amount and never gain maximum HP.
				target.AddHP(effectData.effect_amount);
				dungeonUIManager.Message(target.GetName() + "のHPが" + effectData.effect_amount + "回復した。");
				// ダメージ表示
				damageNumber.Show(GetViewPosition(target.GetPosition()), effectData.effect_amount, true, () => {
					callback.Invoke();
				});
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Hungry) {
			if(target.characterType == Const.CharacterType.Player) {
				// Hunger affects only the player.
				AddHungry(effectData.effect_amount, effectData.effect_amount2);

				callback.Invoke();
			}
		} else if(effectData.effect_type == Const.ItemEffectType.HungryPoisonDamage) {
			if(target.characterType == Const.CharacterType.Player) {
				// Hungry runs first; its callback sets effect_amount2 to 0 and effect_type to
				// Damage on the same effectData and runs UseStaff again with the original
				// callback. These changes remain on effectData afterwards.
				effectData.effect_type = Const.ItemEffectType.Hungry;
				UseStaff(effectData, useItem, actor, target, () => {
					effectData.effect_amount2 = 0;
					effectData.effect_type = Const.ItemEffectType.Damage;
					UseStaff(effectData, useItem, actor, target, callback);
				});
			}
		} else if(effectData.effect_type == Const.ItemEffectType.PoisonDamage) {
			if(target.characterType == Const.CharacterType.Player) {
				// Poison damage passes a fixed 5 to Attack with the third argument true, whatever
				// effect_amount holds.
				SetDamage(CCharacterAttack, actor, target, () => {
					callback.Invoke();
				}, actor.Attack(target, 5, true));
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Power) {
			if(target.characterType == Const.CharacterType.Player) {
				// A negative amount lowers power, passing 0 as the second argument; the message
				// shows the size of the drop, e.g. -1 reads as 1. In the tutorial, the poison step
				// runs before the callback.
				if(effectData.effect_amount < 0) {

					ShowEffect(actor, 7, new List<Vector2>() { target.GetPosition() });

					AddPower(effectData.effect_amount, 0);
					dungeonUIManager.Message(target.GetName() + "はちからが" + Mathf.Abs(effectData.effect_amount) + "下がった。");
					if(IsTutorialPoison()) {
						TutorialPoison(() => {
							callback.Invoke();
						});
					} else {
						callback.Invoke();
					}
				} else {
					// A positive amount passes both amounts to AddPower.
					AddPower(effectData.effect_amount, effectData.effect_amount2);
					callback.Invoke();
				}
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Levelup) {
			if(target.characterType == Const.CharacterType.Player) {
				if(player.IsLevelMax()) {
					dungeonUIManager.Message("なにも起こらなかった。");
					callback.Invoke();
				} else {
					// Exactly the experience needed for the next level is added; a true result
					// from AddExperience means the level rose, and LevelUp runs before the
					// callback.
					int exp = ((Player)target).GetExpForNextLevelup();
					MyDebug.Log("必要経験値：" + exp);
					if(((Player)target).AddExperience(exp)) {
						LevelUp(() => {
							callback.Invoke();
						});
					} else {
						callback.Invoke();
					}
				}
			} else {
				// Non-players get a flat 100 experience, and AddMaxHP with the current maximum
				// doubles it, e.g. 30 becomes 60.
				target.AddExperience(100);
				target.AddMaxHP(target.GetMaxHP());

				dungeonUIManager.Message(target.GetName() + "のレベルが上がった！");
				callback.Invoke();
			}
		} else if(effectData.effect_type == Const.ItemEffectType.SightMap) {
			// The whole floor becomes visible and every trap is marked revealed before sight and
			// view are recomputed.
			dungeonMap.SetSightMap(true);

			// トラップを見えるように
			foreach(MapParts parts in dungeonMap.GetMapPartsIncludeOrnament()) {
				if(parts.IsTrap()) {
					((Trap)parts.ornament).SetRevealedFlag(true);
				}
			}
			UpdatePlayerSight(actor.GetPosition());
			UpdateView();
			dungeonUIManager.Message("この階全体が見渡せるようになった！");
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.SightItem) {
			dungeonMap.SetSightItem(true);
			dungeonUIManager.Message("この階のアイテムの場所が分かるようになった！");

			// Items flagged as transformed are gathered first so they can be marked.
			List<MapParts> transformItem = dungeonMap.GetMapPartsIncludeOrnament().FindAll((v) => {
				return v.GetOrnamentType() == Const.OrnamentType.Item && ((Item)v.ornament).IsTransformed();
			});
			// They are announced and marked when the floor allows such items or when any were
			// found.
			if(DungeonGlobal.AppearableTransformItem(player.GetCurrentFloorNum()) || transformItem.Count >= 1) {
				dungeonUIManager.Message("アイテムに化けている敵も分かるようになった。");
				transformItem.ForEach((v) => {
					((Item)v.ornament).SetStatusEffect(Const.ItemEffectType.Transform, 5);
				});
			}

			UpdateView();
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.SightEnemy) {
			dungeonMap.SetSightEnemy(true);
			dungeonUIManager.Message("この階の敵の居場所が分かるようになった！");
			UpdateView();
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Enhance) {
			// Enhancing identifies the used item's kind by its master id and reveals the target
			// item.
			if(targetItem.isEnhancable) {
				DungeonGlobal.JudgeItem(useItem.master.id);
				targetItem.SetReveal(true);

				string beforeUpgradeName = targetItem.GetNameWithColor();
				int amount = 1;
				// There is a 10% chance of +3, otherwise +1; the before and after names go into
				// the message.
				if(Utility.Probability(0.1f)) {
					amount = 3;
				}
				targetItem.AddAmount(amount);
				if(amount == 1) {
					dungeonUIManager.Message(beforeUpgradeName + "が強化され、\n" + targetItem.GetNameWithColor() + "になった！");
				} else {
					dungeonUIManager.Message(beforeUpgradeName + "が大きく強化され、\n" + targetItem.GetNameWithColor() + "になった！");
				}
			} else {
				dungeonUIManager.Message("なにも起きなかった。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.IncreaseCount) {
			if(targetItem.isCountable) {
				DungeonGlobal.JudgeItem(useItem.master.id);
				targetItem.SetReveal(true);

				string name = targetItem.GetNameWithColor();
				// The upper bound is excluded, so the count rises by 1 to 4.
				int amount = Random.Range(1, 5);
				targetItem.AddAmount(amount);

				dungeonUIManager.Message(name + "の使用回数が" + amount + "回増えた。");
			} else {
				dungeonUIManager.Message("なにも起きなかった。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.TransformBread) {
			Item item = new Item(602, false);
			// A held item is exchanged in the inventory. Otherwise, if it is the item on the
			// actor's tile, the ornament there is replaced and repositioned.
			if(player.HasItem(targetItem)) {
				player.ExchangeItem(targetItem, item);
			} else if(dungeonMap.IsItem(actor.GetPosition(), targetItem)) {
				MapParts mapParts = dungeonMap.GetMapParts(actor.GetPosition());
				Generator.RemoveOrnament(mapParts);
				Generator.GenerateOrnament(item);
				mapParts.SetOrnament(item);
				UpdateOrnamentPosition(mapParts);
			}
			callback.Invoke();
			// The message is shown after the callback and uses targetItem's name.
			dungeonUIManager.Message(targetItem.GetNameWithColor() + "は" + item.GetNameWithColor() + "に変わった！");
		} else if(effectData.effect_type == Const.ItemEffectType.Judge) {
			// There is a 15% chance that every inventory item and the item under the player are
			// identified; otherwise only targetItem is.
			if(Utility.Probability(0.15f)) {
				player.itemList.ForEach((v) => {
					DungeonGlobal.JudgeItem(v.master.id);
					v.SetReveal(true);
				});
				Item item = dungeonMap.GetItem(player.GetPosition());
				if(item != null) {
					DungeonGlobal.JudgeItem(item.master.id);
					item.SetReveal(true);
				}
				dungeonUIManager.Message("なんと！すべてのアイテムが識別された！");
			} else {
				string beforeUpgradeName = targetItem.GetNameWithColor();
				DungeonGlobal.JudgeItem(targetItem.master.id);
				targetItem.SetReveal(true);
				dungeonUIManager.Message(beforeUpgradeName + "は" + targetItem.GetNameWithColor() + "だった。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Freeze) {
			// Each surrounding water tile gets a new item ornament with amount 7.
			Utility.GetAroundPositions(actor.GetPosition()).ForEach((v) => {
				if(dungeonMap.IsWater(v)) {
					Item itemBread = new Item(609, false);
					itemBread.SetAmount(7);
					dungeonMap.GetMapParts(v).SetOrnament(itemBread);
				}
			});

			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Acid) {
			List<Const.ItemType> itemTypes = new List<Const.ItemType>() {
				Const.ItemType.Sword,
				Const.ItemType.Shield,
				Const.ItemType.Bread
			};
			ShowEffect(actor, 9, new List<Vector2>() { target.GetPosition() });
			Item item = null;
			// Item types are tried in random order without repeats until one is affected or the
			// list is empty.
			while(itemTypes.Count >= 1) {
				int index = Random.Range(0, itemTypes.Count);
				Const.ItemType itemType = itemTypes[index];

				if(itemType == Const.ItemType.Bread) {
					// If no bread is found, that type is dropped and another is tried. Protected
					// bread stops the search without change; otherwise it is exchanged for a new
					// item.
					item = player.GetRandomItemByItemType(itemType, 603);
					if(item == null) {
						itemTypes.RemoveAt(index);
						continue;
					} else if(item.IsProtection()) {
						dungeonUIManager.Message(item.GetNameWithColor() + "は保護の効果で腐らなかった。");
						break;
					}
					string name = item.GetNameWithColor();
					Item brokenBread = new Item(603, false);
					player.ExchangeItem(item, brokenBread);
					dungeonUIManager.Message(name + "は" + brokenBread.GetNameWithColor() + "になった。");
					break;
				} else {
					// An equipped sword or shield loses 1 amount unless it is protected; no
					// equipment means the type is dropped.
					item = player.GetEquip(itemType);
					if(item != null) {
						if(item.IsProtection()) {
							dungeonUIManager.Message(item.GetNameWithColor() + "は保護の効果で錆びなかった。");
							break;
						}
						string name = item.GetNameWithColor();
						item.AddAmount(-1);
						dungeonUIManager.Message(name + "は錆びてしまい、\n" + item.GetNameWithColor() + "になった。");
						break;
					}
				}
				itemTypes.RemoveAt(index);
			}

			// item is null only when no candidate existed at all; a protected item stops the
			// search and suppresses this message.
			if(item == null) {
				dungeonUIManager.Message("何も起きなかった。");
			}
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Curse) {
			// A negative amount lifts the curse from targetItem and identifies the used item's
			// kind. Other amounts curse one random uncursed equipped sword, shield or ring.
			if(effectData.effect_amount <= -1) {

				DungeonGlobal.JudgeItem(useItem.master.id);
				targetItem.SetReveal(true);
				if(targetItem.isCurse) {
					targetItem.SetCurse(false);
					dungeonUIManager.Message(targetItem.GetNameWithColor() + "の呪いが解けた。");
				} else {
					dungeonUIManager.Message(targetItem.GetNameWithColor() + "は呪われていなかった。");
				}
				callback.Invoke();
			} else {
				List<Const.ItemType> itemTypes = new List<Const.ItemType>() {
					Const.ItemType.Sword,
					Const.ItemType.Shield,
					Const.ItemType.Ring
				};
				Item item = null;
				while(itemTypes.Count >= 1) {
					int index = Random.Range(0, itemTypes.Count);
					Item equip = player.GetEquip(itemTypes[index]);
					if(equip != null && !equip.isCurse) {
						item = equip;
						string name = item.GetNameWithColor();
						item.SetCurse(true);
						dungeonUIManager.Message(name + "は呪われてしまった。");
						break;
					}
					itemTypes.RemoveAt(index);
				}

				if(item == null) {
					dungeonUIManager.Message("何も起きなかった。");
				}
				callback.Invoke();
			}
		} else if(effectData.effect_type == Const.ItemEffectType.Summon) {
			// The count is inclusive of effect_amount2. Placement stops early when no free tile is
			// left, and the effect plays only on the tiles filled.
			int number = Random.Range(effectData.effect_amount, effectData.effect_amount2 + 1);
			List<Vector2> emptyPositions = new List<Vector2>();
			for(int i = 1;i <= number;i++) {
				Vector2 emptyPosition = Utility.GetRandomAroundPosition(actor.GetPosition(), true, dungeonMap, player, enemies);
				if(emptyPosition == Vector2.zero) {
					break;
				}
				emptyPositions.Add(emptyPosition);

				Enemy enemy = EnemyGenerator.Generate(player.GetCurrentFloorNum(), false);
				enemy.SetPosition(emptyPosition);
				GenerateEnemy(enemy, false, false, true, true);
				UpdatePosition(enemy);
			}
			ShowEffect(actor, 5, emptyPositions);
			StartCoroutine(CWaitForTurn(0.3f, () => {
				callback.Invoke();
			}));
		} else if(effectData.effect_type == Const.ItemEffectType.Dark) {
			// Darkness on the player recomputes sight from the actor's position.
			if(target.SetStatusEffect(Const.ItemEffectType.Dark, effectData.effect_amount)) {
				if(target.characterType == Const.CharacterType.Player) {
					UpdatePlayerSight(actor.GetPosition());
					dungeonUIManager.Message("暗闇で何も見えなくなった！");
				} else {
					dungeonUIManager.Message(target.GetName() + "に暗闇の効果を与えた！");
				}
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "が暗闇を防いだ。");
			}
			// The target's pending action is dropped whether or not the effect took hold.
			activeCharacterList.Remove(target);
			StartCoroutine(CWaitForTurn(0.5f, () => {
				callback.Invoke();
			}));
		} else if(effectData.effect_type == Const.ItemEffectType.Escape) {
			if(target.SetStatusEffect(effectData.effect_type, effectData.effect_amount)) {
				dungeonUIManager.Message(target.GetName() + "におびえの効果を与えた！");
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "がおびえを防いだ。");
			}
			activeCharacterList.Remove(target);
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Explosion) {
			// Targets are gathered only after the explosion animation ends, so they reflect
			// positions at that moment.
			explosionEffect.Play(GetViewPosition(actor.GetPosition()), () => {
				// 自分と周りのキャラクターに爆発のダメージ（爆発よけの盾なら受けない）
				List<Character> targets = enemies.FindAll(v => v == actor || actor.IsAttackable(v.GetPosition())).ConvertAll(v => (Character)v);
				// The player is added only when within reach and without explosion resistance.
				if(actor.IsAttackable(player.GetPosition()) && !player.IsExplosionResistance()) {
					targets.Add(player);
				}
				// Each target's hit interrupts the current turn in turnQueue; the callback runs
				// right after queuing.
				targets.ForEach(v => InterruptCurrentTurn(new Turn(AttackByExplosionDamage, actor, v, effectData.effect_amount, true), turnQueue));
				callback.Invoke();
			});
		} else if(effectData.effect_type == Const.ItemEffectType.Death) {
			// A fixed 9999 damage is dealt and animated with CCharacterDead.
			ResultAttack result = actor.Attack(target, 9999, false);
			SetDamage(CCharacterDead, actor, target, () => {
				callback.Invoke();
			}, result);
		} else if(effectData.effect_type == Const.ItemEffectType.Return) {
			// The used item is removed before leaving; no callback is invoked here.
			player.RemoveItem(useItem);
			ReturnToTown();
		} else if(effectData.effect_type == Const.ItemEffectType.Charm) {
			bool success = target.SetStatusEffect(effectData.effect_type, effectData.effect_amount);

			ShowEffect(actor, 8, new List<Vector2>() { target.GetPosition() });

			if(success) {
				dungeonUIManager.Message(target.GetName() + "に魅了の効果を与えた！");
				dungeonUIManager.Message(target.GetName() + "は攻撃ができなくなった。");
			} else {
				dungeonUIManager.Message(player.GetEquip(Const.ItemType.Ring).GetOriginNameWithColor() + "が魅了を防いだ。");
			}
			activeCharacterList.Remove(target);
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Foothold) {
			dungeonUIManager.Message(target.GetName() + "はしばらく身動きが取れなくなった。");
			target.SetFootholdNum(effectData.effect_amount);
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Drain) {
			// Drain deals a normal attack. After its animation the effect is rewritten into a Heal
			// of the damage dealt and applied to the actor itself.
			ResultAttack result = actor.Attack(target, false);
			SetDamage(CCharacterAttack, actor, target, () => {
				effectData.effect_type = Const.ItemEffectType.Heal;
				effectData.effect_amount = result.damage;
				UseStaff(effectData, useItem, actor, actor, () => {
					callback.Invoke();
				});
			}, result);
		} else if(effectData.effect_type == Const.ItemEffectType.Pitfall) {
			StartCoroutine(CPitfall(actor, () => {
				// isFallen is set only after the pitfall animation finishes.
				isFallen = true;
				callback.Invoke();
			}));
		} else if(effectData.effect_type == Const.ItemEffectType.Replace) {
			// The positions are swapped through a buffer. Each enemy involved gets its strategy
			// refreshed and light sleep cleared.
			Vector2 buffer = actor.GetPosition();
			actor.SetPosition(target.GetPosition());
			target.SetPosition(buffer);
			if(actor.characterType == Const.CharacterType.Enemy) {
				UpdateEnemyStrategy((Enemy)actor);
				((Enemy)actor).SetLightSleep(false);
			}
			if(target.characterType == Const.CharacterType.Enemy) {
				UpdateEnemyStrategy((Enemy)target);
				((Enemy)target).SetLightSleep(false);
			}
			UpdateView();
			callback.Invoke();
		} else if(effectData.effect_type == Const.ItemEffectType.Protection) {
			if(targetItem.isProtectable) {
				// The curse flag is read before SetProtection, so a curse cleared by it can be
				// reported.
				bool beforeCurse = targetItem.isCurse;
				targetItem.SetReveal(true);

				string name = targetItem.GetNameWithColor();
				targetItem.SetProtection(true);
				dungeonUIManager.Message(name + "に保護の効果を与えた！");

				if(beforeCurse && !targetItem.isCurse) {
					dungeonUIManager.Message(name + "の呪いが解けた。");
				}
			} else {
				dungeonUIManager.Message(targetItem.GetNameWithColor() + "には効果が無かった。");
			}
			callback.Invoke();
		} else {
			// Any effect type not handled above only shows this message.
			dungeonUIManager.Message("何も起きなかった。");
			callback.Invoke();
		}
	}

	/// <summary>
	/// Leaves the dungeon alive: every held item is revealed and unequipped, the inventory and
	/// money are stored, global data is saved and the dungeon save is deleted. The Town scene loads
	/// after one second.
	/// </summary>
	public void ReturnToTown() {
		foreach(Item item in player.itemList) {
			item.SetReveal(true);
			item.equipTarget = null;
		}

		GlobalData.playerReturnType = Const.PlayerReturnType.Alive;
		// ConvertAll builds a new list holding the same Item references.
		GlobalData.posessionItemList = player.itemList.ConvertAll((v) => { return v; });
		// Dungeon money is added to the stored total rather than replacing it.
		GlobalData.money += player.GetPlayerStatus().money;
		SaveAndLoader.SaveGlobalData();
		SaveAndLoader.DeleteDungeonSaveData();

		dungeonUIManager.ClearMessage();
		dungeonUIManager.Message("村へ帰還します。");

		StartCoroutine(CWaitForTurn(1.0f, () => {
			GlobalData.ChangeScene("Town");
		}));
	}
}
