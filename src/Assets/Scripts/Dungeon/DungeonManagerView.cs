/*
 * Runs the on-screen side of a dungeon turn for DungeonManager. It recomputes player and enemy
 * sight, picks enemy strategies, and draws the 12-row by 10-column window of map cells around the
 * player, placing ornament and character images in it. Map positions become view cells relative to
 * the player, whom InitHeroPosition places at view cell (5, -6), so UpdateView redraws the whole
 * window each time. Underfoot checks, trap steps, stairs and attacks set isUpdate and either wait
 * on a prompt callback or push turn objects into the queues that ProcessTurn's coroutine consumes.
 * Floor changes go through a fade-out, an optional interstitial ad, InitNextFloor and a fade-in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System;



using GoogleMobileAds.Api;

public partial class DungeonManager : MonoBehaviour
{
    /// <summary>
    /// Shows the right sight overlay and marks the visible cells through Disrupt. Under the Dark
    /// status effect it returns before touching either. When the whole map is visible (IsSightMap)
    /// both overlays are hidden. Otherwise only the floor overlay shows on a floor and only the
    /// path overlay shows elsewhere. Disrupt still runs when the map is visible.
    /// </summary>
    private void UpdatePlayerSight(Vector2 position)
    {
        MapParts mapParts = this.dungeonMap.GetMapParts(position);
        MapAggregate mapAggregate = mapParts.GetMapAggregate();

        if (this.player.hasStatusEffect(Const.ItemEffectType.Dark))
        {
            return;
        }

        if (this.dungeonMap.IsSightMap())
        {
            this.sightFloor.gameObject.SetActive(false);
            this.sightPath.gameObject.SetActive(false);
        } else
        {
            this.sightFloor.gameObject.SetActive(true);
            this.sightPath.gameObject.SetActive(true);

            if (mapParts.InFloor())
            {
                this.sightFloor.gameObject.SetActive(true);
                this.sightPath.gameObject.SetActive(false);
            } else
            {
                this.sightFloor.gameObject.SetActive(false);
                this.sightPath.gameObject.SetActive(true);
            }
        }

        // The casts assume that a cell where InFloor is true belongs to a MapFloor and any other
        // cell to a MapPath. A path's sight list depends on the exact position, while a floor's
        // does not.
        if (mapParts.InFloor())
        {
            dungeonMap.Disrupt(((MapFloor)mapAggregate).GetSightList());
        } else
        {
            dungeonMap.Disrupt(((MapPath)mapAggregate).GetSightList(position, dungeonMap));
        }
    }

    /// <summary>
    /// Gives the enemy the same kind of sight list the player gets in UpdatePlayerSight:
    /// position-based in a path, whole-floor otherwise.
    /// </summary>
    private void UpdateEnemySight(Enemy enemy)
    {
        MapParts mapParts = this.dungeonMap.GetMapParts(enemy.GetPosition());

        if (mapParts.InPath())
        {
            enemy.UpdateSight(((MapPath)mapParts.GetMapAggregate()).GetSightList(enemy.GetPosition(), this.dungeonMap));
        }
        else
        {
            enemy.UpdateSight(((MapFloor)mapParts.GetMapAggregate()).GetSightList());
        }
    }

    /// <summary>
    /// Picks a strategy from whether the enemy can see the player. An enemy under Dark keeps its
    /// current strategy. Enemies that escape, by status or by their original type, flee while they
    /// see the player. All others chase. isForce is passed straight to SetStrategy.
    /// </summary>
    private void UpdateEnemyStrategy(Enemy enemy, bool isForce = false)
    {
        if (enemy.hasStatusEffect(Const.ItemEffectType.Dark))
        {
            return;
        }

        if (enemy.hasStatusEffect(Const.ItemEffectType.Escape) || enemy.GetOriginAttackType() == Const.EnemyType.Escape)
        {
            if (enemy.InSight(this.player.GetPosition()))
            {
                enemy.SetStrategy<StrategyEscape>(isForce);
            }
            else
            {
                // An escaping enemy that has just lost sight of the player switches to floor
                // search and is sent to another junction. One that was not escaping only switches
                // to floor search.
                if (enemy.strategy is StrategyEscape)
                {
                    enemy.SetStrategy<StrategyFloorSearch>(isForce);
                    (enemy.strategy as StrategyFloorSearch).SetAnotherJunction(dungeonMap, player, enemy);
                } else
                {
                    enemy.SetStrategy<StrategyFloorSearch>(isForce);
                }
            }
        } else
        {
            if (enemy.InSight(this.player.GetPosition()))
            {
                // A frozen or lightly sleeping enemy that sees the player still switches to player
                // search, but it does not spread scent to the others.
                if (!enemy.IsFreeze() && !enemy.IsLightSleep())
                {
                    MyDebug.LogWarning("diffuse!");
                    DiffusePlayerScent(enemy);
                }
                enemy.SetStrategy<StrategyPlayerSearch>(isForce);
            }
            else
            {
                enemy.SetStrategy<StrategyFloorSearch>(isForce);
            }
        }
    }

    /// <summary>
    /// Returns true if any of these holds: the player is dead, the cell ahead can't be reached, an
    /// enemy is closer than 2 cells, the cell ahead holds a non-trap ornament or a revealed trap,
    /// or the player stands on a junction. A diagonal neighbour is about 1.41 away, so it counts.
    /// An enemy two cells away in a straight line is exactly 2 away, so it does not.
    /// </summary>
    private bool ShouldStop()
    {
        Vector2 targetPosition = this.player.GetPosition() + Utility.GetDirection(this.player.GetDirectionType());
        Ornament ornament = this.dungeonMap.GetMapParts(targetPosition).ornament;

        if (this.player.IsDead() || !Utility.IsReachable(this.dungeonMap, this.player.GetPosition(), targetPosition) || this.enemies.Exists(e => (e.GetPosition() - this.player.GetPosition()).magnitude < 2f)
            || (ornament != null &&  (!ornament.IsTrap() || (ornament as Trap).isRevealed)) || dungeonMap.GetMapParts(player.GetPosition()).GetMapAggregate().IsJunction(dungeonMap.GetMapParts(player.GetPosition())))
        {
            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Marks a turn in progress, then runs ProcessTurn with no attack after a 0.1 second wait.
    /// </summary>
    private void SkipTurn()
    {
        this.isUpdate = true;
        StartCoroutine(CWaitForTurn(0.1f, () =>
        {
            this.ProcessTurn(false);
        }));
    }

    /// <summary>
    /// Ignored while isUpdate is set or the player is dead. An item opens its description window,
    /// and isUpdate clears when the window closes. A trap is revealed, moved to its cell and
    /// offered through a yes/no prompt. Stairs and other ornaments fall through to FindUnderfoot.
    /// </summary>
    private void FindUnderfootUserAction()
    {
        if (!this.isUpdate && this.player.IsAlive())
        {
            MapParts mapParts = this.dungeonMap.GetMapParts(this.player.GetPosition());

            switch (mapParts.GetOrnamentType())
            {
                case Const.OrnamentType.Item:
                    this.isUpdate = true;
                    this.dungeonUIManager.ShowItemDescriptionWindow(mapParts.ornament as Item, this.useActionList, () =>
                    {
                        isUpdate = false;
                    });
                    break;

                case Const.OrnamentType.Trap:
                    this.isUpdate = true;
                    this.playerDash.SetActive(false);

                    Trap trap = mapParts.ornament as Trap;
                    trap.SetRevealedFlag(true);
                    this.UpdateOrnamentPosition(mapParts);
                    trap.Show();

                    this.dungeonUIManager.Message(trap.GetName() + "を踏みますか?");
                    // Yes steps on the trap with isForce and isFindCommand set, so its turns go to
                    // the player queue, then processes the turn. No clears isUpdate and the
                    // message without spending a turn.
                    this.dungeonUIManager.OpenYesNo(() =>
                    {
                        ActivateTrap(() =>
                        {
                            this.ProcessTurn(false);
                        }, true, true);
                    }, 
                    () =>
                    {
                        isUpdate = false;
                        dungeonUIManager.HideMessage();
                    });
                    break;

                case Const.OrnamentType.Empty:
                    this.dungeonUIManager.Message("足元には何も無かった。");
                    break;

                default:
                    this.FindUnderfoot();
                    break;
            }
        }
    }

    /// <summary>
    /// Handles the ornament under the player and returns it, even when the player is dead. Traps
    /// and Empty do nothing here. Stairs stop any dash and ask first: yes goes to GoToNextFloor, no
    /// calls FinishTurn.
    /// </summary>
    private Ornament FindUnderfoot()
    {
        MapParts mapParts = this.dungeonMap.GetMapParts(this.player.GetPosition());
        Ornament ornament = mapParts.ornament;

        if (this.player.IsAlive())
        {
            Const.OrnamentType ornamentType = mapParts.GetOrnamentType();
            switch (ornamentType)
            {
                case Const.OrnamentType.Trap:
                    break;

                case Const.OrnamentType.Empty:
                    break;

                case Const.OrnamentType.DownStairs:
                    this.isUpdate = true;
                    this.playerDash.SetActive(false);

                    this.dungeonUIManager.Message("階段を降りますか？");
                    this.dungeonUIManager.OpenYesNo(this.GoToNextFloor,
                                                    () =>
                                                    {
                                                        this.FinishTurn();
                                                        this.dungeonUIManager.HideMessage();
                                                    });
                    break;

                case Const.OrnamentType.Item:
                    Item item = (Item)ornament;

                    // During a dash, landing on an item only reports it, releases input and ends
                    // the dash. Otherwise the item is picked up unless IsFresh is true.
                    if (this.playerDash.IsActive())
                    {
                        this.dungeonUIManager.Message(item.GetNameWithColor() + "の上に乗った。");
                        this.inputManager.Release();
                        this.playerDash.SetActive(false);
                    } else
                    {
                        if (!item.IsFresh())
                        {
                            this.PickUpItem(item);
                        }
                    }
                    break;
            }
        }
        return ornament;
    }

    /// <summary>
    /// Fires at most once per floor, because the announced flag is set here. It wakes every enemy
    /// from light sleep and makes all enemies visible through SetSightEnemy. The BGM stops at once,
    /// and the monster-house track starts 0.6 seconds after the sound effect.
    /// </summary>
    private void DoMonsterHouseLogic()
    {
        MapAggregate mapAggregate = this.dungeonMap.GetMapParts(player.GetPosition()).GetMapAggregate();

        if (mapAggregate.IsFloor())
        {
            var floor = mapAggregate as MapFloor;
            if (floor.isMonsterHouse && !floor.isMonsterHouseAnnounced)
            {
                dungeonUIManager.HideMessage();
                dungeonUIManager.Message("モンスターハウスだ！！！");

                PlaySE("monster_house");
                StopBGM();

                StartCoroutine(CWaitForTurn(0.6f, () =>
                {
                    this.PlayBGM("monster_house");
                }));

                floor.SetMonsterHouseAnnouncedFlag(true);

                enemies.ForEach(enemy => enemy.SetLightSleep(false));

                dungeonMap.SetSightEnemy(true);
            }
        }
    }

    /// <summary>
    /// Returns how many milliseconds the hunger message should stay: 700 when a notice is shown, 0
    /// otherwise. Checks run from most to least severe, so each call shows at most one notice. A
    /// starving player loses 1 HP per call, with no message and a result of 0.
    /// </summary>
    private int SetHungryState()
    {
        int messageIntervalMillisecond = 0;

        if (this.player.IsStarving())
        {
            this.player.SubHP(1);
        } else if (this.player.IsThird3NoticeHungry())
        {
            this.player.hungryState = Player.HungryState.NoticedThird3;
            dungeonUIManager.Message("死んでしまう…！");
            messageIntervalMillisecond = 700;
        }
        else if (this.player.IsThird2NoticeHungry())
        {
            this.player.hungryState = Player.HungryState.NoticedThird2;
            dungeonUIManager.Message("早く何か食べないと…！");
            messageIntervalMillisecond = 700;
        }
        else if (this.player.IsThird1NoticeHungry())
        {
            this.player.hungryState = Player.HungryState.NoticedThird1;
            dungeonUIManager.Message("お腹が空きすぎて死にそう…！");
            messageIntervalMillisecond = 700;
        }
        else if (this.player.IsSecondNoticeHungry())
        {
            this.player.hungryState = Player.HungryState.NoticedSecond;
            dungeonUIManager.Message("ものすごくお腹が空いてきた…");
            messageIntervalMillisecond = 700;
        }
        else if (this.player.IsFirstNoticeHungry())
        {
            this.player.hungryState = Player.HungryState.NoticedFirst;
            dungeonUIManager.Message("お腹が空いてきた…");
            messageIntervalMillisecond = 700;
        }

        return messageIntervalMillisecond;
    }

    /// <summary>
    /// Charges the turn count of the player and of each enemy once.
    /// </summary>
    private void AddActiveCount()
    {
        this.player.ChargeTurnCount();
        this.enemies.ForEach(enemy => enemy.ChargeTurnCount());
    }

    /// <summary>
    /// Lists the characters whose IsActive is true: the player first, then enemies in list order.
    /// </summary>
    private List<Character> GetActiveCharacters()
    {
        List<Character> returnList = new List<Character>();

        if (this.player.IsActive())
        {
            returnList.Add(this.player);
        }

        foreach (Enemy enemy in this.enemies)
        {
            if (enemy.IsActive())
            {
                returnList.Add(enemy);
            }
        }

        return returnList;
    }

    /// <summary>
    /// The floor number is read after player.GoToNextFloor. Outside the editor, floors whose number
    /// is a multiple of 3 (3, 6, 9) request an interstitial before the fade-out starts.
    /// </summary>
    private void GoToNextFloor()
    {
        this.dungeonUIManager.HideMessage();
        this.player.GoToNextFloor();

        if (GlobalData.platformType != GlobalData.PlatformType.Editor && player.GetCurrentFloorNum() % 3 == 0)
        {
            interstitial = BannerManager.RequestInterstitial(BannerManager.MyAdId.DungeonInterstitial);
        }
        this.dungeonUIManager.FadeOut(this.player.GetCurrentFloorNum(), this.AfterFadeOut);
    }

    /// <summary>
    /// Without an ad, the next floor is built at once. With one, the OnAdClosed handler resumes the
    /// BGM and builds the floor, and the field is cleared so later floors show no ad unless a new
    /// one is requested.
    /// </summary>
    private void AfterFadeOut()
    {
        if (interstitial == null)
        {
            InitNextFloor();
        }
        else
        {
            interstitial.OnAdClosed += (object sender, EventArgs args) =>
            {
                GlobalData.SoundManager.ContinueBGM();

                InitNextFloor();
            };
            ShowInterstitialAd(interstitial);
            this.interstitial = null;
        }
    }

    /// <summary>
    /// Finishes every pending TurnMove and ITurn in the three queues and empties the active list.
    /// After 0.1 seconds it removes ornaments and enemies, clears the player's status effects and
    /// turn count, then rebuilds the floor with Init, redraws it and fades in.
    /// </summary>
    private void InitNextFloor()
    {
        this.activeCharacterList.Clear();
        foreach (TurnMove turnMove in turnMoveQueue)
        {
            turnMove.Finish();
        }
        foreach (ITurn turn in turnQueue)
        {
            turn.Finish();
        }
        foreach (TurnMove turnMove in this.turnMoveAfterAttackQueue)
        {
            turnMove.Finish();
        }

        StartCoroutine(CWaitForTurn(0.1f, () =>
        {
            Generator.RemoveOrnaments(this.dungeonMap);
            RemoveEnemies();
            player.RemoveAllStatusEffect();
            player.InitTurnCount();


            Init();

            DebugMode();

            this.UpdateView();
            this.dungeonUIManager.FadeIn(this.AfterFadeIn);
        }));
    }

    private void AfterFadeIn()
    {
    }

    /// <summary>
    /// Puts the stairs on a random floor cell that is not a junction.
    /// </summary>
    private void SetStairs()
    {
        MapParts mapParts = this.dungeonMap.GetRandomMapPartsInFloor(Const.MapPartsType.NO_JUNCTION);
        Stair stair = new Stair();
        mapParts.SetOrnament(stair);
    }

    /// <summary>
    /// Puts the goal the same way as SetStairs: on a random non-junction floor cell.
    /// </summary>
    private void SetGoal()
    {
        MapParts mapParts = this.dungeonMap.GetRandomMapPartsInFloor(Const.MapPartsType.NO_JUNCTION);
        Goal goal = new Goal();
        mapParts.SetOrnament(goal);
    }


    private void RemovePlayer()
    {
        GameObject.Destroy(this.player.GetImage().gameObject);
    }

    /// <summary>
    /// Kills each enemy and destroys its image before emptying the list.
    /// </summary>
    private void RemoveEnemies()
    {
        foreach (Enemy e in this.enemies)
        {
            e.Kill();
            GameObject.Destroy(e.GetImage().gameObject);
        }

        this.enemies.Clear();
    }

    /// <summary>
    /// Places and registers an enemy. With isSetPosition it draws random non-junction floor cells
    /// until one passes. Rejected cells are: cells in view when noContainView is set, cells already
    /// holding an enemy, cells holding an item when the enemy turns into an item, and the player's
    /// cell.
    /// </summary>
    private void GenerateEnemy(Enemy enemy, bool isSetPosition = true, bool noContainView = false, bool isEnemiesAdd = true, bool isNoTransform = false)
    {

        if (isSetPosition)
        {
            MapParts mapParts = null;

            while (true)
            {
                mapParts = this.dungeonMap.GetRandomMapPartsInFloor(Const.MapPartsType.NO_JUNCTION);

                if (noContainView && IsContainView(mapParts.GetPosition()))
                {
                    MyDebug.LogWarning("contain view!!!");
                    continue;
                }

                if (enemies.Exists(e => e.GetPosition() == mapParts.GetPosition()))
                {
                    MyDebug.LogWarning("already positioned enemy!!!");
                    continue;
                }

                if (enemy.IsTransformItem() && mapParts.GetOrnamentType() == Const.OrnamentType.Item)
                {
                    MyDebug.LogWarning("already positioned item!!![enemy is tranformItem.]");
                    continue;
                }

                if (mapParts.GetPosition() != this.player.GetPosition())
                {
                    break;
                }
            }

            enemy.SetPosition(mapParts.x, mapParts.y);
        }

        // An item-transforming enemy, unless isNoTransform is set, appears as a generated item on
        // the nearest non-junction cell without an ornament. The item is linked back to the enemy
        // and put first among its siblings, so it draws beneath them. The enemy is woken and is
        // never added to enemies, even when no free cell is found. With sight-item on, the item
        // gets the Transform effect with value 5.
        if(enemy.IsTransformItem() && !isNoTransform)
        {
            MapParts baseMapParts = dungeonMap.GetNearestNoOrnamentMapParts(dungeonMap.GetMapParts(enemy.GetPosition()), Const.MapPartsType.NO_JUNCTION, true);
            if (baseMapParts != null)
            {
                DungeonItemGenerator.Generate(dungeonMap, baseMapParts);
                var item = baseMapParts.ornament as Item;
                item.SetTransformTarget(enemy);
                Generator.GenerateOrnament(item);
                item.GetImage().transform.SetAsFirstSibling();

                enemy.SetLightSleep(false);

                if (dungeonMap.IsSightItem())
                {
                    item.SetStatusEffect(Const.ItemEffectType.Transform, 5);
                }
            }

            isEnemiesAdd = false;
        }
        else
        {
            // Any other enemy gets its own image, placed last so it draws above its siblings.
            Image image = Generator.InstantiateObjectImage(enemy.GetPrefab());
            image.transform.SetAsLastSibling();
            enemy.SetImage(image);
        }

        if (isEnemiesAdd)
        {
            this.enemies.Add(enemy);
        }
    }

    /// <summary>
    /// Pushes the player's stats and floor number to the UI. The HP gauge takes outColor while the
    /// player is starving.
    /// </summary>
    private void RenderStatus()
    {
        this.dungeonUIManager.RenderLevel(this.player.GetLevel());
        this.dungeonUIManager.RenderHP(this.player.GetHP(), this.player.GetMaxHP());
        this.dungeonUIManager.RenderHungry(this.player.GetHungry(), this.player.GetMaxHungry());
        this.dungeonUIManager.RenderAttack(this.player.GetAttack());
        this.dungeonUIManager.RenderDefense(this.player.GetDefense());

        this.dungeonUIManager.SetCurrentFloor(player.GetCurrentFloorNum());

        if (this.player.IsStarving())
        {
            this.dungeonUIManager.UpdateGaugeHPColor(dungeonUIManager.outColor);
        }
    }

    /// <summary>
    /// Builds the 12 by 10 grid of cell images. view is indexed [row, column], which matches
    /// view[y, x] in UpdateField.
    /// </summary>
    private void InitView()
    {
        for (int i = 0; i < 12; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                GameObject field = GameObject.Instantiate(this.prefabField);
                field.transform.SetParent(this.fieldContainer.transform);
                field.GetComponent<RectTransform>().localScale = Vector3.one;

                this.view[i, j] = field.GetComponent<Image>();
            }
        }

        this.InitHeroPosition();
        this.UpdateDrawOrder();
    }

    private void InitHeroPosition()
    {
        // 死亡時に実行するとリセットされちゃう
        if (player.IsDead())
        {
            return;
        }

        RectTransform r = player.GetImage().GetComponent<RectTransform>();
        r.sizeDelta = new Vector2(Utility.CellSize, Utility.CellSize);

        // (5, -6) is the same offset GetViewPosition adds, so the player's own map position always
        // lands on this cell.
        r.anchoredPosition = Utility.GetRawPosition(5, -6, true);
    }

    private void UpdatePosition(MapObject mapObject)
    {
        mapObject.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(GetViewPosition(mapObject.GetPosition()), false);
    }

    private void UpdateOrnamentPosition(MapParts mapParts)
    {
        Ornament ornament = mapParts.ornament;

        Vector2 position = GetViewPosition(mapParts.GetPosition());

        ornament.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(position, false);
    }

    /// <summary>
    /// Map to view cell, with y flipped. With the player at (10, 20), map (12, 18) gives (12-10,
    /// 20-18) + (5, -6) = (7, -4).
    /// </summary>
    private Vector2 GetViewPosition(Vector2 mapPosition)
    {
        return new Vector2(mapPosition.x - this.player.GetPosition().x, this.player.GetPosition().y - mapPosition.y) + new Vector2(5, -6);
    }

    /// <summary>
    /// Turns a raw UI position into cell units. The int casts truncate toward zero, so 2.7 cells
    /// gives 2 and -0.5 gives 0.
    /// </summary>
    private Vector2 GetViewPositionByRawPosition(Vector2 rawPosition)
    {
        Vector2 floatPosition =  (rawPosition - Utility.RawOrigin) / Utility.CellSize;

        return new Vector2((int)floatPosition.x, (int)floatPosition.y);
    }

    /// <summary>
    /// Inverse of GetViewPosition. With the player at (10, 20), view (7, -4) gives (7+10-5, 20+4-6)
    /// = (12, 18).
    /// </summary>
    private Vector2 GetPositionByViewPosition(Vector2 viewPosition)
    {
        float x = viewPosition.x + player.GetPosition().x  - 5;
        float y = player.GetPosition().y - viewPosition.y - 6;

        return new Vector2((int)x, (int)y);
    }

    /// <summary>
    /// The player moves by scrolling the field container, which receives turnMove. An enemy's image
    /// is moved on its own, and its turnMove finishes when CMove calls back.
    /// </summary>
    private void MoveCharacter(Character character, Vector2 currentPosition, Vector2 nextPosition, TurnMove turnMove)
    {
        if (character.characterType == Const.CharacterType.Player)
        {
            this.StartCoroutine(CMoveFieldContainer(currentPosition, nextPosition, turnMove));
        } else
        {
            this.StartCoroutine(CMove(character, currentPosition, nextPosition, () =>
            {
                turnMove.Finish();
            }));
        }
    }

    private bool IsContainDungeonArea(Vector2 position)
    {
        // Half-open bounds: 0 <= x < mapSizeWidth and 0 <= y < mapSizeHeight.
        if (position.x >= 0 && position.x < this.dungeonMap.mapSizeWidth && position.y >= 0 && position.y < this.dungeonMap.mapSizeHeight)
        {
            return true;
        }

        return false;
    }

    private bool IsContainView(Vector2 position)
    {
        // Inclusive ranges. With the player at (10, 20) this accepts x from 5 to 15 and y from 14
        // to 26.
        if (position.x >= player.GetX() - 5 && position.x <= player.GetX() + 5 && position.y >= player.GetY() - 6 && position.y <= player.GetY() + 6)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Redraws the window around the player. Every ornament image is hidden first, so any that
    /// scrolled out of view stay hidden. Each of the 12 by 10 cells then gets its field sprite, and
    /// any ornament on it is repositioned. view[0, 0] shows map (playerX-5, playerY-6) and view[11,
    /// 9] shows (playerX+4, playerY+5).
    /// </summary>
    private void UpdateField()
    {
        int playerX = player.GetX();
        int playerY = player.GetY();

        foreach(MapParts mapParts in dungeonMap.GetMapPartsIncludeOrnament())
        {
            mapParts.ornament.GetImage().gameObject.SetActive(false);
        }

        for (int y = 0; y < 12; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                int mx = x + playerX - 5;
                int my = y + playerY - 6;

                this.view[y, x].sprite = fieldSprites[(int)dungeonMap.GetFieldType(mx, my)];

                if (dungeonMap.GetOrnamentType(mx, my) != Const.OrnamentType.Empty)
                {
                    Ornament ornament = dungeonMap.GetOrnament(mx, my);
                    Const.OrnamentType ornamentType = ornament.ornamentType;

                    UpdateOrnamentPosition(dungeonMap.GetMapParts(mx, my));

                    // Under Dark, ornaments are repositioned but stay hidden.
                    if (player.hasStatusEffect(Const.ItemEffectType.Dark))
                    {
                        continue;
                    }

                    // disruptList is indexed [y, x]. Items show when items or the whole map are
                    // visible, or when the cell is disrupted.
                    if (ornamentType == Const.OrnamentType.Item && (dungeonMap.IsSightItem() || dungeonMap.IsSightMap() || dungeonMap.disruptList[my, mx]))
                    {
                        ornament.GetImage().gameObject.SetActive(true);

                        // With sight-item on, items that are transformed enemies are tinted (1,
                        // 0.7, 0.7). All other items are reset to white, so an earlier tint does
                        // not stay.
                        if (dungeonMap.IsSightItem() && (ornament as Item).IsTransformed())
                        {
                            ornament.GetImage().color = new Color(1,0.7f,0.7f);
                        } else
                        {
                            ornament.GetImage().color = Color.white;
                        }
                    }

                    if (ornamentType == Const.OrnamentType.DownStairs && (dungeonMap.IsSightMap() || dungeonMap.disruptList[my, mx]))
                    {
                        ornament.GetImage().gameObject.SetActive(true);
                    }

                    if (ornamentType == Const.OrnamentType.Goal && (dungeonMap.IsSightMap() || dungeonMap.disruptList[my, mx]))
                    {
                        ornament.GetImage().gameObject.SetActive(true);
                    }

                    // && binds tighter than ||, so a trap shows when the whole map is visible, or
                    // when its cell is disrupted and the trap has been revealed.
                    if (ornamentType == Const.OrnamentType.Trap && (dungeonMap.IsSightMap() || dungeonMap.disruptList[my, mx] && (ornament as Trap).isRevealed))
                    {
                        ornament.GetImage().gameObject.SetActive(true);
                    }
                }
            }
        }

        // Resets the dungeon area's offset to zero after the redraw.
        this.dungeonArea.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    private void UpdateEnemyView()
    {
        // Repositions each enemy, then shows it if enemies or the whole map are visible or the
        // player can see it. SetCharacterActive still hides it under Dark.
        foreach (Enemy e in enemies)
        {
            e.GetImage().GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(this.GetViewPosition(e.GetPosition()), true);

            if (this.dungeonMap.IsSightEnemy() || this.dungeonMap.IsSightMap() || this.dungeonMap.InPlayerSignt(player.GetPosition(), e.GetPosition()))
            {
                this.SetCharacterActive(e, true);
            } else
            {
                this.SetCharacterActive(e, false);
            }
        }
    }

    /// <summary>
    /// Redraws in order: field, hero position, sight data, sight overlay, minimap, enemies, arrow
    /// button and status.
    /// </summary>
    private void UpdateView()
    {
        this.UpdateField();
        this.InitHeroPosition();
        this.UpdatePlayerSight(player.GetPosition());
        this.UpdatePlayerSightView(player.GetPosition());

        this.dungeonMiniMapRenderer.Render(this.dungeonMap, this.player, this.enemies);

        this.UpdateEnemyView();

        // With arrows equipped, the button shows the remaining amount. Otherwise the button is
        // deactivated.
        if (this.player.HasEquipItemType(Const.ItemType.Arrow))
        {
            Item arrow = this.player.equipList[Const.ItemType.Arrow];
            this.buttonShotArrow.GetComponentInChildren<Text>().text = arrow.GetAmount().ToString();
        } else
        {
            this.buttonShotArrow.gameObject.SetActive(false);
        }

        this.RenderStatus();
    }

    private void UpdatePlayerSightView(Vector2 position)
    {
        // Under Dark, both overlay containers are active but their SightFloor and SightPath
        // children are hidden. Otherwise both children show, and on a floor the floor child is
        // moved and sized to the player's sight rect, with width and height times CellSize.
        GameObject floor = this.sightFloor.transform.Find("SightFloor").gameObject;
        GameObject path = this.sightPath.transform.Find("SightPath").gameObject;

        if (this.player.hasStatusEffect(Const.ItemEffectType.Dark))
        {
            this.sightFloor.gameObject.SetActive(true);
            this.sightPath.gameObject.SetActive(true);
            floor.SetActive(false);
            path.SetActive(false);
            return;
        }

        floor.SetActive(true);
        path.SetActive(true);

        MapParts mapParts = this.dungeonMap.GetMapParts(position);

        if (mapParts.InFloor())
        {
            Rect rect = ((MapFloor)mapParts.GetMapAggregate()).GetPlayerSightRect();
            Vector2 view = this.GetViewPosition(new Vector2(rect.x + 2, rect.y + 1));

            RectTransform d = floor.GetComponentInChildren<RectTransform>();
            d.anchoredPosition = Utility.GetRawPosition(view, false) - new Vector2(77.14f, 77.14f);
            d.sizeDelta = new Vector2(rect.width, rect.height) * Utility.CellSize;
        }
    }

    /// <summary>
    /// Stacks images by row. Enemies at or above the player's y go last first, then the player,
    /// then enemies below, so the lower ones cover the player. With the player at y 5, enemies at y
    /// 4 and 5 sit under the player and one at y 6 sits over it. Skipped when the player is dead.
    /// </summary>
    private void UpdateDrawOrder()
    {
        if (player.IsDead())
        {
            return;
        }


        foreach (Enemy e in enemies)
        {
            if (e.GetY() <= player.GetY())
            {
                e.GetImage().transform.SetAsLastSibling();
            }
        }


        this.player.GetImage().transform.SetAsLastSibling();

        foreach (Enemy e in enemies)
        {
            if (e.GetY() > player.GetY())
            {
                e.GetImage().transform.SetAsLastSibling();
            }
        }
    }

    //-------  PUBLIC  -------

    public void ActivateTrap(UnityAction callback, bool isForce = false, bool isFindCommand = false)
    {
        // Steps the player onto the trap in their cell, reveals it and shows it. After 0.5 seconds
        // it hands a one-unit TurnWait, then a TurnTrap, to InterruptCurrentTurn. They go to the
        // player queue when isFindCommand is set and to the main queue otherwise. The callback
        // runs next, after the tutorial when IsTutorialTrap holds.
        this.dungeonUIManager.HideMessage();

        MapParts mapParts = this.dungeonMap.GetMapParts(this.player.GetPosition());

        // The cast assumes the player's cell holds a trap.
        Trap trap = mapParts.ornament as Trap;

        this.dungeonUIManager.Message(trap.GetName() + "を踏んだ。");
        trap.SetRevealedFlag(true);
        trap.GetImage().gameObject.SetActive(true);

        Queue<ITurn> targetQueue = null;

        if (isFindCommand)
        {
            targetQueue = turnPlayerQueue;
        } else
        {
            targetQueue = turnQueue;
        }

        this.StartCoroutine(CWaitForTurn(0.5f, () =>
        {
            InterruptCurrentTurn(new TurnWait(WaitForTurn, 1), targetQueue);

            InterruptCurrentTurn(new TurnTrap(ActionTrap, trap, player, isForce), targetQueue);

            if (this.IsTutorialTrap())
            {
                this.TutorialTrap(() =>
                {
                    callback();
                });
            }
            else
            {
                callback();
            }
        }));
    }

    public void SetCharacterActive(Character character, bool flag)
    {
        // Dark hides enemies only; the player's image still follows flag.
        if (character.characterType == Const.CharacterType.Enemy && player.hasStatusEffect(Const.ItemEffectType.Dark))
        {
            flag = false;
        }
        character.GetImage().gameObject.SetActive(flag);
    }

    public void LevelUp(UnityAction callback)
    {
        this.dungeonUIManager.Message("レベルが上がった！");
        PlaySE("levelup");

        // The callback runs when the level-up animation ends. The level-up effect plays alongside
        // it with an empty callback.
        this.StartCoroutine(this.PlayerExAnimation(player.GetLevelUpmotion(), () =>
        {
            callback();
        }));

        this.levelUpEffect.Show(GetViewPosition(player.GetPosition()), () =>
        {

        });
    }

    public void SetNextDirection()
    {
        Vector2 difDirection = Utility.GetDirection(this.player.GetPosition(), this.nextDirectionPosition);
        // y is negated before picking the direction, matching the y flip in GetViewPosition.
        Const.DirectionTYPE direction = Utility.GetDirectionType(new Vector2(difDirection.x, -difDirection.y));
        this.UpdateDirection(direction);
    }

    /// <summary>
    /// Each enemy within Manhattan distance 4 of the source, the source included at distance 0,
    /// gains 1 / 2^d scent: 1, 0.5, 0.25, 0.125 or 0.0625. Enemies farther away gain nothing.
    /// </summary>
    private void DiffusePlayerScent(Enemy sourceEnemy)
    {
        float maxScent = 1f;
        int baseRange = 4;

        foreach (Enemy enemy in enemies)
        {
            float manhattan = Utility.GetManhattan(enemy.GetPosition() - sourceEnemy.GetPosition());

            if (manhattan <= baseRange)
            {
                enemy.AddPlayerScent(maxScent / Mathf.Pow(2f, manhattan));
            }
        }
    }

    /// <summary>
    /// The sound helpers forward to GlobalData.SoundManager.
    /// </summary>
    private void PlayBGM(string bgmName)
    {
        GlobalData.SoundManager.Play(bgmName);
    }

    private void PlaySE(string seName)
    {
        GlobalData.SoundManager.PlaySE(seName);
    }

    private void StopBGM()
    {
        GlobalData.SoundManager.StopBGM();
    }

    //--------------  広告  --------------

    /// <summary>
    /// インタースティシャル広告の読み込みを待って表示する
    /// </summary>
    public void ShowInterstitialAd(InterstitialAd interstitialAd)
    {
        StartCoroutine(CShowInterstitialAd(interstitialAd));
    }

    /// <summary>
    /// インタースティシャル広告の読み込みを待って表示するコルーチン
    /// </summary>
    public IEnumerator CShowInterstitialAd(InterstitialAd interstitialAd)
    {
        // Checks each frame whether the ad has loaded, for up to 3 seconds of summed
        // Time.deltaTime.
        float waitTime = 0.0f;
        while (true)
        {
            if (interstitialAd.IsLoaded())
            {
                break;
            }

            // 読み込めない（通信できない等）ときは広告を出さずに次の階へ
            if (waitTime >= 3.0f)
            {
                InitNextFloor();
                yield break;
            }

            waitTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The BGM stops only when the ad is actually shown; AfterFadeOut's OnAdClosed handler
        // resumes it.
        GlobalData.SoundManager.StopBGM();
        interstitialAd.Show();
    }

    /// <summary>
    /// Starts a turn. isUpdate is set, and the player is dropped from the active list before the
    /// turn coroutine runs. For an attack, the motion and effect turns are queued first, then one
    /// normal attack turn per enemy hit at each attack position.
    /// </summary>
    private void ProcessTurn(bool isPlayerAttack)
    {
        this.isUpdate = true;

        activeCharacterList.RemoveAll(c => c.characterType == Const.CharacterType.Player);

        if (isPlayerAttack)
        {
            List<Vector2> attackablePositions = player.GetAttackPositionList();

            this.turnPlayerQueue.Enqueue(new TurnAttackMotion(ShowAttackMotion, this.player, this.player.GetDirection()));

            this.turnPlayerQueue.Enqueue(new TurnEffect(ShowEffect, this.player, this.player.GetEffectType(), attackablePositions, default(Color)));

            foreach (Vector2 position in attackablePositions)
            {
                foreach (Enemy enemy in this.enemies)
                {
                    if (enemy.IsCollision(position))
                    {
                        //他のターン持たずに直線一気に届く攻撃は壁で途切れるor間に敵がいればダメ
                        if (player.GetAttackRange() == Const.ItemEffectRange.Ahead && player.GetAttackRangeAmount() <= 1)
                        {
                            // A single-cell ahead attack hits only if the enemy's cell can be
                            // reached from the player's.
                            if (Utility.IsReachable(dungeonMap, player.GetPosition(), position))
                            {
                                turnPlayerQueue.Enqueue(new Turn(AttackByNormal, this.player, enemy));

                                player.isAttacked = true;
                            }
                        }
                        else
                        {
                            turnPlayerQueue.Enqueue(new Turn(AttackByNormal, this.player, enemy));
                            player.isAttacked = true;
                        }

                        // 攻撃を放ったら向く
                        if (this.nextDirectionPosition == default(Vector2) && Utility.IsReachableArrow(dungeonMap, player.GetPosition(), enemy.GetPosition()))
                        {
                            // The target is the cell ahead in the current direction. The default
                            // check means only the first enemy hit sets it.
                            this.nextDirectionPosition = player.GetPosition() + player.GetDirection();
                            SetNextDirection();
                        }
                    }
                }
            }

            // A swing that hits nothing still counts as an attack and adds a 0.5 TurnWait to the
            // player queue.
            if (player.isAttacked == false)
            {
                player.isAttacked = true;
                this.turnPlayerQueue.Enqueue(new TurnWait(WaitForTurn, 0.5f));
            }
        }

        // The coroutine processes the queued turns.
        this.StartCoroutine(this.CProcessTurn());
    }
}
