/*
 * Down-stairs ornament using sprite 0 of the ornaments sheet and the shared map-object prefab.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Stair : Ornament
{
    public Stair()
    {
        ornamentType = Const.OrnamentType.DownStairs;
        prefabImage = Resources.Load<Image>("Prefabs/MapObject");
        Sprite[] sprites = Resources.LoadAll<Sprite>("Field/Ornaments");
        sprite = sprites[0];
    }
}
