/*
 * Wanders in a straight line, keeping currentDirection until the next cell holds an enemy or
 * cannot be reached, then picks a new random neighbour direction. The same direction decides the
 * only cell it can attack.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrategyDark : Strategy
{
    public int waitCounter
    {
        get;
        private set;
    }
    
    public Vector2 currentDirection
    {
        get;
        private set;
    }
    
    public StrategyDark()
    {
        waitCounter = 0;
        currentDirection = Vector2.zero;
    }

    public StrategyDark(SaveDataStrategyDark saveData, DungeonMap dungeonMap)
    {
        this.waitCounter = saveData.waitCounter;
        this.currentDirection = saveData.currentDirection;
    }

    public override Vector2Int GetNextPosition(DungeonMap dungeonMap, Enemy enemy, Vector2 BeforePlayerPosition, Player player, List<Enemy> enemies)
    {        
        // A zero direction means none is chosen yet, as after the default constructor.
        if (currentDirection == Vector2.zero)
        {
            currentDirection = Utility.GetRandomAroundPosition(enemy.GetPosition(), true) - enemy.GetPosition();
        }

        if (isEnemyCollision(enemy, enemies, currentDirection) ||
            !Utility.IsReachable(dungeonMap, enemy.GetPosition(), enemy.GetPosition() + currentDirection))
        {
            // The replacement direction is taken from a random neighbour of the current cell,
            // minus the current position.
            currentDirection = Utility.GetRandomAroundPosition(enemy.GetPosition(), true) - enemy.GetPosition();
        }

        return Vector2Int.RoundToInt(currentDirection);
    }

    // プレイヤーに対して攻撃可能かどうかを判定する
    public bool IsAttackable(Enemy enemy, Vector2 targetPosition)
    {
        
        // Only the cell straight ahead counts: at (3,4) facing (1,0), only a target at (4,4) is
        // attackable.
        return enemy.GetPosition() + currentDirection == targetPosition;
    }

    public bool isEnemyCollision(Enemy enemy, List<Enemy> enemies, Vector2 direction)
    {
        foreach (var e in enemies)
        {
            // Compares the cell one step along the direction with each enemy's position, including
            // this enemy's own position when it appears in the list.
            if (enemy.GetPosition() + direction == e.GetPosition())
            {
                return true;
            }
        }
        return false;
    }
}
