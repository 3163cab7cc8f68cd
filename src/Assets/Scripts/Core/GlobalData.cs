/*
 * Holds the game-wide state that outlives scenes: player location, items, money, tutorial flags,
 * scores, ad data and persistent objects. The static constructor fills defaults, builds the ad
 * lookup from master data and instantiates prefabs kept across scene loads. Init then overwrites
 * the saved fields from a save record. ChangeScene fades out, destroys the registered banners,
 * loads the next scene and fades in, while a sceneLoaded hook applies the notch layout again in
 * every new scene.
 */
using GoogleMobileAds.Api;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public static class GlobalData {
    public static PlatformType platformType = PlatformType.Android;
    public enum PlatformType {
        Unexpected,
        Editor,
        Android,
        Ios,
    }

    public static Dictionary<BannerManager.MyAdId, BannerData> bannerDataDic;
    public static Const.PlayerPlace playerPlace;
    public static Const.PlayerReturnType playerReturnType;
    public static List<Item> posessionItemList;
    public static List<Item> depositedItemList;
    public static int money;
    public static Canvas canvas;
    public static Const.DifficultyType selectedDifficultyType = Const.DifficultyType.Hard; // デフォルトの難易度はハード
    public static bool IsInitDirectionChange = true;
    public static bool IsInitDash = true;
    public static bool IsInitStep = true;
    public static bool IsInitMystery = true;
    public static bool IsInitStaff = true;
    public static bool IsInitHungry = true;
    public static bool IsInitTrap = true;
    public static bool IsInitReturn = true;
    public static bool IsInitPoison = true;
    public static bool IsRequestedReview = false;
    /// <summary>
    /// One best score per difficulty, indexed by the difficulty enum cast to int.
    /// </summary>
    public static List<int> scoreList = new List<int>{0, 0, 0};

    // ソーシャルプロフィール変数系
    public static string playerName = "";

    // 広告関係
    public static System.DateTime lastRewardedDateTime = System.DateTime.MinValue;

    public static Canvas notchBGCanvas = null;

    public static InputManager InputManager{get; private set;}
    public static SoundManager SoundManager {get; private set;}

    public static List<BannerView> bannerList;

    /// <summary>
    /// Runs on first access to GlobalData. Canvases are recreated with each scene, so the notch
    /// margins have to be applied again after every load.
    /// </summary>
    static GlobalData() {
        // シーンが遷移するたびに、ノッチ対応する。
        SceneManager.sceneLoaded += ((Scene scene, LoadSceneMode mode) => {
            SetupNotch();
        });

        bannerDataDic = Utility.ConvertDictionaryByKey<BannerManager.MyAdId, BannerData>(DungeonGlobal.masterData.bannerData, "id");
        bannerList = new List<BannerView>();

        // DontDestroyOnLoad keeps these instances alive across scene loads, so the static
        // references stay valid.
        InputManager = UnityEngine.Object.Instantiate<InputManager>(Resources.Load<InputManager>("Prefabs/InputManager"));
        UnityEngine.Object.DontDestroyOnLoad(InputManager);
        canvas = UnityEngine.Object.Instantiate( Resources.Load<Canvas>("Prefabs/GlobalCanvas") );
        UnityEngine.Object.DontDestroyOnLoad(canvas);

        playerPlace = Const.PlayerPlace.Town;
        playerReturnType = Const.PlayerReturnType.None;

        posessionItemList = new List<Item>();
        depositedItemList = new List<Item>();
        money = 0;

        SoundManager = Resources.Load<SoundManager>("Prefabs/SoundManager");
        SoundManager = UnityEngine.Object.Instantiate<SoundManager>(SoundManager);
        // The instance is renamed so GameObject.Find can locate it by name. The reference is then
        // replaced with the SoundManager component found on that object.
        SoundManager.name = "SoundManager";
        UnityEngine.Object.DontDestroyOnLoad(SoundManager);
        SoundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
    }

    /// <summary>
    /// The lists are rebuilt rather than appended to, so loading twice does not duplicate items.
    /// scoreList takes the saved list itself, and the BGM volume is passed to the SoundManager
    /// created by the static constructor.
    /// </summary>
    public static void Init(SaveDataGlobal saveData) {
        playerName = saveData.playerName;
        posessionItemList = new List<Item>();
        depositedItemList = new List<Item>();
        foreach (SaveDataItem saveDataPosessionItem in saveData.posessionList) {
            Item posessionItem = SaveAndLoader.ConvertSaveDataToItem(saveDataPosessionItem);
            posessionItemList.Add(posessionItem);
        }
        foreach (SaveDataItem saveDataDepositedItem in saveData.depositedItemList) {
            Item depositedItem = SaveAndLoader.ConvertSaveDataToItem(saveDataDepositedItem);
            depositedItemList.Add(depositedItem);
        }
        money = saveData.money;
        IsInitDash = saveData.IsInitDash;
        IsInitTrap = saveData.IsInitTrap;
        IsInitReturn = saveData.IsInitReturn;
        IsInitStep = saveData.IsInitStep;
        IsInitStaff = saveData.IsInitStaff;
        IsInitPoison = saveData.IsInitPoison;
        IsInitHungry = saveData.IsInitHungry;
        IsInitMystery = saveData.IsInitMystery;
        IsInitDirectionChange = saveData.IsInitDirectionChange;
        IsRequestedReview = saveData.IsRequestedReview;
        scoreList = saveData.scoreList;
        SoundManager.SetBGMVolume(saveData.bgmVolume);
    }

    public static bool InTown() {
        return (playerPlace == Const.PlayerPlace.Town);
    }

    public static bool InDungeon() {
        return (playerPlace == Const.PlayerPlace.Dungeon);
    }

    public static void SetInTown() {
        playerPlace = Const.PlayerPlace.Town;
    }

    public static void SetInDungeon() {
        playerPlace = Const.PlayerPlace.Dungeon;
    }

    // エリア遷移（フェードアウト）
    // 画面遷移するスクリプトで、AddListener前にbannerViewを破棄しないと２重表示される。
    public static void ChangeScene(string sceneName, UnityAction fadeOutCallback = null, UnityAction fadeInCallback = null, bool isFadeInImmediate = false) {
        if (fadeInCallback == null) {fadeInCallback = () => {};}
        if (fadeOutCallback == null) {fadeOutCallback = () => {};}

        MyDebug.LogWarning("シーン遷移：元のシーンは" + SceneManager.GetActiveScene().name);
        // Leaving the Dungeon scene deletes dungeon save slot 0 before the fade starts, whatever
        // the target scene is.
        if (SceneManager.GetActiveScene().name == "Dungeon") {
            SaveAndLoader.DeleteDungeonSaveData(0);
        }
        GlobalFader.FadeOut(delegate() {
            // Banners are native overlays that belong to no scene, so they are destroyed before
            // loading. fadeOutCallback runs in the same frame as the load request, before
            // SceneManager.LoadScene completes on a later frame.
            GlobalData.RemoveAllBanner();
            SceneManager.LoadScene(sceneName);
            fadeOutCallback();
            GlobalFader.FadeIn(fadeInCallback);
        });
    }

    // ノッチを隠す
    public static void SetupNotch() {
        // Does nothing on devices without a notch. The background canvas is made once and kept,
        // but its camera is rebound on every call because Camera.main changes with each scene.
        if (Utility.IsNotch()) {
            
            if (notchBGCanvas == null) {                
                SetupNotchBG();
            }
            SetupNotchBGCamera();            
            
            // canvas擬きはnotchに隠れている分のマージンを貰えないので、指定する。
            NotchCanvas[] canvasList = UnityEngine.Object.FindObjectsOfType<NotchCanvas>();
            foreach (NotchCanvas canvas in canvasList) {
                RectTransform rectTransform = canvas.transform as RectTransform;
                // These anchors shrink each NotchCanvas vertically and keep its x anchors. A top
                // ratio of 0.05 gives anchorMax.y 0.95, and a bottom ratio of 0.03 gives
                // anchorMin.y 0.03.
                float topAnchor = 1 - Utility.GetTopNotchRatio();
                float bottomAnchor = Utility.GetBottomNotchRatio();                
                rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, bottomAnchor);
                rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, topAnchor);
            }
        }
    }

    public static void SetupNotchBG() {        
        notchBGCanvas = UnityEngine.Object.Instantiate<Canvas>(Resources.Load<Canvas>("Prefabs/NotchBGCanvas"));
        Object.DontDestroyOnLoad(notchBGCanvas);        
        SetupNotchBGCamera();
    }

    public static void SetupNotchBGCamera() {
        notchBGCanvas.worldCamera = Camera.main;
    }

    public static Canvas GetCanvas() {
        return canvas;
    }

    public static BannerData GetBannerData(BannerManager.MyAdId id) {
        // The indexer throws KeyNotFoundException for an id with no entry in the master banner
        // data.
        return bannerDataDic[id];
    }

    public static void AddBanner(BannerView bannerView) {
        bannerList.Add(bannerView);
    }

    public static void RemoveAllBanner() {
        // Each native view is destroyed before the list is cleared, so the list does not keep
        // destroyed views.
        bannerList.ForEach(v => v.Destroy());
        bannerList.Clear();
    }

    /// <summary>
    /// lastRewardedDateTime starts at MinValue, so this returns true until a reward time is
    /// recorded. For example, 60 seconds since the last reward gives false, and 90 or more gives
    /// true.
    /// </summary>
    public static bool IsPossibleRewardAd() {
        // 最後のリワードインタースティシャルから90秒経っていたらtrueを返却する。
        return (System.DateTime.Now - lastRewardedDateTime).TotalSeconds >= 90;
    }

    // ベストスコア更新
    public static bool IsHighScore(int score) {
        // The comparison is strictly greater, so matching the stored best does not count. This
        // method and SetScore use the current DungeonGlobal.difficultyType, while GetScore takes
        // the difficulty as an argument.
        return (score > scoreList[(int)DungeonGlobal.difficultyType]);
    }

    public static void SetScore(int score) {
        scoreList[(int)DungeonGlobal.difficultyType] = score;
    }

    public static int GetScore(Const.DifficultyType difficultyType) {
        return scoreList[(int)difficultyType];
    }
}
