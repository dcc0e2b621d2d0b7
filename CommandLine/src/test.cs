/*
 * Echoes its first argument, pauses to imitate a fiscal printer exchange, then turns the user's
 * answer into the exit code: 0 for Y, -1 otherwise.
 */
using System;

namespace CommandLine
{
    class Test
    {
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments the process waits for a key, then exits with -1.
            if (args.Length <= 0)
            {
                Console.WriteLine("Enter a argument.");
                Console.ReadKey();
                Environment.Exit(-1);
                return;
            }
            Console.WriteLine("Process 'CommandLine' running ...\n");
            System.Threading.Thread.Sleep(2000);
            Console.WriteLine(args[0]);
            Console.WriteLine("Argument parsed. Press a key...");
            Console.ReadKey();
            Console.WriteLine("");
            Console.WriteLine("Communication with fiscal printer ...");
            System.Threading.Thread.Sleep(2000);
            Console.WriteLine("Communication has finished successfuly ?\r\nPress a Y=yes, N=no.");
            ConsoleKeyInfo key = Console.ReadKey();
            // Key names the physical key, so Y matches "Y" with or without Shift.
            if (key.Key.ToString() == "y" || key.Key.ToString() == "Y")
            {
                Environment.Exit(0);
            }
            // Any other key, N included, ends here.
            Environment.Exit(-1);
        }
    }
}
