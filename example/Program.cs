using System;

/// <summary>
/// The start: plays the Unity player's part. It loads MenuScene, then reads one command a line and
/// prints what the screen would show after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var player = new Player();
        Console.WriteLine(player.Describe());
        string line;
        while (!player.Quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line);
            try
            {
                Console.WriteLine(player.Execute(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot do that: " + e.Message);
            }
        }
    }
}
