/*
 * Opens the magazine, then prints the screen after each console line until input ends or "quit" is
 * typed.
 */
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine(Magazine.Do("load Revista"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.WriteLine(Magazine.Do(line));
        }
    }
}
