// The game's scene files, made in code: for each scene the objects, components and serialized fields that its
// scripts read. Labels of buttons are the Text children that the scenes show.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every scene's objects in code and wires them into the managers' serialized fields. The
/// strings in each Ui.Set pair are the scripts' field names exactly as they are spelled there, so a
/// renamed field in a script needs the same change here. Prefab fields such as Prefabs.SelectButton
/// are read while a scene is built, so Prefabs.Register has to have run first, as Host.Start does.
/// </summary>
static class Scenes
{
    // The dungeon's mini map (its material's texture is what DungeonMiniMapRenderer fills).
    public static Image MiniMap;

    /// <summary>
    /// Host.Start calls this once, behind its registered flag, and only then loads "Title"; a scene
    /// loaded before this has nothing registered under its name.
    /// </summary>
    public static void Register()
    {
        // These names are the ones passed to SceneManager.LoadScene, so they must match the game's
        // scene names letter for letter.
        Engine.RegisterScene("Title", Title);
        Engine.RegisterScene("Town", Town);
        Engine.RegisterScene("Tips", Tips);
        Engine.RegisterScene("Dungeon", Dungeon);
        Engine.RegisterScene("Result", Result);
    }

    // Every scene: its camera and a screen-space canvas (1080 x 1920, centred on the screen) whose content area
    // is a NotchCanvas.
    static Transform Begin()
    {
        // The camera and canvas are root objects. The 1080 x 1920 SafeArea child is returned, so
        // each scene's content goes under the NotchCanvas and not straight under the canvas.
        Ui.Child(null, "Main Camera").AddComponent<Camera>();
        GameObject canvas = Ui.Child(null, "Canvas", 540, 960, 1080, 1920);
        canvas.AddComponent<Canvas>();
        GameObject safeArea = Ui.Child(canvas.transform, "SafeArea", 0, 0, 1080, 1920);
        safeArea.AddComponent<NotchCanvas>();
        return safeArea.transform;
    }

    /// <summary>
    /// A root object named after the component, such as "TitleManager", that exists only to carry
    /// that manager in the scene.
    /// </summary>
    static T Manager<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    static void Title()
    {
        Transform ui = Begin();
        Image character = Ui.Image(ui, "Character");
        // The whole screen starts the game; the blinking text is its label.
        Button start = Ui.Button(ui, "StartButton", null, 0, 0, 1080, 1920);
        Text tapStart = Ui.Text(start.transform, "TapStartText", "TAP TO START");
        // The text starts in a 1 s "Blink" state. The tuple adds a 0.5 s "BlinkFast" entry for the
        // title script to switch to.
        Ui.Animate(tapStart.gameObject, "Blink", 1f, ("BlinkFast", "BlinkFast", 0.5f));
        Button delete = Ui.Button(ui, "DeleteButton", "Delete Data");
        PopupWindow popup = Ui.Popup(ui, "Popup");
        PopupWindow confirmPopup = Ui.Popup(ui, "ConfirmPopup");
        // The popup, confirmPopup and deleteButton objects all exist before this call, so every
        // reference the title manager gets is already set.
        Ui.Set(Manager<TitleManager>(), ("startButton", start), ("popup", popup), ("confirmPopup", confirmPopup),
            ("deleteButton", delete), ("characterImage", character), ("tapStartText", tapStart));
    }

