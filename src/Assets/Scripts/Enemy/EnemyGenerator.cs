/*
 * Creates enemies, either uniformly from all enemy data or weighted by a floor's appearance rates,
 * optionally starting each one in light sleep with a 25% chance.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnemyGenerator
{
    public static Enemy GenerateRandomEnemy()
    {
        // Uniform choice over the dictionary's keys; the enemy is built from the chosen record's
        // id field.
        var allEnemies = DungeonGlobal.GetAllEnemyData();
        var enemyIDList = new List<int>(allEnemies.Keys);
        var randomEnemyID = enemyIDList[UnityEngine.Random.Range(0, enemyIDList.Count)];
        return new Enemy(allEnemies[randomEnemyID].id);
    }

    public static Enemy Generate(int floorLevel, bool isLightSleep = true)
    {
        var enemy = GetEnemyOfFloorLevel(floorLevel);
        if (isLightSleep)
        {
            // 25％の確率で、寝ながら始まる
            SetLightSleepAtRandom(enemy);
        }
        return enemy;
    }

    /// <summary>
    /// The number of enemies comes from the floor data, and each is created through Generate with
    /// sleep off, so the sleep roll happens only once per enemy.
    /// </summary>
    public static List<Enemy> GenerateInitialEnemy(int floorLevel, HierarchyDungeonData dungeonData, bool isLightSleep = true)
    {
        var enemies = new List<Enemy>();
        var enemyNum = DungeonGlobal.GetFloorEnemySum(dungeonData);
        for(var i = 0; i < enemyNum; i++)
        {
            var enemy = Generate(floorLevel, false);
            if (isLightSleep)
            {
                // 25％の確率で、寝ながら始まる
                SetLightSleepAtRandom(enemy);
            }
            enemies.Add(enemy);
        }
        return enemies;
    }
    private static Enemy GetEnemyOfFloorLevel(int floorLevel)
    {
        return new Enemy(GetRandomByRate(DungeonGlobal.GetEnemyAppearList(floorLevel)));
    }

    // レートに従って、配列からランダムに配列の要素番号を取り出す	
    private static int GetRandomByRate(Dictionary<int, int> rateList)
    {
        // rateList - 
        // key : 敵のID
        // value : レート

        int rand = UnityEngine.Random.Range(0, 100);
        // Cumulative bands in dictionary enumeration order: for rates {5:30, 7:50, 9:20}, enemy 5
        // covers 0–29, 7 covers 30–79 and 9 covers 80–99, so a roll of 45 returns 7. A roll beyond
        // the summed rates falls through and returns 0.
        var accum = 0;
        var accumMax = 0;

        foreach (KeyValuePair<int, int> pair in rateList)
        {
            var enemyId = pair.Key;
            var rate = pair.Value;

            accumMax += rate;
            if (rand >= accum && rand < accumMax)
            {
                return enemyId;
            }
            accum += rate;
        }
        // ここに来ることはありえない
        MyDebug.Log("確率異常！！！！！！！！！！！！！！");
        return 0;
    }

    private static void SetLightSleepAtRandom(Enemy enemy)
    {
        // 25％の確率で、寝ながら始まる
        if (UnityEngine.Random.Range(0, 100) < 25)
        {
            enemy.SetLightSleep(true);
        }
    }
}
