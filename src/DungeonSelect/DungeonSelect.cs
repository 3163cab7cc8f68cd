/*
 * Builds one button per dungeon type at Start and tracks which one the player picked. Descriptors
 * and buttons are added in the same order, so a button's index in dungeonButtonList is also its
 * descriptor's index. Selecting a button highlights it and passes its description to the onSelect
 * callback set by Init. The decision button passes the selected index to onExec; this is still -1
 * if nothing was chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class DungeonSelect : MonoBehaviour
{
    class DungeonDescriptor
    {
        public string name;
        public string description;
        public int score;
    }

    /// <summary>
    /// -1 means no dungeon has been selected yet.
    /// </summary>
    int selectedButtonIndex = -1;
    List<DungeonDescriptor> dungeonDescriptorList;
    List<Button> dungeonButtonList;

    [SerializeField]
    Button prefabDungeonButton;
    [SerializeField]
    Button decisionButton;

    UnityAction<string> onSelect;
    UnityAction<int> onExec;

    void Start()
    {
        var dungeonTypeDataDictionary = DungeonGlobal.GetDungeonTypeData();

        dungeonButtonList = new List<Button>();
        dungeonDescriptorList = new List<DungeonDescriptor>();

        // ダンジョンタイプの数だけ、説明を取得
        foreach (KeyValuePair<Const.DifficultyType, DungeonTypeData> pair in dungeonTypeDataDictionary)
        {

            DungeonDescriptor dungeonDescriptor = new DungeonDescriptor
            {
                name = pair.Value.name,
                description = pair.Value.description,
                score = GlobalData.GetScore(pair.Value.difficulty_type)
            };
            dungeonDescriptorList.Add(dungeonDescriptor);
        }

        // ダンジョンボタン生成
        foreach (DungeonDescriptor dungeonDescriptor in dungeonDescriptorList)
        {

            Button dungeonButton = Instantiate(prefabDungeonButton, transform, true);
            // texts[0] holds the name and texts[1] the high score; inactive children are included
            // so the hidden score text is found.
            var texts = dungeonButton.GetComponentsInChildren<Text>(true);
            
            dungeonButton.gameObject.SetActive(true);

            texts[0].text = dungeonDescriptor.name;

            // The score text appears only for a positive score. "{0:#,#}" adds group separators,
            // so 12345 shows as 12,345 under a culture that groups with commas.
            if(dungeonDescriptor.score>0){
                
                texts[1].gameObject.SetActive(true);
                texts[1].text="HIGH SCORE <color=#ffde00>"+string.Format("{0:#,#}",dungeonDescriptor.score)+"</color>";
            }

            dungeonButtonList.Add(dungeonButton);

            dungeonButton.onClick.AddListener(delegate () { SelectButton(dungeonButton); });

            // Forces layout now so the button's size reflects its new texts right away.
            LayoutRebuilder.ForceRebuildLayoutImmediate(dungeonButton.transform as RectTransform);
        }

        // クエスト決定ボタンを最前面へ
        decisionButton.transform.SetAsLastSibling();
    }

    public void Init(UnityAction<string> onSelect, UnityAction<int> onExec)
    {
        this.onSelect = onSelect;
        this.onExec = onExec;

        decisionButton.onClick.AddListener(delegate() {onExec(selectedButtonIndex);});
        
    }


    private void SelectButton(Button targetButton)
    {

        // 選択したボタンのインデックス
        selectedButtonIndex = dungeonButtonList.IndexOf(targetButton);

        // 選択したボタンを青くする
        foreach (Button dungeonButton in dungeonButtonList)
        {

            if (dungeonButton == targetButton)
            {
                dungeonButton.GetComponent<Image>().color = Color.blue;
            }
            else
            {
                dungeonButton.GetComponent<Image>().color = Color.white;
            }
        }


        // ダンジョンボタンを押下した結果、行う処理を記載
        onSelect(dungeonDescriptorList[selectedButtonIndex].description);


    }

    void Update()
    {

    }
}
