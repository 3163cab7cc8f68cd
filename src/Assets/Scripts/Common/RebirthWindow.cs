/*
 * Drives the death popup, which offers a paid revive, a paid return, or giving up. Open creates a
 * new purchase manager and waits frame by frame until it reports that it is initialized, then adds
 * the buttons and opens the shared popup. Rebirth waits the same way and then starts the purchase.
 * Each choice closes the popup and runs its next step from a close listener, so that step runs
 * after the close animation has destroyed the old buttons. The stored callback receives the chosen
 * type when the flow ends.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class RebirthWindow : MonoBehaviour {
    [SerializeField]
    PopupWindow popup;

    public enum RebirthType {
        None,
        Continue,
        Return,
    }

    UnityAction<RebirthType> callback;
    RebirthType rebirthType;

    MyIAPManager myIAPManager;
    //ボタンが押せるかのフラグ
    bool isClicking;

    void Awake () {

    }

    public void Open (UnityAction<RebirthType> callback) {
        myIAPManager = new MyIAPManager ();
        isClicking = false;
        rebirthType = RebirthType.None;
        this.callback = callback;
        gameObject.SetActive (true);

        //復帰用ボタンは初期化が終わるまで非表示
        gameObject.transform.GetChild (0).gameObject.SetActive (false);
        gameObject.transform.GetChild (1).gameObject.SetActive (false);
        StartCoroutine (COpenPopup ());
    }

    public void OpenConfirmRetirePopup () {
        popup.AddButton ("はい").onClick.AddListener (() => {
            popup.AddCloseListener (() => {
                // Open resets rebirthType to None and only Rebirth sets another value, so giving
                // up reaches the callback with None.
                callback (rebirthType);
            });

            popup.Close ();
        });

        popup.AddButton ("いいえ").onClick.AddListener (() => {
            popup.AddCloseListener (() => {
                // Answering no rebuilds the whole death popup, including a new purchase manager.
                Open (callback);
            });

            popup.Close ();
        });

        popup.Open ("確認", "諦めると現在持っているアイテムとマニーはすべて無くなります。よろしいですか？", new Color (), false);
    }

    public void Rebirth (RebirthType rebirthType) {
        isClicking = true;
        MyDebug.Log ("課金処理開始");
        this.rebirthType = rebirthType;
        StartCoroutine (CPurchase ());
    }

    //購入に成功したらコールバックを呼び出して終了
    public void SuccessPurchase (PurchaseEventArgs e) {
        isClicking = false;

        popup.AddCloseListener (() => {
            callback (rebirthType);
        });

        popup.Close ();
    }

    //購入に失敗したらもう一度ボタンを表示するだけ
    public void FailedPurchase (Product i, PurchaseFailureReason p) {
        isClicking = false;
        popup.AddCloseListener (() => {
            // Shows the enum name of the failure reason in a plain popup; closing that popup
            // reopens the death window.
            popup.Open ("購入に失敗しました", p.ToString ());
            popup.Rebuild ();

            popup.AddCloseListener (() => {
                Open (callback);
            });
        });
        popup.Close ();
    }

    public void Close () {
        popup.Close ();
        callback = null;
    }

    public void AddCloseListener (UnityAction unityAction) {
        popup.AddCloseListener (unityAction);
    }

    private System.Collections.IEnumerator CPurchase () {
        while (true) {

            // Checks once per frame with no limit; the loop ends only when initialization
            // succeeds.
            if (myIAPManager.IsInitalized) {
                MyDebug.Log ("初期化成功したので購入");
                myIAPManager.BuyProduct (SuccessPurchase, FailedPurchase);
                break;
            } else {
                yield return new WaitForEndOfFrame ();
            }
        }
    }

    private System.Collections.IEnumerator COpenPopup () {
        while (true) {
            if (myIAPManager.IsInitalized) {
                gameObject.transform.GetChild (0).gameObject.SetActive (true);
                gameObject.transform.GetChild (1).gameObject.SetActive (true);

                string priceText = myIAPManager.GetPriceText ();
                popup.AddButton ("復活\n" + priceText).onClick.AddListener (() => {
                    Rebirth (RebirthType.Continue);
                });

                popup.AddButton ("帰還\n" + priceText).onClick.AddListener (() => {
                    Rebirth (RebirthType.Return);
                });

                popup.AddButton ("諦める").onClick.AddListener (() => {
                    popup.AddCloseListener (OpenConfirmRetirePopup);
                    popup.Close ();
                });

                // The close button is hidden here and background taps are disabled in the Open
                // call, so the popup can only be left through one of the three added buttons.
                popup.HideCloseButton ();
                popup.SetButtonArialFont ();
                popup.Open ("死んでしまいました", "<color=#88aaff>復活</color> HP、満腹度、ちからを全回復した状態で\n復活する。\n<color=#88aaff>帰還</color> 村へアイテムとマニーを持ち帰る。", new Color (), false);
                break;
            } else {
                yield return new WaitForEndOfFrame ();
            }
        }
    }
}
