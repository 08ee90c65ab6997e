// Stands in for the phone: launches the app's MainLauncher activity, as Android does from the
// launcher, and runs its screen as text on the console.
using System;

namespace Phone
{
    static class Program
    {
        static void Main()
        {
            var screen = TextScreen.Launch();
            Console.WriteLine(screen.Render());
            Console.WriteLine(TextScreen.Help);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                try { Console.WriteLine(screen.Do(line)); }
                catch (Exception ex) { Console.WriteLine("! " + ex.GetBaseException().Message); }
            }
        }
    }
}