    static void Town()
    {
        Transform ui = Begin();
        // A full-screen panel that holds the whole town view, so the manager can reach all of it
        // through the one "mainPanel" reference.
        Transform main = Ui.Child(ui, "MainPanel", 0, 0, 1080, 1920).transform;
        Text placeName = Ui.Text(main, "PlaceName");
        Image symbol = Ui.Image(main, "MapSymbol");
        Image person = Ui.Image(main, "Person");
        Transform talk = Ui.Child(main, "Talk").transform;
        // The name text sits one level down, under NamePlate inside Talk. Host's show still lists
        // it, because Describe walks every active child.
        Text personName = Ui.Text(Ui.Child(talk, "NamePlate").transform, "PersonName");
        Text personMessage = Ui.Text(talk, "PersonMessage");
        SelectWindow selectWindow = Ui.Child(main, "SelectWindow").AddComponent<SelectWindow>();
        // The select window copies this prefab for its choices, so those buttons look like
        // Prefabs.SelectButton: an empty label, with the name as the fallback.
        Ui.Set(selectWindow, ("prefabSelectButton", Prefabs.SelectButton));
        GameObject money = Ui.Child(main, "PosessionMoney");
        // The money display has a Canvas of its own, under the scene canvas.
        money.AddComponent<Canvas>();
        Ui.Text(money.transform, "Money");
        Button reward = Ui.Button(main, "RewardButton", "動画でマニー獲得");

        // Opened by the dungeon entrance: a button per dungeon (copies of the inactive template) and the decision.
        GameObject entrance = Ui.Child(main, "DungeonSelect");
        DungeonSelect dungeonSelect = entrance.AddComponent<DungeonSelect>();
        // The template has an empty label, and its HighScore text is hidden. While inactive it is
        // skipped by Host's Describe, so only the copies that DungeonSelect makes show up as
        // buttons.
        Button template = Ui.Button(entrance.transform, "DungeonButton", "");
        Ui.Text(template.transform, "HighScore").gameObject.SetActive(false);
        template.gameObject.SetActive(false);
        Ui.Set(dungeonSelect, ("prefabDungeonButton", template), ("decisionButton", Ui.Button(entrance.transform, "DecisionButton", "決定")));
        // The whole selection is built first and then hidden, so its buttons are not found until
        // the game opens it.
        entrance.SetActive(false);

        GameObject bannerArea = Ui.Child(ui, "BannerArea");
        GameObject loading = Ui.Child(ui, "LoadingPanel");
        Ui.Text(loading.transform, "Loading", "Loading...");
        // The town manager takes only the list. The description window still exists and is wired
        // to the list inside ItemWindows, so the out value is discarded here.
        ItemListWindow itemList = ItemWindows(ui, out _);
        PopupWindow tmpPopup = Ui.Popup(ui, "TmpPopup");
        Ui.Set(Manager<TownManager>(), ("selectWindow", selectWindow), ("textPlaceName", placeName), ("textPersonName", personName),
            ("textPersonMessage", personMessage), ("imagePerson", person), ("imageSymbol", symbol), ("itemListWindow", itemList),
            ("dungoenSelect", dungeonSelect), ("posessionMoney", money), ("tmpPopup", tmpPopup), ("mainPanel", main.gameObject),
            ("bannerArea", bannerArea), ("rewardButton", reward), ("loadingPanel", loading));
    }

    // The item list and, above it, the item description: each a PopupWindow that its own script closes at Start.
    static ItemListWindow ItemWindows(Transform ui, out ItemDescriptionWindow description)
    {
        // Both locals are filled by the Ui.Popup callbacks, which build the windows' contents.
        // They must be set before the Ui.Set calls below, or those fields would be null.
        GameObject list = null, priceArea = null;
        // The list script goes on the popup's own object, next to its PopupWindow.
        ItemListWindow itemList = Ui.Popup(ui, "ItemListWindow", true, false, window => list = Ui.Child(window, "ItemList")).gameObject.AddComponent<ItemListWindow>();
        // The price area is its text (filled while the window is still closed).
        description = Ui.Popup(ui, "ItemDescriptionWindow", true, true, window => priceArea = Ui.Text(window, "PriceArea").gameObject)
            .gameObject.AddComponent<ItemDescriptionWindow>();
        // priceArea was set by the second callback just above, so this runs after both popups
        // exist.
        Ui.Set(description, ("priceArea", priceArea));
        // The list's "itemDescriptionWindow" ties the two windows together. Both scenes that call
        // this method get the same pair.
        Ui.Set(itemList, ("prefabItemListButton", Prefabs.ItemListButton), ("prefabPriceObject", Prefabs.PriceObject),
            ("itemListObject", list), ("itemDescriptionWindow", description));
        return itemList;
    }

