/*
 * Compiles one C# source string with CodeDom, either to an in-memory assembly or to a named file,
 * and reports the result as an assembly, an exception or a yes/no check.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Essential.Runtime.UserEscape.CSharp
{
    class CompileErrorException : Exception
    {
        public CompileErrorException(CompilerError error)
            : base(error.ToString()) { }
    }

    public class CSharpCompiler
    {
        /// <summary>
        /// Only static members exist, so instances cannot be created.
        /// </summary>
        private CSharpCompiler() { }

        static private CompilerResults DoCompile(string outputFile, string fullSource, params string[] referencedAssemblies)
        {
            CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");

            CompilerParameters parameters = new CompilerParameters();

            // A null or empty output path keeps the assembly in memory; otherwise it is written to
            // that path.
            if (string.IsNullOrEmpty(outputFile))
            {
                parameters.GenerateInMemory = true;
            }
            else
            {
                parameters.GenerateInMemory = false;
                parameters.OutputAssembly = outputFile;
            }

            foreach (string referencedAssembly in referencedAssemblies)
            {
                parameters.ReferencedAssemblies.Add(referencedAssembly);
            }

            return provider.CompileAssemblyFromSource(parameters, new string[] { fullSource });
        }

        static public Assembly CompileAssembly(string outputFile,
                                                string fullSource,
                                                params string[] referencedAssemblies)
        {
            CompilerResults cr = DoCompile(outputFile, fullSource, referencedAssemblies);
            if (cr.Errors.HasErrors)
            {
                // Only the first compiler error is carried in the exception text.
                throw new CompileErrorException(cr.Errors[0]);
            }
            else
            {
                return cr.CompiledAssembly;
            }
        }

        static public bool CanCompile(string fullSource, params string[] referencedAssemblies)
        {
            // Compiles in memory and keeps only whether errors occurred.
            CompilerResults cr = DoCompile(null, fullSource, referencedAssemblies);

            return (!cr.Errors.HasErrors);
        }
    }
}
