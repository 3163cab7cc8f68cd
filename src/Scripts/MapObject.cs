/*
 * Holds a map object's integer grid position and its UI Image, and drives the small status-effect
 * icon drawn on that image. The base class stores no effects: GetStatusEffectList returns a fresh
 * empty list, so every lookup finds nothing until a subclass overrides it along with the Set and
 * Remove methods. Icon updates run from the parameterless ChangeStatusEffectSprite through
 * InitStatusEffectImage, which creates the icon once under the image, to the per-type overload,
 * which picks a sprite and flips a shared two-frame counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// マップ上オブジェクトクラス
/// </summary>
public class MapObject
{
    protected int x; // x位置
    protected int y; // y位置
    protected Image prefabImage;
    protected Image image;

    /// <summary>
    /// Created lazily by InitStatusEffectImage and null until then; while it is null the per-type
    /// sprite change does nothing.
    /// </summary>
    public Image statusEffectImage;
    /// <summary>
    /// Frame offset, 0 or 1, added to the per-type base sprite index and flipped after each sprite
    /// change.
    /// </summary>
    public int currentEffectSpriteNum;

    /// <summary>
    /// プレハブ取得
    /// </summary>
    /// <returns>プレハブ</returns>
    public Image GetPrefab()
    {
        return this.prefabImage;
    }

    /// <summary>
    /// キャラクター画像取得
    /// </summary>
    /// <returns>画像</returns>
    public Image GetImage()
    {
        return this.image;
    }

    public void SetImage(Image image)
    {
        this.image = image;
    }

    /// <summary>
    /// 位置情報セット
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public void SetPosition(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Casting truncates toward zero, so (3.7, -0.5) is stored as (3, 0).
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        this.x = (int)position.x;
        this.y = (int)position.y;
    }

    public Vector2 GetPosition()
    {
        return new Vector2(x, y);
    }

    public int GetX()
    {
        return this.x;
    }
    public int GetY()
    {
        return this.y;
    }

    public void Show()
    {
        // Requires an image set through SetImage; with a null image this dereference throws, and
        // Hide behaves the same way.
        this.image.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.image.gameObject.SetActive(false);
    }

    /// <summary>
    /// ステータス異常アイコンの初期化
    /// </summary>
    public void InitStatusEffectImage()
    {
        // The null guard turns repeat calls into no-ops, so the icon is instantiated only once per
        // object. The image must already be set, because the icon is parented to its transform.
        if (statusEffectImage == null)
        {
            Image masterImage = Resources.Load<Image>("Prefabs/IconStatus");
            this.statusEffectImage = Instantiator.Do<Image>(masterImage);
            this.statusEffectImage.transform.SetParent(this.GetImage().transform);
            // Fixed offset of the icon from the parent image's anchor, in UI units.
            this.statusEffectImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(47.42f, 55.40f);
        }
    }

    /// <summary>
    /// ステータス異常アイコンの変更
    /// </summary>
    public void ChangeStatusEffectSprite()
    {
        var statusEffectList = GetStatusEffectList();
        // The starting frame is captured so every effect in the loop draws with the same frame;
        // without the reset at the top of each pass the counter would flip between effects. Each
        // pass overwrites the same icon, so the last effect in the list decides what is shown. An
        // empty list leaves both the icon and the counter unchanged.
        var spriteNum = currentEffectSpriteNum;

        foreach (var statusEffect in statusEffectList)
        {
            currentEffectSpriteNum = spriteNum;
            InitStatusEffectImage();
            ChangeStatusEffectSprite(statusEffect.effectType);
        }
    }

    /// <summary>
    /// ステータス異常を持っているかどうか返します
    /// </summary>
    /// <param name="effectType"></param>
    /// <returns></returns>
    public bool hasStatusEffect(Const.ItemEffectType effectType)
    {
        // On the base class this is always false, because the list is empty.
        return GetStatusEffect(effectType) != null;
    }

    /// <summary>
    /// ステータス異常アイコンの変更
    /// </summary>
    /// <param name="effectType"></param>
    public void ChangeStatusEffectSprite(Const.ItemEffectType effectType)
    {
        // The sprite array holds two frames per effect, addressed as base index plus
        // currentEffectSpriteNum. For example, Sleep with the counter at 1 shows sprite 5, then
        // the counter becomes 0, so the next call shows sprite 4. Types with no assignment here
        // keep base 0, the same pair that Slow uses.
        int statusEffectNum = 0;

        switch (effectType)
        {
            case Const.ItemEffectType.Slow:
                statusEffectNum = 0;
                break;
            case Const.ItemEffectType.Sleep:
                statusEffectNum = 4;
                break;
            case Const.ItemEffectType.Confuse:
                statusEffectNum = 2;
                break;
            case Const.ItemEffectType.Dark:
                statusEffectNum = 6;
                break;
            case Const.ItemEffectType.Escape:
                statusEffectNum = 8;
                break;
            case Const.ItemEffectType.Charm:
                statusEffectNum = 10;
                break;
            case Const.ItemEffectType.Sealed:
                statusEffectNum = 12;
                break;
            case Const.ItemEffectType.Haste:
                statusEffectNum = 14;
                break;
            case Const.ItemEffectType.Transform:
                statusEffectNum = 16;
                break;
            case Const.ItemEffectType.Poison:
                break;
            case Const.ItemEffectType.Duplicate:
                break;
            case Const.ItemEffectType.Return:
                break;
            case Const.ItemEffectType.Drain:
                break;
            default:
                break;
        }

        if (statusEffectImage != null)
        {
            statusEffectImage.gameObject.SetActive(true);
            // GetStatusEffect returns null when this object lacks the effect, so only effects
            // present in the list may be passed. The effect's sprite array must also reach index
            // statusEffectNum + 1.
            this.statusEffectImage.sprite = GetStatusEffect(effectType).sprite[statusEffectNum + currentEffectSpriteNum];

            // Successive calls alternate the counter 0, 1, 0, 1.
            currentEffectSpriteNum = (currentEffectSpriteNum + 1 ) % 2;
        }
    }

    /// <summary>
    /// ステータス異常リスト取得
    /// </summary>
    /// <returns></returns>
    public virtual List<StatusEffect> GetStatusEffectList()
    {
        // 派生クラス Player, Enemy はステータス異常リストを保存しているのでそちらがオーバーライド
        return new List<StatusEffect>();
    }

    /// <summary>
    /// ステータス異常を取得します
    /// </summary>
    /// <param name="effectType"></param>
    /// <returns></returns>
    public StatusEffect GetStatusEffect(Const.ItemEffectType effectType)
    {
        // Returns the first effect with a matching type, or null when none matches.
        return this.GetStatusEffectList().Find((v) => v.effectType == effectType);
    }

    /// <summary>
    /// ステータス異常付与
    /// </summary>
    public virtual bool SetStatusEffect(Const.ItemEffectType effectType, int turnCount = 5)
    {
        // 派生クラス Player, Enemy はステータス異常リストを保存しているのでそちらがオーバーライド
        return false;
    }
    public virtual void RemoveAllStatusEffect()
    {
        // 派生クラス Player, Enemy はステータス異常リストを保存しているのでそちらがオーバーライド
    }

    public virtual void RemoveStatusEffect(Const.ItemEffectType effectType)
    {
        // 派生クラス Player, Enemy はステータス異常リストを保存しているのでそちらがオーバーライド
    }
}
