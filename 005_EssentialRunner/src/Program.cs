using System;
using Essential.Runtime;

namespace Essential.Runner
{
    /// <summary>
    /// Loads a project, reports its errors, and exits non-zero when there is one.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Essential.Runner.exe <project.essprj>");
                return 2;
            }

            var projectManager = new ProjectManagerRuntimeService();
            projectManager.LoadProject(args[0]);
            projectManager.Output = new ConsoleOutputService();
            return projectManager.ValidateProject() ? 0 : 1;
        }
    }
}
