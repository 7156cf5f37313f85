using System;
using System.IO;
using System.Linq;
using Essential.Runtime;

namespace Essential.Runner
{
    /// <summary>
    /// Loads and checks a project, reports its errors, and runs a transformation when one is
    /// named; exits non-zero when there is an error or the transformation does not run.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length == 2)
            {
                Console.Error.WriteLine("usage: Essential.Runner.exe <project.essprj> [<Namespace.Transformation> <outputDir> [args...]]");
                return 2;
            }

            var projectManager = new ProjectManagerRuntimeService();
            projectManager.LoadProject(args[0]);
            projectManager.Output = new ConsoleOutputService();
            if (!projectManager.ValidateProject())
                return 1;
            if (args.Length == 1)
                return 0;

            var context = projectManager.GetTransformationContextForTrx(Path.GetFullPath(args[2]), args[1], args.Skip(3).ToArray());
            bool ran;
            try
            {
                ran = context.IsValid && context.Execute();
            }
            catch (Exception e)
            {
                // a userEscapes source that does not compile stops the run with the compiler's message
                Console.Error.WriteLine(e.Message);
                ran = false;
            }
            context.ReportErrors();
            return ran ? 0 : 1;
        }
    }
}
