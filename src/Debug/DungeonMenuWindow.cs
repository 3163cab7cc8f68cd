/*
 * Builds the in-dungeon menu on a shared PopupWindow. Open adds buttons for retire, volume
 * settings and privacy policy, then opens the popup with the status summary from GetMenuString.
 * Retire marks the run as retired, empties the carried items, saves global data, deletes the
 * dungeon save and loads the Town scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;


public class DungeonMenuWindow : MonoBehaviour
{
    [SerializeField]
    PopupWindow popup;
    [SerializeField]
    PlayerNameWindow playerNameWindow;
    [SerializeField]
    ConfigWindow configWindow;

    void Start() 
    {
        gameObject.SetActive(false);
    }

    public void Open(Player player)
    {
        var buttonRetire = popup.AddButton("リタイア");
        var buttonConfig = popup.AddButton("音量設定");
        var buttonPrivacyPolicy = popup.AddButton("プライバシー\nポリシー", true);
        buttonRetire.onClick.AddListener(Retire);
        buttonConfig.onClick.AddListener(delegate
        {
            // The settings window is opened with an empty callback, so closing it triggers nothing
            // further here.
            configWindow.Open(delegate () { }, false);
        });
        buttonPrivacyPolicy.onClick.AddListener(delegate
        {
            Application.OpenURL("https://dungeon-game.example/privacy_policy");
        });
        popup.Open("メニュー",GetMenuString(player));
        popup.Rebuild();
    }

    public void Rename()
    {
        playerNameWindow.Open(delegate
        {
        });
    }

    public void Retire()
    {
        // The carried items are emptied before SaveGlobalData runs, so the save is written after
        // the list is cleared. The dungeon save is then deleted before the scene change.
        GlobalData.playerReturnType = Const.PlayerReturnType.Retire;
        GlobalData.posessionItemList.Clear();

        // 固有データを保存
        SaveAndLoader.SaveGlobalData();

        // ダンジョンのデータを削除
        SaveAndLoader.DeleteDungeonSaveData();

        GlobalData.ChangeScene("Town");
    }

    /// <summary>
    /// Returns four lines separated by \n, each a rich-text colored label followed by a value:
    /// dungeon name, power as current/max, money earned and experience earned.
    /// </summary>
    public string GetMenuString(Player player)
    {
        string str = "";

        // 現在のダンジョン
        str += "<color=#88aaff>ダンジョン</color>　" + DungeonGlobal.GetDungeonName();

        // 現在のちから
        str += "\n<color=#88aaff>ちから　　</color>　" + player.GetPower() + "/" + player.GetMaxPower();

        // 獲得マニー
        str += "\n<color=#88aaff>獲得マニー</color>　" + player.GetPlayerStatus().money + "マニー";

        // 獲得経験値
        str += "\n<color=#88aaff>獲得経験値</color>　" + player.GetPlayerStatus().experience;

        return str;
    }

    public void Close()
    {
        popup.Close();
    }
}
