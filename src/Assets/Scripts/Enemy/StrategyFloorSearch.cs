/*
 * Patrols the floor: walks toward a junction of its area, crosses to the connected junction and
 * aims at another junction of the next area. Repeated blocking changes the target only while
 * player scent is low. Scent is added through Enemy.AddPlayerScent and halves on every call, and a
 * junction can be handed over from player search through SetJunction.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrategyFloorSearch : Strategy
{
    /// <summary>
    /// Scent at or below this value lets blocked waiting change the target junction.
    /// </summary>
    private static float scentThreshold = 0.05f;
    public MapParts junction { get; private set; }
    public float playerScent;
    public int waitCounter { get; private set; }

    public StrategyFloorSearch() {
        this.waitCounter = 0;
        this.playerScent = 0.0f;
    }

    public StrategyFloorSearch(SaveDataStrategyFloorSearch saveData, DungeonMap dungeonMap)
    {
        // A saved zero vector means no junction was saved, so one is picked lazily on the first
        // move.
        if (saveData.junction != Vector2.zero)
        {
            this.junction = dungeonMap.GetMapParts(saveData.junction);
        }
        this.waitCounter = saveData.waitCounter;
        this.playerScent = saveData.playerScent;
    }

    public override Vector2Int GetNextPosition(DungeonMap dungeonMap, Enemy enemy, Vector2 BeforePlayerPosition, Player player, List<Enemy> enemies)
    {
        var enemyMap = dungeonMap.GetMapParts(enemy.GetX(), enemy.GetY());

        MyDebug.Log("敵の座標：" + enemy.GetPosition());

        // A random junction of the current area is picked on first use, after loading without a
        // junction, or after a null hand-over.
        if (junction == null)
        {
            // ジャンクションがまだ設定されていない場合
            this.junction = enemyMap.GetMapAggregate().GetRandomMapParts(Const.MapPartsType.JUNCTION, false);
        }

        MyDebug.Log("ジャンクションの座標 : " + junction.GetPosition());
        var currentVectorMap = enemyMap.GetVectorMap(this.junction);

        var nextVector = Vector2Int.zero;

        // デバック用-----------------
        if(currentVectorMap == null)
        {
            MyDebug.LogError("vectorMapがnull!!!");
            foreach(var j in enemyMap.GetMapAggregate().mapPartsJunctionList)
            {
                MyDebug.Log("------------");
                MyDebug.Log("junction : " + j.GetPosition());
                foreach(var map in enemyMap.GetMapAggregate().mapPartsList)
                {
                    MyDebug.Log("ポジション：" + map.GetPosition() + ",vectorMap : " + map.GetVectorMap(j));
                }
            }
        }
        else
        {
            nextVector = currentVectorMap.direction;
        }
        // ---------------------------

        if(nextVector == Vector2Int.zero)
        {
            var nextJunction = dungeonMap.GetConnectedJunction(this.junction);
            var newNextJunction = nextJunction.GetMapAggregate().GetAnotherJunction(nextJunction);

            if(newNextJunction == null)
            {
                newNextJunction = nextJunction;
            }

            // The crossing step is the offset from this cell to the connected junction.
            nextVector = Vector2Int.RoundToInt(nextJunction.GetPosition() - enemyMap.GetPosition());

            // A blocked crossing leaves the enemy in place and counts the wait, and the target
            // stays unchanged.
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
        else if(isEnemyCollision(enemy, enemies, nextVector))
        {
            nextVector = Vector2Int.zero;
            this.waitCounter++;
        }

        // this.playerScentがscentThresholdより大きいとき、更新しない
        if (this.waitCounter >= 2 && this.playerScent <= scentThreshold)
        {
            // While scent is high the enemy keeps waiting for the same junction; the counter keeps
            // growing and resets only here. Scent of 0.4 halves to 0.2, 0.1 and then 0.05, which
            // reaches the threshold on the third call.
            var nextJunction = this.junction.GetMapAggregate().GetAnotherJunction(this.junction);
            if (nextJunction != null)
            {
                this.junction = nextJunction;
            }
            this.waitCounter = 0;
        }

        // 匂いの半分に減る処理
        this.playerScent *= 0.5f;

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
        // No enemy in the list lies one step along the direction.
        return false;
    }

    /// <summary>
    /// Retargets only when the enemy stands on one of its area's junctions and the vector map to
    /// that same junction reports distance 0.
    /// </summary>
    public void SetAnotherJunction(DungeonMap dungeonMap, Player player, Enemy enemy)
    {
        var enemyMap = dungeonMap.GetMapParts(enemy.GetPosition());

        // 敵の座標がジャンクション上にあって、かつ、そのジャンクションが初めの移動先のジャンクションであるとき。
        if (enemyMap.GetMapAggregate().mapPartsJunctionList.Contains(enemyMap) && enemyMap.GetVectorMap(enemyMap).distance == 0)
        {
            junction = enemyMap.GetMapAggregate().GetAnotherJunction(enemyMap);
        }
    }

    public void SetJunction(MapParts mapParts)
    {
        // A null argument is accepted, and the next move then picks a random junction.
        this.junction = mapParts;
    }
    public void AddPlayerScent(float playerScent)
    {
        // Scent adds up across calls and is halved once per GetNextPosition.
        this.playerScent += playerScent;
    }
}
