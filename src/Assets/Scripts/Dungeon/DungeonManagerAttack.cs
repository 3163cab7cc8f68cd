/*
 * Resolves the special attack actions of DungeonManager: thrown items, fire breath, staff bolts,
 * and the fixed enemy attacks (poison, acid, charm, drain, explosion). Most of them first check
 * whether the actor can still act and end the turn at once if not. Otherwise they show a message
 * and start coroutines, and turn.Finish is called from their callbacks, so the turn stays open
 * while animations play. Throws, fire and staff bolts share one path: pick a direction, flip its
 * y, and run CShotAttack, which reports the character hit and/or the map cell where the shot
 * stopped. Fire and staff reuse the shared images imageFireEffect and imageStaffEffect and hide
 * them again when the shot resolves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class DungeonManager
{
    private void AttackByThrow(Item item, Character actor, Character target, Turn turn){
        // A dead or frozen actor, an already dead target, or an enemy no longer in
        // activeCharacterList loses the action, and the turn ends immediately. A null target is
        // allowed here, meaning a throw in the facing direction.
        if (actor.IsDead() || actor.IsFreeze() || (target != null && target.IsDead()) || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        dungeonUIManager.Message($"{actor.GetName()}は{item.GetOriginNameWithColor()}を投げた。");
        Image itemImage = Generator.InstantiateObjectImage(item.GetPrefab());
        itemImage.transform.SetAsLastSibling();
        itemImage.sprite = item.sprite;
        Vector2 direction;
        // With no target, the direction comes from the player's facing, whoever the actor is.
        if (target == null) {
            direction = Utility.GetDirection(player.GetDirectionType());
        } else {
            direction = Utility.GetDirection(actor.GetPosition(), target.GetPosition());
        }
        // Only y is negated before the direction reaches CShotAttack, so a direction of (0, 1)
        // becomes (0, -1).
        direction = new Vector2(direction.x, -direction.y);
        
        // If the same item is lying on the player's cell, its ornament is removed first, so the
        // item does not stay drawn on the floor while it also flies.
        if(dungeonMap.IsItem(player.GetPosition(), item)) {
            Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
        }
        // The throw travels up to 10 cells. In every branch the flying image is destroyed and the
        // item is taken from the player's inventory.
        StartCoroutine(CShotAttack(actor, direction, itemImage, 10, false, delegate (Character attackedTarget, MapParts attackedTargetMapParts) {
            Destroy(itemImage.gameObject);
            player.RemoveItem(item);
            // When the character hit reports IsThrowAimedSelf, the item's effect is applied
            // through UseStaff instead of the item landing. The following wait uses the item's own
            // duration only for throw-effect items; for example, 1500 ms becomes 1.5 s, and other
            // items wait 0 s.
            if (attackedTarget != null && attackedTarget.IsThrowAimedSelf()) {
                UseStaff(item, actor, attackedTarget, delegate () {
                    int throwWaitMs = 0;
                    if(item.IsThrowEffect()) {
                        throwWaitMs = item.GetWaitMs();
                    }
                    StartCoroutine(CWaitForTurn(throwWaitMs / 1000f, delegate () { turn.Finish(); }));
                }, true);
            } else if (attackedTargetMapParts != null) {
                // A character hit outside that case shows a damage number of 0, and the item drops
                // onto the reported cell.
                if (attackedTarget != null) {
                    damageNumber.Show(GetViewPosition(attackedTarget.GetPosition()), 0);
                }
                MyDebug.Log("落ちた座標 : " + attackedTargetMapParts.GetPosition());
                Generator.GenerateOrnament(item);
                attackedTargetMapParts.SetOrnament(item);
                UpdateOrnamentPosition(attackedTargetMapParts);
                dungeonUIManager.Message($"{item.GetOriginNameWithColor()}は地面に落ちた。");
                StartCoroutine(CWaitForTurn(1.0f, delegate () { turn.Finish(); }));
            } else {
                dungeonUIManager.Message($"{item.GetOriginNameWithColor()}は消えて無くなった。");
                StartCoroutine(CWaitForTurn(1.0f, delegate () { turn.Finish(); }));
            }
        }, delegate () { }));
    }

    private void AttackByFlame(Item item, Character actor, Character target, Turn turn) {
        if (actor.IsDead() || actor.IsFreeze() || (target != null && target.IsDead()) || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        if (actor.characterType == Const.CharacterType.Player) {
            dungeonUIManager.Message("炎を吐いた。");
        } else {
            dungeonUIManager.Message($"{actor.GetName()}は炎を吐いた。");
        }

        imageFireEffect.gameObject.SetActive(true);
        Vector2 direction;
        if (actor.characterType == Const.CharacterType.Player) {
            direction = Utility.GetDirection(player.GetDirectionType());
        } else {
            // Enemies aim straight at their target, so this line needs a non-null target when the
            // actor is not the player.
            direction = Utility.GetDirection(actor.GetPosition(), target.GetPosition());
        }
        direction = new Vector2(direction.x, -direction.y);
        // A range of 99 lets the flame run until CShotAttack stops it.
        StartCoroutine(CShotAttack(actor, direction, imageFireEffect, 99, false, delegate (Character attackedTarget, MapParts attackedTargetMapParts) {
            // Rotates the shared image by the negative of the direction's angle, which returns it
            // to its resting orientation for its next use.
            imageFireEffect.GetComponent<RectTransform>().Rotate(new Vector3(0.0f, 0.0f, -GetRotation(Utility.GetDirectionType(direction))));
            imageFireEffect.gameObject.SetActive(false);
            if (attackedTarget != null) {
                ShowEffect(actor, Const.EffectType.Explosion, new List<Vector2>() { attackedTarget.GetPosition() }, null);
                // Flame damage is a fixed 40. It drops to 20 when the target is the player and the
                // player's equipped shield has the DragonKiller effect.
                int damage = 40;
                Item shield = player.GetEquip(Const.ItemType.Shield);
                if ((attackedTarget.characterType == Const.CharacterType.Player) && (shield != null) && shield.master.effect_type == Const.ItemEffectType.DragonKiller) {
                    damage /= 2;
                }
                ResultAttack result = actor.Attack(attackedTarget, damage);
                SetDamage(CCharacterAttackArrow, actor, attackedTarget, delegate () { turn.Finish(); }, result);
            } else {
                turn.Finish();
            }
        }, delegate () {
            return;
        }));
    }

    private void AttackByPoison(Character actor, Character target, Turn turn) {
        // Unlike the throw, this check calls target.IsDead() directly, so the poison, acid, charm
        // and drain attacks all require a non-null target.
        if (actor.IsDead() || actor.IsFreeze() || target.IsDead() || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        // The attack is expressed as an item effect with no item: Power with amount -1 on one cell
        // ahead, applied through the same UseStaff path that staff items use.
        EffectData effect = new EffectData() {
            effect_type = Const.ItemEffectType.Power,
            effect_amount = -1,
            effect_amount2 = 0,
            effect_range = Const.ItemEffectRange.Ahead,
            effect_range_amount = 1,
        };
        // A zero-second wait moves the message and the effect into a coroutine instead of running
        // them synchronously.
        StartCoroutine(CWaitForTurn(0.0f, delegate () {
            dungeonUIManager.Message($"{actor.GetName()}の毒攻撃！");
            UseStaff(effect, null, actor, target, delegate () {
                StartCoroutine(CWaitForTurn(0.5f, delegate () { turn.Finish(); }));
            });
        }));
    }

    private void AttackByAcid(Character actor, Character target, Turn turn) {
        if (actor.IsDead() || actor.IsFreeze() || target.IsDead() || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        // Same pattern as poison, but with an Acid effect of amount 1.
        EffectData effect = new EffectData() {
            effect_type = Const.ItemEffectType.Acid,
            effect_amount = 1,
            effect_amount2 = 0,
            effect_range = Const.ItemEffectRange.Ahead,
            effect_range_amount = 1,
        };

        StartCoroutine(CWaitForTurn(0.0f, delegate () {
            dungeonUIManager.Message($"{actor.GetName()}の酸攻撃！");
            UseStaff(effect, null, actor, target, delegate () {
                StartCoroutine(CWaitForTurn(0.5f, delegate () { turn.Finish(); }));
            });
        }));
    }

    private void AttackByCharm(Character actor, Character target, Turn turn) {
        if (actor.IsDead() || actor.IsFreeze() || target.IsDead() || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        // Charm with amount 5, one cell ahead.
        EffectData effect = new EffectData() {
            effect_type = Const.ItemEffectType.Charm,
            effect_amount = 5,
            effect_amount2 = 0,
            effect_range = Const.ItemEffectRange.Ahead,
            effect_range_amount = 1,
        };

        StartCoroutine(CWaitForTurn(0.0f, delegate () {
            dungeonUIManager.Message($"{actor.GetName()}の魅了攻撃！");
            UseStaff(effect, null, actor, target, delegate () {
                StartCoroutine(CWaitForTurn(0.5f, delegate () { turn.Finish(); }));
            });

        }));
    }

    private void AttackByDrain(Character actor, Character target, Turn turn) {
        if (actor.IsDead() || actor.IsFreeze() || target.IsDead() || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        // Drain with amount 5. Unlike the other fixed attacks, it has no coroutine delay and ends
        // the turn as soon as UseStaff calls back.
        EffectData effect = new EffectData() {
            effect_type = Const.ItemEffectType.Drain,
            effect_amount = 5,
            effect_amount2 = 0,
            effect_range = Const.ItemEffectRange.Ahead,
            effect_range_amount = 1,
        };

        dungeonUIManager.Message($"{actor.GetName()}の吸血攻撃！");
        UseStaff(effect, null, actor, target, delegate () { turn.Finish(); });
    }

    private void AttackByExplosion(Character actor, Character target, Turn turn) {
        // There is no can-act check here, so the explosion proceeds even for a dead or frozen
        // actor.
        dungeonUIManager.HideMessage();
        // Self range with amount 50, centred on the actor rather than aimed at the target.
        EffectData effect = new EffectData() {
            effect_type = Const.ItemEffectType.Explosion,
            effect_amount = 50,
            effect_amount2 = 0,
            effect_range = Const.ItemEffectRange.Self,
            effect_range_amount = 1,
        };
        dungeonUIManager.Message($"{actor.GetName()}は爆発した！");
        // A 0.5 s pause follows the message before the effect, and another 0.5 s pause follows it
        // before the turn ends.
        StartCoroutine(CWaitForTurn(0.5f, delegate () {
            UseStaff(effect, null, actor, target, delegate () {
                StartCoroutine(CWaitForTurn(0.5f, delegate () { turn.Finish(); }));
            });
        }));
    }

    private void AttackByStaff(Item item, Character actor, Character target, Turn turn) {
        // The target may be null for the player, who fires along the facing direction.
        if (actor.IsDead() || actor.IsFreeze() || (target != null && target.IsDead()) || ((actor.characterType == Const.CharacterType.Enemy) && !activeCharacterList.Contains(actor))) {
            turn.Finish();
            return;
        }
        dungeonUIManager.HideMessage();
        if (actor.characterType == Const.CharacterType.Player) {
            dungeonUIManager.Message($"{item.GetOriginNameWithColor()}を{item.GetVerb2()}。");
        } else {
            dungeonUIManager.Message($"{actor.GetName()}は{item.GetTrueName()}を{item.GetVerb2()}。");
        }

        // A staff with no charges left breaks: three messages are shown, the item leaves the
        // inventory, and the turn ends after 0.8 s without firing.
        if(item.GetAmount() <= 0) {
            StartCoroutine(CWaitForTurn(0.5f, () => {
                dungeonUIManager.Message($"{item.GetOriginNameWithColor()}は欠陥品だった。");
                dungeonUIManager.Message($"{item.master.item_name}は消え去った。");
                dungeonUIManager.Message($"{item.master.item_name}を壊してしまった。");
                player.RemoveItem(item);
                StartCoroutine(CWaitForTurn(0.8f, delegate () { turn.Finish(); ; }));
            }));
            return;
        }
        // One charge is spent before the bolt is launched, so a staff at 1 fires once and then
        // reaches 0, which breaks it on its next use.
        item.ConsumeAmount();

        imageStaffEffect.gameObject.SetActive(true);
        Vector2 direction;
        if(actor.characterType == Const.CharacterType.Player) {
            direction = Utility.GetDirection(player.GetDirectionType());
        } else {
            direction = Utility.GetDirection(actor.GetPosition(), target.GetPosition());
        }
        direction = new Vector2(direction.x, -direction.y);
        // The bolt's reach is the item master's effect_range_amount. After the hit, a 1 s pause
        // keeps the effect image on screen before it is reset and hidden.
        StartCoroutine(CShotAttack(actor, direction, imageStaffEffect, item.master.effect_range_amount, false, delegate (Character attackedTarget, MapParts attackedTargetMapParts) {
            StartCoroutine(CWaitForTurn(1.0f, delegate () {
                imageStaffEffect.GetComponent<RectTransform>().Rotate(new Vector3(0.0f, 0.0f, -GetRotation(Utility.GetDirectionType(direction))));
                imageStaffEffect.gameObject.SetActive(false);
                // A bolt that hits no character just ends the turn. An empty hit cell has no
                // effect.
                if (attackedTarget == null) { turn.Finish(); return; }
                UseStaff(item, actor, attackedTarget, delegate () { turn.Finish(); });
            }));
        }, delegate () {
            return;
        }));
    }
}
