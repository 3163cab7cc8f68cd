/*
 * Pools DamageEffect instances under this object and plays a chosen sprite set on a free instance.
 * A new instance is created when every pooled one is playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DamageEffectManager : MonoBehaviour
{
    [SerializeField]
    DamageEffect prefabDamageEffect;
    List<DamageEffect> damageEffectPool = new List<DamageEffect>();
    Dictionary<int, Sprite[]> sprites;

    void Start()
    {
        sprites = new Dictionary<int, Sprite[]>();
        // Loads sets 1 through 9 keyed by number, so effect_type must be 1..9 or the dictionary
        // lookup in Play throws. Start must have run before Play.
        for (int tmpInt = 1; tmpInt <= 9; tmpInt++) {
            sprites[tmpInt] = Resources.LoadAll<Sprite>("Effect/effect" + tmpInt);
        }
    }

    /// <summary>
    /// ダメージエフェクトを再生する
    /// </summary>
    /// <param name="viewPosition">viewの座標</param>
    /// <param name="effect_type">エフェクトの種類、1始まりの整数</param>
    /// <param name="color">色</param>
    public void Play(Vector2 viewPosition, int effect_type, Color color = default(Color))
    {
        // default(Color) is (0,0,0,0), so passing fully transparent black explicitly also gives
        // white.
        if (color == default(Color)) { color = Color.white; }
        DamageEffect effect = GetPlayableDamageEffect();
        effect.GetComponent<Image>().color = color;
        effect.Play(viewPosition, sprites[effect_type]);
    }

    DamageEffect GetPlayableDamageEffect() {
        DamageEffect toShow = null;
        foreach (DamageEffect tmpDE in damageEffectPool) {
            if (!tmpDE.isPlay) {
                toShow = tmpDE;
                break;
            }
        }
        if (toShow == null) {
            toShow = Instantiate(prefabDamageEffect);
            toShow.transform.SetParent(transform);
            // The scale is reset after reparenting so each instance keeps unit local scale under
            // this transform.
            toShow.transform.localScale = Vector3.one;
            damageEffectPool.Add(toShow);
        }
        return toShow;
    }
}