    static void Tips()
    {
        Transform ui = Begin();
        // Every object is made inline inside the pairs. The Tips scene keeps no local references,
        // because only the manager needs them.
        Ui.Set(Manager<TipsManager>(), ("tipsText", Ui.Text(ui, "TipsText")), ("tipsChangeButton", Ui.Button(ui, "TipsChangeButton", "次のTips")),
            ("counterText", Ui.Text(ui, "Counter")), ("characterImage", Ui.Image(ui, "Character")));
    }

    static void Result()
    {
        Transform ui = Begin();
        // The "Appear" trigger switches the title image to its 0.5 s "Appear" state, whose end
        // raises "FinishAnimation". It starts in the short "Hidden" state.
        Image title = Ui.Image(ui, "TitleImage");
        title.gameObject.AddComponent<AnimationHandler>();
        // The Animator is fetched only after AnimationHandler is added, so the states and trigger
        // below go onto that object's Animator.
        Animator appear = title.GetComponent<Animator>();
        appear.AddState("Hidden", 0.1f);
        appear.AddState("Appear", 0.5f, endEvent: "FinishAnimation");
        appear.AddTrigger("Appear", "Appear");
        Image subtitle = Ui.Image(ui, "SubtitleImage");
        // The list that the copies of Prefabs.ResultParts are placed into, one row per score.
        VerticalLayoutGroup scoreList = Ui.Child(ui, "ResultScoreList").AddComponent<VerticalLayoutGroup>();
        Text totalTitle = Ui.Text(ui, "TotalScoreTitle", "TOTAL SCORE");
        Text score = Ui.Text(ui, "Score");
        Button share = Ui.Button(ui, "ShareButton", "シェア");
        Button ok = Ui.Button(ui, "OkButton", "OK");
        GameObject particles = Ui.Child(ui, "Particles");
        Ui.Child(particles.transform, "Confetti").AddComponent<ParticleSystem>();
        // The confetti is built inside an inactive parent, so nothing shows and Host's show lists
        // nothing there until the result script turns it on.
        particles.SetActive(false);
        Ui.Set(Manager<ResultManager>(), ("shareButton", share), ("okButton", ok), ("resultScoreList", scoreList),
            ("preafabResultParts", Prefabs.ResultParts), ("scoreText", score), ("titleImage", title), ("subtitleImage", subtitle),
            ("totalScoreTitleText", totalTitle), ("particles", particles));
    }

