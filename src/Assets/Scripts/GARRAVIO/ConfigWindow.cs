/*
 * Shows a volume settings popup. Its slider sets the sound manager's BGM volume live, and global
 * data is saved when the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigWindow : MonoBehaviour
{
    [SerializeField]
    private PopupWindow popup;
    [SerializeField]
    private Slider bgmSlider;

    Item item;

    void Awake()
    {
    }

    /// <summary>
    /// ウィンドウを開く
    /// </summary>
    public void Open(UnityEngine.Events.UnityAction callback, bool isInit = false) {

        // コールバックメソッドの登録と、BGMスライダーのリスナー登録
        popup.AddCloseListener(callback);
        popup.AddCloseListener(SaveBGMVolume);
        // Clearing the listeners first keeps repeated Open calls from stacking slider handlers.
        this.bgmSlider.onValueChanged.RemoveAllListeners();
        this.bgmSlider.onValueChanged.AddListener((num)=> {
            SettingBGMVolume(num);
        });

        // This is set after the listener is attached. If the value changes, the slider fires
        // onValueChanged, which writes the same current volume back.
        bgmSlider.value = GlobalData.SoundManager.GetBGMVolume();
        // ウィンドウを表示
        popup.Open("音量設定", "説明");
    }

    /// <summary>
    /// BGMボリューム設定
    /// </summary>
    public void SettingBGMVolume(float num)
    {
        GlobalData.SoundManager.SetBGMVolume(num);
    }

    /// <summary>
    /// BGMボリューム設定登録
    /// </summary>
    public void SaveBGMVolume()
    {
        SaveAndLoader.SaveGlobalData();
    }

    /// <summary>
    /// ウィンドウを閉じる
    /// </summary>
    public void Close() {
        popup.Close();
    }
    public void AddCloseListener(UnityEngine.Events.UnityAction unityAction) {
        popup.AddCloseListener(unityAction);
    }
}
