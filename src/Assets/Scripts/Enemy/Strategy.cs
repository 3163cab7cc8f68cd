/*
 * Abstract movement policy that Enemy delegates each step's choice to.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Strategy
{
	public abstract Vector2Int GetNextPosition(DungeonMap dungeonMap, Enemy enemy, Vector2 BeforePlayerPosition, Player player, List<Enemy> enemies);
}
