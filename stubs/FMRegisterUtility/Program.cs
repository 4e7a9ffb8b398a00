// Stand-in for the add-in's own FMRegisterUtility.exe: it writes the arguments that it was given to
// FMRegisterUtility.args beside itself, and returns 0 for INSTALL53 and 1 otherwise.
using System;
using System.IO;

namespace FMRegisterUtility
{
    class Program
    {
        static int Main(string[] args)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FMRegisterUtility.args"),
                string.Join(" ", args));
            return args.Length > 0 && args[0] == "INSTALL53" ? 0 : 1;
        }
    }
}
