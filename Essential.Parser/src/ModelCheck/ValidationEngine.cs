/*
 * Runs rule methods found by reflection over model elements. Public static methods that carry
 * ValidationRuleAttribute and take exactly two parameters are grouped by their first parameter's
 * type. Validate walks every element, picks the rules registered for the element's exact runtime
 * type, and invokes each with the element and the shared context. Success means the context's
 * error reporter counts zero errors; the values that rules return are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Essential.Core;
using Essential.Core.Types;

namespace Essential.Parser.ModelCheck
{
    /// <summary>
    /// The attribute has an effect only on public static methods with exactly two parameters. Any
    /// other method carrying it is silently skipped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ValidationRuleAttribute : Attribute
    {
    }
    
    public class ValidationEngine
    {
        IModel Model;
        IErrorReporter ErrorReporter;

        /// <summary>
        /// Lista de individuos de validación tipados y registrados. Declarados así: typeof(NamingRules)
        /// </summary>
        Dictionary<Type, Dictionary<string, MethodInfo>> rulesDic = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>
        /// Context Validación.
        /// </summary>
        ValidationContext Context;

        [CLSCompliant(false)]
        public ValidationEngine(IModel model, IErrorReporter errorReporter, ValidationContext ctx, params Type[] validationRules)
        {
            this.Model = model;
            ErrorReporter = errorReporter;
            Context = ctx;

            ConfigureValidationRules(validationRules);
        }

        void ConfigureValidationRules(params Type[] types)
        {
            foreach (Type t in types)
            {
                MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static);
                foreach (MethodInfo mi in methods)
                {
                    Type targetType = IsValidationRuleForTarget(mi);
                    if (targetType != null)
                    {
                        if (!rulesDic.ContainsKey(targetType))
                        {
                            rulesDic[targetType] = new Dictionary<string, MethodInfo>();
                        }
                        rulesDic[targetType][mi.Name] = mi;
                    }
                }
            }
        }

        private static Type IsValidationRuleForTarget(MethodInfo mi)
        {
            object[] attr = mi.GetCustomAttributes(typeof(ValidationRuleAttribute), true);
            // Exactly one attribute is required, and the default AllowMultiple of false means a
            // method carries at most one.
            if (attr.Length == 1)
            {
                ParameterInfo[] paramInfo = mi.GetParameters();
                if (paramInfo.Length == 2)
                {
                    return paramInfo[0].ParameterType;
                }
                return null;
            } else {
                return null;
            }       
        }

        /// <summary>
        /// Valida que para cada tipo, tenga la regla o reglas que deba aplicarse.
        /// </summary>
        /// <returns><c>true</c>, if validate was successful, <c>false</c> if there were any errors.</returns>
		public bool Validate()
		{
            // Copies the elements into a list before iterating, so the walk covers what the model
            // held when Validate started.
            IList<IModelElement> list = Model.GetAll().ToList();
            foreach (IModelElement elemento in list)
			{
                Type elementType = elemento.GetType();
                // Lookup uses the exact runtime type, so a rule declared for a base class or an
                // interface never runs for a derived element.
                if (rulesDic.ContainsKey(elementType))
                {
                    Dictionary<string, MethodInfo> reglasPara = rulesDic[elementType];
                    if (reglasPara != null)
                    {
                        foreach (MethodInfo mi in reglasPara.Values)
                        {
                            // Static rules are invoked with a null target, and the second argument
                            // is the shared context. An exception thrown by a rule surfaces
                            // wrapped in TargetInvocationException and stops the walk.
                            mi.Invoke(null, new Object[] { elemento, Context });
                        }
                    }
                }
            }

            return Context.ErrorReporter.ErrorCount == 0;
		}
	}
}
