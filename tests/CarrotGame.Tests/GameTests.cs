/*
 * Checks Game's field, movement, planting, growth, harvest, hare spawning, eating and shooing by
 * calling its private members through reflection. Each test gets a fresh Game whose field the
 * constructor builds. Helpers place the player, plant at a cell and advance time by repeated
 * Update calls. Carrots and Hares return the game's own lists, so adding to them changes game
 * state directly. Hare.Move is also called directly with a seeded Random so its steps repeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CarrotGame.Tests
{
    public class GameTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Game game = new Game();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own freshly
        /// initialised field.
        /// </summary>
        public GameTests()
        {
            Call("InitializeField");
        }

        // Reaches Game's private fields and methods, as Run and ProcessInput do.
        private object Call(string method, params object[] args) => typeof(Game).GetMethod(method, Private).Invoke(game, args);
        private T Get<T>(string field) => (T)typeof(Game).GetField(field, Private).GetValue(game);
        private void Set(string field, object value) => typeof(Game).GetField(field, Private).SetValue(game, value);

        /// <summary>
        /// Returns the same list object the game holds, so Add or AddRange here is seen by Update
        /// and ShooHares.
        /// </summary>
        private List<Carrot> Carrots => Get<List<Carrot>>("carrots");
        private List<Hare> Hares => Get<List<Hare>>("hares");

        private void MovePlayer(int x, int y)
        {
            Set("playerX", x);
            Set("playerY", y);
        }

        private void PlantAt(int x, int y)
        {
            MovePlayer(x, y);
            Call("PlantCarrot");
        }

        private void Tick(int times)
        {
            // One call is one game tick, and all growth and hare timing in these tests is counted
            // in these calls.
            for (int i = 0; i < times; i++) Call("Update");
        }

        [Fact]
        public void Start_WallsTheBorderAndLeavesTheInsideEmpty()
        {
            var field = Get<char[,]>("field");
            // The field is 40 wide by 20 high and indexed [x, y], with the wall glyph on the outer
            // ring only.
            for (int y = 0; y < 20; y++)
                for (int x = 0; x < 40; x++)
                    Assert.Equal(x == 0 || x == 39 || y == 0 || y == 19 ? '█' : ' ', field[x, y]);
        }

        [Fact]
        public void Move_RefusesWallAndHareAndTakesFreeCell()
        {
            Hares.Add(new Hare(21, 10));
            // (0, 10) is on the left wall and (20, 19) on the bottom wall, while (19, 10) is
            // inside and unoccupied.
            Assert.False((bool)Call("CanMoveTo", 0, 10));
            Assert.False((bool)Call("CanMoveTo", 20, 19));
            Assert.False((bool)Call("CanMoveTo", 21, 10));
            Assert.True((bool)Call("CanMoveTo", 19, 10));
        }

        [Fact]
        public void PlantAndGrow_CarrotIsHalfGrownAfter100TicksAndGrownAfter200()
        {
            PlantAt(20, 10);
            Tick(100);
            var carrot = Assert.Single(Carrots);
            Assert.Equal((20, 10), (carrot.X, carrot.Y));
            // 100 of the 200 ticks needed gives 50, so progress is reported as a percentage.
            Assert.Equal(50, carrot.GetGrowthProgress());
            Assert.False(carrot.IsGrown);
            Tick(100);
            Assert.True(carrot.IsGrown);
        }

        [Fact]
        public void Plant_OnGrowingCarrotOrOnHareChangesNothing()
        {
            PlantAt(20, 10);
            Tick(10);
            // The player still stands on the growing carrot, so this second plant must neither
            // duplicate nor harvest it.
            Call("PlantCarrot");
            Assert.Single(Carrots);
            Hares.Add(new Hare(5, 5));
            PlantAt(5, 5);
            Assert.Single(Carrots);
            Assert.Equal(0, Get<int>("score"));
        }

        [Fact]
        public void Harvest_RemovesGrownCarrotAndScoresByDistanceFromCentre()
        {
            PlantAt(22, 9);
            Tick(200);
            // Planting on a grown carrot harvests it. The expected 500 + 20 * 3 matches 3 steps
            // from (22, 9) to (20, 10): 2 across plus 1 up.
            Call("PlantCarrot");
            Assert.Empty(Carrots);
            Assert.Equal(500 + 20 * 3, Get<int>("score"));
        }

        [Fact]
        public void Hares_AsManyAsGrownCarrotsUpTo20_EachOnFreeCellNextToWall()
        {
            // Plants 7 × 3 = 21 carrots, one more than the 20-hare cap. The player then stands on
            // the corner cell, which no hare may take.
            for (int x = 10; x < 17; x++)
                for (int y = 5; y < 8; y++)
                    PlantAt(x, y);
            MovePlayer(1, 1);
            Tick(200);
            Assert.Equal(20, Hares.Count);
            Assert.All(Hares, h => Assert.True(h.X == 1 || h.X == 38 || h.Y == 1 || h.Y == 18));
            Assert.DoesNotContain(Hares, h => h.X == 1 && h.Y == 1);
            Assert.Equal(20, Hares.Select(h => (h.X, h.Y)).Distinct().Count());
            // Harvesting all but the first two carrots leaves two grown ones, and one tick later
            // the hare count drops to match.
            foreach (var carrot in Carrots.Skip(2).ToArray())
                PlantAt(carrot.X, carrot.Y);
            Tick(1);
            Assert.Equal(2, Hares.Count);
        }

        [Fact]
        public void Hares_EatCarrotTheyStepOn_Costing50OnlyForGrownOne_AndSpeedUp()
        {
            // (2, 1) and (30, 15) are planted 100 ticks before the other three. After 102 more
            // ticks only those two are grown, so two hares appear.
            PlantAt(2, 1);
            PlantAt(30, 15);
            Tick(100);
            PlantAt(1, 1);
            PlantAt(2, 2);
            PlantAt(1, 3);
            MovePlayer(20, 10);
            Tick(102);
            var first = Hares[0];
            var second = Hares[1];
            (first.X, first.Y) = (1, 1);
            (second.X, second.Y) = (1, 2);
            Tick(1);
            Assert.Equal((2, 1), (first.X, first.Y));
            Assert.Equal(3, Carrots.Count);
            Assert.DoesNotContain(Carrots, c => c.X == 2 && c.Y == 1);
            Assert.Equal(-50, Get<int>("score"));
            // Both hares drop to speed 2 after one grown carrot is eaten, so the speed-up applies
            // to every hare.
            Assert.Equal(2, first.Speed);
            Assert.Equal(2, second.Speed);
        }

        [Fact]
        public void HareMove_OnlyEverySpeedCalls_NeverIntoWallOrHare()
        {
            var field = Get<char[,]>("field");
            for (int seed = 0; seed < 20; seed++)
            {
                // With a hare at (2, 1), the only free neighbour of (1, 1) is (1, 2), so no seed
                // may change where the hare goes.
                var random = new Random(seed);
                var hare = new Hare(1, 1);
                var hares = new List<Hare> { hare, new Hare(2, 1) };
                // The first two calls only count; the move comes on the third, matching a starting
                // speed of 3.
                hare.Move(field, new List<Carrot>(), hares, random);
                hare.Move(field, new List<Carrot>(), hares, random);
                Assert.Equal((1, 1), (hare.X, hare.Y));
                hare.Move(field, new List<Carrot>(), hares, random);
                Assert.Equal((1, 2), (hare.X, hare.Y));
            }
        }

        [Fact]
        public void Shoo_RemovesOneHareWithinTwoCellsAndScores100()
        {
            var near = new Hare(22, 12);
            Hares.AddRange(new[] { new Hare(23, 10), new Hare(20, 13), near, new Hare(19, 10) });
            // Exactly one hare is removed, and it must be near; the score rises from zero to 100.
            Call("ShooHares");
            Assert.Equal(3, Hares.Count);
            Assert.DoesNotContain(near, Hares);
            Assert.Equal(100, Get<int>("score"));
        }
    }
}
