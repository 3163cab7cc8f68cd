/*
 * Runs a timed loading screen: it shows a random tip the player can reroll with a button, animates
 * a two-frame walking enemy sprite, and counts down before switching to the Dungeon scene. Start
 * loads the sprites and then starts both coroutines, so the sprite array is filled before the walk
 * animation reads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TipsManager : MonoBehaviour
{
    [SerializeField]
    private Text tipsText;
    [SerializeField]
    private Button tipsChangeButton;
    [SerializeField]
    private Text counterText;

    /// <summary>
    /// With 10, the counter reads 9 down to 0, and the scene changes after ten seconds.
    /// </summary>
    private int wait_second = 10; // 広告を表示する秒数

    // 歩きキャラクター
    Sprite[] loadingCharacter;
    [SerializeField]
    private Image characterImage;
    private int characterSpriteIndex;

    // Start is called before the first frame update
    void Start()
    {
        // 歩きキャラクター
        int id = DungeonGlobal.GetRandomEnemyId();
        loadingCharacter = Resources.LoadAll<Sprite>("Enemy/" + id);
        characterSpriteIndex = 0;
        
        StartCoroutine(WaitAdDisplay());
        StartCoroutine(WalkCharacter());

        ChangeTips();

        tipsChangeButton.onClick.AddListener(ChangeTips);

        // 広告を表示(Medium)
        BannerManager.RequestBanner(BannerManager.MyAdId.TipsBannerMedium, null);
    }

    // Tipsを更新して表示
    private void ChangeTips()
    {
        TipsData todayTips = DungeonGlobal.GetRandomTips();
        // Turns literal backslash-n sequences in the tip text into real line breaks.
        tipsText.text = todayTips.description.Replace("\\n", "\n");
    }

    private IEnumerator WaitAdDisplay()
    {
        // 広告を表示する為にしばらく待つ
        for (int i = 0; i < wait_second; ++i)
        {
            // The last iteration shows 0 and still waits one second before the scene change.
            counterText.text = (wait_second - i - 1).ToString();
            yield return new WaitForSeconds(1.0f);
        }

        GlobalData.ChangeScene("Dungeon", null, null, false);
    }

    IEnumerator WalkCharacter()
    {
        // Loops until Unity stops the coroutine, such as when the object is destroyed.
        while (true) 
        {
            characterImage.sprite = loadingCharacter[characterSpriteIndex];
            // Alternates between 0 and 1, so the loaded set needs at least two sprites.
            characterSpriteIndex = (characterSpriteIndex + 1) % 2;
            yield return new WaitForSeconds(0.3f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
