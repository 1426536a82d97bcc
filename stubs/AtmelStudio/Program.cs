// The stand-in Atmel Studio's start: AtmelStudio.exe [FILE.atsln|FILE.cproj] ACTION [ARGS]
namespace AtmelStudio
{
    using System;
    using System.Linq;

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            int next = 0;
            string file = null;

            if ((args.Length > 0) && (args[0].EndsWith(".atsln", StringComparison.OrdinalIgnoreCase) || args[0].EndsWith(".cproj", StringComparison.OrdinalIgnoreCase)))
                file = args[next++];
            if (args.Length <= next)
            {
                Console.Error.WriteLine("usage: AtmelStudio.exe [FILE.atsln|FILE.cproj] menu NAME | create DEVICE FILE... | device NAME | upgrade"
                    + " | build | rebuild | clean | compile FILE... | toolchain");
                return 2;
            }

            var studio = new Studio();
            bool succeeded = false;
            try
            {
                if ((file != null) && (args[next] != "create"))
                    studio.Open(file);
                succeeded = studio.Run(file, args[next], args.Skip(next + 1).ToArray());
            }
            catch (Exception e)
            {
                e = e.GetBaseException();
                Console.WriteLine("Atmel Studio: " + e.GetType().Name + ": " + e.Message);
            }
            studio.WaitForToolWindows();
            studio.CloseSolution();
            return succeeded ? 0 : 1;
        }
    }
}
