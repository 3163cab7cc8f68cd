/*
 * Goal marker on the map: tagged with the Goal ornament type, using the shared map-object prefab
 * and sprite 41 of the ornaments sheet.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]

public class Goal : Ornament
{
    public Goal()
    {
        ornamentType = Const.OrnamentType.Goal;
        prefabImage = Resources.Load<Image>("Prefabs/MapObject");
        Sprite[] sprites = Resources.LoadAll<Sprite>("Field/Ornaments");
        sprite = sprites[41];
    }
}
