/*
 * Program entry point: builds a Switcher and runs it on the command-line arguments, logging any
 * exception that escapes Run through Switcher.Write.
 */
using System;

namespace FMUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Switcher switcher = new Switcher();
                switcher.Run(args);
            }
            catch (Exception ex)
            {
                Switcher.Write(Properties.Resources.UnexpectedError +
                   " The exception follows:  " + ex.ToString());
            }
        }
    }
}
