/*
 * Checks that the master data can build every listed dungeon. For each hierarchy and each of its
 * dungeon rows with a positive appear rate, it generates a map from the row's floor counts and
 * sizes. It then requires non-empty floors, items, traps, and enemies for the hierarchy's start
 * floor.
 */
using System.Linq;
using Xunit;

[Collection("Engine")]
public class MasterDataTests
{
    // どの階層のどのダンジョンでも、アイテム・罠・敵の置かれた階が作れる
    [Fact]
    public void EveryHierarchyGeneratesAFloorWithItemsTrapsAndEnemies()
    {
        MasterDungeon master = DungeonGlobal.masterData;
        foreach (HierarchyData hierarchy in master.hierarchyDataList)
        {
            foreach (HierarchyDungeonData row in master.hierarchyDungeonDataList.Where(r => r.hierarchy_id == hierarchy.id && r.appear_rate > 0))
            {
                DungeonMap map = new DungeonMapGenerator().Generate(row.loop_floor_num_min, row.loop_floor_num_max, row.not_loop_floor_num_min, row.not_loop_floor_num_max, row.floor_size_min, row.floor_size_max, row.dungeon_type);
                Assert.NotEmpty(map.mapFloorList);
                Assert.NotEmpty(DungeonItemGenerator.GenerateInitDungeon(map, row));
                Assert.NotEmpty(DungeonTrapGenerator.GenerateInitDungeon(map));
                Assert.NotEmpty(EnemyGenerator.GenerateInitialEnemy(hierarchy.start_floor_num, row, true));
            }
        }
    }
}
