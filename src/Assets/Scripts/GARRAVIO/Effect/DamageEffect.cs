/*
 * Plays a sprite sequence once at a UI position, showing one sprite every 0.02 seconds. It then
 * deactivates itself and clears isPlay so a pool can reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(Image))]
public class DamageEffect : MonoBehaviour
{
    Image image;
    bool isInit = true;
    public bool isPlay;
    
    void Init() {
        isInit = false;
        image = GetComponent<Image>();
    }

    IEnumerator CPlay(Sprite[] sprites)
    {
        foreach (Sprite sprite in sprites) {
            image.sprite = sprite;
            yield return new WaitForSeconds(0.02f);
        }
        gameObject.SetActive(false);
        isPlay = false;
    }

    public void Play(Vector2 viewPosition, Sprite[] sprites)
    {
        // A call made while the effect is still playing is ignored.
        if (isPlay) return;
        // The Image is fetched once, on the first Play.
        if (isInit) {
            Init();
        }
        isPlay = true;
        gameObject.SetActive(true);
        GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(viewPosition);
        StartCoroutine(CPlay(sprites));
    }
}
