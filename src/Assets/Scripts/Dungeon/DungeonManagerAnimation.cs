/*
 * Resolves attacks and plays the coroutine animations for moving, attacking, dying, warping,
 * falling and firing arrows. It also holds the input helpers for direction change, retiring,
 * saving and loading. The attack methods follow one pattern. When the actor or target is out of
 * play, they call turn.Finish() at once. Otherwise they build a ResultAttack and hand it to
 * SetDamage with an animation coroutine and a callback that finishes the turn. Animations step a
 * RectTransform's anchoredPosition in multiples of Utility.CellSize, wait 0.02 to 0.03 seconds
 * between steps and invoke their callback at the end. Grid y and UI y point opposite ways, so
 * direction vectors have y negated before drawing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public partial class DungeonManager : MonoBehaviour {

    /// <summary>
    /// 矢を放つ
    /// </summary>
    private void AttackByArrow(Item item , Character actor , Character target , Turn turn) {
        // どちらかが死んでいるなら無視
        // 敵が敵リストに存在しない場合（他行動中に倒された場合）も無視
        if(actor.IsDead() || actor.IsFreeze() || (target != null && target.IsDead() || actor.characterType == Const.CharacterType.Enemy && activeCharacterList.Contains(actor) == false)) {
            // The turn is still finished when skipping, so the action sequence does not stall.
            turn.Finish();
            return;
        }

        dungeonUIManager.HideMessage();
        dungeonUIManager.Message(actor.GetName() + "は" + item.GetOriginNameWithColor() + "を" + item.GetVerb2() + "。");

        // 矢の生成
        Item arrow = new Item(item.master.id, false);
        // A single arrow is flown regardless of stack size; the held stack is reduced only after
        // the flight ends.
        arrow.SetAmount(1);

        // 矢の画像を生成
        Image arrowImage = Generator.InstantiateObjectImage(arrow.GetPrefab());
        arrowImage.sprite = arrow.sprite;

        // 投げる方向
        Vector2 direction;

        // ターゲットがいない場合はプレイヤーの方向に飛ばす
        if(target == null) {
            // With no target, the arrow follows the player's facing, even when the actor is an
            // enemy.
            direction = Utility.GetDirection(player.GetDirectionType());
        }
        // ターゲットがいる場合はその方向に飛ばす
        else {
            direction = Utility.GetDirection(actor.GetPosition(), target.GetPosition());
        }

        // グラフィックの座標系に直す
        direction = new Vector2(direction.x, -direction.y);

        // A pierce arrow takes the through path, which damages every enemy along the line instead
        // of stopping at the first hit.
        var isPierce = item.master.effect_amount2 == 1;

        if(isPierce) {
            StartCoroutine(CShotThroughAttack(actor, direction, arrowImage, arrow.master.effect_range_amount, isPierce, 
                (attackedEnemy) => {
                    dungeonUIManager.HideMessage();
                    //ダメージ処理
                    ShowEffect(actor, Const.EffectType.ArrowBody, new List<Vector2> { attackedEnemy.GetPosition() });
                    // Each hit enemy is damaged with an empty finish callback; this turn ends only
                    // in the completion callback after all hits.
                    SetDamage(CCharacterAttackArrow, actor, attackedEnemy, () => { }, actor.AttackByArrow(attackedEnemy, item.GetArrowCoefficient()));
                }, () => { 
                    // 矢を消す
                    Destroy(arrowImage);

                    // プレイヤーの場合は、矢をストックから減らす。（投げ終わってから減らす）
                    item.ConsumeAmount();
                    if(actor == player) {
                        if(item.GetAmount() <= 0) {
                            // アイテムを持っていて、装備している矢かどうか調べる
                            if(player.IsEquip(item) && player.GetEquip(Const.ItemType.Arrow).master.id == item.master.id) {
                                // 装備から外す
                                player.Disequip(item);
                                // 矢を発射するボタンを消す
                                buttonShotArrow.gameObject.SetActive(false);
                            }
                            // アイテムを持っているかどうか調べる
                            if(player.HasItem(item)) {
                                // 持ち物から消す
                                player.RemoveItem(item);
                            }
                            // マップ上に置いてあるものかどうか調べる
                            else if(dungeonMap.IsItem(player.GetPosition(), item)) {
                                // 地形オブジェクトを消す
                                Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
                            }
                        }

                        // アイテムを使って行動を終了する
                        player.isAttacked = true;
                    }

                    turn.Finish();
                })
            );
        }
        else {
            StartCoroutine(CShotAttack(actor, direction, arrowImage, arrow.master.effect_range_amount, isPierce,
                (attackedTarget, attackedTargetMapParts) =>
                {
                    // 矢を消す
                    Destroy(arrowImage);

                    // プレイヤーの場合は、矢をストックから減らす。（投げ終わってから減らす）
                    item.ConsumeAmount();
                    // Same stack cleanup as the pierce path; player.isAttacked marks that the
                    // player's action is used up.
                    if(actor == player) {
                        if(item.GetAmount() <= 0) {
                            // アイテムを装備しているかどうか調べる
                            if(player.IsEquip(item) && player.GetEquip(Const.ItemType.Arrow).master.id == item.master.id) {
                                // 装備から外す
                                player.Disequip(item);
                                // 矢を発射するボタンを消す
                                buttonShotArrow.gameObject.SetActive(false);
                            }
                            // アイテムを持っているかどうか調べる
                            if(player.HasItem(item)) {
                                // 持ち物から消す
                                player.RemoveItem(item);
                            }
                            // マップ上に置いてあるものかどうか調べる
                            else if(dungeonMap.IsItem(player.GetPosition(), item)) {
                                // 地形オブジェクトを消す
                                Generator.RemoveOrnament(dungeonMap.GetMapParts(player.GetPosition()));
                            }
                        }

                        // アイテムを使って行動を終了する
                        player.isAttacked = true;
                    }

                    // キャラクターと当たった場合
                    if(attackedTarget != null) {
                        // 残ったダメージ
                        ResultAttack resultAttack = actor.AttackByArrow(attackedTarget, item.GetArrowCoefficient());
                        // 残ったダメージが0の場合は矢が刺さるので地形に表示する
                        if(resultAttack.damage == 0) {
                            // 攻撃を受けたキャラクターの座標に物を置く。
                            Generator.GenerateOrnament(arrow);
                            // The arrow left behind is the single-arrow copy made at the start,
                            // not the player's stack.
                            attackedTargetMapParts.SetOrnament(arrow);
                            // 地形を更新する
                            UpdateOrnamentPosition(attackedTargetMapParts);
                        }
                        else {
                            ShowEffect(actor, Const.EffectType.ArrowBody, new List<Vector2> { attackedTarget.GetPosition() });
                        }
                        // Here the turn ends only after the damage animation completes.
                        SetDamage(CCharacterAttackArrow, actor, attackedTarget, () => {
                            turn.Finish();
                        }, resultAttack);
                    }
                    // 地形と当たった場合
                    else if(attackedTargetMapParts != null) {
                        // A miss drops the arrow on the free tile that CShotAttack chose near the
                        // stopping point.
                        MyDebug.Log("落ちた座標 : " + attackedTargetMapParts.GetPosition());
                        // 攻撃を受けたキャラクターの座標に物を置く。
                        Generator.GenerateOrnament(arrow);
                        attackedTargetMapParts.SetOrnament(arrow);
                        // 地形を更新する
                        UpdateOrnamentPosition(attackedTargetMapParts);
                        // 矢が落ちたことをメッセージ
                        dungeonUIManager.Message(arrow.GetOriginNameWithColor() + "は地面に落ちた。");
                        turn.Finish();
                    }
                    // どちらにも当たらなかった場合
                    else {
                        // 矢が無くなったことをメッセージ
                        dungeonUIManager.Message(arrow.GetOriginNameWithColor() + "は消えて無くなった。");
                        // Without a target or free tile, the arrow is lost and the turn ends.
                        turn.Finish();
                    }
                }, () => { })
            );
        }
    }
    /// <summary>
    /// 鬼の攻撃
    /// </summary>
    private void AttackByKiller(Character actor , Character target , int damage, bool isNoExperience , Turn turn) {
        // どちらかが死んでいるなら無視
        if(actor.IsDead() || actor.IsFreeze() || target.IsDead() || actor.characterType == Const.CharacterType.Enemy && activeCharacterList.Contains(actor) == false) {
            turn.Finish();
            return;
        }

        // Damage is the fixed value passed in; isNoExperience is forwarded so the kill can give no
        // experience.
        ResultAttack resultAttack = actor.Attack(target, damage, isNoExperience);

        // 攻撃方法を表示する
        dungeonUIManager.HideMessage();
        dungeonUIManager.Message(actor.GetName() + "の大きなツノによる攻撃!");

        // ダメージ処理
        SetDamage(CCharacterAttack, actor, target, () => { turn.Finish(); }, resultAttack, isNoExperience);
    }

    /// <summary>
    /// カスタムの攻撃
    /// </summary>
    private void AttackByCustom(Character actor , Character target , int damage, bool isNoExperience, Turn turn) {
        // どちらかが死んでいるなら無視
        if(actor.IsDead() || actor.IsFreeze() || target.IsDead() || actor.characterType == Const.CharacterType.Enemy && activeCharacterList.Contains(actor) == false) {
            turn.Finish();
            return;
        }

        ResultAttack resultAttack = actor.Attack(target, damage, isNoExperience);
        dungeonUIManager.HideMessage();

        // ダメージ処理
        SetDamage(CCharacterAttack, actor, target, () => { turn.Finish(); }, resultAttack, isNoExperience);
    }

    /// <summary>
    /// 爆発時の攻撃
    /// </summary>
    private void AttackByExplosionDamage(Character actor, Character target, int damage, bool isNoExperience, Turn turn) {
        // 攻撃する必要が無いのなら無視
        if(target.IsDead()) {
            turn.Finish();
            return;
        }

        // IsBombed keeps an already exploded bomb from going off again, so chain reactions end. An
        // unexploded bomb explodes in an interrupting turn instead of taking damage.
        if(target.IsBomb() && target.IsBombed == false) {
            // もう一つのターゲットも爆発する
            target.Bomb();

            // ターゲットを爆発するキャラクターにして現在のターンを強制割込みさせる
            InterruptCurrentTurn(new Turn(AttackByExplosion, target, null), turnQueue);
            turn.Finish();
        }
        else {
            // ダメージ処理
            target.Damage(damage);
            var resultAttack = new ResultAttack(damage);
            SetDamage(CCharacterAttack, actor, target, () => { turn.Finish(); }, resultAttack, isNoExperience);
            // 表示を更新
            RenderStatus();
        }
    }
    
    /// <summary>
    /// 通常の攻撃
    /// </summary>
    private void AttackByNormal(Character actor, Character target, Turn turn) {
        // どちらかが死んでいるなら無視
        if(actor.IsDead() ||actor.IsFreeze() || target.IsDead() ||  actor.characterType == Const.CharacterType.Enemy && activeCharacterList.Contains(actor) == false) {
            turn.Finish();
            return;
        }
        // AttackResultはダメージ量、回避率などを格納するクラス
        ResultAttack attackResult = actor.Attack(target);
        // 画面の表示
        // 攻撃方法を表示する

        ShowAttackMessage(actor);

        // ダメージ処理
        SetDamage(CCharacterAttack , actor , target , () => { turn.Finish(); } , attackResult);
    }
    
    /// <summary>
    /// 変態するアニメーション
    /// </summary>
    private IEnumerator CTransform(Character character, UnityAction callback)
    {
        // The transform animation is a fixed one-second pause before the callback.
        yield return new WaitForSeconds(1.0f);
        callback.Invoke();
    }

    /// <summary>
    /// ワープするアニメーション
    /// </summary>
    private IEnumerator CWarp(Character character, UnityAction callback) {
        // キャラクターが死んでいたらワープしない
        if(!character.IsDead()) {
            // x座標が154.8
            Vector2 nextPositionDelta = Utility.CellSize * Vector2.up * 0.8f;
            // Imageのrecttransform
            RectTransform rectTransform = character.GetImage().GetComponent<RectTransform>();
            // キャラクターを下から上に持っていく
            while(rectTransform.anchoredPosition.y <= 0) {
                // Rises 0.8 cells per 0.02 seconds until y is above 0. Starting at y = -CellSize,
                // it takes two steps: -0.2 cells, then 0.6 cells.
                rectTransform.anchoredPosition += nextPositionDelta;
                yield return new WaitForSeconds(0.02f);
            }
        }
        callback.Invoke();
    }

    /// <summary>
    /// 移動アニメーション
    /// </summary>
    private IEnumerator CMove(Character character, Vector2 currentPosition, Vector2 nextPosition, UnityAction callback) {
        // キャラクターが死んでいたら移動しない
        if(!character.IsDead()) {
            // キャラクターが動いているような表示を開始
            int characterMoveFrame = 6;
            // すみ付移動可能なバージョン
            Vector2 nextPositionDelta = Utility.CellSize * new Vector2(nextPosition.x - currentPosition.x, currentPosition.y - nextPosition.y) / characterMoveFrame;
            // Imageのrecttransform
            RectTransform rectTransform = character.GetImage().GetComponent<RectTransform>();

            // The character is shown when enemies or the map are fully visible, or when the
            // destination is in the player's sight.
            if(dungeonMap.IsSightEnemy() || dungeonMap.IsSightMap() || dungeonMap.InPlayerSignt(player.GetPosition(), nextPosition)) {
                SetCharacterActive(character, true);
            }
            else {
                SetCharacterActive(character, false);
            }

            for(int i = 0; i < characterMoveFrame; i++) {
                // 座標を移動する ≒ camera上のキャラクターを移動させる
                rectTransform.anchoredPosition += nextPositionDelta;
                // No wait after the last frame, so the callback follows the final position change
                // at once.
                if(i < characterMoveFrame - 1) {
                    yield return new WaitForSeconds(0.02f);
                }
            }
            MyDebug.Log("currnetPosition:" + currentPosition + ", nextPosition:" + nextPosition);

            // 次にいるキャラクターを隠すか隠さないか確定する
            GetViewPosition(nextPosition);
        }
        
        callback.Invoke();
    }
    /// <summary>
    /// プレイヤーが移動するフィールドコンテナのアニメーションを再生する
    /// </summary>
    /// <returns>The move field container.</returns>
    private IEnumerator CMoveFieldContainer(Vector2 currnetPosition , Vector2 nextPosition , TurnMove turnMove) {
        // The dungeon area moves opposite to the step while the player image moves by the negative
        // delta. Stepping right shifts the area left by one cell over six frames while the player
        // image shifts right by one cell.
        Vector2 nextPositionDelta = Utility.CellSize * new Vector2(currnetPosition.x - nextPosition.x, nextPosition.y - currnetPosition.y) / 6f;
        // 入れるDungeonAreaのRectTransform
        RectTransform dungeonRectTransform = dungeonArea.GetComponent<RectTransform>();
        RectTransform playerRectTransform = player.GetImage().GetComponent<RectTransform>();
        MyDebug.Log("nextPositionDelta:" + nextPositionDelta);
        for(int i = 0; i < 6; i++) {
            // 座標を移動する ≒ camera上のキャラクターを移動させる
            dungeonRectTransform.anchoredPosition += nextPositionDelta;
            playerRectTransform.anchoredPosition -= nextPositionDelta;
            if(i < 5) {
                yield return new WaitForSeconds(0.02f);
            }
        }
        
        // 罠なら罠の発動
        if(dungeonMap.GetOrnament(nextPosition) != null && dungeonMap.GetOrnament(nextPosition).ornamentType == Const.OrnamentType.Trap) {
            // A trap at the destination is triggered first, and the move turn finishes after the
            // trap resolves.
            ActivateTrap(() => { turnMove.Finish(); });
        }
        else {
            turnMove.Finish();
        }
    }
   
    // 攻撃する
    private IEnumerator CCharacterAttackArrow(Character attacker, Character target, int damage, UnityAction callbackBeforeTurnEnd, UnityAction callbackTurnEnd) {

        float[] animationDeltaList = { 0.15f, 0.3f, 0.35f, 0.4f, 0.35f, 0.3f, 0.15f };

        // アニメーションフレームに入っているパラメータ
        // 1:プラス1は行きのモーション
        // 2:プラス2は行きのモーション
        // 3:プラス2
        // 4:プラス1
        // 5:帰りのモーション
        // 6:帰りのモーション
        // 7:プラス0
        // 死んだときの時のアニメーションフレームに入っているパラメータ
        float[] animationDeadDeltaList = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };

        // Imageのrecttransform
        RectTransform rectTransform = attacker.GetImage().GetComponent<RectTransform>();
        var viewPosition = GetViewPosition(attacker.GetPosition());
        // 元の場所を保存しておく
        Vector2 originPosition = rectTransform.anchoredPosition;
        // Seven 0.03-second frames; the attacker's position is restored afterward. A living target
        // shows the damage number on frame 0, is hidden on frames 3 and 5 and is shown on frames 4
        // and 6, so it blinks twice.
        for(var i = 0; i < animationDeltaList.Length; i++) {
            // アニメーションのフレーム数を数えている
            var animationDelta = animationDeltaList[i];

            if (target.IsAlive())
            {
                if (i == 0)
                {
                    // ダメージアニメーションとその表示
                    damageNumber.Show(GetViewPosition(target.GetPosition()), damage);
                }

                if (i == 3 || i == 5)
                {
                    SetCharacterActive(target, false);
                }
                else if (i == 4 || i == 6)
                {
                    SetCharacterActive(target, true);
                }
            }
            else
            {
                if (i == 0)
                {
                    // ダメージアニメーションとその表示
                    damageNumber.Show(GetViewPosition(target.GetPosition()), damage);
                }
            }
            yield return new WaitForSeconds(0.03f);
        }

        // 戻す
        rectTransform.anchoredPosition = originPosition;

        // ターンを終わる前の処理を行う
        callbackBeforeTurnEnd.Invoke();

        // 敵が死んでいた場合
        if(target.IsDead()) {
            // 敵の場合だけ爆発する感じのアニメーション
            if(target.characterType == Const.CharacterType.Enemy) {
                // A dead enemy turns red and fades through ten steps from alpha 0.9 to 0, then
                // waits 0.1 seconds; a dead player gets no fade.
                for(var i = 0; i < animationDeadDeltaList.Length; i++) {
                    // アニメーションのフレーム数を数えている
                    var animationDeadDelta = animationDeadDeltaList[i];
                    //Grid内の形式権座標はあまり動かさない
                    //爆発したように上にキャラクターが見えるようにする
                    target.GetImage().color = new Color(1.0f, 0.0f, 0.0f, 1.0f - animationDeadDelta);

                    yield return new WaitForSeconds(0.03f);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        else {
            // A surviving target gets a 0.6-second pause before the turn ends.
            yield return new WaitForSeconds(0.6f);
        }

        // ターンを終了
        callbackTurnEnd.Invoke();
    }

    /// <summary>
    /// Lunges the attacker toward the direction and back, then restores the saved position before
    /// the callback.
    /// </summary>
    private IEnumerator CCharacterAttackMotion(Character attacker, Vector2 direction, UnityAction callback) {
        float[] animationDeltaList = { 0.15f, 0.3f, 0.35f, 0.4f, 0.35f, 0.3f, 0.15f };

        // アニメーションフレームに入っているパラメータ
        // 1:プラス1は行きのモーション
        // 2:プラス2は行きのモーション
        // 3:プラス2
        // 4:プラス1
        // 5:帰りのモーション
        // 6:帰りのモーション
        // 7:プラス0

        // グラフィックの座標系に変換
        direction = new Vector2(direction.x, -direction.y);

        // Imageのrecttransform
        RectTransform rectTransform = attacker.GetImage().GetComponent<RectTransform>();

        var viewPosition = GetViewPosition(attacker.GetPosition());
        // 元の場所を保存しておく
        Vector2 originPosition = rectTransform.anchoredPosition;
        for(var i = 0; i < animationDeltaList.Length; i++) {
            // アニメーションのフレーム数を数えている
            var animationDelta = animationDeltaList[i];
            // 攻撃した方向に該当するタイルの移動
            rectTransform.anchoredPosition = (Utility.GetRawPosition(viewPosition, true) + direction * Utility.CellSize * animationDelta) ;
            yield return new WaitForSeconds(0.03f);
        }

        // 戻す
        rectTransform.anchoredPosition = originPosition;
        callback.Invoke();
    }
    /// <summary>
    /// Aの攻撃するアニメーション
    /// </summary>
    /// <returns>The character attack animation.</returns>
    /// <param name="attacker">Attacker.</param>
    /// <param name="target">Target.</param>
    /// <param name="damage">Damage.</param>
    private IEnumerator CCharacterAttack(Character attacker, Character target, int damage, UnityAction callbackBeforeTurnEnd, UnityAction callbackTurnEnd) {
        float[] animationDeltaList = { 0.15f, 0.3f, 0.35f, 0.4f, 0.35f, 0.3f, 0.15f };

        // アニメーションフレームに入っているパラメータ
        // 1:プラス1は行きのモーション
        // 2:プラス2は行きのモーション
        // 3:プラス2
        // 4:プラス1
        // 5:帰りのモーション
        // 6:帰りのモーション
        // 7:プラス0
        // 死んだときの時のアニメーションフレームに入っているパラメータ
        float[] animationDeadDeltaList = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };


        // The attack sound plays only when damage is nonzero.
        if(damage != 0) {
            PlaySE("attack");
        }

        // Same blink timing as the arrow version, but the damage number appears on frame 5 instead
        // of frame 0.
        for(int i = 0; i < animationDeltaList.Length; i++) {
            if(target.IsAlive()) {
                if(i == 3 || i == 5) {
                    SetCharacterActive(target, false);
                    if(i == 5) {
                        // ダメージアニメーションとその表示
                        damageNumber.Show(GetViewPosition(target.GetPosition()), damage);
                    }
                }
                else if(i == 4 || i == 6) {
                    SetCharacterActive(target, true);
                }
            }
            else {
                if(i == 5) {
                    // ダメージアニメーションとその表示
                    damageNumber.Show(GetViewPosition(target.GetPosition()), damage);
                }
            }
            yield return new WaitForSeconds(0.03f);
        }

        // ターンを終わる前の処理を行う
        callbackBeforeTurnEnd.Invoke();

        // 敵が死んでいた場合
        if(target.IsDead()) {
            // 敵の場合だけ爆発する感じのアニメーション
            if(target.characterType == Const.CharacterType.Enemy) {
                for(int i = 0; i < animationDeadDeltaList.Length; i++) {
                    // アニメーションのフレーム数を数えている
                    var animationDeadDelta = animationDeadDeltaList[i];
                    //Grid内の形式なので座標はあまり動かさない
                    //爆発したように上にキャラクターが見えるようにする
                    target.GetImage().color = new Color(1.0f, 0.0f, 0.0f, 1.0f - animationDeadDelta);

                    yield return new WaitForSeconds(0.03f);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        else {
            yield return new WaitForSeconds(0.6f);
        }

        // ターンを終了
        callbackTurnEnd.Invoke();
    }

    /// <summary>
    /// 即死アニメーション
    /// </summary>
    private IEnumerator CCharacterDead(Character attacker, Character target, int damage, UnityAction callbackBeforeTurnEnd, UnityAction callbackTurnEnd) {
        // 死んだときの時のアニメーションフレームに入っているパラメータ
        float[] animationDeadDeltaList = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };

        if(damage != 0) {
            PlaySE("attack");
        }
        
        // Enemies are killed outright; any other target takes 999 damage.
        if(target.characterType == Const.CharacterType.Enemy) {
            (target as Enemy).Kill();
        }
        else {
            target.Damage(999);
        }

        // ターンを終わる前の処理を行う
        callbackBeforeTurnEnd.Invoke();

        // 敵が死んでいた場合
        if(target.IsDead()) {
            // 敵の場合だけ爆発する感じのアニメーション
            if(target.characterType == Const.CharacterType.Enemy) {
                for(int i = 0; i < animationDeadDeltaList.Length; i++) {
                    // アニメーションのフレーム数を数えている
                    var animationDeadDelta = animationDeadDeltaList[i];
                    //Grid内の形式なので座標はあまり動かさない
                    //爆発したように上にキャラクターが見えるようにする
                    target.GetImage().color = new Color(1.0f, 0.0f, 0.0f, 1.0f - animationDeadDelta);
                    yield return new WaitForSeconds(0.03f);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        else {
            // Only logged; the turn still ends.
            MyDebug.LogError("即死なのに死んでない");
        }

        // ターンを終了
        callbackTurnEnd.Invoke();
    }
    /// <summary>
    /// プレイヤーが動いているように見える、プレイヤーの方向を見ている感じの処理、毎回プレイヤーの方向を表示させるアニメーション
    /// </summary>
    private IEnumerator PlayerMove() {
        // The facing sprite refreshes every 0.1 seconds while dashing and every 0.3 seconds
        // otherwise; while the player is dead, the loop just waits one frame.
        while(true) {
            // プレイヤーが死んでいたら何もしない
            if(player.IsDead()) {
                yield return new WaitForEndOfFrame();
            }
            else {
				// アイテムの効果で回復しているアニメーションの時はプレイヤーの画像を切り替えない
				if (player.IsItemUseAnimation == false) {
					player.UpdatePlayerDirectionSprite();
				}
                // ダッシュしているなら
                if(playerDash.IsPressed()) {
                    yield return new WaitForSeconds(0.1f);
                }
                // ダッシュしていないなら
                else {
                    yield return new WaitForSeconds(0.3f);
                }
            }
        }
    }

	/// <summary>
	/// プレイヤーの特別なアニメーションを再生する
	/// </summary>
	private IEnumerator PlayerExAnimation(int[] spriteIndexes, UnityAction callback) {
		// The flag stops PlayerMove from overwriting these frames; each sprite index is held for
		// 0.15 seconds.
		player.IsItemUseAnimation = true;
		foreach (var i in spriteIndexes) {
			player.UpdatePlayerSprite(i);
			yield return new WaitForSeconds(0.15f);
		}
        // The facing sprite is restored only if the player survived.
        if(player.IsAlive()) {
            player.UpdatePlayerDirectionSprite();
        }
		player.IsItemUseAnimation = false;
        callback.Invoke();
	}

	private IEnumerator ItemAnimation() {
		while (true) {
			// Item status effects refresh every 0.3 seconds for the whole scene.
			UpdateItemStatusEffect();
			yield return new WaitForSeconds(0.3f);
		}
	}

    /// <summary>
    /// 敵が動いているように見えるアニメーション
    /// </summary>
    private IEnumerator EnemyMove() {
        while(true) {
            // Enemy sprites refresh every 0.3 seconds, giving an idle animation.
            UpdateEnemySprite();
			yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// 矢の射撃処理
    /// </summary>
    private IEnumerator CShotThroughAttack(Character actor, Vector2 direction, Image effectImage, int maxDistance, bool isPierce, UnityAction<Enemy> callback, UnityAction callbackTurnFinish) {
        // 投げた方向の適正化
        var startPosition = actor.GetPosition();
        // 距離が何マス進んだか
        int currentDistance = 0;
        // 矢のRectTramsform
        RectTransform rectTransform = effectImage.GetComponent<RectTransform>();
        // Works in two phases: the arrow image flies until it leaves the view, then a grid walk
        // from the shooter hits each enemy on the line.
        var startViewPosition = GetViewPosition(startPosition);
        // 移動先
        Vector2 endPosition = (direction + new Vector2(1.0f, 1.0f)) * 0.5f;
        // 現在の座標
        Vector2 currentPosition = Vector2.zero;
        // cellの中心に修正
        endPosition.y += -1.0f;
        // 弓の移動速度に合わせて座標を少し手前に修正
        endPosition *= 0.9f;

        // 移動先のview座標
        var currentViewPosition = startViewPosition + endPosition;

        // 矢を表示する
        rectTransform.anchoredPosition = Utility.GetRawPosition(startViewPosition);
        // 現在座標の矢の位置をセルの中心に移動
        rectTransform.anchoredPosition += new Vector2(0.5f, -0.5f) * Utility.CellSize;
        // 矢の中心の座標調整
        rectTransform.pivot = new Vector2(0.5f, 0.5f);

        // 矢の角度を修正
        if(actor.characterType == Const.CharacterType.Player) {
            rectTransform.Rotate(new Vector3(0, 0, GetRotation(player.GetDirectionType())));
        }
        else {
            rectTransform.Rotate(new Vector3(0, 0, GetRotation(Utility.GetDirectionType(direction))));
        }

        // 目的地に矢を進める
        Vector2 delta = direction / 2.5f * Utility.CellSize;
        while(true) {
            // 1frameごとに徐々に移動する
            rectTransform.anchoredPosition += delta;
            // 0.02秒ごとに移動した座標の矢のview座標を計算
            var afterViewPosition = GetViewPositionByRawPosition(rectTransform.anchoredPosition + new Vector2(-0.5f, 0.5f) * Utility.CellSize + endPosition * Utility.CellSize);
            // もしview座標が違ったらviewに表示する座標を変更して移動を再開する
            if(afterViewPosition != currentViewPosition) {
                // 移動距離を更新
                currentDistance += 1;
                // マス目の座標を更新
                currentPosition = GetPositionByViewPosition(currentViewPosition);

                // 現在のview座標がdungeon外なら
                if(IsContainView(currentPosition) == false) {
                    break;
                }
                currentViewPosition = afterViewPosition;
            }
            yield return new WaitForSeconds(0.02f);
        }

        yield return new WaitForSeconds(0.2f);

        // 現在のマス目の座標を計算
        currentPosition = startPosition;
        // y is flipped back to grid coordinates for the hit walk.
        direction = new Vector2(direction.x, -direction.y);
        
        // 最後まで当たっているキャラクターの当たり判定を回し、攻撃コールバックを呼び出す
        while(true) {
            currentPosition += direction;
            Enemy enemy = enemies.Find(e => e.GetPosition() == currentPosition);
            if(enemy != null) {
                callback.Invoke(enemy);
                yield return new WaitForSeconds(1.0f);
                if(IsContainDungeonArea(currentPosition + direction) == false) {
                    break;
                }
            }
            else {
                if(IsContainDungeonArea(currentPosition + direction) == false) {
                    break;
                }
            }
        }

        callbackTurnFinish.Invoke();
    }

    /// <summary>
    /// 矢の射撃処理
    /// </summary>
    private IEnumerator CShotAttack(Character actor, Vector2 direction, Image effectImage, int maxDistance, bool isPierce, UnityAction<Character , MapParts> callback, UnityAction callbackTurnFinish) {
        // 投げた方向の適正化
        var startPosition = actor.GetPosition();
        // 距離が何マス進んだか
        int currentDistance = 0;
        // 矢のRectTramsform
        RectTransform rectTransform = effectImage.GetComponent<RectTransform>();
        var startViewPosition = GetViewPosition(startPosition);
        // 移動先
        Vector2 endPosition = (direction + new Vector2(1.0f, 1.0f)) * 0.5f;
        // 現在の座標
        Vector2 currentPosition = Vector2.zero;
        // cellの中心に修正
        endPosition.y += -1.0f;
        // 弓の移動速度に合わせて座標を少し手前に修正
        endPosition *= 0.9f;

        // 移動先のview座標
        var currentViewPosition = startViewPosition + endPosition;

        // 矢を表示する
        rectTransform.anchoredPosition = Utility.GetRawPosition(startViewPosition);
        // 現在座標の矢の位置をセルの中心に移動
        rectTransform.anchoredPosition += new Vector2(0.5f, -0.5f) * Utility.CellSize;
        // 矢の中心の座標調整
        rectTransform.pivot = new Vector2(0.5f, 0.5f);

        // 矢の角度を修正
        if(actor.characterType == Const.CharacterType.Player) {
            rectTransform.Rotate(new Vector3(0, 0, GetRotation(player.GetDirectionType())));
        }
        else {
            rectTransform.Rotate(new Vector3(0, 0, GetRotation(Utility.GetDirectionType(direction))));
        }

        // 目的地に矢を進める
        Vector2 delta = direction / 2.5f * Utility.CellSize;
        // 当たったキャラクター
        Character attackedTarget = null;
        // 当たった地形
        MapParts attackedTargetMapParts = null;
        // Flight stops at the first of four events: a field type other than Wall_0 ahead, an enemy
        // or the player in the next cell, or the distance exceeding maxDistance.
        while(true) {
            // 1frameごとに徐々に移動する
            rectTransform.anchoredPosition += delta;
            // 0.02秒ごとに移動した座標の矢のview座標を計算
            var afterViewPosition = GetViewPositionByRawPosition(rectTransform.anchoredPosition + new Vector2(-0.5f, 0.5f) * Utility.CellSize + endPosition * Utility.CellSize);
            // もしview座標が違ったらviewに表示する座標を変更して移動を再開する
            if(afterViewPosition != currentViewPosition) {
                // 移動距離を更新
                currentDistance += 1;
                MyDebug.Log("進んだ distance=" + currentDistance);
                // マス目の座標を更新
                currentPosition = GetPositionByViewPosition(currentViewPosition);
                var afterPosition = GetPositionByViewPosition(afterViewPosition);
                // 0.02秒後の目的地が壁なら
                if(dungeonMap.GetFieldType(afterPosition) != Const.FieldType.Wall_0) {
                    MyDebug.Log("当たった" + afterPosition);
                    // 1マス目に壁を設置しようとしている時は壁の上に刺さらないようにする
                    if(currentDistance == 1 && dungeonMap.GetFieldType(currentPosition) != Const.FieldType.Wall_0) {
                        // 始点にアイテムをブロックする壁を作らないようにする
                        currentPosition = startPosition;
                        break;
                    }
                    else {
                        break;
                    }
                }
                // その座標に敵がいたら当たり判定を行う
                else {
                    Enemy attackedEnemy = null;
                    // 敵に当たる場合の判定
                    foreach(Enemy enemy in enemies) {
                        if(enemy.IsCollision(afterPosition)) {
                            attackedEnemy = enemy;
                            currentPosition = afterPosition;
                            break;
                        }
                    }
                    // 敵に当たった場合
                    if(attackedEnemy != null) {
                        attackedTarget = attackedEnemy;
                        currentPosition = afterPosition;
                        break;
                    }
                    // プレイヤーに当たる場合の判定
                    if(player.GetPosition() == afterPosition) {
                        attackedTarget = player;
                        currentPosition = afterPosition;
                        break;
                    }
                }
                // 飛距離の限界を超えたら矢の動作を終了する
                if(currentDistance > maxDistance) {
                    break;
                }
                // 次の目的地 viewの座標
                currentViewPosition = afterViewPosition;
            }
            yield return new WaitForSeconds(0.02f);
        }

        yield return new WaitForSeconds(0.05f);

        // 矢が止まった位置に一番近い、物の置かれていない地形
        attackedTargetMapParts = dungeonMap.GetNearestNoOrnamentMapParts(dungeonMap.GetMapParts(currentPosition), Const.MapPartsType.ALL);

        // どちらかのコールバックを呼び出す
        callback.Invoke(attackedTarget, attackedTargetMapParts);

        yield return new WaitForSeconds(0.05f);

        // ターンを終了する
        callbackTurnFinish.Invoke();
    }

	private IEnumerator CPitfall(Character target, UnityAction callback) {
		var speed = 0.2f;

		var targetImage = target.GetImage();
		var targetRect = targetImage.GetComponent<RectTransform>();
		// The target image is reparented under a mask tile so it disappears as it slides down.
		var maskTile = GameObject.Instantiate(Resources.Load<Image>("Prefabs/PitfallMask"));
        // 親を設定してImageのマスクで落ちるような処理を行う
        maskTile.transform.SetParent(mapObjectsContainer.transform);
        maskTile.GetComponent<RectTransform>().anchoredPosition = targetRect.anchoredPosition + new Vector2(0, 124.28f);
        // The mask is one cell wide and two cells tall.
        maskTile.GetComponent<RectTransform>().sizeDelta = new Vector2(Utility.CellSize, Utility.CellSize + Utility.CellSize);
        targetImage.transform.SetParent(maskTile.transform);

		// Fifteen steps of 0.2 cells move the image three cells down over about 0.3 seconds, then
		// a 0.2-second pause.
		for (var i = 0; i < 15; i++) {
			targetRect.anchoredPosition += Vector2.down * speed * Utility.CellSize;
			yield return new WaitForSeconds(0.02f);
		}
		yield return new WaitForSeconds(0.2f);

		callback.Invoke();
	}

	/// <summary>
	/// 指定した秒数だけ待ってからcallbackを呼ぶコルーチン
	/// </summary>
	/// <param name="seconds">Seconds.</param>
	/// <param name="callback">Callback.</param>
	private IEnumerator CWaitForTurn (float seconds, UnityAction callback) {
		// Used to delay follow-up actions, such as processing the turn after a pickup.
		yield return new WaitForSeconds(seconds);
		callback();
	}

	/// <summary>
	/// 現在のダンジョン階層
	/// </summary>
	private void DebugCurrentFloorNum() {
	}

    private void DebugParameter() {
    }

    private void DebugMode() {
    }

    // 移動ボタンを押した方向に進む
    private void WalkByPressedDirection(Vector2 mousePosition) {
        // 更新中は止める
        if(!isUpdate) {
            // ボタンを押していないのなら無視
            if(pressedButtonManager.PressedDirection(mousePosition)) {
                // 方向を計算して
                Const.DirectionTYPE directionType = pressedButtonManager.GetDirection(mousePosition);                

                // 行動する
                Walk((int)directionType);
            }
        }
    }

    //方向転換初期化
    private void DirectionChangeInit() {
        MyDebug.Log("direction change 開始");
        // Uses the cell up and to the left of the player, so the three-cell-square image is
        // centered on the player.
        var playerPosition = GetViewPosition(player.GetPosition() - Vector2.one);
        controllerState = ControllerState.DirectionChagne;
        //Imageをアクティブにする
        imageDirectionChange.gameObject.SetActive(true);
        imageDirectionChange.GetComponent<RectTransform>().sizeDelta = new Vector2(Utility.CellSize * 3.0f, Utility.CellSize * 3.0f);
        //画像の位置をプレイヤーに合わせる（ビューポジション）
        imageDirectionChange.GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(playerPosition);
        //方向転換に合わせてボタンの位置を整理する
        pressedButtonManager.DirectionChangeInit(player.GetDirectionType());
    }

    //方向転換中かどうか
    private bool IsDirectionChanging() {
        return controllerState == ControllerState.DirectionChagne;
    }
    //方向転換処理(回転させる)
    private void DirectionChange(Vector2 mousePosition) {

        Const.DirectionTYPE directionType = pressedButtonManager.GetDirection(mousePosition);
        //向きの更新
        UpdateDirection(directionType);
    }

    //方向転換に合わせて向きを更新する中身（重複処理を無くすためにこっちに移動した）
    private void UpdateDirection(Const.DirectionTYPE directionType) {
        // プレイヤーの向きと方向が異なる場合は向きを更新する
        if(player.GetDirectionType() != directionType) {
            player.SetDirection(directionType);
            player.UpdatePlayerDirectionSprite();
        }
    }


    //方向転換終了
    private void DirectionChangeFinish() {
        MyDebug.Log("direction change 終了");
        // Clears the mode that Update checks and hides the overlay.
        controllerState = ControllerState.None;
        //　ひとまずImageを非表示に戻しておく
        imageDirectionChange.gameObject.SetActive(false);
    }

    /// <summary>
    /// リタイア
    /// </summary>
    private void Retire() {
        // Input stays locked while the yes/no prompt is open; only "no" unlocks it.
        isUpdate = true;
        dungeonUIManager.Message("リタイアしますか？\n所持品やゴールドなどはすべて失います。");
        dungeonUIManager.OpenYesNo(() => {
            dungeonUIManager.HideMessage();
            // ダンジョンを抜けた理由をセーブ
            GlobalData.playerReturnType = Const.PlayerReturnType.Retire;
            // リタイアしたらアイテムをすべて消す
            GlobalData.posessionItemList.Clear();
            // 街に戻ったことをセーブ
            SaveAndLoader.SaveGlobalData();
            // リタイアしたらダンジョンのセーブデータを削除
            SaveAndLoader.DeleteDungeonSaveData(0);
            // 街に戻る
            GlobalData.ChangeScene("Town");
        }, () => {
            isUpdate = false;
            dungeonUIManager.HideMessage();
        });
    }

    /// <summary>
    /// ダンジョンの状態をセーブする
    /// </summary>
    private void Save() {
        // セーブする（DungeonObject以外）
        SaveAndLoader.Save(dungeonMap, player, enemies, 0);
    }

    /// <summary>
    /// ダンジョンの状態をロードする
    /// </summary>
    private void Load() {
        dungeonUIManager.Message("ロードしますか？");
        dungeonUIManager.OpenYesNo(() => {
            // データをロード
            var data = SaveAndLoader.Load(0);
            dungeonUIManager.HideMessage();
            // ダンジョンのロードを行う
            dungeonUIManager.FadeOut(data.saveDataPlayer.playerStatus.floor_num,
                () => {
                    // DungeonObjectの消去
                    Generator.RemoveOrnaments(dungeonMap);
                    // エネミーの消去
                    RemoveEnemies();
                    // ロード（Dungeon以外）
                    LoadDungeonInit(data);
                    DebugMode();
                    UpdateView();
                    // フェードイン
                    dungeonUIManager.FadeIn(AfterFadeIn);
                });
            }, () => {
                isUpdate = false;
                dungeonUIManager.HideMessage();
            }
        );
    }

    /// <summary>
    /// ダンジョンの状態をロードする
    /// </summary>
    private void LoadByIndex(int index) {
        // データをロード
        var data = SaveAndLoader.Load(index);
        // ダンジョンのロードを行う
        dungeonUIManager.FadeOut(data.saveDataPlayer.playerStatus.floor_num,
            () => {
                // DungeonObjectの消去
                Generator.RemoveOrnaments(dungeonMap);
                // エネミーの消去
                RemoveEnemies();
			    // プレイヤーを消去
			    RemovePlayer();
                // ロード（Dungeon以外）
                LoadDungeonInit(data);
                DebugMode();
                UpdateView();
                // フェードイン
                dungeonUIManager.FadeIn(AfterFadeIn);
            });
    }
}
