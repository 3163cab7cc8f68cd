/*
 * Drives the town scene. It builds the player from global data and runs two endless coroutines: a
 * typewriter message and a two-frame person animation. ATownView screens are swapped through
 * Transition, which keeps a back stack. Views call back into this class for windows, popups, item
 * moves and money display, and item changes are saved through SaveAndLoader. It also lifts the
 * main panel above a bottom banner ad and shows a rewarded-video button when a check repeated
 * every second allows it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using GoogleMobileAds.Api;

public class TownManager : MonoBehaviour
{
    //地名テキスト
    [SerializeField]
    private SelectWindow selectWindow;
    [SerializeField]
    private Text textPlaceName;
    [SerializeField]
    private Text textPersonName;
    [SerializeField]
    private Text textPersonMessage;
    //各場所の人
    [SerializeField]
    private Image imagePerson;
    [SerializeField]
    private Image imageSymbol;
    //各場所で使うウィンドウ

    [SerializeField]
    private ItemListWindow itemListWindow;
    [SerializeField]
    private DungeonSelect dungoenSelect;
    [SerializeField]
    private GameObject posessionMoney;
    [SerializeField]
    public PopupWindow tmpPopup;

    [SerializeField]
    private GameObject mainPanel;
    [SerializeField]
    private GameObject bannerArea;
    [SerializeField]
    private Button rewardButton;
    [SerializeField]
    private GameObject loadingPanel;

    /// <summary>
    /// Data a view returns from SetupTownInfo. An empty string hides the place name, the person
    /// name box or the symbol, and a negative personSpriteNum hides the person.
    /// </summary>
    public class TownInfo {
        public string placeName;
        public string personName;
        public string personMessage;
        public string symbolName;
        public int personSpriteNum;
    }
    /// <summary>
    /// Views left by forward transitions; TransitionBack pops them.
    /// </summary>
    Stack<ATownView> townViewHistories;
    ATownView currentTownView;

    /// <summary>
    /// -1 means no person is shown, and CCharacter skips animating until a view sets a value of
    /// zero or more.
    /// </summary>
    int currentSpriteNum = -1;
    /// <summary>
    /// Each person uses two consecutive sprites: the base number plus 0 or 1.
    /// </summary>
    Sprite[] personsSprites;
    int currentSpriteAnimationNum;
    public Player player;
    // Start is called before the first frame update
    void Start()
    {
        loadingPanel.gameObject.SetActive(false);

        GlobalData.SetInTown();

        player = new Player();
        player.itemList = GlobalData.posessionItemList;

        UpdatePosessionMoney();        
        personsSprites = Resources.LoadAll<Sprite>("Player/people");

        townViewHistories = new Stack<ATownView>();
        currentTownView = null;

        StartCoroutine(CMessage());
        StartCoroutine(CCharacter());
        // On the first transition there is no current view and the history is empty, so nothing is
        // pushed and no back link is set up.
        Transition(new ViewTown());

        BannerManager.RequestBanner(BannerManager.MyAdId.TownBannerBottom);
        float contentsAreaHeight = Utility.GetContentsArea().y;
        var mainPanelRectTransform = mainPanel.transform as RectTransform;
        Transform bannerAreaTransform = bannerArea.transform;
        // Raises the panel's bottom anchor to the banner's share of the content height. For
        // example, banner height 50 at DPI scale 2 with 1000 units of content height gives
        // anchorMin.y 0.1.
        mainPanelRectTransform.anchorMin = new Vector2(mainPanelRectTransform.anchorMin.x, AdSize.Banner.Height * Utility.GetScalingByDPI() / contentsAreaHeight);

        rewardButton.onClick.AddListener(ShowRewardAd);
        // The button stays hidden until UpdateRewardTimePossible finds an ad allowed.
        rewardButton.gameObject.SetActive(false);
        StartCoroutine(UpdateRewardTimePossible());

        GlobalData.SoundManager.Play("town");
    }

    IEnumerator CCharacter() {
        while (true) {
            if (currentSpriteNum >= 0) {
                // Toggles 0, 1, 0, … so the person alternates between two frames every 0.4
                // seconds.
                currentSpriteAnimationNum = (currentSpriteAnimationNum + 1) % 2;
                SetSprite(currentSpriteNum);
            }
            yield return new WaitForSeconds(0.4f);
        }
    }

    string currentMessage = "";
    IEnumerator CMessage() {
        while (true) {
            // Moves one character from the pending text to the shown text every two fixed-update
            // steps. SetMessage clears the shown text and replaces the pending text, so a new
            // message restarts the effect.
            while (currentMessage != "") {
                string tmpString = currentMessage.Substring(0, 1);
                currentMessage = currentMessage.Substring(1);
                textPersonMessage.text += tmpString;
                yield return new WaitForFixedUpdate();
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForFixedUpdate();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetupView(List<SelectWindow.NameAndAction> nameAndActions, TownInfo townInfo) {
        selectWindow.Clear();
        selectWindow.Open(nameAndActions);

        textPlaceName.gameObject.SetActive(townInfo.placeName != "");
        textPlaceName.text = townInfo.placeName;
        textPersonName.transform.parent.gameObject.SetActive(townInfo.personName != "");
        textPersonName.text = townInfo.personName;
        // Rebuilds the name box's parent layout immediately so its size fits the new name this
        // frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)textPersonName.transform.parent.parent);

        SetMessage(townInfo.personMessage);
        SetMapSymbol(townInfo.symbolName);

        currentSpriteNum = townInfo.personSpriteNum;
        SetSprite(currentSpriteNum);
    }

    public void SetMapSymbol(string symbolName) {
        imageSymbol.gameObject.SetActive(symbolName != "");
        imageSymbol.sprite = Resources.Load<Sprite>("Field/" + symbolName);
    }
    public void SetSprite(int spriteNum) {
        imagePerson.gameObject.SetActive(spriteNum >= 0);
        if (spriteNum >= 0) {
            // The index is the base number plus the current frame. For example, sprite number 4
            // shows sprites 4 and 5 in turn.
            imagePerson.sprite = personsSprites[spriteNum + currentSpriteAnimationNum];
        }
    }
    public void SetMessage(string message) {
        textPersonMessage.text = "";
        this.currentMessage = message;
    }

    /// <summary>
    /// Steps run in this order: finish the old view, init the new one, push the old one unless
    /// returning from history, add a back link if any history remains, then show the new view.
    /// </summary>
    public void Transition(ATownView townView, bool isHistory = false)
    {
        if (currentTownView != null)
        {
            currentTownView.Fin();
        }

        townView.Init(this);

        if (currentTownView != null && !isHistory)
        {
            townViewHistories.Push(currentTownView);
        }

        // After TransitionBack pops the last entry, Count is 0, so the root view gets no back
        // link.
        if (townViewHistories.Count >= 1)
        {
            townView.SetupBackLink();
        }
        townView.Show();
        currentTownView = townView;
    }

    public void TransitionBack()
    {
        // Stack.Pop throws InvalidOperationException on an empty history, so this needs at least
        // one pushed view. Passing true keeps the popped view from being pushed again.
        Transition(townViewHistories.Pop(), true);
    }

    public ItemListWindow GetItemListWindow() {
        return itemListWindow;
    }

    public DungeonSelect GetDungeonSelect() {
        return dungoenSelect;
    }

    public void GoToDungeon(Const.DifficultyType difficultyType) {
        GlobalData.selectedDifficultyType = difficultyType;
        GlobalData.ChangeScene("Tips");
    }

    public GameObject GetPosessionMoneyObject() {
        return posessionMoney;
    }

    public void UpdatePosessionMoney() {
        this.posessionMoney.GetComponentInChildren<Text>().text = GlobalData.money.ToString();
    }

    /// <summary>
    /// Returns false with nothing changed when the player is at item capacity; otherwise it adds
    /// the item and saves.
    /// </summary>
    public bool AddItem(Item item) {
        if (player.IsItemListLimit()) {
            return false;
        }
        player.AddItem(item);
        SaveAndLoader.SaveGlobalData();
        return true;
    }

    public bool RemoveItem(Item item) {
        if (player.HasItem(item)) {
            player.RemoveItem(item);
            SaveAndLoader.SaveGlobalData();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the player's capacity is checked. On success the item moves from the storage list to
    /// the player, and the result is saved.
    /// </summary>
    public bool WithdrawStorageItem(Item item) {
        if (player.IsItemListLimit()) {
            return false;
        }
        player.AddItem(item);
        GlobalData.depositedItemList.Remove(item);
        SaveAndLoader.SaveGlobalData();
        return true;
    }

    public bool DepositStorageItem(Item item) {
        // Storage holds at most 30 items. At 30 the deposit is refused and nothing changes.
        if (GlobalData.depositedItemList.Count < 30) {
            player.RemoveItem(item);
            GlobalData.depositedItemList.Add(item);
            SaveAndLoader.SaveGlobalData();
            return true;
        }
        return false;
    }

    public void OpenPopup(string title, string description, UnityEngine.Events.UnityAction callback = null) {
        if (callback != null) {
            // The callback is registered on the shared tmpPopup before it opens.
            tmpPopup.AddCloseListener(callback);
        }
        tmpPopup.Open(title, description);
    }

    public void ShowRewardAd() {
        // The loading panel stays visible until the second handler below hides it.
        loadingPanel.gameObject.SetActive(true);
        //リワードを受け取った直後にリワード用ボタンを押せなくする
        rewardButton.onClick.RemoveAllListeners();

        BannerManager.RequestReward(BannerManager.MyAdId.TownReard, delegate (object sender, Reward args) {
            string type = args.Type;
            double amount = args.Amount;
            // The amount is cast to int, which drops any fraction; for example, 10.7 adds 10.
            GlobalData.money += (int)amount;
            GlobalData.lastRewardedDateTime = System.DateTime.Now;
            SaveAndLoader.SaveGlobalData();
            tmpPopup.Open("リワード獲得", amount + type +"を獲得しました。");
            tmpPopup.AddCloseListener(delegate
            {
                UpdatePosessionMoney();
                // The button hides only once the reward popup is closed.
                rewardButton.gameObject.SetActive(false);
            });
        }, delegate(object sender, EventArgs args) {
            // This handler undoes the loading state: it resumes BGM, hides the panel and
            // re-attaches ShowRewardAd, which was removed above.
            GlobalData.SoundManager.ContinueBGM();
            loadingPanel.gameObject.SetActive(false);
            rewardButton.onClick.AddListener(ShowRewardAd);

        });
        // Waits each frame until the ad reports loaded, then stops BGM and shows it.
        StartCoroutine(CShowRewardAd(BannerManager.rewardBasedVideo));
    }

    public IEnumerator CShowRewardAd( RewardBasedVideoAd rewardBasedVideoAd) {
        while (true) {
            if (rewardBasedVideoAd.IsLoaded()) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        GlobalData.SoundManager.StopBGM();
        rewardBasedVideoAd.Show();
    }

    private IEnumerator UpdateRewardTimePossible() {
        while (true) {
            // Checked once per second. This loop only turns the button on; it is turned off after
            // a reward popup closes.
            if (GlobalData.IsPossibleRewardAd()) {
                rewardButton.gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(1);
        }
    }
}
