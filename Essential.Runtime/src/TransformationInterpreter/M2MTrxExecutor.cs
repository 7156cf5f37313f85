/*
 * Runs one model-to-model transformation. It binds the passed values to the transformation's
 * formal parameters, picks the rule whose target type equals the transformation's return type, and
 * runs that rule's statements to build instances in a fresh output model, which is then registered
 * with the resource locator. Each rule runs in its own symbol-table scope. Its statements assign
 * properties on target instances, and derive expressions call ExecuteRule again, so one run can
 * produce a tree of instances, all placed in the same namespace. The symbol table's return flag,
 * returned values and ReturnType, together with Settings.DeepLevel, are shared by every nested
 * call, so each rule and block has to restore them before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Essential.Model.Trx;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Core.Services;
using Essential.Core.Types;
using EL = Essential.Model.EssentialLang;

namespace Essential.Runtime.TransformationInterpreter
{	internal class M2MTrxExecutor
	{	private readonly SymbolTable SymbolTable = new SymbolTable();
		/// <summary>
		/// The transformation being run. Its Rules are searched both for the main rule and for the
		/// rules that derive expressions pick, and its parent element is where maps are looked up
		/// by name.
		/// </summary>
		private M2MTransformation Trx = null;
		/// <summary>
		/// DeepLevel sets the indentation of log lines and is raised and lowered by Execute, rules,
		/// if blocks and returns. Trace makes nested executions log their start line.
		/// </summary>
		private TrxInterpreterSettings Settings = null;
		/// <summary>
		/// Supplies unique ids, type and model-element lookup, and receives the finished output
		/// model.
		/// </summary>
		private IResourceLocator ResourceLocator;
		
		private IOutputService Log = null;

		/// <summary>
		/// Positional actual values. The constructor turns null into an empty list, so the count
		/// check in ResolveFormalParameters can always compare lengths.
		/// </summary>
		private IList<object> Parameters;
		/// <summary>
		/// Created anew by each Execute call. Every instance a rule produces or returns is added to
		/// CurrentNameSpace inside it.
		/// </summary>
		private EL.EssentialFile OutputModel;
		private EL.NameSpace CurrentNameSpace;

		#region Auxiliar Methods

		/// <summary>
		/// Only stores its dependencies. Nothing runs until Execute is called.
		/// </summary>
		public M2MTrxExecutor(M2MTransformation trx, 
							  TrxInterpreterSettings settings,
							  IResourceLocator resourceLocator,
							  IOutputService log,
							  IList<object> parameters)
		{	this.Trx = trx;
			this.Settings= settings;
			this.ResourceLocator = resourceLocator;

			this.Log = log;
			if (parameters == null)
				this.Parameters = new List<object>();
			else
				this.Parameters = parameters;
		}

		/// <summary>
		/// One space per nesting level beyond the first: DeepLevel 1 gives no indent and DeepLevel
		/// 3 gives two spaces. A DeepLevel of 0 would ask for -1 characters, which makes the String
		/// constructor throw, so this is only called while Execute has raised the level.
		/// </summary>
		private string IdentLevel()
		{	return new String(' ', Settings.DeepLevel-1); }

		#endregion


		/// <summary>
		/// Binds values to formal parameters by position, after checking that both lists have the
		/// same length. A null value skips the type check and is still bound.
		/// </summary>
		private bool ResolveFormalParameters()
		{	if (Parameters.Count != Trx.FormalParams.Count)
			{	Log.WriteLine(EOutputMessageSource.Interpreter,
				"Error: transformation {0}() expects {1} params and {2} was passed.",
				Trx.Name, Trx.FormalParams.Count, Parameters.Count);
				// A false result makes Execute throw a TrxRuntimeException, so a count mismatch
				// ends the run.
				return false;
			}
			// The index walks Parameters in FormalParams order. For example, formals (s: Source,
			// n: int) with values [an instance of Source, 3m] bind s to the instance and n to 3m.
			int index = 0;
			// agregar todos los parametros en la tabla de simbolos
			foreach (FormalParam transP in Trx.FormalParams)
			{	object value = GetActualParameter(index++);
				// Type check compares type names case-insensitively; an EL.Instance is checked by
				// its declared type name, any other value by its CLR type name, and bool and
				// numbers as in ValueIsAsignable.
				if (value != null && !ValueIsAsignable(transP.Type.FullText, value, transP))
				{	Log.WriteLine(EOutputMessageSource.Interpreter,
					"Error: In transformation {0}(). Param {1} has type {2} and value provided has type {3}.",
					Trx.Name, transP.Name, transP.Type.FullText, value.GetType().Name);
					return false;
				}
				// Bound in the transformation scope, which encloses every rule scope, so rule
				// statements can read these symbols by name.
				SymbolTable.AddSymbol(new Symbol(ESymbolType.TransformationParameter, transP.Name, transP.Type.FullText, value));
			}			
			return true;
		}

		/// <summary>
		/// Gives null for an index out of range. The count check above keeps every call here in
		/// range.
		/// </summary>
		private object GetActualParameter(int index)
		{	if (0 <= index && index < Parameters.Count)
				return Parameters[index];
			return null;
		}
		

        #region Execute Operations

		/// <summary>
		/// Entry point. Increments DeepLevel on entry and restores it in finally, so nested
		/// executions indent their log lines one space deeper per level.
		/// </summary>
		public object Execute()
		{	IList<EL.Instance> returns = null;
			// Saved so the finally block can put back the exact level, however deep a failing rule
			// had gone.
			int deepLevel = Settings.DeepLevel;
			// Raised before logging, so a top-level run (level 0 to 1) logs with no indent.
			Settings.DeepLevel++;

			// Top-level runs always log their start; nested ones log only when Trace is on.
			if (Settings.Trace || Settings.DeepLevel==1)
				Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Executing transformation {1}()", IdentLevel(), Trx.Name);

			
			// File, namespace and transformation scopes are opened in this order. The finally
			// block leaves three times to pop exactly these.
			SymbolTable.EnteringNewScope(EDefinitionScope.FileBlock);
			SymbolTable.EnteringNewScope(EDefinitionScope.NamespaceBlock);
			SymbolTable.EnteringNewScope(EDefinitionScope.TransformationBlock);
			// A new output model with one namespace, named NS followed by an id from the resource
			// locator, so every instance produced in this run goes into that single namespace.
			this.OutputModel = new EL.EssentialFile();
			this.CurrentNameSpace = new EL.NameSpace();			
			this.CurrentNameSpace.Name = "NS" + this.ResourceLocator.GetUniqueId();
			this.OutputModel.NameSpaces.Add(this.CurrentNameSpace);
			// Declared outside the try so the catch blocks can report the rule's span once a rule
			// was selected, and the transformation's span before that.
			M2MRule rule = null;
			// Parameters and the main rule are resolved inside the try, so the finally block
			// unwinds the scopes and DeepLevel when they fail. A failure is logged and reaches the
			// caller as a TrxRuntimeException, so its run fails.
			try
			{   if (!ResolveFormalParameters())
					throw new TrxRuntimeException("Transformation {0}() can not run with the parameters passed.", Trx.Name);
				// The main rule is the first rule whose target type text equals the transformation's
				// return type text.
				rule = SelectMainRule(Trx);			
				if (rule == null)
					throw new TrxRuntimeException("Transformation {0}() has no rule producing {1}.", Trx.Name, Trx.ReturnType.FullText);
				// The main rule's inputs are chosen from the transformation's values by matching
				// instance type names, not by position.
				IList<object> ActualParameters = BuildParametersForRule(rule, Parameters);
				// Yields the instances the main rule produced or returned, or null.
				returns = ExecuteRule(rule, ActualParameters);
			}
			catch(TrxRuntimeException ex)			
			{	Log.WriteLine(EOutputMessageSource.Interpreter, "Runtime Error: in {0}.\n{1}\n{2}", 
				rule != null ? rule.Span : Trx.Span, ex.Message, ex.StackTrace);
				// Rethrown as is, so the caller sees the original exception and stack trace.
				throw;
			}
			catch (Exception ex)
			{	Log.WriteLine(EOutputMessageSource.Interpreter, "Error: in {0}.\n{1}",
				rule != null ? rule.Span : Trx.Span, ex.Message);
				// Any other failure, including an EssentialRuntimeException from an empty list
				// builder, is wrapped so callers only have to handle TrxRuntimeException. The
				// original is kept as the inner exception.
				throw new TrxRuntimeException(ex.Message, ex);
			}
			finally
			{	SymbolTable.LeavingScope();
				SymbolTable.LeavingScope();
				SymbolTable.LeavingScope();
				// Restored rather than decremented, so a rule that failed half-way leaves no level behind.
				Settings.DeepLevel = deepLevel;
			}


			//Genera la estructura de componentModel necesaria para la base de datos de tipos
			//y recursos.

			AddUsingNamespacesToModel(OutputModel, Trx);
			// Runs only after the rule succeeded; a failure has left by the throw above.
			ModelInfoBuilder.BuildModel(OutputModel);
			
			
			// The namespace created at the start of this run is the first one in the model. The
			// export key is derivedModel- followed by its name, for example derivedModel-NS42.
			EL.NameSpace ns = OutputModel.NameSpaces.First();
			string nsToExport = (ns == null ? "derivedModel-unnamed" : "derivedModel-" +ns.Name);
			// Publishes the output model under that key, so later lookups through the resource
			// locator can find the derived instances.
			ResourceLocator.AddParsedFileModel(nsToExport, OutputModel, true);
			
			// A single result is unwrapped to the bare instance, so callers get an EL.Instance for
			// one result and an IList for zero or several, or null when the rule returned an
			// empty return.
			if (returns != null && returns.Count == 1)
					return returns[0];

			// Zero or several results come back as the list itself.
			return returns;
		}

		/// <summary>
		/// Gives the output model a using reference for each distinct namespace that declares an
		/// element named like the return type or like any rule's target type, so type names in the
		/// derived instances can be resolved. The dictionary keys remove duplicates.
		/// </summary>
		private void AddUsingNamespacesToModel(EL.EssentialFile OutputModel, M2MTransformation trx)
        {   Dictionary<string, string> ns = new Dictionary<string, string>();
			// Names are searched from the transformation's own namespaces and using declarations,
			// through SearchNamespacesFor.
			foreach (IModelElement element in LocateModelElement(trx.ReturnType.FullText, trx))
			{	string elementNs = element.ElementInfo.Namespace;
				if (!ns.ContainsKey(elementNs))
					ns[elementNs] = elementNs;
			}
			foreach (M2MRule rule in trx.Rules)
			{	foreach (IModelElement element in LocateModelElement(rule.Target.Type.FullText, trx))
				{	string elementNs = element.ElementInfo.Namespace;
					if (!ns.ContainsKey(elementNs))
						ns[elementNs] = elementNs;
				}
			}

			// One UsingRef per distinct namespace, however many types share it.
			foreach (string usingNs in ns.Keys)
			{ EL.UsingRef uRef = new EL.UsingRef();
			  uRef.Namespace = usingNs;
			  OutputModel.NamespaceReferences.Add(uRef);
			}

        }

		/// <summary>
		/// Selecciona la regla PRINCIPAL de la transf
		/// </summary>
		/// <param name="Trx"></param>
		/// <returns></returns>
		private M2MRule SelectMainRule(M2MTransformation Trx)
		{	foreach (M2MRule mr in Trx.Rules)
				if (mr.Target.Type.FullText == Trx.ReturnType.FullText)
					return mr;
			// A null result makes Execute throw "has no rule producing".
			return null;
		}

		private M2MRule SelectRuleToApply(IList<object> context)
        {	return null;
        }
		/// <summary>
		/// Chooses the first rule whose target type matches targetType and whose first input
		/// parameter matches sourceType. It is used by derive and forall-derive to turn a source
		/// instance into the type the assigned property expects.
		/// </summary>
		private M2MRule SelectRuleToApply(IType targetType, IType sourceType)
        {   foreach (M2MRule mr in Trx.Rules)
            {   if (TypesAreEqual(mr.Target.Type, targetType))
                {   if (TypesAreEqual(mr.InputParams.First().Type, sourceType))
                        return mr;
                }
            }
            // No match gives null. In the derive path, ExecuteRule then throws
            // ArgumentNullException, which Execute wraps.
            return null;
        }

        /// <summary>
        /// Two types match when they are the same object, or when the expression's text equals the
        /// type's full name exactly, including case.
        /// </summary>
        private bool TypesAreEqual(TypeExpression t1, IType t2)
        {   if (t1 == t2)
                return true;
            if (t1.FullText == t2.FullTypeName)
                return true;
            return false;
        }

        /// <summary>
        /// Builds one entry per rule input parameter, in order, so
        /// RegisterInputRuleParamsInSymbolTable can bind them by position. A parameter with no
        /// instance of its type gets null and a log line.
        /// </summary>
        private IList<object> BuildParametersForRule(M2MRule rule, IList<object> Parameters)
        {	List<object> ret = new List<object>();
			foreach (FormalParam param in rule.InputParams)
			{   object o = FindParamOfType(Parameters, param.Type);
				if (o != null)
				{	ret.Add(o);
				}
				else
				{   ret.Add(null);
					Log.WriteLine(EOutputMessageSource.Interpreter, 
						"{0}Parameter {1} for rule {2}() is missing", IdentLevel(), param.Name, rule.Name);
				}
			}
			return ret;
        }

		/// <summary>
		/// Returns the first instance whose type name equals the expression text, or null.
		/// </summary>
		private object FindParamOfType(IList<object> parameters, TypeExpression typeExpression)
        {   foreach (object o in parameters)
			{   EL.Instance i = o as EL.Instance;
				if (i != null)
				{   if (i.Type.FullTypeName == typeExpression.FullText)
						return o;
				}
			}
			return null;
        }

		/// <summary>
		/// Runs one rule in its own scope with a fresh target instance. Returns the produced
		/// instances, or null when its where clause does not hold or the rule ended with a return
		/// statement that had a null value list.
		/// </summary>
		private IList<EL.Instance> ExecuteRule(M2MRule rule, IList<object> parameters)
		{	bool returnedNull = false;

			// Both arguments are checked before DeepLevel or any scope changes, so a failure here
			// leaves the shared state untouched.
			if (rule == null)
				throw new ArgumentNullException("rule");
			if (parameters == null)
				throw new ArgumentNullException("rule");

			// Lowered again on both exit paths below. If a statement throws, the decrement is
			// skipped and Execute's finally restores the level instead.
			Settings.DeepLevel++;

			// The rule scope holds the input parameters, the target variable and the declarations
			// made directly in the rule body. It is left before every return.
			SymbolTable.EnteringNewScope(EDefinitionScope.RuleBlock);
			// Values are taken by position, so the list must hold at least as many items as the
			// rule has input parameters. BuildParametersForRule supplies exactly that many, and
			// derive expressions supply one.
			RegisterInputRuleParamsInSymbolTable(rule, parameters);

			// A rule whose where clause does not hold produces nothing, like a return with no value.
			if (rule.WhereClause != null && !true.Equals(EvaluateExpression(rule.WhereClause)))
			{	SymbolTable.LeavingScope();
				Settings.DeepLevel--;
				return null;
			}

			//
			// Register the instance er the rule in the table of symbols
			//
			EL.Instance targetInstance = new EL.Instance();
			//Le establece el tipo de destino
			targetInstance.Type = new EL.PrimitiveType { Name = rule.Target.Type.FullText };

			//Lo incorpora como parametro local de la regla
			SymbolTable.AddSymbol(new Symbol(ESymbolType.RuleParameter, rule.Target.Name, 
			    rule.Target.Type.FullText, targetInstance));

			//
			// Execute statemenst in the selected rule			
			//
			foreach (Statement sts in rule.Statements)
			{	ExecuteStatement(sts, targetInstance);

				// ExecuteM2MReturn sets this flag, even from inside an if block, so the remaining
				// statements of the rule are skipped.
				if (SymbolTable.ReturnInExecution)
					break;
			}

			//Se salio por un return?
			IList<EL.Instance> results = new List<EL.Instance>();
			// A rule that returned gives the returned instances instead of its target instance.
			// The target instance is then not inserted unless it was returned by name.
			if (SymbolTable.ReturnInExecution)
			{	//Si hay valor en el retorno, lo procesa				
				// An entry is either an instance or a name. A name of a symbol is replaced by that
				// symbol's instance, for example "t" by the instance bound to t. Entries that
				// resolve to no instance are dropped.
				if (SymbolTable.ReturnedValue != null)
				{	foreach (object retVal in SymbolTable.ReturnedValue)
					{	EL.Instance returnValue = null;
						string returnValueStr = retVal as string;
						if (returnValueStr != null && SymbolTable.ContainsKey(returnValueStr))
						{	returnValue = SymbolTable[returnValueStr].Value as EL.Instance;
						}
						else
						{	returnValue = retVal as EL.Instance;
						}

						if (returnValue != null)
						{	InsertObjectInModel(OutputModel, returnValue);
							results.Add(returnValue);
						}
					}
				}
				else
				{	// se salio de la regla por un return !!! con valor nulo.
					// Makes the method give null after cleanup, rather than an empty list.
					returnedNull = true;
				}				
				// The flag and value live on the shared symbol table, so they are cleared here.
				// Otherwise an enclosing rule that reached this rule through a derive expression
				// would stop at its next statement check.
				SymbolTable.ReturnInExecution = false;
				SymbolTable.ReturnedValue = null;
			}
			else
			{	// Si la regla termina sin return, genera el objeto resultado
				// Without a return, the fresh target instance, filled in by the value transfers,
				// is the result and is placed in the model.
				InsertObjectInModel(OutputModel, targetInstance);
				results.Add(targetInstance);                
			}

			// The rule scope is popped before results are named, so the caller's scope is current
			// again.
			SymbolTable.LeavingScope();
			Settings.DeepLevel--;

			if (returnedNull)
				return null;

			// Unnamed results get R followed by a unique id, for example R17. Value transfers
			// refer to instances through ValueRef.Ref, which holds the instance name, so every
			// result needs one.
			foreach (EL.Instance result in results)
			{	if (String.IsNullOrEmpty(result.Name))
					result.Name = GenerateInstanceUniqueName();
			}
			return results;
		}

		/// <summary>
		/// Insert a given instance in the current namespace of the resulting model
		/// </summary>
		/// <param name="OutputModel"></param>
		/// <param name="targetInstance"></param>
		private void InsertObjectInModel(EL.EssentialFile OutputModel , EL.Instance targetInstance)
		{	this.GetCurrentNamespace().Defs.Add(targetInstance); }

		/// <summary>
		/// Obtains the current namespace in the resulting model for inserting objects
		/// </summary>
		/// <returns></returns>
		private EL.NameSpace GetCurrentNamespace()
		{	return CurrentNameSpace; }

		/// <summary>
		/// Registers a given set of parameters in the current scope as input parameters
		/// of a rule.
		/// </summary>
		/// <param name="rule"></param>
		/// <param name="parameters"></param>
		private void RegisterInputRuleParamsInSymbolTable(M2MRule rule, IList<object> parameters)
		{	int index=0;
			// agregar todos los parametros en la tabla de simbolos
			foreach (FormalParam transP in rule.InputParams)
			{	object value = parameters[index++];
				// Registered as rule parameters in the rule scope, so they disappear when the rule
				// ends.
				SymbolTable.AddSymbol(new Symbol(ESymbolType.RuleParameter, transP.Name, transP.Type.FullText, value));
			}			
		}

		/// <summary>
		/// Genera un nombre de variable interno para los objetos de salida
		/// </summary>
		/// <returns></returns>
		private string GenerateInstanceUniqueName()
        {	return string.Format("R{0}", ResourceLocator.GetUniqueId());
        }

        #endregion


        #region Execution Statement Methods
        
        /// <summary>
        /// Executes an abstract statement according to they types to generate the target model
        /// </summary>
        /// <param name="sts"></param>
        /// <param name="targetInstance"></param>
        private void ExecuteStatement(Statement sts, EL.Instance targetInstance)
		{	if (SymbolTable.ReturnInExecution)
				return;
			// Dispatches on the runtime statement type. Any type not listed throws
			// NotImplementedException, which Execute wraps in a TrxRuntimeException.
			if (sts is ValueTransferStatement)
				ExecuteValueTransferStatement((ValueTransferStatement) sts, targetInstance);
			else if (sts is M2MIfStatement)
				ExecuteM2MIfStatement((M2MIfStatement)sts, targetInstance);
			else if (sts is M2MReturnStatement)
				ExecuteM2MReturn((M2MReturnStatement)sts, targetInstance);
			else if (sts is M2MDeclarationStatement)
				ExecuteM2MDeclarationStatement((M2MDeclarationStatement)sts, targetInstance);
			else
				throw new NotImplementedException("Unknown statement type" + sts.GetType().Name);
		}

		/// <summary>
		/// Declare temporary variables
		/// </summary>
		/// <param name="sts"></param>
		/// <param name="targetInstance"></param>
		private void ExecuteM2MDeclarationStatement(M2MDeclarationStatement sts, EL.Instance targetInstance)
		{	EL.PrimitiveType pt = new EL.PrimitiveType() { Name = sts.Type.FullText };
			// All variables of one declaration share a single PrimitiveType object that carries
			// the declared type name.
			foreach (string variable in sts.Variables)
			{	
			    // Each variable gets its own empty instance, registered in the current scope,
			    // which is the rule's or an if block's, so it vanishes when that block ends.
			    EL.Instance ins = new EL.Instance();
                ins.Type = pt;
                SymbolTable.AddSymbol(new Symbol(ESymbolType.LocalVariable, variable, 
                    sts.Type.FullText, ins));
			}			
		}

		/// <summary>
		/// Executes a return statement in a m2m rule
		/// </summary>
		/// <param name="sts"></param>
		/// <param name="targetInstance"></param>
		private void ExecuteM2MReturn(M2MReturnStatement sts, EL.Instance targetInstance)
		{	Settings.DeepLevel++;
			//
			// Find the referenced instance from the returned value
			// This is because the symbol table contains references and return
			// just values or references.
			//

		    List<object> returnValues = new List<object>();

			// Only results that are non-empty strings are collected. A string that names a symbol
			// holding an instance is replaced by that instance; any other string is kept, and
			// ExecuteRule tries to resolve it again. For example, return t, where t is a declared
			// variable, yields t's instance.
			foreach (Essential.Model.Trx.Expression exp in sts.ExpressionList)
			{	object value = EvaluateExpression(exp);
		        if (!string.IsNullOrEmpty(value as string))
		        {	EL.Instance returnValue = null;
		            if (this.SymbolTable.ContainsKey(value as string))
			        {	returnValue = SymbolTable[value as string].Value as EL.Instance;
			        }
			        if (returnValue != null)
			        {	returnValues.Add(returnValue);
			        }
			        else
			        {	returnValues.Add(value);
			        }
			    }
			}

			// Setting the flag and the value is what stops the statement loops in
			// ExecuteM2MIfStatement and ExecuteRule.
			SymbolTable.ReturnInExecution = true;
			SymbolTable.ReturnedValue = returnValues;
			Settings.DeepLevel--;
		}

		/// <summary>
		/// Executes a If statement
		/// </summary>
		/// <param name="sts"></param>
		/// <param name="targetInstance"></param>
		private void ExecuteM2MIfStatement(M2MIfStatement sts, EL.Instance targetInstance)
		{	//
			// Solve the Condition
			// 
			object conditionValue = EvaluateExpression(sts.Condition);
			// A null condition, such as a comparison involving null, counts as false. Any other
			// value that is not a bool throws.
			if (conditionValue != null && ! (conditionValue is bool))
			{	throw new TrxRuntimeException("Condition {0} do not evaluate to boolean. Result={1}", 
					sts.Condition.FullText, conditionValue.ToString());
			}
			bool condition = (conditionValue == null) ? false : (bool)conditionValue;

			Settings.DeepLevel++;
			// The branch runs in its own scope, so variables declared inside it are gone after the
			// if.
			SymbolTable.EnteringNewScope(EDefinitionScope.IfBlock);

			if (condition)
			{	foreach (Statement st in sts.ThenStatements)
				{	ExecuteStatement(st, targetInstance);
					// Stops the branch after a return. ExecuteRule checks the same flag and stops
					// the rule too.
					if (SymbolTable.ReturnInExecution)
						break;
				}
			}
			else
			{	foreach (Statement st in sts.ElseStatements)
				{	ExecuteStatement(st, targetInstance);
					if (SymbolTable.ReturnInExecution)
						break;
				}
			}
			SymbolTable.LeavingScope();
			Settings.DeepLevel--;
		}

		/// <summary>
		/// Executes a target statment: SOURCE -> TARGET to generate the derived model
		/// </summary>
		/// <param name="sts"></param>
		/// <param name="OldTargetInstance"></param>
		private void ExecuteValueTransferStatement(ValueTransferStatement sts, EL.Instance OldTargetInstance)
		{	//
			// Debe deteminar cual elemento puede cambiar de valor, en la mayoria de los casos es 
			// la instancia de targetInstance, pero en otra exp la targetInstance es otra diferente
			string targetObjectName = ResolveValueTransferTargetObject(sts);
			// The object that receives the value is the leftmost name of the target path, for
			// example t in t.Name. It has to be a symbol in scope, or the statement throws.
			if (!SymbolTable.ContainsKey(targetObjectName))
			{	throw new TrxRuntimeException("Variable {0} is undefined.", targetObjectName);
			}
			// The symbol's value is used as an instance. Its type decides which property
			// definition is looked up below.
			EL.Instance targetInstance = SymbolTable[targetObjectName].Value as EL.Instance;
			

			//
			// Buscar el nombre de la propiedad de targetInstance que debe asignar
			string targetProperty = ResolveValueTransferTargetProperty(sts);
			// A target without a dotted property part gives null here. The statement is then
			// skipped with a log line, and nothing is evaluated.
			if (targetProperty == null)
			{	Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Target property is undefined in {1}", IdentLevel(), sts.Span);
				return;
			}

			//Determinar el tipo de la propiedad asignada
			IType targetType = targetInstance.Type;			
			// The instance's type name must resolve to exactly one type definition in the
			// namespaces visible from the transformation. Zero or several matches skip the
			// assignment.
			IList<string> typeNames = ResourceLocator.GetQualifiedNamesFor<ITypeDef>(targetType.FullTypeName,
				SearchNamespacesFor(Trx));
			if (typeNames.Count != 1)
			{	Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Target type is undefined in {1}", IdentLevel(), sts.Span);
				return;
			}
            // The assigned property's declared type is stored in SymbolTable.ReturnType. Derive
            // and forall-derive in the right-hand expression read it to choose the rule that
            // produces that type. It is null when the type or property is unknown.
            ICompositeType type = this.ResourceLocator.GetCompositeType(typeNames[0], true);
            if (type != null)
            {   IProperty prop = type.GetTypeDefition(targetProperty);
                if (prop != null)
                {   SymbolTable.ReturnType = prop.Type;
                }
                else
                {	SymbolTable.ReturnType = null;
                }
            }
            else
            {	SymbolTable.ReturnType = null;
            }

          
			// Evaluated only after ReturnType is set, because a derive in this expression depends
			// on it.
			object value = EvaluateExpression(sts.Expression);

			// A null result leaves the property unset.
			if (value != null)
			{	// Es una propiedad identificadora que referencia a otro objeto 
				// A single instance is stored as a reference by its name, which is why ExecuteRule
				// names every result.
				EL.Instance ins = value as EL.Instance;
				if (ins != null)
				{	EL.IValueRef val = new EL.ValueRef();
					val.Ref = ins.Name;
					targetInstance.AddProperty(targetProperty, val);
				}
				else if (value is List<EL.Instance>)
				{	List<EL.Instance> instL = value as List<EL.Instance>;
					IList<EL.IValueRef> valRefL = new List<EL.IValueRef>();
					foreach (EL.Instance val in instL)
					{	if (val != null)
						{	EL.IValueRef valref = new EL.ValueRef();
							valref.Ref = val.Name;
							valRefL.Add(valref);
						}
					}
					targetInstance.AddProperty(targetProperty, valRefL);
				}
				else if (value is List<object>)
				{	bool invalidItem = false;
					foreach (object val in (List<object>)value)
					{	string sval = val as string;
						if (sval != null)
						{	EL.IValueRef valref = new EL.ValueRef { Ref=sval };
							targetInstance.AddProperty(targetProperty, valref);
						}
						else
						{	invalidItem = true;
							break;
						}
					}
					if (invalidItem)
					{	Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Invalid expression: {1} at {2}", IdentLevel(), sts.Expression.FullText, sts.Expression.Span);

					}
				}
				else if (value is IList<EL.EnumItem>)
				{	IList<EL.EnumItem> valueL = (IList<EL.EnumItem>)value;
					targetInstance.AddProperty(targetProperty, valueL[0].Key);
				}
				else
				{	targetInstance.AddProperty(targetProperty, value);
				}
			}
		}

		/// <summary>
		/// Determina el nombre de la instancia que recibe el ultimo valor de la asignacion
		/// </summary>
		/// <param name="sts"></param>
		/// <returns></returns>
		private string ResolveValueTransferTargetObject(ValueTransferStatement sts)
		{	Expression trgExp = sts.Target;			
			while (trgExp != null)
			{	if (trgExp is DotIdExpression)
					trgExp = ((DotIdExpression)trgExp).Left;
				else if (trgExp is TerminalExpression)
					return ((TerminalExpression)trgExp).Value;
				else
					return null;
			}
			return null;
		}


		/// <summary>
		/// Determina la propiedad que debe actualizar es este statement
		/// </summary>
		/// <param name="sts"></param>
		/// <returns></returns>
		private string ResolveValueTransferTargetProperty(ValueTransferStatement sts)
		{	DotIdExpression ds = sts.Target as DotIdExpression;
			if (ds != null)
			{	TerminalExpression de = ds.Right as TerminalExpression;
				if (de != null)
					return de.Value;
			}
			return null;
		}
		#endregion


        #region Evaluate Expression Methods

        /// <summary>
        /// Only the first modifier named format changes the result: the value is rendered by
        /// StringUtilRenderer with that modifier's text. All other modifiers are ignored.
        /// </summary>
        private static object ApplySTModifiersTo(object result, ICollection<EvaluatorModifier> modifiers)
        {	if (modifiers.Count == 0) return result;
		    foreach (EvaluatorModifier m in modifiers)
		    {	if (m.Modifier.Equals("format"))
			    {
				    return StringUtilRenderer.Instance.Render(result,
					    m.Value.FullText);
			    }
		    }
		    return result;
        }

        private object EvaluateExpression(Expression expression)
        {   if (expression == null) return null;
            if (expression is BoolLiteral)
            {   BoolLiteral bl = expression as BoolLiteral;
                return bl.Value;
            }
            if (expression is StringLiteral)
            {   StringLiteral s = expression as StringLiteral;
                string result = s.Value;
                // A null or empty literal evaluates to the empty string.
                if (string.IsNullOrEmpty(result))
                    return string.Empty;
                // The replacements run in sequence, so \\$ first becomes \$ and then $.
                return result
                    .Replace("\\\\", "\\")
                    .Replace("\\$", "$")
                    .Replace("\\\"", "\"")
                    .Replace("\\<", "<");
            }
            else if (expression is NullLiteral)
            {   return null;
            }
            else if (expression is NumericLiteral)
            {   NumericLiteral nl = expression as NumericLiteral;
                // Numbers always evaluate to decimal. This is why comparisons convert to decimal
                // and ValueIsAsignable accepts decimal for int and long.
                return nl.DecimalValue;
            }
            else if (expression is TemplateExpression)
            {   TemplateExpression te = expression as TemplateExpression;
                return ApplySTModifiersTo(EvaluateExpression(te.Expression), te.Modifiers);
            }
            else if (expression is TemplatedStringExpresion)
            {   TemplatedStringExpresion tse = (TemplatedStringExpresion)expression;
                // Chunk results are joined in order. Convert.ToString turns a null result into an
                // empty string, so it adds nothing.
                StringBuilder sb = new StringBuilder(256);
                foreach (Expression chunk in tse.Chunks)
                {   if (chunk != null)
                    {   string res = Convert.ToString(EvaluateExpression(chunk));
                        if (res != null)
                            sb.Append(res);
                    }
            	}
                return sb.ToString();
            }
			
            // Solve the terminal element (typicaly a variable)
            else if (expression is TerminalExpression)
            {   return ((TerminalExpression)expression).Value;
            }

            else if (expression is DotIdExpression)
            {   DotIdExpression des = (DotIdExpression) expression;
                // The left side must be a name bound in the symbol table. Otherwise control falls
                // through to the unresolved-expression error at the end.
                TerminalExpression lefTerm = des.Left as TerminalExpression;
                Expression rightExpr = des.Right;

                if (lefTerm != null && rightExpr != null && SymbolTable.ContainsKey(lefTerm.Value))
                {   Symbol objectRootSymbol = SymbolTable[lefTerm.Value];
                    return this.EvaluateExpressionOn(objectRootSymbol.Value, rightExpr);
                }
            }
            else if (expression is TransformationCallExpression)
            {   TransformationCallExpression tce = (TransformationCallExpression)expression;
                // A call resolving to exactly one M2M transformation is rejected with a specific
                // message.
                IList<IModelElement> mdb = LocateModelElement(tce.Statement.TrxName, tce);
                if (mdb.Count == 1)
                {   if (mdb[0] as ITransformationDef is M2MTransformation)
                    {   throw new TrxRuntimeException("M2M transformations can not be called from an M2M transfomation context: '{0}' at {1}",
                        expression.FullText, expression.Span.ToString());
                    }
                }
            }
			else if (expression is RelationalExpression)
			{	RelationalExpression re = (RelationalExpression)expression;
				// Both operands are evaluated before the operator is applied, including for && and
				// ||.
				object left = null;
				if (re.Left != null) left = EvaluateExpression(re.Left);
				object right = null;
				if (re.Right != null) right = EvaluateExpression(re.Right);
				
				return ResolveRelationalOperator(re, re.Operator, left, right);
			}
			else if (expression is ListBuilderExpression)
			{   ListBuilderExpression lb = (ListBuilderExpression)expression;
                // With a single expression, null stays null, an existing list is returned as it
                // is, and a scalar is wrapped in a one-item List<object>.
                if (lb.Expression != null)
                {   object value = EvaluateExpression(lb.Expression);
                    if (value == null) return null;
                    if (value is System.Collections.IList)
                        return value;
                    return new List<object> { value };
                }
                else if (lb.ExpressionList != null)
                {   List<object> mlist = new List<object>();
                    foreach (Expression lExp in lb.ExpressionList)
                    {   object mo = EvaluateExpression(lExp);
                        mlist.Add(mo);
                    }
                    return mlist;
                }
                // A list with neither form throws EssentialRuntimeException, which Execute wraps.
                throw new EssentialRuntimeException("List contains no items at: {0}", expression.SourceLocation);
            }
            else if (expression is DeriveExpression)
            {   DeriveExpression de = (DeriveExpression)expression;                       
                object derived = EvaluateExpression(de.Expression);
                EL.Instance source = derived as EL.Instance;
                // A reference property gives a list of instances; its first item is derived.
                if (source == null && derived is IList<EL.Instance>)
                    source = ((IList<EL.Instance>)derived)[0];
                // A plain name gives the instance of its symbol, as in a forall derive; a derive of
                // nothing, such as an unset reference, gives nothing.
                if (source == null && derived is string && this.SymbolTable.ContainsKey((string)derived))
                    source = this.SymbolTable[(string)derived].Value as EL.Instance;
                if (source == null)
                    return null;
                // The rule is picked by the type of the property being assigned, set by the
                // enclosing value transfer, and by the source instance's type.
                M2MRule rule = SelectRuleToApply(this.SymbolTable.ReturnType as IType, source.Type);        
                
                List<object> pars = new List<object>();
                pars.Add(source);
                
                // The result is the list of produced instances, or null, so a value transfer
                // stores it as a list of references.
                return this.ExecuteRule(rule, pars);
            }
            else if (expression is ForAllDeriveExpression)
            {   ForAllDeriveExpression fade = (ForAllDeriveExpression)expression;
                List<EL.Instance> ret = new List<EL.Instance>();
                object exprValue = EvaluateExpression(fade.Expression);
                // A list of instances is used directly. A name is looked up and its instance
                // becomes a one-item list.
                List<EL.Instance> exprValueCast = exprValue as List<EL.Instance>;
                if (exprValueCast == null)
                {   string symbol = exprValue as string;
                    if (this.SymbolTable.ContainsKey(symbol))
                    {   EL.Instance symbolInstance = this.SymbolTable[symbol].Value as EL.Instance;
                        if (symbolInstance != null)
                        {   exprValueCast = new List<EL.Instance>();
                            exprValueCast.Add(symbolInstance);
                        }
                    }
                }
                // Descenpaqueta la lista de objetos y ejecuta por cada uno la regla obtenida
                // desde el objeto de retorno.
                if (exprValueCast != null)
                {   foreach (EL.Instance source in exprValueCast)
                    {				
                        IType targetType;
                        // For a list-typed property the element type is the target, for example a
                        // property of list type Column derives each source into a Column.
                        if (this.SymbolTable.ReturnType is EL.ListType)
                            targetType = (this.SymbolTable.ReturnType as EL.ListType).ValueType;
                        else
                            targetType = this.SymbolTable.ReturnType as IType;
                        if (targetType == null)
                        {   Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Target type {1} is not appropiate in {2}",
                            IdentLevel(), this.SymbolTable.ReturnType, fade.Span);
                            // One unusable target type ends the whole forall with null.
                            return null;
                        }
                        M2MRule rule = SelectRuleToApply(targetType, source.Type);
                        if (rule == null)
                        {   Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Not rule found for converting from {1} to {2} in {3}",
                            IdentLevel(), source.Type.ToString(), targetType.FullTypeName, fade.Span);
                            // A missing rule also ends the forall with null. Instances already
                            // produced for earlier items stay in the output model, because
                            // ExecuteRule inserted them.
                            return null;
                        }
                        List<object> pars = new List<object>();
                        pars.Add(source);

                        // Items whose rule gives null, through a false where clause or a null
                        // return, add nothing to the result.
                        IList<EL.Instance> res = ExecuteRule(rule, pars);
                        if (res != null)
                            ret.AddRange(res);

                    }
                    return ret;			                    
                }
                return null;
            }
			else if (expression is IndexedExpression)
			{	IndexedExpression ie = (IndexedExpression)expression;
				Expression objExp = ie.Object;
				Expression keyExp = ie.Key;
				// Both sides are reduced to strings: a string stays as it is and an enum value
				// gives its first key. The object side must name a map.
				string objStr = RetrieveStringOrEnumItem(EvaluateExpression(objExp));
				string keyStr = RetrieveStringOrEnumItem(EvaluateExpression(keyExp));
				Map m = LocateMap(objStr);
				if (m == null)
				{	Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Map {1} not found in {2}.", IdentLevel(), objStr, objExp.Span);
					return null;
				}
				if (keyStr == null)
				{	Log.WriteLine(EOutputMessageSource.Interpreter, "{0}Index {1} evaluates to null in {2}.", IdentLevel(), keyExp.FullText, keyExp.Span);
					return null;
				}
				// The result is whatever the map holds for that key.
				return m[keyStr];
			}

			// Any expression kind with no branch that produces a value ends here.
			throw new TrxRuntimeException("Unresolved expression: '{0}' at {1}", expression.FullText, expression.Span.ToString());
        }

		/// <summary>
		/// A string is returned as it is, a non-empty enum item list gives its first key, and
		/// anything else gives null.
		/// </summary>
		private string RetrieveStringOrEnumItem(object value)
		{	string exprStr = null;
			if (value is String)
				exprStr = (string)value;
			else if (value is IList<EL.EnumItem> && ((IList<EL.EnumItem>)value).Count>0)
			{	exprStr = ((IList<EL.EnumItem>)value)[0].Key;
			}
			return exprStr;
		}

		private Map LocateMap(string mapName)
		{	Namespace ns = Trx.ElementInfo.ParentElement as Namespace;
			foreach (ITransformationDef it in ns.Transformations)
			{	Map m = it as Map;
				if (m != null)
				{	if (m.Name == mapName)
						return m;
				}
			}
			return null;                
		}
		/// <summary>
		/// Walks a dotted path one property at a time. For src.table.name, it reads table from the
		/// src instance and then name from that result. A list root uses its first instance, and a
		/// non-instance root gives null.
		/// </summary>
		private object EvaluateExpressionOn(object objectRoot, Expression expRest)
        {	EL.Instance instance = objectRoot as EL.Instance;
			if (instance == null && objectRoot is IList<EL.Instance>)
			{	instance = ((IList<EL.Instance>)objectRoot)[0];
			}
			if (instance != null)
			{	TerminalExpression terminal = expRest as TerminalExpression;
				if (terminal != null)
				{	string propName = terminal.Value;
					return GetValueOfProperty(instance, propName);
				}
				DotIdExpression dotId = expRest as DotIdExpression;
				if (dotId != null)
				{	TerminalExpression incomingTrm = dotId.Left as TerminalExpression;
					if (incomingTrm != null)
					{	string incomingProp = incomingTrm.Value;
						object innerObject = GetValueOfProperty(instance, incomingProp);
						return EvaluateExpressionOn(innerObject, dotId.Right);                       
					}
					throw new TrxRuntimeException("TerminalExpression expected under DotIdExpression: '{0}' at {1}", dotId.FullText, dotId.Span.ToString());
				}
			}
			return null;
        }
        #endregion

		/// <summary>
		/// A property declared on the instance's type is read directly. Otherwise the name is
		/// treated as the opposite end of a reference declared on another type, and the instances
		/// that refer to this one are searched for.
		/// </summary>
		private object GetValueOfProperty(EL.Instance ins, string property)
		{	if (ObjectTypeHasDirectProperty(ins, property))
			{	return GetDirectValueProperty(ins, property);
			}
			else
			{	IOppositePropertyInfo opp = LocateAsOppositeProperty(ins, property);
				if (opp != null)
				{	if (opp.Type is EL.ListType)
					{	return RetrieveOppositeListOfObjectFor(ins, property, opp);
					}
					else
					{	return RetrieveOppositeObjectFor(ins, property, opp);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The instance's type is resolved by name from its own search space. First throws when no
		/// type definition is found.
		/// </summary>
		private bool ObjectTypeHasDirectProperty(EL.Instance ins, string property)
		{	IList<EL.TypeDef> tds = ResourceLocator.LocateModelElementByName<EL.TypeDef>(
				ins.Type.FullTypeName, ins.ElementInfo.SearchSpace);
			ICompositeType type = ResourceLocator.CompositeTypeProvider.GetType(tds.First().ElementInfo.FullQualifiedName, true);
			IProperty prop = type.GetDirectProperty(property);
			return prop != null;
		}

		/// <summary>
		/// Reads the first property value with the given name. A literal gives its typed value, any
		/// other expression gives its source text, inline instances come back as they are, and
		/// references resolve first to instances and then to enum items.
		/// </summary>
		private object GetDirectValueProperty(EL.Instance ins, string property)
		{	foreach (EL.IPropertyValue pv in ins.Properties)
			{	if (pv.Name.Equals(property))
				{	if (pv.Expression != null)
					{	EL.Literal lit = pv.Expression as EL.Literal;
						if (lit != null)
							return lit.GetTypedValue();
						else 
							return pv.Expression.FullText;
					}
					else if (pv.Instances.Count > 0)
					{	return pv.Instances;
					}
					else if (pv.Refs.Count > 0)
					{	IList<EL.Instance> instances = ResolveInstanceRefsTo<EL.Instance>(pv, ins);
						if (instances.Count > 0)
							return instances;

						IList<EL.EnumItem> enumItems = ResolveInstanceRefsTo<EL.EnumItem>(pv, ins);
						if (enumItems.Count > 0)
							return enumItems;								
					}
					// A property that is present but holds neither an expression nor instances,
					// nor references that resolve, gives null.
					return null;
				}
			}
			return null;
		}

		private IList<EL.Instance> RetrieveOppositeListOfObjectFor(EL.Instance ins, string property,
			IOppositePropertyInfo oppositeInfo)
		{	IList<EL.Instance> referringInstances = new List<EL.Instance>();

			// For a list-valued opposite, the candidate type name is the element's reference type
			// name.
			string baseType = ((EL.RefType)((EL.ListType)oppositeInfo.Type).ValueType).Name;

			//Busca en todos los objetos y los propertyTYpe que coincidan con el tipo
			IList<string> totalStructure = new List<string> { "*" };
			// Searches every instance everywhere ("*"). EndsWith matches by suffix, so a base name
			// Table also accepts a type named DbTable; InstanceRefencesInProperty then keeps only
			// actual referrers.
			foreach (EL.Instance candidateIns in ResourceLocator.LocateModelElementByType<EL.Instance>(totalStructure).Where(x => x.Type.FullTypeName.EndsWith(baseType)))
			{	if (InstanceRefencesInProperty(candidateIns, ins, oppositeInfo.Property.Name))
				{	referringInstances.Add(candidateIns);
				}
			}
			return referringInstances;
		}

		private EL.Instance RetrieveOppositeObjectFor(EL.Instance ins, string property, 
			IOppositePropertyInfo oppositeInfo)
		{	string baseType = ((EL.RefType)oppositeInfo.Type).Name;

			//Busca en todos los objetos y los propertyTYpe que coincidan con el tipo
			IList<string> totalStructure = new List<string> { "*" };
			// For a single-valued opposite, the first referring instance found is returned, or
			// null.
			foreach (EL.Instance candidateIns in ResourceLocator.LocateModelElementByType<EL.Instance>(totalStructure).Where(x => x.Type.FullTypeName.EndsWith(baseType)))
			{	if (InstanceRefencesInProperty(candidateIns, ins, oppositeInfo.Property.Name))
				{	return candidateIns;
				}
			}			
			return null;
		}

		/// <summary>
		/// Inline instances are compared by reference and named references by name. When a property
		/// has inline instances, its references are not checked.
		/// </summary>
		private bool InstanceRefencesInProperty(EL.Instance candidateIns, EL.Instance referenceIns, string propName)
		{	if (candidateIns==null || candidateIns.Properties.Count == 0)
				return false;
			EL.IPropertyValue propRcom = candidateIns.Properties.FirstOrDefault(x => x.Name == propName);
			if (propRcom == null)
				return false;
			if (propRcom.Instances != null && propRcom.Instances.Count > 0)
			{	return propRcom.Instances.Any(x => x == referenceIns);
			}
			if (propRcom.Refs != null && propRcom.Refs.Count > 0)
			{	return propRcom.Refs.Any(x => x.Ref == referenceIns.Name);
			}
			return false;
		}

		/// <summary>
		/// Finds the opposite property whose declared opposite name equals the requested property
		/// name, or null.
		/// </summary>
		private IOppositePropertyInfo LocateAsOppositeProperty(EL.Instance ins, string property)
		{	EL.TypeDef typeDef = ResourceLocator
				.LocateModelElementByName<EL.TypeDef>(ins.Type.FullTypeName, ins.ElementInfo.SearchSpace).FirstOrDefault();
			return ResourceLocator.CompositeTypeProvider.GetOppositeProperties(typeDef.ElementInfo.FullQualifiedName).FirstOrDefault(oppo => oppo.Property.Opposite.Name ==  property);
		}

		/// <summary>
		/// Each reference must resolve to exactly one element, or the method throws. Resolved
		/// elements of other kinds are skipped, so calling once for instances and once for enum
		/// items splits the references by kind.
		/// </summary>
		private IList<T> ResolveInstanceRefsTo<T>(EL.IPropertyValue propVal, EL.Instance fromPoint)
		{	List<T> ret = new List<T>();
			foreach (EL.IValueRef vr in propVal.Refs)
			{	IList<IModelElement> refEl = LocateModelElement(vr.Ref, fromPoint);
				if (refEl != null && refEl.Count == 1)
				{	if (refEl[0] is T)
						ret.Add((T)(object)refEl[0]);
				}
				else
				{	throw new TrxRuntimeException("Unresolved reference {0} at {1}", vr.Ref, fromPoint.SourceLocation);
				}
			}
			return ret;
		}

		/// <summary>
		/// Splits off the last dotted segment: Color.Red gives Color with key Red, and A.B.C gives
		/// A.B with key C. A name without a dot gives null and a null key.
		/// </summary>
		private string GetCandidateEnumKeyType(string enumItemReference, out string key)
		{	key = null;
			string[] itemSegments = enumItemReference.Split(new Char[] { '.' });
			if (itemSegments.Length == 1)
				return null;

			string enumType = enumItemReference.Substring(0, enumItemReference.Length - (itemSegments[itemSegments.Length - 1].Length + 1));
			key = itemSegments[itemSegments.Length - 1];
			return enumType;
		}

		#region Auxiliar Evaluations
		/// <summary>
		/// Resolve la semantica de un operador 
		/// </summary>
		/// <param name="exp"></param>
		/// <param name="op"></param>
		/// <param name="leftValue"></param>
		/// <param name="rightValue"></param>
		/// <returns></returns>
		static private bool? ResolveRelationalOperator(RelationalExpression exp, string op, 
			object leftValue, object rightValue)
		{	if (op == "!")
			{	if (leftValue != null)
				{	if (leftValue is bool)
						return !(bool)leftValue;
					// The right operand is ignored for !. A non-bool operand gives false.
					return false;
				}
				// The negation of null is true.
				return true;
			}
			else if (op == "==" || op == "!=" || op == "<" || op == ">" || op == "<=" || op == ">=")
			{	return ResolveComparerOperator(exp, op, leftValue, rightValue);
			}
			else if (op == "&&" || op == "||")
			{	return ResolveLogicalOperator(exp, op, leftValue, rightValue);
			}
			// Any operator not listed throws.
			throw new TrxRuntimeException("Undefined operator: '{0}' at {1}", op, exp.Span.ToString());
		}

		/// <summary>
		/// Resuelve la semantica de un operador logico
		/// </summary>
		/// <param name="exp"></param>
		/// <param name="op"></param>
		/// <param name="leftValue"></param>
		/// <param name="rightValue"></param>
		/// <returns></returns>
		static private bool ResolveLogicalOperator(RelationalExpression exp, string op, 
			object leftValue, object rightValue)
		{	bool leftBool = ConvertObjectToBool(leftValue);

			// Operands go through ConvertObjectToBool, so any non-null value that is not a bool
			// counts as true.
			if (op == "&&")
				return leftBool && ConvertObjectToBool(rightValue);
			if (op == "||")
			{	if (leftBool) return true;
				return ConvertObjectToBool(rightValue);
			}
			throw new TrxRuntimeException("Undefined operator: '{0}' at {1}", op, exp.Span.ToString());
		}

		/// <summary>
		/// Convierte cualquier objeto a booleano
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		static private bool ConvertObjectToBool(object value)
		{	bool ret;
			// For example, "0" and 0m both count as true, and null counts as false.
			if (value is bool)
				ret = (bool)value;
			else if (value == null)
				ret = false;
			else
				ret = true;
			return ret;
		}

		/// <summary>
		/// Resuelve el operador de comparacion
		/// </summary>
		/// <param name="exp"></param>
		/// <param name="oper"></param>
		/// <param name="leftValue"></param>
		/// <param name="rightValue"></param>
		/// <returns></returns>
		static private bool? ResolveComparerOperator(RelationalExpression exp, 
			string oper, object leftValue, object rightValue)
		{	// A null operand equals only null, and no ordering holds with it.
			if (leftValue == null || rightValue == null)
				return (oper == "==" || oper == "!=") ? (leftValue == rightValue) == (oper == "==") : false;
			// Two strings are compared with the invariant culture and are case-sensitive. == uses
			// the final return.
			if ((leftValue as string != null) && (rightValue as string != null))
			{	int cmp = string.Compare((string)leftValue, (string)rightValue, StringComparison.InvariantCulture);
				if (oper == "!=")
					return cmp != 0;
				if (oper == "<")
					return cmp < 0;
				if (oper == ">")
					return cmp > 0;
				if (oper == "<=")
					return cmp <= 0;
				if (oper == ">=")
					return cmp >= 0;
				return cmp == 0;
			}
			if (exp.Left.Type == "string")
			{	string lv = leftValue as string;
				string rv = rightValue as string;
				if (oper == "==")
					return lv.Equals(rv);
				if (oper == "!=")
					return !lv.Equals(rv);
				if (oper == "<")
					return lv.CompareTo(rv) < 0;
				if (oper == ">")
					return lv.CompareTo(rv) > 0;
				if (oper == "<=")
					return lv.CompareTo(rv) <= 0;
				if (oper == ">=")
					return lv.CompareTo(rv) >= 0;
			}
			else if (exp.Left.Type == "bool")
			{	bool lv = Convert.ToBoolean(leftValue);
				bool rv = Convert.ToBoolean(rightValue);
				if (oper == "==")
					return lv == rv;
				if (oper == "!=")
					return !(lv == rv);
				throw new TrxRuntimeException("Operator {0} can not be used with a boolean expression: '{1}'", oper, exp.Span.ToString());
			}
			else if (exp.Left.Type == "int" || exp.Left.Type == "long" || exp.Left.Type == "decimal")
			{	decimal lv = Convert.ToDecimal(leftValue);
				decimal rv = Convert.ToDecimal(rightValue);
				if (oper == "==")
					return lv == rv;
				if (oper == "!=")
					return lv != rv;
				if (oper == "<")
					return lv < rv;
				if (oper == ">")
					return lv > rv;
				if (oper == "<=")
					return lv <= rv;
				if (oper == ">=")
					return lv >= rv;
			}

			// Any other static type, or an operator not handled for the type, throws.
			throw new TrxRuntimeException("Unsupported type {0} for operator: '{1}' at {2}", exp.Left.Type, oper, exp.Span.ToString());
		}

		private IList<IModelElement> LocateModelElement(string id, IModelElement fromElement)
		{	List<IModelElement> mdb = new List<IModelElement>();
			// Looks the name up in the namespaces visible from fromElement, through
			// SearchNamespacesFor, and returns every match.
			mdb.AddRange(ResourceLocator.LocateModelElementByName<IModelElement>(id, SearchNamespacesFor(fromElement)));
			return mdb;
		}


		/// <summary>
		/// Builds the namespace search list: the empty global entry first, then the namespaces and
		/// using declarations collected while walking up the parent chain, innermost first. For
		/// example, an element in namespace A of a file that uses B gives "", A, B.
		/// </summary>
		private static IList<string> SearchNamespacesFor(IModelElement item)
		{	List<string> ns = new List<string>();
			ns.Add("");
			while(item!=null)
			{	var asNS = item as EL.NameSpace;
				var asEFile = item as EL.EssentialFile;
				var asTrxNS = item as Namespace;
				var asTrxFile = item as TransformationFile;
				if (asNS != null)
				{	ns.Add(asNS.Name);
				}
				else if (asEFile != null)
				{	foreach (var nsRef in asEFile.NamespaceReferences)
					{	if (nsRef is EL.UsingRef)
							ns.Add(nsRef.Namespace);
					}
				}
				else if (asTrxNS != null)
				{	ns.Add(asTrxNS.Name);
				}
				else if (asTrxFile != null)
				{	foreach (UsingDecl decl in asTrxFile.UsingDeclarations)
					{	ns.Add(decl.Ref.FullText);
					}
				}
				// The walk ends at the first element with no parent.
				item = item.ElementInfo.ParentElement;
			}
			return ns;
		}

		/// <summary>
		/// Determina si el valor es asignable al tipo indicado
		/// </summary>
		/// <param name="targetRefType"></param>
		/// <param name="value"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		private static bool ValueIsAsignable(string targetRefType, object value, IModelElement position)
		{	if (value == null)
				return true;
			// An instance is checked by its declared type name, and any other value by its CLR
			// type name.
			string valueType;
			EL.Instance ins = value as EL.Instance;
			if (ins != null)
				valueType = ins.Type.FullTypeName;
			else
				valueType = value.GetType().Name;
			if (string.IsNullOrEmpty(targetRefType))
				throw new TrxRuntimeException("Type undefined at {0}", position.Span.ToString());
			if (string.IsNullOrEmpty(valueType))
				throw new TrxRuntimeException("Type undefined at {0}", position.Span.ToString());
			// Case is ignored, so a parameter typed string accepts a value whose CLR name is
			// String, and decimal accepts Decimal.
			if (targetRefType.Equals(valueType, StringComparison.OrdinalIgnoreCase))
				return true;
			// bool values are Boolean, and number literals evaluate to decimal
			if ((targetRefType == "bool" && value is bool) || ((targetRefType == "int" || targetRefType == "long") && value is decimal))
				return true;
			// Any other mismatch makes ResolveFormalParameters fail, and the run with it.
			return false;
		}
		#endregion

	}
}
