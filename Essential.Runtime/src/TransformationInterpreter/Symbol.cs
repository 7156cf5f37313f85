/*
 * Holds one named entry with its kind and a type name; the three-argument constructor leaves Value
 * null, and only Value has a public setter, so it alone can change after construction.
 */
#region

using System;

#endregion

namespace Essential.Runtime.TransformationInterpreter
{
    public class Symbol
    {
        public Symbol(ESymbolType symbolType, string name, string type, object value) {
            this.SymbolType = symbolType;
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        public Symbol(ESymbolType symbolType, string name, string type) : this(symbolType, name, type, null) {
        }

        public ESymbolType SymbolType { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public object Value { get; set; }
    }
}
