/*
 * Tests dungeon combat by loading the first floor through EnterWithoutEnemies and placing chosen
 * enemies at a set distance in front of the hero with Place. Turns are then driven either by host
 * commands such as "tap 攻撃" or by Skip, which invokes the manager's private SkipTurn. Results come
 * back from the message window through Messages and Watch, and from state reached by reflection:
 * the isUpdate flag, the enemy and active-character lists, and the map's ornaments. Several tests
 * call EnterWithoutEnemies again partway through, so each block after such a call starts on a
 * fresh floor. Random outcomes are handled by repeating an action a bounded number of times until
 * the expected message appears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GameAccess;

// Dungeon combat and enemies, played through the host's Dungeon scene; a case is set up by placing an
// enemy beside the hero with the game's own objects.
[Collection("Engine")]
public class CombatTests
{

    /// <summary>
    /// Sums, over each entry of the map's mapFloorList, the map parts whose ornament is an Item;
    /// the kill test compares this count before and after to detect a drop.
    /// </summary>
    static int Items() => Map.mapFloorList.ConvertAll(f => f.mapPartsList.FindAll(v => v.ornament is Item).Count).Sum();

    /// <summary>
    /// Removes the enemy from both the enemies list and the manager's activeCharacterList, then
    /// destroys its image's GameObject; the Enemy object itself stays usable, as the trap test
    /// still reads its position afterwards.
    /// </summary>
    static void Remove(Enemy enemy)
    {
        Enemies.Remove(enemy);
        Get<List<Character>>(Manager, "activeCharacterList").Remove(enemy);
        Object.Destroy(enemy.GetImage().gameObject);
    }

    /// <summary>
    /// Chebyshev distance, the larger of the x and y gaps, so a diagonal neighbour is at 1; an
    /// enemy at (5,3) and the hero at (2,4) give max(3,1) = 3.
    /// </summary>
    static float Distance(Enemy enemy) => Mathf.Max(Mathf.Abs(enemy.GetX() - Hero.GetX()), Mathf.Abs(enemy.GetY() - Hero.GetY()));
    /// <summary>
    /// Reads the manager's private isUpdate flag, which these tests treat as a turn still being
    /// processed.
    /// </summary>
    static bool Busy => Get<bool>(Manager, "isUpdate");

    // The hero waits a turn (as STEP does) and the enemies act.
    static void Skip()
    {
        // Waits in half-second steps, at most 20 of them (10 seconds of host time), for any turn
        // already under way to finish before starting a new one.
        for (int i = 0; Busy && i < 20; i++) Host.Run("wait 0.5");
        Call("SkipTurn");
        Host.Run("wait 0");
        // Waits again, with the same 10-second cap, until the turn started by SkipTurn has
        // finished.
        for (int i = 0; Busy && i < 20; i++) Host.Run("wait 0.5");
    }

    // Steps until the messages contain `expected` (at most `turns` turns); returns the messages.
    static string SkipUntil(string expected, int turns = 30)
    {
        string log = "";
        // The log is checked before each turn, so the loop stops right after the turn whose
        // messages contain expected; if the turns run out, the whole log is returned and the
        // caller's assertion fails against it.
        for (int t = 0; t < turns && !log.Contains(expected); t++) log += "\n" + Watch(Skip);
        return log;
    }

    // 1. 攻撃: 外れればミス、当たればダメージ、倒せば経験値、経験値が貯まればレベルアップ
    [Fact]
    public void HeroAttacksMissesKillsAndLevelsUp()
    {
        Player hero = EnterWithoutEnemies();
        Enemy kobold = Place(2);
        kobold.SetFreeze(true);
        // With evasion at 100, the very first tap is expected to produce the miss line.
        kobold.enemyStatus.evasion = 100;
        Assert.Contains("勇者の攻撃!\nミス！ダメージを与えられなかった。", Messages("tap 攻撃"));
        kobold.enemyStatus.evasion = 0;
        string log = "";
        // With evasion back at 0, up to five taps are allowed until a damage line appears.
        for (int i = 0; i < 5 && !log.Contains("のダメージを与えた！"); i++) log += Messages("tap 攻撃");
        Assert.Matches("コボルトに[0-9]+のダメージを与えた！", log);

        Remove(kobold);
        Enemy golem = Place(19);
        golem.SetFreeze(true);
        golem.enemyStatus.evasion = 0;
        // With 1 HP and drop rate 100, a landing hit should kill the golem and add exactly one
        // item to the floor, which is compared against items + 1.
        golem.enemyStatus.hp = 1;
        golem.enemyStatus.dropRate = 100;
        int items = Items();
        int maxHP = hero.GetMaxHP();
        log = "";
        for (int i = 0; i < 5 && golem.IsAlive(); i++) log += Messages("tap 攻撃");
        // The 120 experience from this kill is expected to raise the hero above level 1, with a
        // larger max HP than before.
        Assert.Contains("ゴーレムを倒した！\n120の経験値を獲得した。", log);
        Assert.Contains("レベルが上がった！", log);
        Assert.True(hero.GetLevel() > 1 && hero.GetMaxHP() > maxHP);
        Assert.DoesNotContain(golem, Enemies);
        Assert.Equal(items + 1, Items());
    }

    // 1. 攻撃範囲の罠が見え、魅了されていると攻撃できない
    [Fact]
    public void AttackRevealsTrapsAndCharmStopsIt()
    {
        Player hero = EnterWithoutEnemies();
        Enemy slime = Place(1);
        // The slime only marks a free cell in front of the hero; once it is removed, that cell
        // receives a random trap.
        Remove(slime);
        var trap = new Trap(DungeonGlobal.GetRandomTrapId());
        Map.GetMapParts(slime.GetPosition()).SetOrnament(trap);
        Generator.GenerateOrnament(trap);
        // Attacking the empty cell ahead is expected to reveal the trap, and the map dump from
        // "show" must then contain "^".
        Messages("tap 攻撃");
        Assert.True(trap.isRevealed);
        Assert.Contains("^", Host.Run("show"));

        hero.SetStatusEffect(Const.ItemEffectType.Charm, 5);
        Assert.Equal("魅了されているので攻撃ができない！", Messages("tap 攻撃"));
        // A refused attack must leave isUpdate false, meaning no turn was started.
        Assert.False(Busy);
    }

    // 2. 敵は速さに応じて動き、近づいて攻撃する（眠っている敵は動かない）
    [Fact]
    public void EnemiesApproachBySpeedAndAttack()
    {
        Player hero = EnterWithoutEnemies();
        Enemy kobold = Place(2, 3);
        Skip();
        // Starting 3 cells ahead, the kobold is expected 2 away after one turn, so one step per
        // turn.
        Assert.Equal(2, Distance(kobold));
        // The kobold's first attack may miss, so the pattern accepts either a damage line or ミス.
        Assert.Matches("コボルトの攻撃!\n([0-9]+のダメージを受けた！|ミス！)", SkipUntil("コボルトの攻撃!"));
        // Skipping continues until some attack lands, so that the HP drop can be asserted.
        string log = SkipUntil("のダメージを受けた！");
        Assert.Contains("のダメージを受けた！", log);
        Assert.True(hero.GetHP() < hero.GetMaxHP());

        EnterWithoutEnemies();
        Enemy bat = Place(12, 3);
        Skip();
        // Enemy 12 is expected to close two cells in one turn, while enemy 19 below covers only
        // one cell in two turns.
        Assert.Equal(1, Distance(bat));

        EnterWithoutEnemies();
        Enemy golem = Place(19, 3);
        Skip();
        Skip();
        Assert.Equal(2, Distance(golem));

        EnterWithoutEnemies();
        Enemy sleeper = Place(2, 2);
        sleeper.SetLightSleep(true);
        Vector2 position = sleeper.GetPosition();
        Skip();
        Skip();
        // A lightly sleeping enemy two cells away must keep its position over two turns.
        Assert.Equal(position, sleeper.GetPosition());

        EnterWithoutEnemies();
        Enemy neighbour = Place(2);
        neighbour.SetLightSleep(true);
        for (int t = 0; t < 20 && neighbour.IsLightSleep(); t++) Skip(); // 隣にいると半々で起きる
        // Given the half chance per turn, 20 turns leave about a one-in-a-million chance of still
        // sleeping.
        Assert.False(neighbour.IsLightSleep());
    }

    // 3. 特殊な敵: 遠くからの矢と杖、炎、毒、酸、魅了、吸血、大きなツノ
    [Theory]
    [InlineData(3, 3, "ゴブリンアーチャーは<color=#FFFFFF>木の矢</color>を撃った。")]
    [InlineData(4, 2, "勇者に鈍足の効果を与えた！")]
    [InlineData(6, 2, "勇者に睡眠の効果を与えた！")]
    [InlineData(7, 2, "勇者に混乱の効果を与えた！")]
    [InlineData(9, 1, "どくサソリの毒攻撃！\n勇者はちからが1下がった。")]
    [InlineData(10, 1, "さびスライムの酸攻撃！")]
    [InlineData(11, 1, "勇者に魅了の効果を与えた！\n勇者は攻撃ができなくなった。")]
    [InlineData(17, 1, "死神の大きなツノによる攻撃!\n66のダメージを受けた！")]
    [InlineData(18, 2, "ドラゴンは炎を吐いた。\n40のダメージを受けた！")]
    public void SpecialEnemiesAttack(int id, int distance, string expected)
    {
        // Each row gives an enemy id, its starting distance and a message expected within
        // SkipUntil's 30 turns; the extra 900 max HP keeps the hero alive that long.
        EnterWithoutEnemies().AddMaxHP(900);
        Place(id, distance);
        Assert.Contains(expected, SkipUntil(expected));
    }

    // 3. 矢が外れると足元に落ち、吸血はコウモリを回復し、竜の盾は炎を半分にし、一時しのぎの杖で勇者が飛ばされる
    [Fact]
    public void ArrowsDrainShieldAndWarp()
    {
        Player hero = EnterWithoutEnemies();
        hero.AddMaxHP(900);
        Place(3, 3);
        // With evasion 100 the arrow misses, and the test then expects an Item with master id 801
        // lying under the hero.
        hero.GetPlayerStatus().evasion = 100;
        SkipUntil("を撃った。");
        Assert.Equal(801, ((Item)Map.GetOrnament(hero.GetPosition())).master.id);

        EnterWithoutEnemies().AddMaxHP(900);
        Enemy bat = Place(12);
        bat.enemyStatus.hp = 1;
        // The bat starts at 1 HP with dexterity 100; the expected log has the certain-hit line
        // followed by its recovery, so GetHP above 1 shows the drain healed it.
        bat.enemyStatus.dexterity = 100;
        Assert.Matches("吸血攻撃！\n心眼必中！！\n[0-9]+のダメージを受けた！\n吸血コウモリのHPが[1-9][0-9]*回復した。", SkipUntil("吸血コウモリのHPが"));
        Assert.True(bat.GetHP() > 1);

        hero = EnterWithoutEnemies();
        hero.AddMaxHP(900);
        var shield = new Item(407, false);
        hero.AddItem(shield);
        hero.Equip(shield);
        Place(18, 2);
        // With item 407 equipped, the flame is expected to do 20 damage, half of the 40 in the
        // unshielded theory row.
        Assert.Contains("ドラゴンは炎を吐いた。\n20のダメージを受けた！", SkipUntil("炎を吐いた。"));

        hero = EnterWithoutEnemies();
        hero.AddMaxHP(900);
        Place(5, 2);
        Vector2 start = hero.GetPosition();
        SkipUntil("一時しのぎの杖を振った。");
        // Once enemy 5 has used its staff, the hero must be somewhere other than start.
        Assert.NotEqual(start, hero.GetPosition());
    }

    // 3. 逃げる敵は殴られるとワープし、爆弾は弱ると凍って周りを巻き込んで爆発し、ミミックは踏まれると敵になる
    [Fact]
    public void EscapeBombAndMimic()
    {
        Player hero = EnterWithoutEnemies();
        hero.AddMaxHP(900);
        Enemy thief = Place(8);
        thief.SetFreeze(true);
        thief.enemyStatus.evasion = 0;
        // At 100 HP one hit does not kill the thief; after a damaging tap and a 3-second wait it
        // must have left its cell.
        thief.enemyStatus.hp = 100;
        Vector2 spot = thief.GetPosition();
        string log = "";
        for (int i = 0; i < 5 && !log.Contains("のダメージを与えた！"); i++) log += Messages("tap 攻撃", "wait 3");
        Assert.NotEqual(spot, thief.GetPosition());

        hero = EnterWithoutEnemies();
        hero.AddMaxHP(900);
        Enemy bomb = Place(14);
        bomb.enemyStatus.evasion = 0;
        // Integer arithmetic sets HP just above six tenths of max; a max_hp of 25 gives 25*6/10 =
        // 15, plus 1 is 16.
        bomb.enemyStatus.hp = bomb.enemyStatus.max_hp * 6 / 10 + 1;
        log = "";
        for (int i = 0; i < 5 && !log.Contains("爆発した！"); i++) log += Messages("tap 攻撃", "wait 3");
        Assert.Contains("ばくだん岩は爆発した！", log);
        // The blast also hits the hero for 50, which the raised max HP absorbs.
        Assert.Contains("50のダメージを受けた！", log);
        Assert.True(bomb.IsDead());
        Assert.DoesNotContain(bomb, Enemies);

        hero = EnterWithoutEnemies();
        Enemy mimic = Place(13);
        Remove(mimic);
        // The mimic is re-created through GenerateEnemy with flags that differ from Place's, after
        // which its cell is expected to hold an Item whose transformTarget is this mimic.
        Call("GenerateEnemy", mimic, false, false, true, false);
        var bait = (Item)Map.GetOrnament(mimic.GetPosition());
        Assert.Same(mimic, bait.transformTarget);
        // Place turned the hero towards the mimic's cell, so walking in the facing direction steps
        // onto the bait; 3 seconds later the mimic must be back in the enemies list.
        Call("Walk", (int)hero.GetDirectionType());
        Host.Run("wait 3");
        Assert.Contains(mimic, Enemies);
    }

    // 4. 時間とともに敵が湧き、モンスターハウスに入ると知らされ、眠っている敵が起きる
    [Fact]
    public void RandomEnemiesAndMonsterHouse()
    {
        Player hero = EnterWithoutEnemies();
        // At 1% per turn, the chance that 1000 turns spawn nothing is 0.99^1000, about 4 in
        // 100,000.
        for (int t = 0; t < 1000 && Enemies.Count == 0; t++) Skip(); // 1ターンに1%
        Assert.NotEmpty(Enemies);

        hero = EnterWithoutEnemies();
        DungeonGenerator.GenerateMonsterHouse(Map, Enemies, hero);
        // Each house enemy gets its GenerateEnemy call, and all of them must start lightly asleep.
        Enemies.ForEach(v => Call("GenerateEnemy", v, false, false, false, true));
        MapFloor house = Map.mapFloorList.Find(v => v.isMonsterHouse);
        Assert.True(Enemies.TrueForAll(v => v.IsLightSleep()));
        // The hero is moved onto a non-junction cell of the house that no enemy occupies; one
        // skipped turn must announce the house and wake every sleeper.
        hero.SetPosition(house.mapPartsNoJunctionList.Find(v => !Enemies.Exists(e => e.GetPosition() == v.GetPosition())).GetPosition());
        Assert.Contains("モンスターハウスだ！！！", Watch(Skip));
        Assert.True(Enemies.TrueForAll(v => !v.IsLightSleep()));
    }

    // 見えれば追いかけ（近づく）、見えなければ部屋を巡り、逃げる敵は見ると逃げ、暗闇なら手探り
    [Fact]
    public void StrategyChoice()
    {
        Player hero = EnterWithoutEnemies();
        Enemy kobold = Place(2, 2);
        Assert.IsType<StrategyPlayerSearch>(kobold.strategy);
        Vector2 step = kobold.GetNextPositionBySearch(Map, hero.GetPosition(), hero, Enemies);
        // The proposed step must bring the kobold strictly closer to the hero by the Distance
        // measure.
        Assert.True(Mathf.Max(Mathf.Abs(kobold.GetX() + step.x - hero.GetX()), Mathf.Abs(kobold.GetY() + step.y - hero.GetY())) < Distance(kobold));
        // 見えなくなれば、勇者が今どこにいても最後に見た位置へまっすぐ向かう
        Vector2 seen = hero.GetPosition(), back = (seen - kobold.GetPosition()) / 2;
        // An empty sight list leaves the kobold unable to see the hero from here on.
        kobold.UpdateSight(new List<MapParts>());
        // back is half the offset to the hero, one unit step at distance 2; back (1,0) gives sides
        // (0,1) and (0,-1), and the hero, moved five cells to either side, must not change the
        // step.
        foreach (Vector2 side in new[] { new Vector2(-back.y, back.x), new Vector2(back.y, -back.x) })
        {
            hero.SetPosition(kobold.GetPosition() + side * 5);
            Assert.Equal(back, (Vector2)kobold.GetNextPositionBySearch(Map, seen, hero, Enemies));
        }
        hero.SetPosition(seen);
        // With sight still empty, UpdateEnemyStrategy is expected to pick StrategyFloorSearch, and
        // a Dark effect then StrategyDark.
        Call("UpdateEnemyStrategy", kobold, false);
        Assert.IsType<StrategyFloorSearch>(kobold.strategy);
        kobold.SetStatusEffect(Const.ItemEffectType.Dark, 5);
        Assert.IsType<StrategyDark>(kobold.strategy);

        hero = EnterWithoutEnemies();
        Enemy thief = Place(8, 2);
        Assert.IsType<StrategyEscape>(thief.strategy);
    }

    // 特殊攻撃はときどき選ばれ、矢が尽きた射手・封印された敵・爆弾・ミミックは普通に攻撃する
    [Fact]
    public void AttackTypeChoice()
    {
        EnterWithoutEnemies();
        var archer = new Enemy(3);
        Assert.Equal(Const.EnemyType.Arrow, archer.GetAttackType());
        // With the archer's item amount at 0, its attack type is expected to fall back to Normal.
        archer.item.SetAmount(0);
        Assert.Equal(Const.EnemyType.Normal, archer.GetAttackType());
        Assert.Equal(new[] { Const.EnemyType.Normal, Const.EnemyType.Poison }, Choices(new Enemy(9)));
        Assert.Equal(new[] { Const.EnemyType.Normal, Const.EnemyType.Charm, Const.EnemyType.Drain }, Choices(new Enemy(12)));
        Assert.Equal(new[] { Const.EnemyType.Normal }, Choices(new Enemy(13)));
        Assert.Equal(new[] { Const.EnemyType.Normal }, Choices(new Enemy(14)));
        var dragon = new Enemy(18);
        dragon.SetStatusEffect(Const.ItemEffectType.Sealed, 5);
        Assert.Equal(new[] { Const.EnemyType.Normal }, Choices(dragon));
    }

    /// <summary>
    /// Samples GetAttackType 300 times and returns the distinct results in ascending enum order
    /// through the SortedSet, which is the order the expected arrays use.
    /// </summary>
    static Const.EnemyType[] Choices(Enemy enemy)
    {
        var choices = new SortedSet<Const.EnemyType>();
        for (int i = 0; i < 300; i++) choices.Add(enemy.GetAttackType());
        return new List<Const.EnemyType>(choices).ToArray();
    }
}
