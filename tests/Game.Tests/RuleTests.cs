/*
 * Checks game rules on objects built directly, without the host: attack hit, miss and damage
 * range, how long a status effect lasts, and reachability on a small hand-made map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// 戦闘・レベル・ステータス異常・移動の決まり（Character, Player, Enemy, Utility, DungeonGlobal）
[Collection("Engine")]
public class RuleTests
{
    // 攻撃は当たるか外れるかで、当たれば式の幅の中のダメージ
    [Fact]
    public void AttackHitsOrMissesWithinDamageBounds()
    {
        var player = new Player();
        var enemy = new Enemy(1);
        // The damage ceiling is (attack × 0.7 + power + level / 2 + 2 − defense) × 1.1, floored.
        // Hits must fall between 1 and that ceiling, or 1 if the ceiling is lower.
        int upper = Mathf.FloorToInt((player.GetAttack() * 0.7f + player.GetPower() + player.GetLevel() / 2f + 2f - enemy.GetDefense()) * 1.1f);
        int hits = 0, misses = 0;
        for (int i = 0; i < 300; i++)
        {
            // HP is refilled every round. The enemy's HP must drop by the damage but never go
            // below 0.
            enemy.AddHP(enemy.GetMaxHP());
            int hp = enemy.GetHP();
            ResultAttack result = player.Attack(enemy, true);
            Assert.Equal(Mathf.Max(hp - result.damage, 0), enemy.GetHP());
            if (result.damage == 0) misses++;
            else { hits++; Assert.InRange(result.damage, 1, Mathf.Max(upper, 1)); }
        }
        // Over 300 attacks, hits must outnumber misses, and at least one miss must occur.
        Assert.True(hits > misses && misses > 0);
    }

    // ステータス異常は決まったターンで切れ、鈍足の間は行動に倍の時間がかかる
    [Fact]
    public void StatusEffectsExpireAfterTheirTurns()
    {
        var player = new Player();
        int turnNum = player.GetTurnNum();
        Assert.True(player.SetStatusEffect(Const.ItemEffectType.Slow, 2));
        // Slow doubles the turn number. Each ChargeTurnCount uses up one of its 2 turns, and after
        // the second the normal turn number is back.
        Assert.Equal(turnNum * 2, player.GetTurnNum());
        player.ChargeTurnCount();
        Assert.True(player.hasStatusEffect(Const.ItemEffectType.Slow));
        player.ChargeTurnCount();
        Assert.False(player.hasStatusEffect(Const.ItemEffectType.Slow));
        Assert.Equal(turnNum, player.GetTurnNum());
    }

    // 斜めの移動は壁の角を横切れない
    [Fact]
    public void DiagonalStepCannotCutAcrossAWallCorner()
    {
        // Cells are indexed [y, x], while MapParts takes (x, y). Every cell is Wall_0 except
        // Wall_5 at (1, 0). Diagonal moves into (1, 0) from row 1 are refused, while (1, 1) to (2,
        // 2) and (1, 1) to (0, 1) are allowed.
        var parts = new MapParts[3, 3];
        for (int y = 0; y < 3; y++)
            for (int x = 0; x < 3; x++)
                parts[y, x] = new MapParts(Const.FieldType.Wall_0, x, y);
        parts[0, 1] = new MapParts(Const.FieldType.Wall_5, 1, 0);
        var map = new DungeonMap(parts);
        Assert.False(Utility.IsReachable(map, new Vector2(0, 1), new Vector2(1, 0)));
        Assert.False(Utility.IsReachable(map, new Vector2(2, 1), new Vector2(1, 0)));
        Assert.True(Utility.IsReachable(map, new Vector2(1, 1), new Vector2(2, 2)));
        Assert.True(Utility.IsReachable(map, new Vector2(1, 1), new Vector2(0, 1)));
    }
}
