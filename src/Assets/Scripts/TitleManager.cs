/*
 * Runs the title screen: Start loads the player sprite sheet, wires the start and delete buttons,
 * plays the main theme and starts a looping two-frame character animation. Tapping start goes
 * straight to the Town scene when save slot 0 holds no dungeon data. Otherwise a popup asks
 * whether to continue: yes moves to the Tips scene, and no opens a confirmation that deletes the
 * slot before going to town.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleManager : MonoBehaviour
{
    [SerializeField] Button startButton;
    [SerializeField] PopupWindow popup;
    [SerializeField] PopupWindow confirmPopup;

    [SerializeField] Button deleteButton;

    [SerializeField] PlayerNameWindow playerNameWindow;

    /// <summary>
    /// Frames of the loaded sheet that the character alternates between.
    /// </summary>
    int[] characterSpriteIndexList = new int[]
    {
        6,14
    };
    Sprite[] characterSprites;
    
    int characterSpriteIndex = 0;

    [SerializeField] Image characterImage;

    [SerializeField] Text tapStartText;
    // Use this for initialization
    void Start()
    {
        characterSprites = Resources.LoadAll<Sprite>("Player/player");
        characterSpriteIndex = 0;
        startButton.onClick.AddListener(JudgeTownOrDungeon);
        deleteButton.onClick.AddListener(DeleteGlobalData);
        popup.HideCloseButton();
        confirmPopup.HideCloseButton();
        GlobalData.SoundManager.Play("main_theme");

        StartCoroutine(CMoveCharacter());
    }

    System.Collections.IEnumerator CMoveCharacter()
    {
        while (true)
        {
            characterImage.sprite = characterSprites[characterSpriteIndexList[characterSpriteIndex]];
            // Wraps with modulo, so the frames go 6, 14, 6, ... every 0.3 seconds.
            characterSpriteIndex = (characterSpriteIndex + 1)%characterSpriteIndexList.Length;
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Clears the global dungeon data, not a save slot, and relabels the button to confirm it.
    /// </summary>
    void DeleteGlobalData()
    {
        SaveAndLoader.DeleteDungeonGlobalData();
        deleteButton.GetComponentInChildren<Text>().text = "Delete Complete.";
    }

    void JudgeTownOrDungeon()
    {
        var yesButton = popup.AddButton("はい");
        yesButton.onClick.AddListener(() =>
        {
            popup.Close();
            GoToDungeon();
        });

        var noButton = popup.AddButton("いいえ");
        noButton.onClick.AddListener(() =>
        {
            // Registered before Close so the confirmation opens only after this popup has closed.
            popup.AddCloseListener(ShowConfirmPopup);
            popup.Close();
        });

        if (SaveAndLoader.IsDungeonSaveDataExist(0))
        {
            popup.Open("セーブデータがあります", "つづきから開始しますか？");
        }
        else
        {
            GoToTown();
        }
    }

    void ShowConfirmPopup()
    {
        var yesButton = confirmPopup.AddButton("はい");
        yesButton.onClick.AddListener(() =>
        {
            confirmPopup.Close();
            SaveAndLoader.DeleteDungeonSaveData(0);
            GoToTown();
        });
        var noButton = confirmPopup.AddButton("いいえ");
        noButton.onClick.AddListener(() =>
        {
            confirmPopup.Close();
        });
        confirmPopup.Open("確認", "ダンジョンのデータはすべて失われますがよろしいですか？");
    }

    void GoToDungeon()
    {
        tapStartText.GetComponent<Animator>().SetTrigger("BlinkFast");
        // Dropping the listeners keeps further taps from starting a second scene change.
        startButton.onClick.RemoveAllListeners();
        GlobalData.ChangeScene("Tips", null, null, true);
    }

    void GoToTown()
    {
        tapStartText.GetComponent<Animator>().SetTrigger("BlinkFast");
        startButton.onClick.RemoveAllListeners();
        GlobalData.ChangeScene("Town");
    }

    // Update is called once per frame
    void Update()
    {

    }

    void GoToTownDirectly()
    {
        GoToTown();
    }
}
