/*
 * Builds and animates the end-of-dungeon result screen. Start turns run stats from DungeonGlobal
 * and the player into labelled scores, creates one row per score, sums the total, saves it on a
 * high score, then hides every element. A chain of coroutines reveals the parts in turn, each
 * starting the next: title, subtitle, score rows, total (with particles on a high score), then
 * buttons. Share captures the screen and shares it once the file exists; OK returns to the Town
 * scene.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SocialConnector;

public class ResultManager : MonoBehaviour
{
    [SerializeField] private PopupWindow popupWindow;
    [SerializeField] private Button shareButton, okButton;
    [SerializeField] private VerticalLayoutGroup resultScoreList;
    [SerializeField] private GameObject preafabResultParts;
    [SerializeField] private Text scoreText;
    [SerializeField] private Image titleImage;
    [SerializeField] private Image subtitleImage;
    [SerializeField] private Image memoryImage;
    [SerializeField] private Text totalScoreTitleText;
    [SerializeField] private GameObject particles;

    private int score;
    Player player;
    /// <summary>
    /// Set in Start and read by CAnimationTotalScore to decide whether the particles play.
    /// </summary>
    bool isHighScore;

    /// <summary>
    /// Screenshot file name; every path built below joins it to persistentDataPath.
    /// </summary>
    string ssImageName = "aaaaCapture.png";


    // Use this for initialization
    void Start()
    {
        isHighScore = false;
        player = DungeonGlobal.Player;

        // Falls back to a fresh Player so the scoring below can still run when none is set.
        if (player == null)
        {
            MyDebug.LogError("プレイヤーがない");
            player = new Player();
        }

        // Keys are the row labels and values the points; Add throws on a duplicate key, and each
        // label here starts with a different text.
        Dictionary<string, int> resultScoreDict = new Dictionary<string, int>();
        resultScoreDict.Add(DungeonGlobal.GetDungeonName() + "クリア", GetDungeonTypeScore());
        resultScoreDict.Add("レベル　" + WithParamColor(player.GetLevel()), GetPlayerLevelScore());
        resultScoreDict.Add("ちから　" + WithParamColor(player.GetMaxPower()), GetPlayerPowerScore());
        resultScoreDict.Add("所持アイテムの総額　" + WithParamColor(player.GetItemCellPriceSum() + "マニー"), GetPlayerItemPriceSumScore());
        resultScoreDict.Add("アイテムの持ち込み数　" + WithParamColor(DungeonGlobal.BringInItemNum), GetBringInItemScore());
        resultScoreDict.Add("倒した敵の数　" + WithParamColor(DungeonGlobal.defeatedEnemyNum), GetDefeatedEnemyScore());
        resultScoreDict.Add("経過ターン　" + WithParamColor(DungeonGlobal.elapsedTurn), GetElapseTurnScore());
        resultScoreDict.Add("経過時間　" + WithParamColor(GetElapseTime()), GetElapseTimeScore());

        score = 0;

        foreach (var resultScore in resultScoreDict)
        {
            // Each row prefab needs at least two Text children: the first gets the label, the
            // second the points as plain digits, which CAnimationResultScoreList later parses
            // back.
            var tmp = Instantiate(preafabResultParts);
            tmp.transform.SetParent(resultScoreList.transform, false);
            var arr = tmp.GetComponentsInChildren<Text>(true);
            arr[0].text = resultScore.Key;
            arr[1].text = resultScore.Value.ToString();
            score += resultScore.Value;
        }


        // The #,# format adds group separators, e.g. 1234567 shows as 1,234,567; a total of 0
        // would show as an empty string.
        scoreText.text = String.Format("{0:#,#}", score);
        if (GlobalData.IsHighScore(score))
        {
            isHighScore = true;
            GlobalData.SetScore(score);
            SaveAndLoader.SaveGlobalData();
        }
        shareButton.onClick.AddListener(Capture);
        okButton.onClick.AddListener(Close);


        // Everything starts hidden; the coroutine chain started next turns each part on in order.
        titleImage.gameObject.SetActive(false);
        subtitleImage.gameObject.SetActive(false);
        resultScoreList.gameObject.SetActive(false);
        totalScoreTitleText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        shareButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);


        StartCoroutine(CAnimationTitle());

        // Removes an old screenshot so the File.Exists poll in CWaitAndShare only ends once a new
        // capture is written.
        if (File.Exists(Application.persistentDataPath + @"/" + ssImageName))
        {
            File.Delete(Application.persistentDataPath + @"/" + ssImageName);
        }
    }

    IEnumerator CAnimationTitle()
    {
        // Waits two seconds, then plays the title's Appear animation; the subtitle step starts
        // from its completion callback.
        yield return new WaitForSeconds(2);
        titleImage.gameObject.SetActive(true);
        titleImage.GetComponent<AnimationHandler>().StartAnimation("Appear", () =>
        {
            StartCoroutine(CAnimationSubtitle());
        });
    }

    IEnumerator CAnimationSubtitle()
    {
        subtitleImage.gameObject.SetActive(true);
        // Drops alpha by 1 and then adds 0.2 five times, so an opaque image fades back in over
        // about 0.25 seconds.
        subtitleImage.color -= new Color(0, 0, 0, 1.0f);
        for (int i = 0; i < 5; i++)
        {
            subtitleImage.color += new Color(0, 0, 0, 0.2f);
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(CAnimationResultScoreList());
    }

    IEnumerator CAnimationResultScoreList()
    {
        // Offsets scaled by 20 below: each row label slides from x = -20 to 0 in six steps while
        // its alpha rises by 1/6 per step.
        List<float> positionList = new List<float>
        {
            -1.0f,
            -0.8f,
            -0.6f,
            -0.4f,
            -0.2f,
            0
        };

        resultScoreList.gameObject.SetActive(true);

        for (int i = 0; i < resultScoreList.transform.childCount; i++)
        {
            resultScoreList.transform.GetChild(i).gameObject.SetActive(true);
            var arr = resultScoreList.transform.GetChild(i).GetComponentsInChildren<Text>(true);
            var resultTitle = arr[0];
            var resultScore = arr[1];
            RectTransform resultTitleRT = resultTitle.transform as RectTransform;
            Transform resultScoreT = resultScore.transform;

            resultTitle.color -= new Color(0, 0, 0, 1.0f);
            resultTitle.gameObject.SetActive(true);
            for (int j = 0; j < positionList.Count; j++)
            {
                resultTitleRT.anchoredPosition = new Vector2(positionList[j] * 20.0f, resultTitleRT.anchoredPosition.y);
                resultTitle.color += new Color(0, 0, 0, 1.0f / positionList.Count);
                yield return new WaitForSeconds(0.05f);
            }

            // The text still holds the plain ToString digits set in Start, so parsing works before
            // it is reformatted.
            int tmpScore = int.Parse(resultScore.text);
            int countScore = 0;
            resultScore.text = countScore.ToString();
            resultScore.gameObject.SetActive(true);
            // Counts up in five equal integer steps, then sets the exact value to absorb rounding:
            // for 1234 each step adds 246, reaching 1230, and the final line shows 1,234. The zero
            // checks are needed because #,# formats 0 as an empty string.
            for (int j = 0; j < 5; j++)
            {
                countScore += tmpScore / 5;
                resultScore.text = countScore == 0 ? "0" : String.Format("{0:#,#}", countScore);
                yield return new WaitForSeconds(0.05f);
            }
            resultScore.text = tmpScore == 0 ? "0" : String.Format("{0:#,#}", tmpScore);

            yield return new WaitForSeconds(0.2f);
        }

        StartCoroutine(CAnimationTotalScore());
    }

    IEnumerator CAnimationTotalScore()
    {
        // After appearing from zero scale, the total shrinks from 1.4 to 1.0 over nine frames,
        // giving a pop-in effect.
        List<float> scaleList = new List<float>
        {
            1.4f,
            1.35f,
            1.3f,
            1.25f,
            1.2f,
            1.15f,
            1.1f,
            1.05f,
            1.0f
        };

        totalScoreTitleText.gameObject.SetActive(true);
        totalScoreTitleText.color -= new Color(0, 0, 0, 1.0f);
        for (int i = 0; i < 5; i++)
        {
            totalScoreTitleText.color += new Color(0, 0, 0, 0.2f);
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.3f);

        RectTransform scoreTextRT = scoreText.transform as RectTransform;
        scoreText.gameObject.SetActive(true);
        scoreTextRT.localScale = Vector3.zero;
        for (int i = 0; i < scaleList.Count; i++)
        {
            float scale = scaleList[i];
            scoreTextRT.localScale = new Vector3(scale, scale, scale);
            yield return new WaitForEndOfFrame();
        }

        if (isHighScore)
        {
            StartCoroutine(CParticles());
        }

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(CAnimationButton());
    }

    IEnumerator CAnimationButton()
    {
        List<float> scaleList = new List<float>
        {
            0.8f,
            1.2f,
            1.25f,
            1.3f,
            1.3f,
            1.25f,
            1.2f,
            1.1f,
            1.0f
        };

        RectTransform shareButtonRT = shareButton.transform as RectTransform;
        RectTransform okButtonRT = okButton.transform as RectTransform;
        // Buttons are scaled to zero before being activated so they never flash at full size.
        shareButtonRT.localScale = Vector3.zero;
        okButtonRT.localScale = Vector3.zero;
        shareButton.gameObject.SetActive(true);
        okButton.gameObject.SetActive(true);
        for (int i = 0; i < scaleList.Count; i++)
        {
            float scale = scaleList[i];
            shareButtonRT.localScale = new Vector3(scale, scale, scale);
            // Skipping the wait on the last step lets the OK button's animation begin in the same
            // frame the share button reaches 1.0.
            if (i != scaleList.Count - 1)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        for (int i = 0; i < scaleList.Count; i++)
        {
            float scale = scaleList[i];
            okButtonRT.localScale = new Vector3(scale, scale, scale);
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator CParticles()
    {
        particles.gameObject.SetActive(true);
        // Particles play for five seconds from activation before every child system is told to
        // stop.
        yield return new WaitForSeconds(5);
        var arr = particles.GetComponentsInChildren<ParticleSystem>();
        foreach (var par in arr)
        {
            par.Stop();
        }
    }

    /// <summary>
    /// Base points by difficulty: 10,000, 100,000 or 1,000,000; any other value scores 0.
    /// </summary>
    private int GetDungeonTypeScore()
    {
        switch (DungeonGlobal.difficultyType)
        {
            case Const.DifficultyType.Easy:
                return 10000;
            case Const.DifficultyType.Normal:
                return 100000;
            case Const.DifficultyType.Hard:
                return 1000000;
            default:
                return 0;
        }
    }

    private int GetPlayerLevelScore()
    {
        // Level cubed, e.g. level 10 gives 1,000.
        return (int)Mathf.Pow(player.GetLevel(), 3);
    }

    private int GetPlayerPowerScore()
    {
        // Power to the fourth, e.g. 20 gives 160,000.
        return (int)Mathf.Pow(player.GetPower(), 4);
    }

    private int GetPlayerItemPriceSumScore()
    {
        return player.GetItemCellPriceSum();
    }

    private int GetDefeatedEnemyScore()
    {
        return DungeonGlobal.defeatedEnemyNum * 100;
    }

    private int GetElapseTimeScore()
    {
        // Rewards deeper floors reached in less time, with the +1 keeping the divisor at least 1
        // at zero time: floor 10 after 3,600 seconds gives 300,000 / (60 + 1) = 4,918 with integer
        // division.
        return player.GetCurrentFloorNum() * 30000 / ((int)(Mathf.Sqrt(DungeonGlobal.elapsedTime)) + 1);
    }

    private int GetElapseTurnScore()
    {
        // Same shape for turns: floor 10 in 999 turns gives 30,000,000 / 1,000 = 30,000; the +1
        // keeps a zero turn count from dividing by zero.
        return player.GetCurrentFloorNum() * 3000000 / (DungeonGlobal.elapsedTurn + 1);
    }

    private int GetBringInItemScore()
    {
        var score = 0;

        // Fewer items brought in score more; six or more score 0.
        switch (DungeonGlobal.BringInItemNum)
        {
            case 0:
                score = 1000000;
                break;
            case 1:
                score = 100000;
                break;
            case 2:
                score = 50000;
                break;
            case 3:
                score = 10000;
                break;
            case 4:
                score = 5000;
                break;
            case 5:
                score = 1000;
                break;
            default:
                score = 0;
                break;
        }

        // Scaled down for easier difficulties: two items on Normal give 50,000 / 10 = 5,000, and
        // on Easy 500; Hard and any other difficulty keep the full value.
        switch (DungeonGlobal.difficultyType)
        {
            case Const.DifficultyType.Easy:
                score = score / 100;
                break;
            case Const.DifficultyType.Normal:
                score = score / 10;
                break;
            case Const.DifficultyType.Hard:
                break;
        }

        return score;
    }

    string GetElapseTime()
    {
        // Parts are joined without zero padding, so 3,725 seconds shows as 1:2:5; TimeSpan.Hours
        // leaves out whole days.
        var t = TimeSpan.FromSeconds(DungeonGlobal.elapsedTime);
        return t.Hours+":"+t.Minutes+":"+t.Seconds;
    }

    string WithParamColor(string str)
    {
        return @"<color=#ffde00>"+str+@"</color>";
    }

    string WithParamColor(int num)
    {
        return WithParamColor(num.ToString());
    }

    void Close()
    {
        GlobalData.ChangeScene("Town");
    }

    // Update is called once per frame
    void Update()
    {

    }

    void Capture()
    {
        File.Delete(Application.persistentDataPath + @"/" + ssImageName);
        // Sharing is left to CWaitAndShare, which polls until the capture file appears rather than
        // assuming it is written at once.
        ScreenCapture.CaptureScreenshot(ssImageName);
        StartCoroutine(CWaitAndShare());
    }

    IEnumerator CWaitAndShare()
    {
        int counter = 0;
        // Checks once per frame with no time limit, so the share call only runs after the file
        // exists.
        while (!File.Exists(Application.persistentDataPath + @"/" + ssImageName))
        {
            yield return new WaitForEndOfFrame();
            counter++;
        }

        SocialConnector.SocialConnector.Share(
        DungeonGlobal.GetDungeonName() + "クリア！",
            @"SCORE:"+score+"\n#勇者ああああの不思議なダンジョン",
            Application.persistentDataPath + @"/" + ssImageName);
    }
}
