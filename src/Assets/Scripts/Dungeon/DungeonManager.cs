/*
 * Runs the dungeon scene as a Unity MonoBehaviour. Awake scales the direction and command button
 * panels and gives Generator the container for map objects. Start builds the player from the
 * carried items, then either restores save slot 0 or initializes a new floor, wires the buttons
 * and starts the looping sprite coroutines. The isUpdate flag is the shared input lock: while it
 * is true, or while the item list is open, Update ignores touches. The button handlers, tutorial
 * callbacks and the rebirth popup set and clear isUpdate around each action. When unlocked, Update
 * sends a touch to direction change, to stepping in place or to walking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public partial class DungeonManager : MonoBehaviour
{
    DungeonMapGenerator dungeonMapGenerator;
    DungeonMiniMapRenderer dungeonMiniMapRenderer;

    [SerializeField]
    GameObject dungeonArea;
    [SerializeField]
    GridLayoutGroup fieldContainer;
    /// <summary>
    /// Grid of tile images, allocated as 12 by 10 in Start.
    /// </summary>
    Image[,] view;

    Sprite[] fieldSprites;

    [SerializeField]
    GameObject prefabField;
    [SerializeField]
    Button[] directions;
    [SerializeField]
    Button buttonAttack;

    [SerializeField]
    GameObject canvas;
    [SerializeField]
    GameObject mapObjectsContainer;

    DungeonMap dungeonMap;

    Player player;
    List<Enemy> enemies;
    [SerializeField]
    DungeonUIManager dungeonUIManager;

    Vector2 beforePlayerPosition;

    /// <summary>
    /// Start assigns fresh instances to all four queues, so these initializers only keep the fields
    /// non-null before Start runs.
    /// </summary>
    Queue<ITurn> turnQueue = new Queue<ITurn>();
    Queue<ITurn> turnPlayerQueue = new Queue<ITurn>();
    Queue<TurnMove> turnMoveQueue = new Queue<TurnMove>();
    Queue<TurnMove> turnMoveAfterAttackQueue = new Queue<TurnMove>();
    /// <summary>
    /// Holds DirectionChagne from DirectionChangeInit until DirectionChangeFinish; Update checks it
    /// to choose between rotating the player and walking.
    /// </summary>
    ControllerState controllerState;
    /// <summary>
    /// Created lazily on the first touch-down in Update. The held-touch branch uses it without a
    /// null check, so it relies on a touch-down having come first.
    /// </summary>
    PressedButtonManager pressedButtonManager;

    [SerializeField]
    Image imageMap;
    [SerializeField]
    Button buttonOpenItemMenu;

    /// <summary>
    /// Input lock: true while a turn, animation, popup or tutorial is in progress.
    /// </summary>
    bool isUpdate;
    /// <summary>
    /// The attack methods skip an enemy actor that is not in this list.
    /// </summary>
    List<Character> activeCharacterList;
    PlayerDash playerDash;

    InputManager inputManager;

    /// <summary>
    /// Actions offered for an item in the item list; each isDisplay predicate decides whether that
    /// action's button appears for the given item.
    /// </summary>
    List<ItemListWindow.UseAction> useActionList;

    Vector2 nextDirectionPosition;
    Ornament walkedUnderfoot; // 歩いて乗った足元（鈍足などで行動できないターンをはさんでも、プレイヤーのターンまで覚えておく）

    [SerializeField]
    DebugSaveAndLoadPopup debugSaveAndLoadPopup;
    [SerializeField]
    ItemNameWindow itemNameWindow;
    [SerializeField]
    DungeonMenuWindow dungeonMenuWindow;
    [SerializeField]
    PopupWindow tutorialWindow;
    [SerializeField]
    Image sightPath;
    [SerializeField]
    Image sightFloor;
    [SerializeField]
    DamageEffectManager damageEffectManager;
    [SerializeField]
    DamageNumber damageNumber;
    [SerializeField]
    Button buttonRetire;
    [SerializeField]
    Button buttonLoad;
    [SerializeField]
    Button buttonMenu;
    [SerializeField]
    Button buttonDirectionChange;
    [SerializeField]
    Image imageDirectionChange;
    [SerializeField]
    Button buttonShotArrow;
    [SerializeField]
    Image imageStaffEffect;
    [SerializeField]
    Image imageFireEffect;
    [SerializeField]
    Button buttonDash;
    [SerializeField]
    Button buttonFind;
    [SerializeField]
    Button buttonStep;
    [SerializeField]
    ExplosionEffect explosionEffect;
    [SerializeField]
    LevelUpEffect levelUpEffect;
    [SerializeField]
    RebirthWindow rebirthWindow;
    [SerializeField]
    GameObject directionContainerLayout;
    [SerializeField]
    GameObject commandContainerLayout;

    GoogleMobileAds.Api.InterstitialAd interstitial;
    int turnCounter;
    bool isFallen; // 落とし穴に落ちた（ターンの終わりに次の階へ）

    void Awake()
    {
        // The same factor scales both panels on x and y and leaves z unchanged; for example, d =
        // 0.8 turns a scale of (1,1,1) into (0.8,0.8,1).
        float d = Utility.GetDungeonButtonScale();
        MyDebug.LogError(d);
        MyDebug.LogError(Utility.GetContentsAspectRatio());
        RectTransform directionRect = (RectTransform)directionContainerLayout.transform;
        directionRect.localScale = Vector3.Scale(directionRect.localScale, new Vector3(d, d, 1));
        RectTransform commandRect = (RectTransform)commandContainerLayout.transform;
        commandRect.localScale = Vector3.Scale(commandRect.localScale, new Vector3(d, d, 1));

        // Awake runs before Start, so the container is set before Start creates the player image
        // with InstantiateObjectImage.
        Generator.SetMapObjectContainer(mapObjectsContainer.transform);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Locked during setup; the branch at the end of Start decides when input is released.
        isUpdate = true;
        GlobalData.SetInDungeon();
        inputManager = GlobalData.InputManager;

        DungeonGlobal.Init();

        useActionList = new List<ItemListWindow.UseAction>() {
        new ItemListWindow.UseAction()
            {
                buttonName = delegate (Item item) { return item.GetVerb1(); },
                useAction = UseItem,
                isDisplay = delegate (Item item) { return item.IsUsable(); }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate (Item item) { return item.IsEquip() ? "外す" : "装備する"; },
                useAction = EquipItem,
                isDisplay = delegate (Item item) { return player.HasItem(item) && item.IsEquipable(); }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate (Item item) { return "置く"; },
                useAction = PutItem,
                isDisplay = delegate (Item item) { return  !dungeonMap.IsItem(player.GetPosition(), item); }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate(Item item) { return "投げる"; },
                useAction = ThrowItem,
                isDisplay = delegate (Item item) { return true; }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate(Item item) { return "名付ける"; },
                useAction = NameItem,
            isDisplay = delegate (Item item) { return DungeonGlobal.IsItemNoJudged(item.master.id); }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate(Item item) { return "拾う"; },
                useAction = delegate(Item item) {
                    // Picking up locks input and clears the message, then processes the turn after
                    // half a second.
                    isUpdate = true;  dungeonUIManager.ClearMessage(); PickUpItem(item);
                    StartCoroutine(CWaitForTurn(0.5f, delegate () { ProcessTurn(false); }));
                },
                isDisplay = delegate (Item item) {
                    return dungeonMap.IsItem(player.GetPosition(), item);
                }
            },
            new ItemListWindow.UseAction()
            {
                buttonName = delegate(Item item) { return "交換する"; },
                useAction = delegate (Item item) {
                    // Swapping is refused for an equipped cursed item.
                    if(player.IsEquip(item) && item.isCurse) {
                        dungeonUIManager.Message($"{item.GetOriginNameWithColor()}は呪われていて外せない。");
                        return;
                    }
                    // A held item is swapped with the item lying on the player's tile.
                    if(player.HasItem(item)) {
                        isUpdate = true;
                        Item havingItem = item;
                        Item puttingItem = dungeonMap.GetItem(player.GetPosition());
                        dungeonUIManager.HideMessage();
                        ExchangeItem(havingItem, puttingItem, dungeonMap.GetMapParts(player.GetPosition()));
                        return;
                    }

                    // The chosen item is the one on the floor, so the player picks which other
                    // held item to give up; with none available, only a message is shown.
                    List<Item> targetItemList = player.itemList.FindAll(i => !item.Equals(i));
                    if(targetItemList.Count <= 0) {
                        dungeonUIManager.Message($"選択可能なアイテムを持っていません。");
                        return;
                    }

                    dungeonUIManager.ShowItemListBySelect(targetItemList, delegate (Item targetItem) {
                        isUpdate = true;
                        if(player.IsEquip(targetItem) && targetItem.isCurse) {
                            dungeonUIManager.Message($"{targetItem.GetOriginNameWithColor()}は呪われていて外せない。");
                            // The cursed-item refusal unlocks input again here, because isUpdate
                            // was set true before the check.
                            isUpdate = false;
                            return;
                        }
                        Item havingItem = targetItem;
                        Item puttingItem = item;
                        ExchangeItem(havingItem, puttingItem, dungeonMap.GetMapParts(player.GetPosition()));
                    },
                    delegate () { player.isAttacked = false; });
                },
                isDisplay = delegate (Item item) {
                    // The swap is shown only for a non-money item, in two cases: it is held while
                    // a non-money item lies underfoot, or it lies underfoot while the player holds
                    // at least one item.
                    return
                        !item.isMoney && (
                            (player.HasItem(item) && dungeonMap.ExistsItem(player.GetPosition()) && !dungeonMap.GetItem(player.GetPosition()).isMoney)
                                        ||
                                        (dungeonMap.IsItem(player.GetPosition(), item) && player.ItemSum() >= 1)
                        )
                        ;
                }
            }
        };

        dungeonUIManager.HideMessage();

        enemies = new List<Enemy>();
        turnQueue = new Queue<ITurn>();
        turnPlayerQueue = new Queue<ITurn>();
        turnMoveQueue = new Queue<TurnMove>();
        turnMoveAfterAttackQueue = new Queue<TurnMove>();
        view = new Image[12, 10];

        dungeonMapGenerator = new DungeonMapGenerator();
        player = new Player();
        DebugCurrentFloorNum();
        // ConvertAll with an identity lambda makes a new list holding the same Item references.
        // The global list is then cleared and saved, so the carried items now belong only to the
        // player.
        player.itemList = GlobalData.posessionItemList.ConvertAll(v => v);
        DungeonGlobal.BringInItemNum = player.itemList.Count;
        GlobalData.posessionItemList.Clear();
        SaveAndLoader.SaveGlobalData();
        

        // Each carried item's id is judged and its equip link is cleared.
        foreach (Item item in player.itemList) {
            DungeonGlobal.JudgeItem(item.master.id);
            item.equipTarget = null;
        }

        // Extra starting items are added when StartWithBigBread is true, and two more on Easy
        // difficulty.
        if(DungeonGlobal.StartWithBigBread()) {
            player.AddItem(new Item(601, false));
            if(Const.DifficultyType.Easy == DungeonGlobal.difficultyType) {
                player.AddItem(new Item(205, false));
                player.AddItem(new Item(101, false));
            }
        }
        // The player image must exist before either LoadDungeonInit or Init runs.
        Image playerImage = Generator.InstantiateObjectImage(player.GetPrefab());
        player.SetImage(playerImage);

        // A save in slot 0 resumes the run; otherwise a fresh floor is set up.
        if (SaveAndLoader.IsDungeonSaveDataExist(0)) {
            LoadDungeonInit(SaveAndLoader.Load(0));
        } else {
            Init();
        }

        InitView();

        DebugMode();
        DebugParameter();

        buttonOpenItemMenu.onClick.AddListener(delegate () {
            // The menu cannot open while an action is in progress.
            if (isUpdate) {
                return;
            }
            dungeonUIManager.HideMessage();
            PlaySE("cursor");
            OpenItemMenu();
        });
        
        buttonAttack.onClick.AddListener(delegate () { Attack(); });

        playerDash = new PlayerDash(buttonDash);
        buttonDash.onClick.AddListener(delegate () {
            // While the dash tutorial is pending, the button runs the tutorial instead of toggling
            // dash.
            if(IsTutorialDash()) {
                isUpdate = true;
                TutorialDash(delegate () {
                    isUpdate = false;
                    DirectionChangeFinish();
                });
                return;
            }
            playerDash.TogglePressed();
        });

        buttonRetire.onClick.AddListener(Retire);

        // The shoot button is visible only while an arrow-type item is equipped.
        if(player.HasEquipItemType(Const.ItemType.Arrow)) {
            buttonShotArrow.gameObject.SetActive(true);
        } else {
            buttonShotArrow.gameObject.SetActive(false);
        }
        buttonShotArrow.onClick.AddListener(delegate () {
            ShotEquipArrow();
        });
        buttonFind.onClick.AddListener(delegate () { FindUnderfootUserAction(); });
        
        UpdateView();

        // These three coroutines loop forever for the life of the scene.
        StartCoroutine(PlayerMove());
        StartCoroutine(EnemyMove());
        StartCoroutine(ItemAnimation());
        // Input stays locked through the return tutorial or the rebirth popup. Their callbacks
        // release it, and the rebirth path also resets the turn counts of the player and all
        // enemies.
        if(player.HasSameItem(207) && IsTutorialReturn()) {
            isUpdate = true;
            TutorialReturn(delegate () { isUpdate = false; });
        } else if(player.IsDead()) {
            isUpdate = true;
            UpdateView();
            ShowRebirthPopup(delegate () {
                player.InitTurnCount();
                enemies.ForEach(v => v.InitTurnCount());
                isUpdate = false;
            });
        } else {
            isUpdate = false;
        }

        // Retire and load buttons are hidden; the menu button opens the dungeon menu for the
        // player.
        buttonRetire.gameObject.SetActive(false);
        buttonLoad.gameObject.SetActive(false);
        buttonMenu.gameObject.SetActive(true);
        buttonMenu.onClick.AddListener(delegate () { dungeonMenuWindow.Open(player); });
    }

    // Update is called once per frame
    void Update()
    {
        // Time advances every frame, before the lock check, so it keeps counting during animations
        // and popups.
        DungeonGlobal.elapseTime(Time.deltaTime);
        if (isUpdate || dungeonUIManager.IsOpenedItemList()) {
            return;
        }

        if(inputManager.IsDown()) {
            Vector2 insPosition = Camera.main.ScreenToWorldPoint(inputManager.GetPosition());
            if(pressedButtonManager == null) {
                pressedButtonManager = new PressedButtonManager(buttonDirectionChange, directions, buttonStep);
            }
            // Pressing the direction-change button enters direction mode. If the tutorial is
            // pending, it starts as well and ends the mode from its callback.
            if (pressedButtonManager.ContainsDirectionChange(insPosition)) {

                if(IsTutorialDirectionChange()) {
                    isUpdate = true;
                    TutorialDirectionChange(delegate () {
                        isUpdate = false;
                        DirectionChangeFinish();
                    });
                }
                DirectionChangeInit();
                return;
            }
        } else if(inputManager.IsPressed()) {
            Vector2 insPosition = Camera.main.ScreenToWorldPoint(inputManager.GetPosition());
            // Holding the step button skips a turn, or runs the step tutorial the first time.
            if (pressedButtonManager.ContainsStep(insPosition)) {
                if(IsTutorialStep()) {
                    isUpdate = true;
                    TutorialStep(delegate () { isUpdate = false; });
                } else {
                    SkipTurn();
                }
            }
            // While in direction mode, a held touch rotates the player instead of walking.
            if (IsDirectionChanging()) { DirectionChange(insPosition); return; }
            WalkByPressedDirection(insPosition);
        } else if(IsDirectionChanging()) {
            // Releasing the touch leaves direction mode.
            if(inputManager.IsUp()) {
                DirectionChangeFinish();
            }
        }
    }
}
