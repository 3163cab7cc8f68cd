/*
 * Base for placed map objects, keeping a sprite and an ornament type that subclass constructors
 * set.
 */
using UnityEngine;

[System.Serializable]
public class Ornament : MapObject
{
    public Sprite sprite;
    public Const.OrnamentType ornamentType { get; set; }

    protected Ornament()
    {

    }

    public bool IsTrap()
    {
        return ornamentType == Const.OrnamentType.Trap;
    }

    public bool IsItem()
    {
        return ornamentType == Const.OrnamentType.Item;
    }
}
