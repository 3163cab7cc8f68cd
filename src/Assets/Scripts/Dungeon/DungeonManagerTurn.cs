/*
 * Runs the dungeon's turn cycle after the player has chosen an action. CProcessTurn plays the
 * player's queued turns first. ProcessTurnEnemy then has each active enemy, nearest first, either
 * queue an attack into turnQueue or take a step into turnMoveQueue. The coroutine animates those
 * steps, plays the attacks one at a time, and lets ProcessTurnEnemyAfterAttack move the enemies
 * still waiting, whose animations go into turnMoveAfterAttackQueue. TurnEnd then clears every
 * queue, removes dead enemies and may spawn a new one, resets per-turn state and saves, and
 * FinishTurn clears isUpdate so input is accepted again. The rest are helpers that queued turns
 * call back into (motions, effects, traps) and one-time tutorial popups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// ダンジョンマネージャー
/// ゼロから実装したしっかりしたRogueというよりは、マスターズオブモンスターを意識した実装です。リアルタイム気味な要素はマスターズを参考にしています。
/// 具体的には視界や壁抜けなどです。
/// </summary>
public partial class DungeonManager : MonoBehaviour
{
    /// <summary>
    /// 敵ターン処理
    /// </summary>
    private void ProcessTurnEnemy()
    {
        // Turns true as soon as any enemy in this pass queues an attack and is never reset inside
        // the pass, so every enemy processed after it leaves its movement to
        // ProcessTurnEnemyAfterAttack (see the check further down).
        bool isEnemyAttacked = false;

        // Sorts nearest first, so closer enemies act and claim tiles before farther ones.
        // Distances are scaled by 100 before the int cast so that fractional gaps still order
        // them. For example, 1.0 against 1.414 gives 100 - 141.4, which truncates to -41 and puts
        // the first enemy ahead. Gaps under 0.01 truncate to 0 and count as equal.
        activeCharacterList.Sort((Character enemy1, Character enemy2) =>
        {
            float distance1 = (enemy1.GetPosition() - player.GetPosition()).magnitude * 100;
            float distance2 = (enemy2.GetPosition() - player.GetPosition()).magnitude * 100;

            return (int)(distance1 - distance2);
        });

        // プレイヤーが生きているなら
        if (player.IsAlive())
        {
            // アクティブなキャラクターリストから
            foreach (Enemy enemy in activeCharacterList)
            {
                // turn_num分ループ（通常は0～2回）
                int turnNum = Mathf.CeilToInt((100f / enemy.GetTurnNum()));

                // One loop pass per action slot: ceil(100 / GetTurnNum()). A value of 100 gives 1
                // pass, 50 gives 2, and 200 gives ceil(0.5) = 1.
                for (int i = 0; i < turnNum; i++)
                {
                    // ターゲットの座標
                    Vector2 targetPosition;
                    // Read fresh on each pass, because the confusion branch may overwrite it with
                    // Normal for that pass only.
                    Const.EnemyType attack_type = enemy.GetAttackType();
                    bool isAttackable = false;

                    // 混乱中なら
                    if (enemy.IsConfuse() && Utility.Probability(0.875f))
                    {
                        // ランダムな方向に攻撃する
                        if (Utility.Probability(0.3f))
                        {
                            // Reached with probability 0.875 × 0.3, about 26%. No range check is
                            // done here: the enemy swings at a random tile around itself as a
                            // Normal attack. That tile may hold the player, another enemy or
                            // nobody.
                            isAttackable = true;
                            targetPosition = Utility.GetRandomAroundPosition(enemy.GetPosition(), true);
                            enemy.SetDirection(targetPosition);
                            attack_type = Const.EnemyType.Normal;
                        }
                        // 攻撃できない場合は次の行動で
                        else
                        {
                            // The confused enemy does not attack on this pass. targetPosition is
                            // still assigned so the variable has a value on every path, and
                            // isAttackable stays false, so the enemy falls through to movement.
                            targetPosition = player.GetPosition();
                        }
                    }
                    // 混乱していないなら
                    else
                    {
                        // ターゲットはプレイヤー
                        targetPosition = player.GetPosition();
                        // Also reached by the roughly 12.5% of confused enemies whose confusion
                        // roll failed, so they act normally. IsAttackable decides whether the
                        // player is in reach for this attack type.
                        enemy.SetDirection(targetPosition);
                        isAttackable = enemy.IsAttackable(dungeonMap, targetPosition, attack_type);
                    }

                    // 攻撃可能なら
                    if (isAttackable)
                    {
                        // Debug output only.
                        MyDebug.Log("攻撃!!!!!");
                        // Also read at the movement step, to defer every later enemy's walk until
                        // the attack animations have finished.
                        isEnemyAttacked = true;

                        // 通常攻撃なら
                        if (attack_type == Const.EnemyType.Normal)
                        {
                            // A Normal attack becomes three queued turns: the swing motion, the
                            // hit effect on the target tile, and then the damage. They only play
                            // later in CProcessTurn, after the first batch of moves.
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            turnQueue.Enqueue(new TurnEffect(ShowEffect, enemy, enemy.GetEffectType(), new List<Vector2> { targetPosition }));

                            // The target is looked up by tile, because a confused swing can land
                            // on another enemy. If neither an enemy nor the player is on that
                            // tile, only the motion and the effect are queued and nothing takes
                            // damage.
                            List<Enemy> findEnemies = enemies.FindAll(v => v.GetPosition() == targetPosition);

                            // ターゲットが敵なら
                            if (findEnemies.Count >= 1)
                            {
                                // When several enemies match the tile, only the first one is hit.
                                turnQueue.Enqueue(new Turn(AttackByNormal, enemy, findEnemies[0]));
                            }
                            // プレイヤーなら
                            else if (targetPosition == player.GetPosition())
                            {
                                turnQueue.Enqueue(new Turn(AttackByNormal, enemy, player));
                            }
                        }
                        // 矢攻撃なら
                        else if (attack_type == Const.EnemyType.Arrow)
                        {
                            // Ranged types pass the enemy's own item to the attack routine and
                            // queue no swing motion.
                            turnQueue.Enqueue(new Turn(AttackByArrow, enemy.item, enemy, player));
                        }
                        // ブレス攻撃なら
                        else if (attack_type == Const.EnemyType.Dragon)
                        {
                            turnQueue.Enqueue(new Turn(AttackByFlame, enemy.item, enemy, player));
                        }
                        // 毒爪持ちなら
                        else if (attack_type == Const.EnemyType.Poison)
                        {
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            turnQueue.Enqueue(new Turn(AttackByPoison, enemy, player));
                        }
                        // 溶解液持ちなら
                        else if (attack_type == Const.EnemyType.Acid)
                        {
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            turnQueue.Enqueue(new Turn(AttackByAcid, enemy, player));
                        }
                        // チャーム攻撃持ちなら
                        else if (attack_type == Const.EnemyType.Charm)
                        {
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            turnQueue.Enqueue(new Turn(AttackByCharm, enemy, player));
                        }
                        // ドレイン攻撃持ちなら
                        else if (attack_type == Const.EnemyType.Drain)
                        {
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            // Drain adds a red effect of type 2 on the player's tile between the
                            // motion and the damage.
                            turnQueue.Enqueue(new TurnEffect(ShowEffect, enemy, 2, new List<Vector2> { player.GetPosition() }, Color.red));
                            turnQueue.Enqueue(new Turn(AttackByDrain, enemy, player));
                        }
                        // キラー攻撃持ちなら
                        else if (attack_type == Const.EnemyType.Killer)
                        {
                            turnQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, enemy, Utility.GetDirection(enemy.GetPosition(), targetPosition)));
                            turnQueue.Enqueue(new TurnEffect(ShowEffect, enemy, 6, new List<Vector2> { player.GetPosition() }, Color.red));
                            // The two extra arguments go to AttackByKiller unchanged.
                            turnQueue.Enqueue(new Turn(AttackByKiller, enemy, player, 66, false));
                        }
                        // 妨害攻撃持ちなら
                        else if (attack_type == Const.EnemyType.Slow || attack_type == Const.EnemyType.Warp ||
                            attack_type == Const.EnemyType.Confuse || attack_type == Const.EnemyType.Sleep)
                        {
                            // All four hindrance types share one handler and use the staff item
                            // the enemy carries.
                            turnQueue.Enqueue(new Turn(AttackByStaff, enemy.item, enemy, player));
                        }

                        // An attack uses one turn count. When that was the last one, SetTurnEnd
                        // marks the enemy so ProcessTurnEnemyAfterAttack skips it.
                        enemy.ConsumeTurnCount(); // ターンカウントを1消費する

                        // ターンカウントがゼロになったら
                        if (!enemy.IsActive())
                        {
                            enemy.SetTurnEnd(); // ターン終了
                        }
                    }

                    // 生きているならかつアクティブなら
                    if (enemy.IsAlive() && enemy.IsActive())
                    {
                        // If the player was hit this turn or an enemy has already attacked, this
                        // pass neither moves the enemy nor uses a turn count.
                        // ProcessTurnEnemyAfterAttack moves it later, so its steps are animated
                        // after the attacks.
                        if (player.isAttacked || isEnemyAttacked)
                        {
                            MyDebug.Log("ProcessTurnEnemyAfterAttackで処理する");
                        }
                        else
                        {
                            // Sight is refreshed before the step is chosen, so the search works
                            // from what the enemy can see now.
                            UpdateEnemySight(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新

                            Vector2Int nextPosition = Vector2Int.zero;

                            // 混乱しているなら
                            if (enemy.IsConfuse())
                            {
                                // Random direction for a confused enemy, converted to an integer
                                // offset.
                                nextPosition = Vector2Int.CeilToInt(enemy.GetRandomMovableDirection(dungeonMap, player, enemies));
                            }
                            // 眠りなら
                            else if (enemy.IsSleep())
                            {
                                // A sleeping enemy keeps a zero offset and stays put, but still
                                // uses its turn count below.
                                nextPosition = Vector2Int.zero;
                            }
                            // 混乱ではないなら
                            else
                            {
                                // Chases beforePlayerPosition, the player's tile saved near the
                                // end of the previous TurnEnd, not necessarily where the player
                                // stands now.
                                nextPosition = enemy.GetNextPositionBySearch(dungeonMap, beforePlayerPosition, player, enemies);
                            }

                            // 移動可能かつ他のキャラクターが座標にいないなら
                            if (Utility.IsReachable(dungeonMap, enemy.GetPosition(), (Vector2)nextPosition + enemy.GetPosition()) && !Utility.ExistsCharacter((Vector2)nextPosition + enemy.GetPosition(), player, enemies))
                            {
                                // カメラビュー内なら
                                if (IsContainView((Vector2)nextPosition + enemy.GetPosition()))
                                {
                                    // Only steps that end inside the camera view get an animated
                                    // TurnMove. Off-screen enemies just have their position
                                    // updated by Walk.
                                    turnMoveQueue.Enqueue(new TurnMove(MoveCharacter, enemy, enemy.GetPosition(), (Vector2)nextPosition + enemy.GetPosition()));
                                }
                                // Walk moves the enemy at once. Later enemies in the sorted order
                                // therefore see the new position in their ExistsCharacter checks,
                                // and two enemies cannot pick the same tile.
                                enemy.Walk(nextPosition);
                            }

                            // Sight and strategy are refreshed again from the new position.
                            UpdateEnemySight(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新
                            UpdateEnemyStrategy(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新

                            // A step uses one turn count whether or not the move succeeded.
                            enemy.ConsumeTurnCount(); // ターンカウントを1消費する

                            // ターンカウントがゼロになったら
                            if (!enemy.IsActive())
                            {
                                enemy.SetTurnEnd(); // ターン終了
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// ターンが演出を待つコルーチン。
    /// </summary>
    private IEnumerator CProcessTurn()
    {
        // プレイヤーターン
        while (true)
        {
            // Player turns run strictly one after another. Each is started, then the coroutine
            // yields on fixed-update steps until it reports finished.
            if (turnPlayerQueue.Count == 0)
            {
                break;
            }

            ITurn turn = turnPlayerQueue.Dequeue();
            turn.Process();

            while (!turn.IsFinish())
            {
                yield return new WaitForFixedUpdate();
            }
        }

        // 敵ターン
        ProcessTurnEnemy();

        // プレイヤーダッシュモードじゃないなら、敵の移動
        if (!playerDash.IsActive())
        {
            // All enemy moves are started before any wait, so they animate together. In dash mode
            // this block is skipped: the enemies have already been moved by Walk, and TurnEnd
            // drops the queued moves without playing them.
            foreach (TurnMove turnMove in turnMoveQueue)
            {
                turnMove.Process();
            }

            // Waits until every started move has finished.
            foreach (TurnMove turnMove in turnMoveQueue)
            {
                while (!turnMove.IsFinish())
                {
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        // 敵の攻撃ターゲットのUIを表示するように
        if (turnQueue.Count >= 1)
        {
            // View and draw order are refreshed before any queued attacks play.
            UpdateView();
            UpdateDrawOrder();
        }

        // 攻撃からの敵を移動させるまでのキューを処理
        while (true)
        {
            // Attacks play one by one in queue order, and each must finish before the next starts.
            if (turnQueue.Count == 0)
            {
                break;
            }

            ITurn turn = turnQueue.Dequeue();
            turn.Process();

            while (!turn.IsFinish())
            {
                yield return new WaitForFixedUpdate();
            }
        }

        // 攻撃しない敵の移動
        ProcessTurnEnemyAfterAttack();

        // 攻撃後の敵ターン処理から入る移動はUIを表示する敵の移動
        if (turnMoveAfterAttackQueue.Count >= 1)
        {
            // Refreshes the view before the deferred moves play.
            UpdateView();
        }

        // 敵の移動
        foreach (TurnMove turnMove in turnMoveAfterAttackQueue)
        {
            // These moves are started together as well, and unlike the first batch they are not
            // skipped in dash mode.
            turnMove.Process();
        }

        foreach (TurnMove turnMove in turnMoveAfterAttackQueue)
        {
            while (!turnMove.IsFinish())
            {
                yield return new WaitForFixedUpdate();
            }
        }

        // Runs only after every queued animation has finished.
        TurnEnd();
    }

    /// <summary>
    /// Moves the enemies still pending after the attacks have played. It stops at once if the
    /// player is dead. It skips enemies that are dead, already marked turn-ended, frozen or lightly
    /// asleep. Each remaining enemy takes ceil(100 / GetTurnNum()) steps, chosen the same way as in
    /// ProcessTurnEnemy but with no attack check. Animated steps go into turnMoveAfterAttackQueue,
    /// and every enemy handled is then marked turn-ended.
    /// </summary>
    private void ProcessTurnEnemyAfterAttack()
    {
        // プレイヤーが死んでいるなら
        if (player.IsDead())
        {
            return;
        }

        foreach (Enemy enemy in activeCharacterList)
        {
            // IsTurnEnd covers enemies that already used all their counts while attacking in
            // ProcessTurnEnemy.
            if (enemy.IsDead() || enemy.IsTurnEnd() || enemy.IsFreeze() || enemy.IsLightSleep())
            {
                continue;
            }

            int turnNum = Mathf.CeilToInt((100f / enemy.GetTurnNum()));

            // One turn count is used per step, even when the step was blocked or the enemy was
            // asleep.
            for (int i = 0; i < turnNum; i++)
            {
                UpdateEnemySight(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新

                Vector2Int nextPosition = Vector2Int.zero;

                // 混乱しているなら
                if (enemy.IsConfuse())
                {
                    nextPosition = Vector2Int.CeilToInt(enemy.GetRandomMovableDirection(dungeonMap, player, enemies));
                }
                // 眠りなら
                else if (enemy.IsSleep())
                {
                    nextPosition = Vector2Int.zero;
                }
                // 混乱ではないなら
                else
                {
                    nextPosition = enemy.GetNextPositionBySearch(dungeonMap, beforePlayerPosition, player, enemies);
                }

                // 移動可能かつ他のキャラクターが座標にいないなら
                if (Utility.IsReachable(dungeonMap, enemy.GetPosition(), (Vector2)nextPosition + enemy.GetPosition())
                    && !Utility.ExistsCharacter((Vector2)nextPosition + enemy.GetPosition(), player, enemies))
                {
                    // カメラビュー内なら
                    if (IsContainView((Vector2)nextPosition + enemy.GetPosition()))
                    {
                        // Queued only when the destination is inside the camera view. Walk below
                        // moves the enemy either way.
                        turnMoveAfterAttackQueue.Enqueue(new TurnMove(MoveCharacter, enemy, enemy.GetPosition(), (Vector2)nextPosition + enemy.GetPosition()));
                    }
                    enemy.Walk(nextPosition);
                }

                enemy.ConsumeTurnCount(); // ターンカウントを1消費する

                UpdateEnemySight(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新
                UpdateEnemyStrategy(enemy); // プレイヤーを追いかけるかアイテムを取りに行くかの戦略を更新
            }

            // Marked as ended even if turn counts remain, so no enemy moves twice in one round.
            enemy.SetTurnEnd();
        }
    }

    /// <summary>
    /// ターンの最後の処理
    /// </summary>
    private void TurnEnd()
    {
        // プレイヤーがアクティブなら
        if (player.IsActive())
        {
            // The player's count is used only while the player is active. Otherwise the enemy-only
            // cycle below repeats.
            player.ConsumeTurnCount(); // プレイヤーのターンカウントを消費
        }

        // Cleared so that next round's enemies move in ProcessTurnEnemy instead of being deferred.
        player.isAttacked = false; // 攻撃された判定をリセット

        // ターンキューやターンデキューをクリア
        turnQueue.Clear();
        // All four queues are emptied. Any move left unplayed in dash mode is dropped here.
        turnPlayerQueue.Clear();
        turnMoveQueue.Clear();
        turnMoveAfterAttackQueue.Clear();

        // 落とし穴に落ちたなら次の階へ
        if (isFallen)
        {
            // The flag is cleared first so the fall happens once. The early return skips removing
            // the dead, spawning and the turn-start setup.
            isFallen = false;
            GoToNextFloor();
            return;
        }

        // 死んだ敵をリストから除去する。
        enemies = enemies.FindAll(enemy => enemy.IsAlive());

        // Stays null unless the player is active this round. A null value means FinishTurn is
        // called with no underfoot handling.
        Ornament underfoot = null;

        // プレイヤーが前回座標から移動したなら
        if (player.IsWalked())
        {
            // Kept across rounds until an active round picks it up, so a tile stepped on during an
            // inactive round is still handled later.
            walkedUnderfoot = FindUnderfoot();
        }

        // 一定の確率でランダムに敵を生成する
        if (UnityEngine.Random.Range(0, 100) >= 99)
        {
            // Random.Range(0, 100) with int arguments returns 0–99, and only 99 passes, so about 1
            // call in 100 spawns an enemy.
            Enemy enemy = EnemyGenerator.Generate(player.GetCurrentFloorNum(), true);

            GenerateEnemy(enemy, true, true, true);
        }

        // ターン開始前にアクティブによって異なるinitを除いて以下処理を通す。（敵はtrunStart隣にプレイヤーが入る可能性がある）
        foreach (Enemy enemy in enemies)
        {
            // Every living enemy starts its turn with fresh sight and strategy, including any
            // enemy just spawned.
            enemy.SetTurnStart();
            UpdateEnemySight(enemy);
            UpdateEnemyStrategy(enemy);
        }

        player.SetTurnStart();

        // プレイヤーダッシュモードなら
        if (playerDash.IsActive())
        {
            // Dash mode ends and held input is released once ShouldStop reports a reason to stop.
            if (ShouldStop())
            {
                inputManager.Release();
                playerDash.SetActive(false);
            }
        }

        MyDebug.Log("プレイヤーの座標：" + player.GetPosition());

        // If no characters are active, AddActiveCount is called and the list is rebuilt once more.
        activeCharacterList = GetActiveCharacters();

        if (activeCharacterList.Count <= 0)
        {
            AddActiveCount();
            activeCharacterList = GetActiveCharacters();
        }

        if (player.IsActive())
        {
            // The walked tile is moved into the local and cleared, so each tile is handled only
            // once.
            underfoot = walkedUnderfoot;
            walkedUnderfoot = null;
            player.ProcessTurn(); // プレイヤーに自然回復処理を加えたりする
            player.UpdateHungryStatus();

            // The return value is a message delay in milliseconds. Any positive value also stops
            // dash mode below.
            int messageIntervalMillisecond = SetHungryState(); // 満腹度の変化があったら時間調整する

            // 餓死したなら
            if (player.IsDead())
            {
                // The player can starve here. The rebirth popup gets FinishTurn as its callback,
                // and the rest of the turn setup is skipped.
                dungeonUIManager.Message(player.GetName() + "は死んでしまった！");
                RenderStatus();
                ShowRebirthPopup(FinishTurn);
                return;
            }

            if(messageIntervalMillisecond > 0)
            {
                inputManager.Release();
                playerDash.SetActive(false);
            }

            // プレイヤーの隣にいるか、動いて隣に来た敵はやる気満々（薬では眠らないし、草では麻痺しない）
            foreach (Enemy enemy in enemies)
            {
                // SetTurnStart is called a second time, after the player's own turn processing.
                enemy.SetTurnStart();

                // 浅い眠りの状態なら
                if (enemy.IsLightSleep())
                {
                    // プレイヤーを見ていなかった時
                    if (Utility.IsSameFloor(dungeonMap, enemy, player) && dungeonMap.GetMapParts(beforePlayerPosition).InPath()  && dungeonMap.GetMapParts(player.GetPosition()).InFloor())
                    {
                        // First wake check: the enemy is on the same floor as the player, the
                        // player's previous tile reports InPath and the current one reports
                        // InFloor. The wake itself is random.
                        if (enemy.WakeUpFromLightSleepAtRandom())
                        {
                            UpdateEnemySight(enemy);
                            UpdateEnemyStrategy(enemy);
                        }
                    }

                    // Second wake check, for an enemy next to the player. It can also run in the
                    // same round as the first.
                    if (Utility.IsExistAroundPosition(enemy, player))
                    {
                        if (enemy.WakeUpFromLightSleepAtRandom())
                        {
                            UpdateEnemySight(enemy);
                            UpdateEnemyStrategy(enemy);
                        }
                    }
                }

                // Rebuilt on every pass, so the list reflects any enemy woken so far.
                activeCharacterList = GetActiveCharacters();
            }

            // Saved only after the wake checks have used the old value. Next round's enemy
            // searches chase this tile.
            beforePlayerPosition = player.GetPosition();

            // テントの動作など
            DoMonsterHouseLogic();

            if (playerDash.IsActive())
            {
                // In dash mode the turn counter and minimap are updated and the player walks on in
                // its current direction. Save, the underfoot handling and FinishTurn are skipped.
                DungeonGlobal.elapseTurn();
                dungeonMiniMapRenderer.Render(dungeonMap, player, enemies);
                Walk((int)player.GetDirectionType()); // 歩くんですよ。
                return;
            }
            else
            {
                DungeonGlobal.elapseTurn(); // ターン経過のときは常に呼ぶ
            }

            // Saved once per player-controlled round, after every state change above.
            Save(); // プレイヤーが次にする行動を選択し終わったら、セーブする。

            // Resets the counter of consecutive rounds in which the player could not act.
            turnCounter = 0;
            dungeonMiniMapRenderer.Render(dungeonMap, player, enemies);
            UpdateView();

            if (player.IsSleep())
            {
                // A sleeping player gets no input; the next round starts automatically after 0.5
                // s.
                StartCoroutine(CWaitForTurn(0.5f, () =>
                {
                    ProcessTurn(false);
                }));
            }
            else
            {
                nextDirectionPosition = Vector2.zero;

                // Nothing underfoot means the turn ends at once.
                if (underfoot == null)
                {
                    FinishTurn();
                    return;
                }

                // While input is held, the delay is raised to at least 300 ms. For example, 0
                // becomes 300 and 500 stays 500.
                if (inputManager.IsPressed() && messageIntervalMillisecond < 300)
                {
                    messageIntervalMillisecond = 300;
                }

                // アイテムが足元にあったら
                if(underfoot.ornamentType == Const.OrnamentType.Item)
                {
                    // Safe to cast here because ornamentType was checked to be Item.
                    Item item = underfoot as Item;

                    if(IsTutorialMystery(item))
                    {
                        // An unidentified item shown in its mystery color triggers the one-time
                        // tutorial. FinishTurn runs when the window closes.
                        TutorialMystery(() =>
                        {
                            // 終了
                            FinishTurn();
                        }, item);
                    }
                    else if(item.master.id == 207 && IsTutorialReturn())
                    {
                        // チュートリアル帰還の巻物
                        if (IsTutorialReturn())
                        {
                            // An item with master id 207 while the return tutorial is pending
                            // shows that tutorial instead of the message delay.
                            TutorialReturn(() =>
                            {
                                // 終了
                                FinishTurn();
                            });
                        }
                    }
                    else
                    {
                        // The millisecond delay becomes seconds. For example, 300 gives 0.3 s
                        // before FinishTurn.
                        StartCoroutine(CWaitForTurn(messageIntervalMillisecond / 1000f, () =>
                        {
                            FinishTurn();
                        }));
                    }
                }
                // その他の装飾を踏んでいるなら
                else if(underfoot.ornamentType != Const.OrnamentType.None && underfoot.ornamentType != Const.OrnamentType.DownStairs)
                {
                    // Any ornament other than None and DownStairs ends the turn at once. For those
                    // two, this method does not call FinishTurn.
                    FinishTurn();
                }
            }
        }
        else
        {
            UpdateView();

            MyDebug.Log("プレイヤーが行動できない");
            // Counts consecutive rounds in which the player cannot act.
            turnCounter++;

            if(turnCounter > 10)
            {
                // On the 11th such round the loop stops: an error is shown and no further
                // ProcessTurn is started.
                dungeonUIManager.Message("行動回数異常");
                MyDebug.LogError("行動回数異常");
                return;
            }

            // The player cannot act, so another enemy round starts immediately.
            ProcessTurn(false);
        }
    }

    /// <summary>
    /// 足元のチェックをなど行い、ターンを終了する
    /// </summary>
    private void FinishTurn()
    {
        // isUpdate is cleared at once, or only when the hunger tutorial window closes if that
        // tutorial is due.
        if (IsTutorialHungry())
        {
            TutorialHungry(() =>
            {
                isUpdate = false;
            });
        }
        else
        {
            isUpdate = false;
        }
    }

    /// <summary>
    /// ターンキューを割り込みする
    /// </summary>
    /// <param name="interruptTurn"></param>
    private void InterruptCurrentTurn(ITurn interruptTurn, Queue<ITurn> targetQueue)
    {
        // Rebuilds the queue with the interrupting turn first and the old order after it. For
        // example, [A, B] with X becomes [X, A, B], and an empty queue becomes [X].
        Queue<ITurn> temp = new Queue<ITurn>();

        // テンポラリに割込みターンを入れる
        temp.Enqueue(interruptTurn);

        foreach (ITurn t in targetQueue)
        {
            temp.Enqueue(t);
        }

        // ターンキューをすべてクリア
        targetQueue.Clear();

        // ターンキューを上書き
        foreach (ITurn t in temp)
        {
            targetQueue.Enqueue(t);
        }
    }

    /// <summary>
    /// アイテムが敵に変換するときの処理と演出
    /// </summary>
    /// <param name="item"></param>
    private void ItemTransformEnemy(Item item, Character actor, Character target, Turn turn)
    {
        // アイテムの見た目を削除
        Destroy(item.GetImage().gameObject);

        // Effect type 5 plays on the target tile. The turn finishes only when CTransform calls
        // back.
        ShowEffect(actor, 5, new List<Vector2> { target.GetPosition() }, null);
        StartCoroutine(CTransform(target, () =>
        {
            turn.Finish();
        }));
    }

    /// <summary>
    /// Finishes the given turn after the delay, so a queue waiting on it pauses for that long.
    /// </summary>
    private void WaitForTurn(float seconds, ITurn turn)
    {
        StartCoroutine(CWaitForTurn(seconds, () =>
        {
            turn.Finish();
        }));
    }

    /// <summary>
    /// Guarded like ShowEffect. The motion coroutine is started, but the turn is finished at once
    /// without waiting, so the next queued turn begins while the swing is still playing.
    /// </summary>
    private void ShowAttackMotion(Character actor, Vector2 direction, ITurn turn)
    {
        // アクターが死んでいるか、動けない状態であるか、敵ならアクティブキャラクターリストにいないならガードする
        if (actor.IsDead() || actor.IsFreeze() || actor.characterType == Const.CharacterType.Enemy && !activeCharacterList.Contains(actor))
        {
            turn.Finish();
            return;
        }

        StartCoroutine(CCharacterAttackMotion(actor, direction, () =>
        {
        }));
        turn.Finish();
    }

    /// <summary>
    /// The turn parameter is optional, so this method also works as a direct call with no turn to
    /// finish. The turn is finished on every path when one is given.
    /// </summary>
    private void ShowEffect(Character actor, int effectType, List<Vector2> positionList, ITurn turn = null, Color color = default(Color))
    {
        // アクターが死んでいるか、動けない状態であるか、敵ならアクティブキャラクターリストにいないならガードする
        if (actor.IsDead() || actor.IsFreeze() || actor.characterType == Const.CharacterType.Enemy && !activeCharacterList.Contains(actor))
        {
            if (turn != null)
            {
                turn.Finish();
            }

            return;
        }

        // 引数のエフェクトタイプが0なら、アクターに設定されているエフェクトを使用する
        if (effectType == 0)
        {
            // An effect type of 0 means the actor's own effect type is used instead.
            effectType = actor.GetEffectType();
        }

        // One effect plays per position, placed at that position's view coordinates.
        foreach (Vector2 position in positionList)
        {
            damageEffectManager.Play(GetViewPosition(position), effectType, color);
        }

        if (turn != null)
        {
            turn.Finish();
        }
    }

    /// <summary>
    /// 罠を発動させる
    /// </summary>
    /// <param name="trap"></param>
    /// <param name="targetPlayer"></param>
    private void ActionTrap(Trap trap, Player targetPlayer, ITurn turn, bool isForce = false)
    {
        // Unless forced, the trap fails 30 times in 100, since values 0–29 of 0–99 pass the check,
        // and the turn ends with a message.
        if (!isForce)
        {
            if (UnityEngine.Random.Range(0, 100) < 30)
            {
                dungeonUIManager.Message("罠は発動しなかった。");
                turn.Finish();
                return;
            }
        }

        // The trap's master fields are copied into an EffectData so the trap can go through the
        // same UseStaff path as a staff.
        EffectData effectData = new EffectData() { effect_type = trap.master.effect_type, effect_amount = trap.master.effect_amount, effect_amount2 = trap.master.effect_amount2, effect_range = trap.master.effect_range, effect_range_amount = trap.master.effect_range_amount};

        // 落とし穴に落ちたなら、罠の見た目を変える
        if (effectData.effect_type == Const.ItemEffectType.Pitfall)
        {
            trap.ChangePitfalledSprite();
        }

        if (effectData.effect_type == Const.ItemEffectType.PoisonDamage)
        {
            // Effect type 6 plays on the player's tile before the poison takes effect.
            ShowEffect(targetPlayer, 6, new List<Vector2> { targetPlayer.GetPosition() }, null);
        }

        // Captured before UseStaff, so the callback removes the trap from the tile where it fired
        // even if the player's position has changed by then.
        Vector2 trapPosition = player.GetPosition();

        // There is no acting character: the player is passed as both parameters after the null.
        UseStaff(effectData, null, targetPlayer, targetPlayer, () =>
        {
            // 罠を消費させる
            trap.ConsumeDurable();

            // 罠の耐久度が尽きたら
            if (trap.ShouldDestroy() && trap.master.effect_type != Const.ItemEffectType.Foothold)
            {
                dungeonUIManager.Message("罠は壊れた。");
                Generator.RemoveOrnament(dungeonMap.GetMapParts(trapPosition));
            }

            // The trap turn finishes only after UseStaff's callback runs.
            turn.Finish();
        });
    }

    #region チュートリアル操作
    /// <summary>
    /// ステップ操作チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialStep()
    {
        // Each tutorial check just reads a one-time flag in GlobalData. The matching tutorial
        // clears it so the popup appears only once.
        return GlobalData.IsInitStep;
    }

    /// <summary>
    /// ステップのチュートリアル
    /// turn.Process()で消費するので注意！
    /// </summary>
    private void TutorialStep(UnityEngine.Events.UnityAction action)
    {
        // ステップチュートリアルを見る
        GlobalData.IsInitStep = false;

        // The common tutorial pattern: after a short delay, open the window, save GlobalData so
        // the cleared flag persists, and run the action when the window closes. This one also
        // calls DirectionChangeFinish.
        StartCoroutine(CWaitForTurn(0.5f, () =>
        {
            tutorialWindow.Open("操作説明", "STEPボタンを長押しするとターンを経過させることができます。\nターンを経過させてHPを回復させたいときなどに使います。", default(Color), false, true);
            tutorialWindow.AddCloseListener(action);
            SaveAndLoader.SaveGlobalData();
            DirectionChangeFinish();
        }));
    }

    /// <summary>
    /// 方向転換チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialDirectionChange()
    {
        return GlobalData.IsInitDirectionChange;
    }

    /// <summary>
    /// 方向転換のチュートリアル
    /// </summary>
    private void TutorialDirectionChange(UnityEngine.Events.UnityAction action)
    {
        // 方向転換チュートリアルを見る
        GlobalData.IsInitDirectionChange = false;

        StartCoroutine(CWaitForTurn(0.5f, () =>
        {
            tutorialWindow.Open("操作説明", "矢印ボタンの中央にある「・」ボタンは、\n長押しして矢印の上に指をスライドさせると方向転換ができます。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
        }));
    }

    /// <summary>
    /// ダッシュチュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialDash()
    {
        return GlobalData.IsInitDash;
    }

    /// <summary>
    /// ダッシュチュートリアル
    /// </summary>
    private void TutorialDash(UnityEngine.Events.UnityAction action)
    {
        // ダッシュチュートリアルを見る
        GlobalData.IsInitDash = false;

        StartCoroutine(CWaitForTurn(0.5f, () =>
        {
            tutorialWindow.Open("操作説明", "DASHボタンをいちどタップするとDASHモードになります。\nDASHモードの間は矢印ボタンを押すと壁などにぶつかるまで移動できます。\nもういちどDASHボタンをタップすると元に戻ります。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
        }));
    }

    /// <summary>
    /// 未鑑定チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialMystery(Item item)
    {
        // Needs both the pending flag and an item that is still shown in its mystery color.
        return GlobalData.IsInitMystery && item.IsMysteryColor();
    }

    /// <summary>
    /// 未鑑定チュートリアル
    /// </summary>
    private void TutorialMystery(UnityEngine.Events.UnityAction action, Item item)
    {
        // 未鑑定チュートリアルを見る
        GlobalData.IsInitMystery = false;

        StartCoroutine(CWaitForTurn(1, () =>
        {
            // The item's own color code goes into the rich-text tag, so the word in the message
            // appears in that color.
            string colorCode = item.GetRGBColorCode();
            tutorialWindow.Open("未鑑定アイテム", "未鑑定のアイテムは<color=" + colorCode + ">緑色</color>で表示されます。\n武器と防具は装備すると鑑定されます。\u3000\n草と巻物は使用すると鑑定されます。\n杖と指輪は鑑定の巻物を使用すると鑑定されます。", default(Color), false, true);

            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
        }));
    }

    /// <summary>
    /// 杖チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialStaff()
    {
        return GlobalData.IsInitStaff;
    }

    /// <summary>
    /// 杖チュートリアル
    /// </summary>
    private void TutorialStaff(UnityEngine.Events.UnityAction action)
    {
        // 杖チュートリアルを見る
        GlobalData.IsInitStaff = false;

        StartCoroutine(CWaitForTurn(0.2f, () =>
        {
            tutorialWindow.Open("杖について", "杖は使用回数が決まっています。\n使用回数を使い切った杖は振っても何も起きません。\n未鑑定の杖は使用回数が分かりません。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
        }));
    }

    /// <summary>
    /// 満腹度チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialHungry()
    {
        // Shows only in the first noticed hunger state, so it appears right after the player is
        // first warned about hunger.
        return GlobalData.IsInitHungry && player.hungryState == Player.HungryState.NoticedFirst;
    }

    /// <summary>
    /// 満腹度チュートリアル
    /// </summary>
    private void TutorialHungry(UnityEngine.Events.UnityAction action)
    {
        // 満腹度チュートリアルを見る
        GlobalData.IsInitHungry = false;
        // The flag is cleared before the one-second delay, so a second call in the meantime cannot
        // queue another popup.
        StartCoroutine(CWaitForTurn(1, () =>
        {
            tutorialWindow.Open("満腹度について", "満腹度が0になると、ターンが経過するごとにHPが減っていきます。\nパンや草を食べて満腹度を回復しましょう。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
            DirectionChangeFinish();
        }));
    }

    /// <summary>
    /// 罠チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialTrap()
    {
        return GlobalData.IsInitTrap;
    }

    /// <summary>
    /// 罠チュートリアル
    /// </summary>
    private void TutorialTrap(UnityEngine.Events.UnityAction action)
    {
        // 罠チュートリアルを見る
        GlobalData.IsInitTrap = false;

        // The trap tutorial follows the same pattern as the others, with a 0.8 s delay.
        StartCoroutine(CWaitForTurn(0.8f, () =>
        {
            tutorialWindow.Open("罠について", "部屋に罠が設置されていることがあります。\n罠は発見するまで見えませんが、攻撃を行うことで罠を発見することができます。\n罠を踏みたくないときは攻撃しながら歩きましょう。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
            DirectionChangeFinish();
        }));
    }

    /// <summary>
    /// 帰還チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialReturn()
    {
        return GlobalData.IsInitReturn;
    }

    /// <summary>
    /// 帰還チュートリアル
    /// </summary>
    private void TutorialReturn(UnityEngine.Events.UnityAction action)
    {
        // チュートリアルを見る
        GlobalData.IsInitReturn = false;

        StartCoroutine(CWaitForTurn(0.8f, () =>
        {
            tutorialWindow.Open("帰還について", "帰還の巻物を使うと村へアイテムとマニーを持ち帰ることができます。\n村へ帰るとレベルは1になり、HP、満腹度、ちから、アイテムの鑑定状態はリセットされます。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
            DirectionChangeFinish();
        }));
    }

    /// <summary>
    /// 毒チュートリアル開始時のチェック
    /// </summary>
    /// <returns></returns>	
    private bool IsTutorialPoison()
    {
        return GlobalData.IsInitPoison;
    }

    /// <summary>
    /// 毒チュートリアル
    /// </summary>
    private void TutorialPoison(UnityEngine.Events.UnityAction action)
    {
        // チュートリアルを見る
        GlobalData.IsInitPoison = false;

        // The poison tutorial follows the same pattern and also calls DirectionChangeFinish once
        // the window opens.
        StartCoroutine(CWaitForTurn(0.8f, () =>
        {
            tutorialWindow.Open("毒について", "毒を受けるとちからが下がります。\nちからは毒消し草やちからの草を食べることで全回復できます。", default(Color), false, true);
            SaveAndLoader.SaveGlobalData();
            tutorialWindow.AddCloseListener(action);
            DirectionChangeFinish();
        }));
    }

    #endregion
}
