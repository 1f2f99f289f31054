/*
 * Runs a console carrot-farming game on a 40-by-20 walled grid. The player walks around, plants
 * carrots that ripen after a fixed number of ticks and harvests them for points, while hares
 * appear in proportion to the ripe carrots, chase them and eat them. Game owns all state and
 * drives a fixed loop of input, simulation and full redraw, so one loop pass is one tick and every
 * timer counts ticks. Carrot keeps only its own ripening timer, which Game.Update advances. Hare
 * chooses its own steps but reads the carrot and hare lists that Game owns and changes. Positions
 * live in those lists, while the character grid holds only walls and blanks.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CarrotGame
{
    class Program
    {
        static void Main(string[] args)
        {
            Game game = new Game();
            game.Run();
        }
    }

    /// <summary>
    /// Holds all mutable game state in private fields that its methods read and change in place,
    /// all on the single thread that Run loops on.
    /// </summary>
    class Game
    {
        private const int Width = 40;
        private const int Height = 20;
        
        private const char WallChar = '█';
        private const char PlayerChar = '@';
        private const char CarrotSeedChar = 'y';
        private const char CarrotGrownChar = 'Y';
        private const char HareChar = 'H';
        
        private const ConsoleColor WallColor = ConsoleColor.DarkGray;
        private const ConsoleColor PlayerColor = ConsoleColor.White;
        private const ConsoleColor CarrotSeedColor = ConsoleColor.Yellow;
        private const ConsoleColor CarrotGrownColor = ConsoleColor.Red;
        private const ConsoleColor HareColor = ConsoleColor.Cyan;
        private const ConsoleColor TextColor = ConsoleColor.White;
        private const ConsoleColor ScoreColor = ConsoleColor.Magenta;

        /// <summary>
        /// After InitializeField this holds only walls and spaces; the player, carrots and hares
        /// are never written into it, so Draw overlays them from their own fields and lists.
        /// </summary>
        private char[,] field;
        private List<Carrot> carrots;
        private List<Hare> hares;
        private Random random;
        
        private int playerX;
        private int playerY;
        private int score;
        private int turnCounter;
        /// <summary>
        /// Divisor in Update's target hare count, meaning ripe carrots per hare; at 1, each ripe
        /// carrot calls for one hare, and it must stay above zero.
        /// </summary>
        private int hareSpawnRate;
        
        /// <summary>
        /// At 20 ticks per second a carrot needs 10 * 20 = 200 calls to Grow to ripen.
        /// </summary>
        private const int GrowthTimeInSeconds = 10;
        private const int TicksPerSecond = 20; // 1000ms / 50ms sleep = 20 ticks per second
        
        public Game()
        {
            field = new char[Width, Height];
            carrots = new List<Carrot>();
            hares = new List<Hare>();
            random = new Random();
            
            // The player starts at (20, 10), the centre that PlantCarrot's harvest bonus measures
            // from.
            playerX = Width / 2;
            playerY = Height / 2;
            score = 0;
            turnCounter = 0;
            hareSpawnRate = 1;
        }
        
        public void Run()
        {
            Console.CursorVisible = false;
            Console.Title = "Морковная ферма";
            
            InitializeField();
            
            // running is never cleared, so the loop ends only through Environment.Exit when Escape
            // is pressed.
            bool running = true;
            while (running)
            {
                // Input comes before Update, so a carrot planted this tick already grows and can
                // be eaten this tick, and Draw shows the result of both.
                ProcessInput();
                Update();
                Draw();
                // This pause is what TicksPerSecond assumes; time spent in the three calls comes
                // on top of it.
                Thread.Sleep(50);
            }
        }
        
        /// <summary>
        /// Marks the outer ring as wall and every inner cell blank; both CanMoveTo methods use the
        /// same 1..size-2 interior by arithmetic rather than reading these walls.
        /// </summary>
        private void InitializeField()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    if (x == 0 || x == Width - 1 || y == 0 || y == Height - 1)
                    {
                        field[x, y] = WallChar;
                    }
                    else
                    {
                        field[x, y] = ' ';
                    }
                }
            }
        }
        
        /// <summary>
        /// Repaints every cell each tick without clearing the console, so each write simply
        /// overwrites the previous frame. Per cell the priority is wall, player, carrot, hare,
        /// blank, so a player standing on a hare hides it, and every non-wall cell scans both
        /// lists.
        /// </summary>
        private void Draw()
        {
            Console.BackgroundColor = ConsoleColor.DarkGreen;
            
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    Console.SetCursorPosition(x, y);
                    
                    if (field[x, y] == WallChar)
                    {
                        Console.ForegroundColor = WallColor;
                        Console.Write(WallChar);
                    }
                    else
                    {
                        bool isDrawn = false;
                        
                        if (x == playerX && y == playerY)
                        {
                            Console.ForegroundColor = PlayerColor;
                            Console.Write(PlayerChar);
                            isDrawn = true;
                        }
                        
                        if (!isDrawn)
                        {
                            foreach (var carrot in carrots)
                            {
                                if (carrot.X == x && carrot.Y == y)
                                {
                                    Console.ForegroundColor = carrot.IsGrown ? CarrotGrownColor : CarrotSeedColor;
                                    Console.Write(carrot.IsGrown ? CarrotGrownChar : CarrotSeedChar);
                                    isDrawn = true;
                                    break;
                                }
                            }
                        }
                        
                        if (!isDrawn)
                        {
                            foreach (var hare in hares)
                            {
                                if (hare.X == x && hare.Y == y)
                                {
                                    Console.ForegroundColor = HareColor;
                                    Console.Write(HareChar);
                                    isDrawn = true;
                                    break;
                                }
                            }
                        }
                        
                        if (!isDrawn)
                        {
                            Console.Write(' ');
                        }
                    }
                }
            }
            
            // Status text starts on the row just below the grid; the trailing spaces overwrite
            // longer text left from earlier frames, for example when a count drops from two digits
            // to one.
            Console.SetCursorPosition(0, Height);
            Console.BackgroundColor = ConsoleColor.Black;
            Console.ForegroundColor = ScoreColor;
            Console.WriteLine($"Очки: {score}  |  Морковок: {carrots.Count}  |  Зайцев: {hares.Count}  |  Время: {turnCounter}       ");
            Console.ForegroundColor = TextColor;
            Console.WriteLine("Управление: WASD - движение, E - посадить/выкопать морковку, F - спугнуть зайцев лопатой, ESC - выход");
            Console.WriteLine($"Морковка растет {GrowthTimeInSeconds} секунд. Выросшие морковки (Y) приносят очки и привлекают зайцев!");
            
            // Header at row Height+3, then at most five carrots in list order on rows Height+4 to
            // Height+8.
            Console.SetCursorPosition(0, Height + 3);
            Console.WriteLine("Статус морковок:");
            int i = 0;
            foreach (var carrot in carrots)
            {
                if (i < 5)
                {
                    Console.SetCursorPosition(0, Height + 4 + i);
                    // The ripe text is padded so that it fully covers an earlier, longer progress
                    // line at the same row.
                    string status = carrot.IsGrown ? "Выросла                     " : $"Растет: {carrot.GetGrowthProgress()}%      ";
                    Console.WriteLine($"  Морковка ({carrot.X},{carrot.Y}): {status}");
                    i++;
                }
            }
            // Blanks the unused rows with 50 spaces so that a harvested or eaten carrot leaves no
            // stale line; with two carrots listed, rows Height+6 to Height+8 are cleared.
            for (; i < 5; i++)
            {
                Console.SetCursorPosition(0, Height + 4 + i);
                Console.WriteLine(new string(' ', 50));
            }
        }
        
        /// <summary>
        /// Reads at most one key per tick, without echo and only when one is waiting, so the loop
        /// never blocks on input.
        /// </summary>
        private void ProcessInput()
        {
            if (Console.KeyAvailable)
            {
                var key = Console.ReadKey(true).Key;
                
                // For E, F and unmapped keys the target stays the current cell, so the move check
                // below leaves the player where it is.
                int newX = playerX;
                int newY = playerY;
                
                switch (key)
                {
                    case ConsoleKey.UpArrow:
                    case ConsoleKey.W:
                        newY--;
                        break;
                    case ConsoleKey.DownArrow:
                    case ConsoleKey.S:
                        newY++;
                        break;
                    case ConsoleKey.LeftArrow:
                    case ConsoleKey.A:
                        newX--;
                        break;
                    case ConsoleKey.RightArrow:
                    case ConsoleKey.D:
                        newX++;
                        break;
                    case ConsoleKey.E:
                        PlantCarrot();
                        break;
                    case ConsoleKey.F:
                        ShooHares();
                        break;
                    case ConsoleKey.Escape:
                        Environment.Exit(0);
                        break;
                }
                
                if (CanMoveTo(newX, newY))
                {
                    playerX = newX;
                    playerY = newY;
                }
            }
        }
        
        /// <summary>
        /// Allows only interior cells, x 1..38 and y 1..18, that hold no hare; carrots do not block
        /// the player.
        /// </summary>
        private bool CanMoveTo(int x, int y)
        {
            if (x <= 0 || x >= Width - 1 || y <= 0 || y >= Height - 1)
                return false;
                
            foreach (var hare in hares)
            {
                if (hare.X == x && hare.Y == y)
                    return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Scares off at most one hare, the first in list order within two cells on both axes (a
        /// 5x5 square around the player), for 100 points. Update refills hares up to the
        /// ripe-carrot count in the same tick, so while ripe carrots remain, a replacement spawns
        /// immediately.
        /// </summary>
        private void ShooHares()
        {
            // Iterates a copy so that removing from hares cannot disturb the enumeration.
            foreach (var hare in hares.ToArray())
            {
                if (Math.Abs(hare.X - playerX) < 3 && Math.Abs(hare.Y - playerY) < 3)
                {
                    score += 100;
                    hares.Remove(hare);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Acts on the player's cell: nothing if a hare stands there, a harvest if a ripe carrot is
        /// there, nothing for an unripe one, and otherwise a new seedling.
        /// </summary>
        private void PlantCarrot()
        {
            foreach (var hare in hares)
            {
                if (hare.X == playerX && hare.Y == playerY)
                {
                    return;
                }
            }
            
            foreach (var carrot in carrots)
            {
                if (carrot.X == playerX && carrot.Y == playerY)
                {
                    if (carrot.IsGrown)
                    {
                        // Pays more the farther from the centre (20,10): at (5,3) the distance is
                        // 15 + 7 = 22, so 500 + 20 * 22 = 940 points, while at the centre it is
                        // 500.
                        score += 500 + 20 * (Math.Abs(Width / 2 - playerX) + Math.Abs(Height / 2 - playerY));
                        carrots.Remove(carrot);
                    }
                    return;
                }
            }
            
            carrots.Add(new Carrot(playerX, playerY, GrowthTimeInSeconds * TicksPerSecond));
        }
        
        /// <summary>
        /// Advances one tick. Carrots grow first, so one that ripens now can already be targeted
        /// and eaten; then each hare moves and eats, and finally the hare count is matched to the
        /// ripe carrots.
        /// </summary>
        private void Update()
        {
            // Counts ticks, and Draw shows them as time; 200 ticks correspond to about ten seconds
            // at 20 per second.
            turnCounter++;
            
            foreach (var carrot in carrots)
            {
                carrot.Grow();
            }
            
            foreach (var hare in hares)
            {
                hare.Move(field, carrots, hares, random);
                
                // The copy is needed because eaten carrots are removed from carrots during the
                // loop; seedlings are eaten too, but only a ripe one costs 50 points.
                foreach (var carrot in carrots.ToArray())
                {
                    if (hare.X == carrot.X && hare.Y == carrot.Y)
                    {
                        carrots.Remove(carrot);
                        // Hare.Move acts once every Speed calls, so eating makes a hare faster:
                        // from a step every 3 ticks to every 2, then every tick.
                        hare.Speed = Math.Max(1, hare.Speed - 1);
                        if (carrot.IsGrown)
                        {
                            score -= 50;
                        }
                    }
                }
            }
            
            int grownCarrots = 0;
            foreach (var carrot in carrots)
            {
                if (carrot.IsGrown) grownCarrots++;
            }
            // For example, three ripe carrots with divisor 1 give a target of three hares;
            // spawning adds up to that number but never beyond 20.
            int targetHareCount = grownCarrots / hareSpawnRate;
            
            while (hares.Count < targetHareCount && hares.Count < 20)
            {
                SpawnHare();
            }
            
            // The newest hares, at the end of the list, go first; harvesting the last ripe carrot
            // removes every hare.
            while (hares.Count > targetHareCount && hares.Count > 0)
            {
                hares.RemoveAt(hares.Count - 1);
            }
        }
        
        /// <summary>
        /// Collects the free cells on the ring just inside the wall and picks one at random, adding
        /// nothing when none is free. Corners such as (1,1) are added by both loops, so each corner
        /// is twice as likely as any other ring cell.
        /// </summary>
        private void SpawnHare()
        {
            var spawnPoints = new List<(int x, int y)>();
            
            for (int x = 1; x < Width - 1; x++)
            {
                if (IsPositionFree(x, 1)) spawnPoints.Add((x, 1));
                if (IsPositionFree(x, Height - 2)) spawnPoints.Add((x, Height - 2));
            }
            for (int y = 1; y < Height - 1; y++)
            {
                if (IsPositionFree(1, y)) spawnPoints.Add((1, y));
                if (IsPositionFree(Width - 2, y)) spawnPoints.Add((Width - 2, y));
            }
            
            if (spawnPoints.Count > 0)
            {
                var spawnPoint = spawnPoints[random.Next(spawnPoints.Count)];
                hares.Add(new Hare(spawnPoint.x, spawnPoint.y));
            }
        }
        
        /// <summary>
        /// A cell is free when it holds no player, carrot or hare; walls are not checked because
        /// callers pass only interior cells.
        /// </summary>
        private bool IsPositionFree(int x, int y)
        {
            if (x == playerX && y == playerY) return false;
            foreach (var carrot in carrots)
                if (carrot.X == x && carrot.Y == y) return false;
            foreach (var hare in hares)
                if (hare.X == x && hare.Y == y) return false;
            return true;
        }
    }
    
    /// <summary>
    /// Ripening counts Grow calls, one per Update; once IsGrown is set it stays set and the timer
    /// stops.
    /// </summary>
    class Carrot
    {
        public int X { get; }
        public int Y { get; }
        public bool IsGrown { get; private set; }
        
        private int growthTimer;
        private int growthTime;
        private int maxGrowthTime;
        
        public Carrot(int x, int y, int growthTime)
        {
            X = x;
            Y = y;
            IsGrown = false;
            growthTimer = 0;
            this.growthTime = growthTime;
            this.maxGrowthTime = growthTime;
        }
        
        public void Grow()
        {
            if (!IsGrown)
            {
                growthTimer++;
                if (growthTimer >= growthTime)
                {
                    IsGrown = true;
                }
            }
        }
        
        public int GetGrowthProgress()
        {
            if (IsGrown) return 100;
            // Integer percent rounded down: after 50 of 200 ticks this gives 5000 / 200 = 25.
            return (growthTimer * 100) / maxGrowthTime;
        }
    }
    
    class Hare
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Speed { get; set; }
        
        /// <summary>
        /// Counts calls since the hare last acted; Speed is the number of calls per step, so a
        /// larger Speed means a slower hare.
        /// </summary>
        private int moveCounter;
        
        public Hare(int x, int y)
        {
            X = x;
            Y = y;
            Speed = 3;
            moveCounter = 0;
        }
        
        /// <summary>
        /// Acts only on every Speed-th call. Targets the nearest ripe carrot by Manhattan distance,
        /// with ties keeping the earlier one in the list; seedlings are never targeted.
        /// </summary>
        public void Move(char[,] field, List<Carrot> carrots, List<Hare> otherHares, Random random)
        {
            moveCounter++;
            if (moveCounter < Speed) return;
            moveCounter = 0;
            
            Carrot target = null;
            int minDistance = int.MaxValue;
            
            foreach (var carrot in carrots)
            {
                if (carrot.IsGrown)
                {
                    int distance = Math.Abs(carrot.X - X) + Math.Abs(carrot.Y - Y);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        target = carrot;
                    }
                }
            }
            
            // Выбираем направление для движения
            var directions = new List<(int dx, int dy)>();
            
            // Если есть морковка - добавляем направление к ней
            if (target != null)
            {
                // Steps along the axis with the larger gap and moves vertically on equal gaps; a
                // carrot 5 right and 2 down gives (1, 0).
                int dx = 0, dy = 0;
                if (Math.Abs(target.X - X) > Math.Abs(target.Y - Y))
                {
                    dx = target.X > X ? 1 : -1;
                }
                else
                {
                    dy = target.Y > Y ? 1 : -1;
                }
                directions.Add((dx, dy));
            }
            
            // Добавляем случайные направления
            directions.Add((0, 1));
            directions.Add((0, -1));
            directions.Add((1, 0));
            directions.Add((-1, 0));
            
            // Перемешиваем направления для случайности
            for (int i = 0; i < directions.Count; i++)
            {
                // Uniform Fisher-Yates shuffle. The carrot step duplicates one of the four
                // cardinal steps, so with a target it fills two of five slots and is tried first
                // with probability 2/5 instead of 1/5; without a target, each direction has 1/4.
                int randomIndex = random.Next(i, directions.Count);
                var temp = directions[i];
                directions[i] = directions[randomIndex];
                directions[randomIndex] = temp;
            }
            
            // Пробуем двигаться в выбранных направлениях
            foreach (var (dx, dy) in directions)
            {
                // The first direction that passes CanMoveTo is taken; if all are blocked the hare
                // stays put, and its counter has still been reset.
                int newX = X + dx;
                int newY = Y + dy;
                
                if (CanMoveTo(newX, newY, field, otherHares))
                {
                    X = newX;
                    Y = newY;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Bounds come from the grid's dimensions, giving the same interior as Game.CanMoveTo, and
        /// the hare skips itself in the list. The player's cell is not checked, so a hare may share
        /// it, and Draw then shows only the player.
        /// </summary>
        private bool CanMoveTo(int x, int y, char[,] field, List<Hare> otherHares)
        {
            if (x <= 0 || x >= field.GetLength(0) - 1 || y <= 0 || y >= field.GetLength(1) - 1)
                return false;
            
            foreach (var hare in otherHares)
            {
                if (hare != this && hare.X == x && hare.Y == y)
                    return false;
            }
            
            return true;
        }
    }
}
