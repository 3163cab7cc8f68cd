/*
 * Flees from the player by following each cell's vector map toward a junction of the current area,
 * and picks the target junction again on every call. On reaching a junction it crosses to the
 * connected junction and aims at another junction of that next area. Blocked steps raise
 * waitCounter, and after two of them the target changes to another junction of the same area.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrategyEscape : Strategy
{
    public MapParts junction { get; private set; }
    public int waitCounter { get; private set; }
    public StrategyEscape()
    {
    }

    public StrategyEscape(SaveDataStrategyEscape saveData, DungeonMap dungeonMap)
    {
        // A saved zero vector means no junction was saved, so junction stays null.
        if (saveData.junction != Vector2.zero)
        {
            this.junction = dungeonMap.GetMapParts(saveData.junction);
        }
        this.waitCounter = saveData.waitCounter;
    }

    public override Vector2Int GetNextPosition(DungeonMap dungeonMap, Enemy enemy, Vector2 BeforePlayerPosition, Player player, List<Enemy> enemies)
    {
        var enemyMap = dungeonMap.GetMapParts(enemy.GetX(), enemy.GetY());

        MyDebug.Log("敵の座標：" + enemy.GetPosition());

        // The target is recomputed on every call, so a loaded or earlier junction never survives
        // into the step choice.
        this.junction = GetBetterJunctionForEscape(dungeonMap, enemy, player);

        MyDebug.Log("ジャンクションの座標 : " + junction.GetPosition());
        var currentVectorMap = enemyMap.GetVectorMap(this.junction);
        // If the first step toward the target would land on the player and the area is not a dead
        // end, the enemy heads for another junction instead.
        if (currentVectorMap != null && player.GetPosition() == enemy.GetPosition() + currentVectorMap.direction &&
            !enemyMap.GetMapAggregate().IsDeadEnd())
        {
            // 行き止まりでない場合は、方向を変える
            this.junction = enemyMap.GetMapAggregate().GetAnotherJunction(this.junction);
            currentVectorMap = enemyMap.GetVectorMap(this.junction);
        }

        var nextVector = Vector2Int.zero;

        // デバック用-----------------
        if (currentVectorMap == null)
        {
            MyDebug.LogError("vectorMapがnull!!!");
            foreach (var j in enemyMap.GetMapAggregate().mapPartsJunctionList)
            {
                MyDebug.Log("------------");
                MyDebug.Log("junction : " + j.GetPosition());
                foreach (var map in enemyMap.GetMapAggregate().mapPartsList)
                {
                    MyDebug.Log("ポジション：" + map.GetPosition() + ",vectorMap : " + map.GetVectorMap(j));
                }
            }
        }
        else
        {
            // The vector map gives the one-step direction toward the target junction from this
            // cell; when it is null the step stays zero.
            nextVector = currentVectorMap.direction;
        }
        // ---------------------------

        if (nextVector == Vector2Int.zero)
        {
            // A zero direction means the enemy already stands on the target junction, so it steps
            // across to the connected junction and aims at another junction of that area, or at
            // the connected junction itself when there is no other.
            var nextJunction = dungeonMap.GetConnectedJunction(this.junction);
            var newNextJunction = nextJunction.GetMapAggregate().GetAnotherJunction(nextJunction);

            if (newNextJunction == null)
            {
                newNextJunction = nextJunction;
            }

            nextVector = Vector2Int.RoundToInt(nextJunction.GetPosition() - enemyMap.GetPosition());

            // A blocked crossing leaves the enemy in place, keeps the old target and counts the
            // wait.
            if (isEnemyCollision(enemy, enemies, nextVector))
            {
                this.waitCounter++;
                nextVector = Vector2Int.zero;
            }
            else
            {
                this.junction = newNextJunction;
                MyDebug.Log("次のジャンクション：" + junction.GetPosition());
            }
        }
        else if (isEnemyCollision(enemy, enemies, nextVector))
        {
            nextVector = Vector2Int.zero;
            this.waitCounter++;
        }

        if (this.waitCounter >= 2)
        {
            // After two blocked calls the enemy retargets to another junction of the same area if
            // one exists, and the counter resets either way.
            var nextJunction = this.junction.GetMapAggregate().GetAnotherJunction(this.junction);
            if (nextJunction != null)
            {
                this.junction = nextJunction;
            }
            this.waitCounter = 0;
        }

        return nextVector;
    }

    public bool isEnemyCollision(Enemy enemy, List<Enemy> enemies, Vector2 direction)
    {
        foreach (var e in enemies)
        {
            if (enemy.GetPosition() + direction == e.GetPosition())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When both share an area, returns the first junction the enemy is closer to than the player
    /// by vector-map distance. Otherwise it returns the junction farthest from the player in
    /// straight-line distance, falling back to the first junction in the list.
    /// </summary>
    private MapParts GetBetterJunctionForEscape(DungeonMap dungeonMap, Enemy enemy, Player player)
    {
        var playerMap = dungeonMap.GetMapParts(player.GetPosition());
        var enemyMap = dungeonMap.GetMapParts(enemy.GetPosition());
        var junctionList = enemyMap.GetMapAggregate().mapPartsJunctionList;

        if (Utility.IsSameMapAggregate(dungeonMap, player, enemy))
        {
            // 同じ領域にいる場合

            // プレイヤーから遠い方向にあるジャンクションを探す
            foreach (var j in junctionList)
            {
                if (enemyMap.GetVectorMap(j).distance < playerMap.GetVectorMap(j).distance)
                {
                    // プレイヤーより敵の方が近い場合はそのジャンクションを返す
                    return j;
                }
            }
        }
        else
        {
            // プレイヤーから一番遠いジャンクションをとる
            MapParts farestJunction = null;
            // Starting at 0 means a junction exactly on the player is never chosen, and an empty
            // list yields null.
            float dist = 0.0f;
            foreach (var j in junctionList)
            {
                var newDist = (player.GetPosition() - j.GetPosition()).magnitude;
                if (newDist > dist)
                {
                    dist = newDist;
                    farestJunction = j;
                }
            }
            if (farestJunction == null)
            {
                MyDebug.LogError("farestJunctionがnull");
            }
            return farestJunction;
        }

        // 想定外
        MyDebug.LogWarning("想定外");
        return junctionList[0];
    }
}
