/*
 * Moves an enemy one step toward the player's position when the player is in sight, and otherwise
 * toward the previous player position passed in. Each call may also update junction, a path
 * junction chosen as a search goal, which the save-data constructor restores; the step itself
 * depends only on the target position. Candidate directions come from Utility.GetAhead3Direction.
 * Those blocked by another enemy or not reachable are dropped, and the one landing closest to the
 * target wins.
 */
using System.Collections.Generic;
using UnityEngine;

// プレイヤー探索戦略クラス
// プレイヤーが見えない時、プレイヤーの最後の位置に移動するように道を探索する戦略
public class StrategyPlayerSearch : Strategy {

    public MapParts junction {
        get;
        private set;
    }

    public StrategyPlayerSearch() {}

    public StrategyPlayerSearch(SaveDataStrategyPlayerSearch saveData, DungeonMap dungeonMap) {
        // A zero vector in the save data means no junction was stored, which leaves junction null.
        if (saveData.junction != Vector2.zero) {
            junction = dungeonMap.GetMapParts(saveData.junction);
        }
    }

    // 次に移動する方角を取得
    public override Vector2Int GetNextPosition(DungeonMap dungeonMap, Enemy enemy, Vector2 beforePlayerPosition, Player player, List<Enemy> enemies) {
        Vector2 playerPositionTmp;
        if (enemy.InSight(player.GetPosition())) {
            playerPositionTmp = player.GetPosition();
        }
        else {
            playerPositionTmp = beforePlayerPosition;
        }
        MapParts myMapParts = dungeonMap.GetMapParts(enemy.GetPosition());
        // When both cells share an aggregate, an enemy on a path picks a junction near the player,
        // and one elsewhere targets the player's cell only if that cell is a junction. An enemy on
        // a floor can take the junction connected to the player's path. If no branch matches,
        // junction keeps its previous value.
        MapParts playerMapParts = dungeonMap.GetMapParts(playerPositionTmp);
        // プレイヤーの探索先として、現在位置の近くの分岐通路か、プレイヤーの近くの分岐通路を設定
        if (myMapParts.IsSameMapAggregate(playerMapParts)) {
            if (myMapParts.InPath()) { 
                junction = GetNearestJunctionByPlayer(myMapParts, playerMapParts);              
            }
            else if (dungeonMap.IsJunction(playerPositionTmp)) {
                junction = dungeonMap.GetMapParts(playerPositionTmp);
            }
        }
        // 現在地がフロアで、プレイヤーの位置が繋がっている通路で、さらにその通路に分岐がある
        else if (myMapParts.InFloor() && playerMapParts.InPath() && dungeonMap.IsJunction(playerMapParts.GetPosition())) {
            MapParts connectedJunction = dungeonMap.GetConnectedJunction(playerMapParts);
            if (connectedJunction != null) {
                junction = connectedJunction;
            }
        }
        // 方角を算出：8方向
        Vector2 toPlayer = playerPositionTmp - enemy.GetPosition();
        // The offset is normalized and rounded to one of eight grid directions. A target 3 right
        // and 1 up normalizes to about (0.95, 0.32) and rounds to (1, 0).
        List<Vector2> directionList = Utility.GetAhead3Direction( Vector2Int.RoundToInt( toPlayer.normalized ) );
        MyDebug.Log("before direction:");
        // 他の敵がいる方角と、移動できない方角を削除
        directionList = directionList.FindAll(delegate(Vector2 direction){
            Vector2 destination = enemy.GetPosition() + direction;
            foreach (Enemy e in enemies) {
                if (e.GetPosition() == destination) {
                    return false;
                }
            }
            return Utility.IsReachable(dungeonMap, enemy.GetPosition(), destination);
        });
        return Vector2Int.RoundToInt( GetNearestPlayerPosition(directionList, enemy, playerPositionTmp) );
    }

    // 現在居るマップパーツから最も近いジャンクションを取得する。
    private MapParts GetNearestJunctionByPlayer(MapParts enemyMapParts, MapParts playerMapParts) {
        List<MapParts> foundJunctionList = enemyMapParts.GetMapAggregate().mapPartsJunctionList;
        // プレイヤーへ一歩近づく分岐点のリスト
        List<MapParts> approachList = new List<MapParts>();
        foreach (MapParts junction in foundJunctionList) {
            // Keeps junctions the player is no farther from than the enemy. One of them is picked
            // at random, or null is returned when none qualifies.
            if (enemyMapParts.GetVectorMap(junction).distance >= playerMapParts.GetVectorMap(junction).distance) {
                approachList.Add(junction);
            }
        }
        if (approachList.Count == 0) {
            MyDebug.LogError("行き止まりかも");
            return null;
        }
        return approachList[ Random.Range( 0, approachList.Count ) ];
    }

    private Vector2 GetNearestPlayerPosition( List<Vector2> directionList, Enemy enemy, Vector2 playerPosition ) {
        // Zero means staying put, so an empty list, or candidates that all land farther than the
        // current cell, leaves the enemy in place, and ties go to the later direction. For an
        // enemy at (2,2) and a target at (5,2), (1,0) lands at distance 2 and replaces zero's 3,
        // then (1,1) lands at about 2.24 and is rejected.
        Vector2 nextDirection = Vector2.zero;
        foreach (Vector2 direction in directionList) {
            int tenativeX = enemy.GetX() + (int)direction.x;
            int tenativeY = enemy.GetY() + (int)direction.y;
            Vector2 tentativeNextPosition = new Vector2(tenativeX, tenativeY);
            Vector2 applyNextDirectionPosition = new Vector2( enemy.GetX() + nextDirection.x, enemy.GetY() + nextDirection.y );
            // 候補の位置の方がプレイヤーに近いか同じ距離なら、その方角を採用する。
            if ((playerPosition - tentativeNextPosition).magnitude <= 
                (playerPosition - applyNextDirectionPosition).magnitude) {
                nextDirection = direction;
            }
        }
        return nextDirection;
    }
}
