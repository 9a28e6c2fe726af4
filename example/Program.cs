// The start: boots the game and reads typed commands, one a line, from a file named on the
// command line or from standard input.
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            Launcher launcher = new Launcher(Console.Out);
            launcher.Boot();
            // The loading screen and the main menu come up within the first seconds.
            launcher.Wait(2f);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!launcher.Run(line))
                {
                    break;
                }
            }
            return 0;
        }
    }
}
