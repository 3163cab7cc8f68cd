/*
 * Shows a floating damage or heal number, or a "miss" sprite, at a view position. Each child Image
 * under numbers acts as one digit slot. Start caches those slots and loads the ten digit sprites
 * and the miss sprite from Resources, so Show must not run before Start. Show places the object,
 * fills the slots, activates it and starts CAnimation. CAnimation bobs the number upward, hides
 * it, restores its position and then calls the optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DamageNumber : MonoBehaviour
{
    /// <summary>
    /// Index i holds the sprite loaded from "Numbers/no_" + i, so a digit's numeric value is also
    /// its index here.
    /// </summary>
    Sprite[] digitSprites = new Sprite[10];
    List<Image> digitList;
    [SerializeField]
    GameObject numbers;
    RectTransform rectTransform;

    Sprite missSprite;

    Color healColor;
    Color damageColor;

    UnityAction callback;

    void Start()
    {
        healColor = new Color(0.4f, 1.0f, 0.4f);
        damageColor = Color.white;
        digitList = new List<Image>();
        // Slot order follows the child order under numbers, and slot 0 shows the leftmost digit.
        foreach (Transform child in numbers.transform)
        {
            digitList.Add(child.GetComponent<Image>());
        }

        // 画像読み込み
        for(int i = 0; i < digitSprites.Length; i++)
        {
            digitSprites[i] = Resources.Load<Sprite>("Numbers/no_" + i);
        }
        missSprite = Resources.Load<Sprite>("Numbers/miss");
        rectTransform = GetComponent<RectTransform>();
        MyDebug.Log("digit:" + digitList.Count);
    }

    IEnumerator CAnimation()
    {
        // 揺れるアニメーション
        float[] positionLlist = new float[] {
            0.05f, 0.1f, 0.05f, -0.02f, -0.15f, -0.2f,
        };
        // Saved so the position can be put back after the object is hidden.
        var originPosition = rectTransform.anchoredPosition;
        for (int i = 0; i < positionLlist.Length; i++)
        {
            var yOff = positionLlist[i] + 0.2f;
            rectTransform.anchoredPosition = originPosition + new Vector2(0, yOff) * Utility.CellSize;
            yield return new WaitForSeconds(0.02f);
        }

        // Holds the last pose for 0.3 seconds after the six 0.02-second steps.
        yield return new WaitForSeconds(0.3f);

        gameObject.SetActive(false);

        rectTransform.anchoredPosition = originPosition;

        if (callback != null)
        {
            callback();
        }
    }

    public void Show(Vector2 viewPosition, int number, bool healFlag = false, UnityAction callback = null)
    {
        rectTransform.anchoredPosition = Utility.GetRawPosition(viewPosition, false);
        // A zero is shown as a miss rather than as the digit 0.
        if (number == 0)
        {
            SetMiss();
        }
        else
        {
            SetNumber(number, healFlag);
        }
        gameObject.SetActive(true);
        this.callback = callback;
        StartCoroutine(CAnimation());
    }

    void SetMiss()
    {
        foreach (Image digit in digitList)
        {
            digit.gameObject.SetActive(false);
        }

        digitList[0].sprite = missSprite;
        digitList[0].SetNativeSize();
        digitList[0].gameObject.SetActive(true);
        digitList[0].color = damageColor;
    }

    /// <summary>
    /// Maps character k of number.ToString() onto slot k and hides slots past the string length.
    /// For 57, slot 0 gets 5, slot 1 gets 7, and slots 2 and up are hidden. Heal numbers are tinted
    /// green and all others white.
    /// </summary>
    void SetNumber(int number, bool healFlag)
    {
        for(int i = 0; i < digitList.Count; i++)
        {
            var index = digitList.Count - i - 1;
            var digit = digitList[index];
            if(number.ToString().Length - 1 < index)
            {
                digit.gameObject.SetActive(false);
            }
            else
            {
                var tmp = int.Parse(number.ToString()[index].ToString());
                digit.sprite = digitSprites[tmp];
                digit.SetNativeSize();
                digit.gameObject.SetActive(true);
                if (healFlag)
                {
                    digit.color = healColor;
                }
                else
                {
                    digit.color = damageColor;
                }
            }
        }
    }
}
