/*
 * Wraps Unity IAP for a single consumable product, "dungeon_rebirth". The constructor registers it
 * and starts asynchronous initialization with this object as the listener, and OnInitialized
 * stores the controller. After that, BuyProduct saves one pair of callbacks and starts the
 * purchase. ProcessPurchase or OnPurchaseFailed then calls the matching callback and clears both,
 * so each purchase reports at most once.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;

public class MyIAPManager : IStoreListener {
    public bool IsInitalized {get; private set;}
    IStoreController controller;
    IExtensionProvider extensions;

    public MyIAPManager () {
        IsInitalized = false;

        // プロダクトの指定 & 初期化
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Id: IAP生成時に紐づけたProduct ID、type: 消費系(再度購入できるもの) or 非消費系(復元があるもの)
        builder.AddProduct("dungeon_rebirth", ProductType.Consumable);

        // 高額アイテム購入等、成功した後にしたい事
        successCallback = null;
        failedCallback = null;
        UnityPurchasing.Initialize(this, builder);
    }

    // 初期化成功時
    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        this.controller = controller;
        this.extensions = extensions;
        IsInitalized = true;
        MyDebug.Log("初期化成功");
    }

    // 初期化失敗時
    public void OnInitializeFailed (InitializationFailureReason error) {
        
    }

    UnityAction<PurchaseEventArgs> successCallback;
    UnityAction<Product, PurchaseFailureReason> failedCallback;
    // 消費、非消費系とも必ず呼ばれる。
    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e) {
        MyDebug.Log("購入終了");
        if (successCallback != null) { successCallback(e); }
        successCallback = null;
        failedCallback = null;
        // Complete tells Unity IAP that the consumable needs no further confirmation. Purchases
        // not started through BuyProduct, such as ones still pending at startup, arrive here with
        // no callback set.
        return PurchaseProcessingResult.Complete;
    }

    // 購入失敗時に呼ばれる。例：ネットを切る
    public void OnPurchaseFailed (Product i, PurchaseFailureReason p) {
        MyDebug.Log("購入失敗");
        if (failedCallback != null) { failedCallback(i, p); }
        successCallback = null;
        failedCallback = null;
    }

    // 購入処理の開始
    public void BuyProduct (UnityAction<PurchaseEventArgs> successCallback, UnityAction<Product, PurchaseFailureReason> failedCallback) {
        MyDebug.Log("購入処理");
        string productId = "dungeon_rebirth";
        // controller is assigned only in OnInitialized, so this must run after IsInitalized
        // becomes true. If the product is missing or unavailable, neither callback is invoked.
        Product product = controller.products.WithID(productId);
        // プロダクトが取得できているか確認する。一応取得できているか調べる。
        if (product != null && product.availableToPurchase) {
            this.successCallback = successCallback;
            this.failedCallback = failedCallback;
            MyDebug.Log("購入処理の開始");
            controller.InitiatePurchase(product);
        } else {
            MyDebug.Log("プロダクトが使用できません。" + productId);
        }
    }

    // InAppのアイテムの値段
    public string GetPriceText () {
        // IsInitalized is set only by OnInitialized, so after a failed initialization this keeps
        // returning an empty string.
        if (IsInitalized) {
            string productId = "dungeon_rebirth";
            return controller.products.WithID(productId).metadata.localizedPriceString;
        }
        return "";
    }
}
