/*
 * Draws the dungeon minimap into one Texture2D, with one pixel per map cell. Each call to Render
 * rebuilds a full color array from the map's reveal flags, the player's Dark status effect, the
 * player's position and the enemy list, then uploads it. getTexture returns the same texture
 * object every time, updated in place. Cells with nothing visible keep default(Color), which is
 * fully transparent.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonMiniMapRenderer
{
    Color colorNone = new Color(0, 0, 0, 0);
    Color colorTransparent = new Color(1, 1, 1, 0);
    Color colorWay = new Color(0, 0, 1, 0.7f);
    Color colorPath = new Color(0, 1, 0, 1);
    Color colorPathJunction = new Color(0, 0, 1, 1);
    Color colorFloor = new Color(1, 1, 0, 1);
    Color colorFloorJunction = new Color(0, 0, 0, 1);
    Color colorStair = new Color(1, 1, 1, 1);
    Color colorGoal = new Color(1, 1, 1, 1);
    Color colorItem = new Color(0, 1, 0, 1);
    Color colorTrap = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    Color colorTransformedItem = new Color(1f, 0.7f, 0.7f, 1f);

    Texture2D mapTexture;

    public DungeonMiniMapRenderer(int width, int height)
    {
        // Without mipmaps and with point filtering, each cell stays a sharp square when the
        // texture is scaled.
        mapTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        mapTexture.filterMode = FilterMode.Point;
    }

    public void Render(DungeonMap dungeonMap, Player player, List<Enemy> enemies)
    {
        var playerPosition = player.GetPosition();
        // The array is row-major with index y*width+x. SetPixels fills from the texture's
        // bottom-left corner, so map row 0 becomes the bottom row of pixels.
        Color[] colors = new Color[mapTexture.height * mapTexture.width];

        for (int y = 0; y < mapTexture.height; y++)
        {
            // This is declared once per row and carries over between cells, but it reaches the
            // array only when isColored was set for the current cell.
            Color itemColor = colorNone;

            for (int x = 0; x < mapTexture.width; x++)
            {
                bool isColored = false;

                // Terrain shows when the whole map is revealed or when this cell is set in
                // disruptList, which is indexed [y, x].
                if (dungeonMap.IsSightMap() || dungeonMap.disruptList[y, x])
                {
                    switch (dungeonMap.GetFieldType(x, y))
                    {
                        case Const.FieldType.EMPTY:
                            itemColor = colorTransparent;
                            break;
                        case Const.FieldType.WALL:
                            itemColor = colorWay;
                            break;
                        default:
                            // Any field type other than EMPTY or WALL is drawn white at 30 percent
                            // alpha.
                            itemColor = new Color(1, 1, 1, 0.3f);
                            break;
                    }
                    isColored = true;

                }

                // Under Dark no ornament is drawn and the terrain color stays; otherwise a visible
                // ornament replaces the terrain color.
                if (!player.hasStatusEffect(Const.ItemEffectType.Dark))
                {
                    var mapParts = dungeonMap.GetMapParts(x, y);
                    switch (mapParts.GetOrnamentType())
                    {
                        case Const.OrnamentType.Empty:
                            break;
                        case Const.OrnamentType.DownStairs:
                            if (dungeonMap.IsSightMap() || dungeonMap.disruptList[y, x])
                            {
                                itemColor = colorStair;
                                isColored = true;
                            }
                            break;
                        case Const.OrnamentType.Goal:
                            if (dungeonMap.IsSightMap() || dungeonMap.disruptList[y, x])
                            {
                                itemColor = colorGoal;
                                isColored = true;
                            }
                            break;
                        case Const.OrnamentType.Item:
                            // Items use their own reveal flag. The transformed-item tint appears
                            // only when IsSightItem is on; a cell revealed only through
                            // disruptList shows the plain item color.
                            if (dungeonMap.IsSightItem() || dungeonMap.disruptList[y, x])
                            {
                                if (dungeonMap.IsSightItem())
                                {
                                    if ((mapParts.ornament as Item).IsTransformed())
                                    {
                                        itemColor = colorTransformedItem;
                                    }
                                    else
                                    {
                                        itemColor = colorItem;
                                    }
                                }
                                else
                                {
                                    itemColor = colorItem;
                                }
                                isColored = true;
                            }
                            break;
                        case Const.OrnamentType.Trap:
                            // A trap shows when the full map is revealed, or on a disrupted cell
                            // only after the trap itself has isRevealed set.
                            if (dungeonMap.IsSightMap() || (dungeonMap.disruptList[y, x] && (dungeonMap.GetOrnament(x, y) as Trap).isRevealed))
                            {
                                itemColor = colorTrap;
                                isColored = true;
                            }
                            break;
                    }
                }
                if (isColored)
                {
                    colors[y * mapTexture.width + x] = itemColor;
                }
            }
        }
        // The player is drawn after the scan, so it overwrites the color of its own cell; the
        // coordinates are truncated to int.
        colors[(int)playerPosition.y * mapTexture.width + (int)playerPosition.x] = Color.white;

        if (!player.hasStatusEffect(Const.ItemEffectType.Dark))
        {
            // Enemies are drawn last, so a red enemy pixel wins over the white player pixel on the
            // same cell. An enemy is drawn if all enemies are revealed or if it is within the
            // player's sight.
            foreach (var enemy in enemies)
            {
                if (dungeonMap.IsSightEnemy() || dungeonMap.InPlayerSignt(player.GetPosition(), enemy.GetPosition()))
                {
                    colors[enemy.GetY() * mapTexture.width + enemy.GetX()] = Color.red;
                }
            }
        }

        mapTexture.SetPixels(colors);
        // Apply uploads the pixels; until it is called the changes stay in the CPU copy and are
        // not displayed.
        mapTexture.Apply();
    }

    public Texture2D getTexture()
    {
        return mapTexture;
    }
}
