using System;

namespace Host
{
    /// <summary>
    /// The start: `dotnet run --project host`. Prints the main menu, then reads one command a line
    /// (click, type, set, press, wait, show, quit) until quit or the end of input. GAME_SEED fixes
    /// the random numbers, GAME_DATA_PATH the folder the game saves to.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string seed = Environment.GetEnvironmentVariable("GAME_SEED");
            var session = new Session(int.TryParse(seed, out int value) ? value : (int?)null);
            Console.Write(session.Start());
            string line;
            while (!session.Ended && (line = Console.ReadLine()) != null)
            {
                Console.Write(session.Run(line));
            }
            session.End();
        }
    }
}