    static void Dungeon()
    {
        Transform ui = Begin();

        // The map: a 12 x 10 grid of tiles, the characters and ornaments, the sight masks and the effects on it.
        GameObject area = Ui.Child(ui, "DungeonArea", 0, 0, 1080, 1920);
        GridLayoutGroup fieldContainer = Ui.Child(area.transform, "FieldContainer").AddComponent<GridLayoutGroup>();
        GameObject mapObjects = Ui.Child(area.transform, "MapObjects");
        Image sightFloor = Ui.Image(area.transform, "SightFloorMask");
        Ui.Child(sightFloor.transform, "SightFloor");
        Image sightPath = Ui.Image(area.transform, "SightPathMask");
        Ui.Child(sightPath.transform, "SightPath");
        Image directionChange = Ui.Image(area.transform, "DirectionChangeImage", false);
        Image staffEffect = Ui.Image(area.transform, "StaffEffect", false);
        Image fireEffect = Ui.Image(area.transform, "FireEffect", false);
        // The damage effect manager gets Prefabs.DamageEffect to copy for each hit it shows.
        DamageEffectManager damageEffects = Ui.Child(area.transform, "DamageEffects").AddComponent<DamageEffectManager>();
        Ui.Set(damageEffects, ("prefabDamageEffect", Prefabs.DamageEffect));
        DamageNumber damageNumber = Ui.Child(area.transform, "DamageNumber").AddComponent<DamageNumber>();
        GameObject numbers = Ui.Child(damageNumber.transform, "Numbers");
        // Three digit images, Digit0 to Digit2, under "Numbers", which is the object passed to the
        // damage number.
        for (int i = 0; i < 3; i++) Ui.Image(numbers.transform, "Digit" + i);
        Ui.Set(damageNumber, ("numbers", numbers));
        ExplosionEffect explosion = Ui.Child(area.transform, "Explosion").AddComponent<ExplosionEffect>();
        Image explosionImage = Ui.Image(Ui.Child(explosion.transform, "ExplosionContainer").transform, "ExplosionImage");
        // The explosion gets a list with one image, a flash image and the area to shake.
        Ui.Set(explosion, ("images", new List<Image> { explosionImage }), ("flashImage", Ui.Image(explosion.transform, "Flash", false)),
            ("shakeObjecct", (RectTransform)area.transform));
        LevelUpEffect levelUp = Ui.Image(area.transform, "LevelUp").gameObject.AddComponent<LevelUpEffect>();
        // Ui.Animate returns the Animator it sets up: "LevelUpIdle" for 0.1 s and a 1 s
        // "LevelUpShow" entered by "Show". Storing it lets the effect play it, and the object
        // stays inactive until then.
        Ui.Set(levelUp, ("animator", Ui.Animate(levelUp.gameObject, "LevelUpIdle", 0.1f, ("Show", "LevelUpShow", 1f))));
        levelUp.gameObject.SetActive(false);

        // The D-pad: a 3 x 3 grid of 150 px buttons, 160 px apart, in Const.DirectionTYPE order (rows from the top),
        // the direction change in the centre. PressedButtonManager takes a button's position as its lower left corner.
        GameObject pad = Ui.Child(ui, "DirectionContainer", -500, -900, 480, 480);
        var directions = new Button[8];
        // The grid cells 0 to 8 without 4, so the eight directions leave the centre free. The row
        // is flipped because PadButton counts rows from the bottom. Example: i = 0 is cell 0,
        // column 0, row 2, at (0, 320). i = 4 is cell 5, column 2, row 1, at (320, 160).
        int[] cells = { 0, 1, 2, 3, 5, 6, 7, 8 };
        // Each direction button has no label and is named after its Const.DirectionTYPE value, so
        // Host's tap and touch find it by that enum name.
        for (int i = 0; i < 8; i++) directions[i] = PadButton(pad.transform, ((Const.DirectionTYPE)i).ToString(), null, cells[i] % 3, 2 - cells[i] / 3);
        // The centre cell, (1, 1), at (160, 160), with a visible "・" label.
        Button buttonDirectionChange = PadButton(pad.transform, "DirectionChange", "・", 1, 1);

        GameObject commands = Ui.Child(ui, "CommandContainer", 60, -900, 480, 480);
        // Only STEP gets a pad cell, column 2, row 0, at (320, 0) with a lower-left pivot. The
        // other commands use Ui.Button's default placement.
        Button buttonStep = PadButton(commands.transform, "StepButton", "STEP", 2, 0);
        Button attack = Ui.Button(commands.transform, "AttackButton", "攻撃");
        Button dash = Ui.Button(commands.transform, "DashButton", "DASH");
        Button find = Ui.Button(commands.transform, "FindButton", "足元");
        // An empty label leaves the button with no non-empty Text, so Host's Label falls back to
        // its name: it is shown and tapped as "ShotArrowButton".
        Button shotArrow = Ui.Button(commands.transform, "ShotArrowButton", "");
        Button itemMenu = Ui.Button(commands.transform, "ItemMenuButton", "道具");
        Button menu = Ui.Button(commands.transform, "MenuButton", "メニュー");
        Button retire = Ui.Button(commands.transform, "RetireButton", "リタイア");
        Button load = Ui.Button(commands.transform, "LoadButton", "ロード");

        // Kept in a static field so that Host's show can draw the map from it. Each build of the
        // Dungeon scene replaces it, which is why Host also checks that it is active in the
        // hierarchy.
        MiniMap = Ui.Image(ui, "MiniMap");
        // A material of its own, whose mainTexture Host.DrawMap reads once the game has filled it.
        // DrawMap does nothing while that texture is null.
        MiniMap.material = new Material();

        // The status bar and the message window.
        Transform status = Ui.Child(ui, "Status").transform;
        DungeonWindnow messageWindow = Ui.Child(ui, "MessageWindow").AddComponent<DungeonWindnow>();
        // The window's message is a child Text, so Host's show prints the dungeon messages.
        Ui.Set(messageWindow, ("textMessage", Ui.Text(messageWindow.transform, "Message")));
        GameObject yesNo = Ui.Child(ui, "YesNoWindow");
        YesNoWindow yesNoWindow = yesNo.AddComponent<YesNoWindow>();
        Ui.Set(yesNoWindow, ("buttonYes", Ui.Button(yesNo.transform, "YesButton", "はい")), ("buttonNo", Ui.Button(yesNo.transform, "NoButton", "いいえ")));
        // Hidden until the UI manager asks a yes/no question. Its two buttons are then found by
        // their labels.
        yesNo.SetActive(false);

        // The windows, each on its PopupWindow's object.
        ItemListWindow itemList = ItemWindows(ui, out ItemDescriptionWindow itemDescription);
        // These are filled by the Ui.Popup callbacks below, before the Ui.Set call that follows
        // each popup reads them.
        InputField itemName = null, playerName = null;
        Text notice = null;
        Slider bgmSlider = null;
        ItemNameWindow itemNameWindow = Ui.Popup(ui, "ItemNameWindow", true, false, window => itemName = Ui.Child(window, "ItemNameInput").AddComponent<InputField>())
            .gameObject.AddComponent<ItemNameWindow>();
        // The window's "popup" is the PopupWindow on its own object, which GetComponent finds
        // because the script was added to that object.
        Ui.Set(itemNameWindow, ("popup", itemNameWindow.GetComponent<PopupWindow>()), ("inputFieldName", itemName));
        Button rename = null;
        // The callback creates the rename button inside the menu popup, so rename is set by the
        // time the listener is added.
        DungeonMenuWindow menuWindow = Ui.Popup(ui, "DungeonMenuWindow", true, true, window => rename = Ui.Button(window, "RenameButton", "名前変更"))
            .gameObject.AddComponent<DungeonMenuWindow>();
        // The scene file joins this button to DungeonMenuWindow.Rename (no script does).
        rename.onClick.AddListener(menuWindow.Rename);
        // The player name window holds the name input and a notice text, handed over together in
        // the next Ui.Set.
        PlayerNameWindow playerNameWindow = Ui.Popup(ui, "PlayerNameWindow", false, false, window =>
        {
            playerName = Ui.Child(window, "PlayerNameInput").AddComponent<InputField>();
            notice = Ui.Text(window, "Notice");
        }).gameObject.AddComponent<PlayerNameWindow>();
        Ui.Set(playerNameWindow, ("popup", playerNameWindow.GetComponent<PopupWindow>()), ("inputFieldName", playerName), ("noticeText", notice));
        ConfigWindow configWindow = Ui.Popup(ui, "ConfigWindow", false, false, window => bgmSlider = Ui.Child(window, "BGMSlider").AddComponent<Slider>())
            .gameObject.AddComponent<ConfigWindow>();
        // The config window's "bgmSlider" is the one slider built inside it, which Host's slide
        // command finds as "BGMSlider".
        Ui.Set(configWindow, ("popup", configWindow.GetComponent<PopupWindow>()), ("bgmSlider", bgmSlider));
        // The menu is wired last because it refers to both the player name and config windows, and
        // those must exist first.
        Ui.Set(menuWindow, ("popup", menuWindow.GetComponent<PopupWindow>()), ("playerNameWindow", playerNameWindow), ("configWindow", configWindow));
        PopupWindow tutorialWindow = Ui.Popup(ui, "TutorialWindow");
        // Its first two children (the popup's background and window) wait until the store is ready.
        RebirthWindow rebirthWindow = Ui.Popup(ui, "RebirthWindow").gameObject.AddComponent<RebirthWindow>();
        Ui.Set(rebirthWindow, ("popup", rebirthWindow.GetComponent<PopupWindow>()));
        // An object with a Fader is listed by Host's show only while its animator is in FadeOut,
        // or before the end of FadeIn.
        Fader fader = Ui.Fader(ui, "DungeonFader");

        // The UI manager is made before DungeonManager, which receives it as "dungeonUIManager".
        DungeonUIManager uiManager = Manager<DungeonUIManager>();
        Ui.Set(uiManager, ("textHP", Ui.Text(status, "HP")), ("textHungry", Ui.Text(status, "Hungry")), ("textLevel", Ui.Text(status, "Level")),
            ("imageGaugeHP", Ui.Image(status, "HPGauge")), ("imageGaugeHungry", Ui.Image(status, "HungryGauge")),
            ("textAttack", Ui.Text(status, "Attack")), ("textDefense", Ui.Text(status, "Defense")), ("dungeonWindow", messageWindow),
            ("textCurrentFloor", Ui.Text(status, "Floor")), ("itemListContainer", itemList),
            ("itemDescriptionWindow", itemDescription),
            ("fader", fader), ("yesNoWindow", yesNoWindow));

        // The game manager gets every button, window and effect built above. The "dungeonMap" and
        // "player" fields that Host.DrawMap reads are not among these.
        Ui.Set(Manager<DungeonManager>(), ("dungeonArea", area), ("fieldContainer", fieldContainer), ("prefabField", Prefabs.Field),
            ("directions", directions), ("buttonAttack", attack), ("mapObjectsContainer", mapObjects), ("dungeonUIManager", uiManager),
            ("imageMap", MiniMap), ("buttonOpenItemMenu", itemMenu), ("itemNameWindow", itemNameWindow), ("dungeonMenuWindow", menuWindow),
            ("tutorialWindow", tutorialWindow), ("sightPath", sightPath), ("sightFloor", sightFloor), ("damageEffectManager", damageEffects),
            ("damageNumber", damageNumber), ("buttonRetire", retire), ("buttonLoad", load), ("buttonMenu", menu),
            ("buttonDirectionChange", buttonDirectionChange), ("imageDirectionChange", directionChange), ("buttonShotArrow", shotArrow),
            ("imageStaffEffect", staffEffect), ("imageFireEffect", fireEffect), ("buttonDash", dash), ("buttonFind", find),
            ("buttonStep", buttonStep), ("explosionEffect", explosion), ("levelUpEffect", levelUp), ("rebirthWindow", rebirthWindow),
            ("directionContainerLayout", pad), ("commandContainerLayout", commands));
    }

    // A button in column, row (from the lower left) of a pad grid.
    static Button PadButton(Transform pad, string name, string label, int column, int row)
    {
        // Cells are 160 px apart and buttons are 150 px, which leaves 10 px gaps. Example: column
        // 2, row 1 puts the corner at (320, 160).
        Button button = Ui.Button(pad, name, label, column * 160, row * 160, 150, 150);
        ((RectTransform)button.transform).pivot = Vector2.zero;
        return button;
    }
}
