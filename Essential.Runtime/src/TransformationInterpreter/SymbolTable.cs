/*
 * Tracks symbols in a stack of nested scopes: EnteringNewScope pushes one and LeavingScope pops it
 * and returns its kind, so calls must pair up. Lookups walk from the innermost scope outward, so
 * an inner name hides an outer one. AddSymbol and ReturnType act only on the innermost scope and
 * throw if no scope was entered.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Essential.Runtime.TransformationInterpreter
{
    public class SymbolTable
    {
        private readonly Stack<ExecutingScope> scopes;

        #region Dictionary Implementation

        public SymbolTable() {
            this.scopes = new Stack<ExecutingScope>();
        }

        public void EnteringNewScope(EDefinitionScope scopeType) {
            this.scopes.Push(new ExecutingScope(scopeType));
        }

        public EDefinitionScope LeavingScope() {
            return this.scopes.Pop().ScopeType;
        }


        public IEnumerable<string> Keys {
            get {
                // Stack.ToArray lists the top first, so innermost names come first; a name defined
                // in several scopes is yielded once per scope.
                foreach (var _scope in this.scopes.ToArray())
                    foreach (var s in _scope.ScopeDefinitions.Keys)
                        yield return s;
            }
        }

        public bool ContainsKey(string key) {
            foreach (var k in Keys)
                if (k.Equals(key))
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the innermost match, or null when no scope defines the name; for example, x in
        /// both an outer and an inner scope gives the inner Symbol.
        /// </summary>
        public Symbol this[string symbolName] {
            get {
                foreach (var _scope in this.scopes.ToArray())
                    foreach (var s in _scope.ScopeDefinitions.Keys)
                        if (s.Equals(symbolName))
                            return _scope.ScopeDefinitions[s];

                return null;
            }
        }

        #endregion

        public void AddSymbol(Symbol symbol) {
            // A name already defined in the innermost scope makes Dictionary.Add throw.
            this.scopes.Peek().ScopeDefinitions.Add(symbol.Name, symbol);
        }

        public object ReturnType {
            get { return scopes.Peek().ReturnType; }
            set {
                scopes.Peek().ReturnType = value;
            }
        }

        public bool ReturnInExecution { get; set; }
        public List<object> ReturnedValue { get; set; }
    }

    public class ExecutingScope
    {
        public EDefinitionScope ScopeType { get; set; }
        public Dictionary<string, Symbol> ScopeDefinitions { get; private set; }

        public object ReturnType { get; set; }

        public ExecutingScope(EDefinitionScope scopeType) {
            ScopeType = scopeType;
            this.ScopeDefinitions = new Dictionary<string, Symbol>();
        }
    }
}
