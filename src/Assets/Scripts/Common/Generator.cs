/*
 * Builds and removes the UI images that show ornaments on the dungeon map. One container
 * transform, stored through SetMapObjectContainer, becomes the parent of every instantiated image,
 * so it has to be set before any ornament is generated. GenerateOrnaments and RemoveOrnaments walk
 * the map parts that carry an ornament and handle each one in turn.
 */
using UnityEngine;
using UnityEngine.UI;

public class Generator : MonoBehaviour {
    public static Transform mapObjectContainer { get; private set; }

    public static void SetMapObjectContainer (Transform container) {
        mapObjectContainer = container;
    }

    public static void GenerateOrnament (Ornament ornament) {
        Image image = InstantiateObjectImage (ornament.GetPrefab ());
        image.sprite = ornament.sprite;
        image.GetComponent<RectTransform> ().localScale = Vector3.one;
        ornament.SetImage (image);
    }

    public static void GenerateOrnaments (DungeonMap dungeonMap) {
        var mapPartsList = dungeonMap.GetMapPartsIncludeOrnament ();

        foreach (var mapParts in mapPartsList) {
            GenerateOrnament (mapParts.ornament);
        }
    }

    /// <summary>
    /// 引数をシーンに生成して、その参照を返します。
    /// </summary>
    /// <returns>The image.</returns>
    /// <param name="prefab">Prefab.</param>
    public static Image InstantiateObjectImage (Image prefab) {
        Image image = Instantiator.Do<Image> (prefab);
        // As the first sibling, the new image is drawn before, and so behind, the container's
        // other children.
        image.transform.SetParent (mapObjectContainer);
        image.transform.SetAsFirstSibling ();
        //画像サイズの調整をする
        image.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Utility.CellSize, Utility.CellSize);
        image.GetComponent<RectTransform> ().localScale = Vector3.one;
        return image;
    }

    public static void RemoveOrnament (MapParts mapParts) {
        // Destroys the whole GameObject holding the ornament's image, not only the Image
        // component.
        Destroy (mapParts.ornament.GetImage ().gameObject);
        mapParts.RemoveOrnament ();
    }

    public static void RemoveOrnaments (DungeonMap dungeonMap) {
        var mapPartsList = dungeonMap.GetMapPartsIncludeOrnament ();

        foreach (var mapParts in mapPartsList) {
            RemoveOrnament (mapParts);
        }
    }
}
