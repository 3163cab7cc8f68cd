/*
 * Plays a sprite-sheet explosion on every Image in images at once, one sprite per fixed update,
 * with a brief flash and a jitter of shakeObjecct. Play positions the child named
 * ExplosionContainer, stores the callback and starts CAnimation. CAnimation finishes by restoring
 * the shake position, hiding the images and calling the callback directly, so Play needs a
 * non-null callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class ExplosionEffect : MonoBehaviour
{
    [SerializeField]
    List<Image> images;
    Sprite[] sprites;
    [SerializeField]
    Image flashImage;
    [SerializeField]
    RectTransform shakeObjecct;

    UnityAction callback;

    void Start()
    {
        sprites = Resources.LoadAll<Sprite>("Effect/effect_explosion");
        foreach(Image image in images)
        {
            image.gameObject.SetActive(false);
        }
    }

    IEnumerator CAnimation()
    {
        var originShakeObjectPosition = shakeObjecct.anchoredPosition;

        foreach (Image image in images)
        {
            image.gameObject.SetActive(true);
        }

        for (int i = 0; i < sprites.Length; i++)
        {
            // The flash is visible for frames 0 and 1 and hidden from frame 2 on.
            if(i == 0)
            {
                flashImage.gameObject.SetActive(true);
            }
            else if(i == 2)
            {
                flashImage.gameObject.SetActive(false);
            }

            // On even frames the shake target jumps to a new offset. Integer Random.Range excludes
            // its upper bound, so each axis moves by -2 to 2 units.
            if (i % 2 == 0)
            {
                shakeObjecct.anchoredPosition = originShakeObjectPosition + new Vector2(Random.Range(-2, 3), Random.Range(-2, 3));
            }

            foreach (Image image in images)
            {
                image.sprite = sprites[i];
            }

            // Frames advance on the physics step, not on rendered frames.
            yield return new WaitForFixedUpdate();
        }

        shakeObjecct.anchoredPosition = originShakeObjectPosition;

        foreach (Image image in images)
        {
            image.gameObject.SetActive(false);
        }

        callback();
    }

    public void Play(Vector2 viewPosition, UnityAction callback)
    {
        this.callback = callback;
        transform.Find("ExplosionContainer").GetComponent<RectTransform>().anchoredPosition = Utility.GetRawPosition(viewPosition, false);
        StartCoroutine(CAnimation());
    }
}
