/*
 * Two enums for the transformation interpreter: the kind of symbol, such as a parameter, variable,
 * model reference or loop iterator, and the kind of block it is defined in.
 */
using Essential.Model.Trx;
using Essential.Model.EssentialLang;
using Essential.Core.Services;
using Essential.Core.Types;
using Essential.Core;

namespace Essential.Runtime.TransformationInterpreter
{
    public enum ESymbolType
    {
        TransformationParameter,
        RuleParameter,
        LocalVariable,
        ModelReference,
        ForeachIterator
    }

    /// <summary>
    /// Each member names a kind of block that bounds where a definition applies.
    /// </summary>
    public enum EDefinitionScope
    {
        FileBlock,
        NamespaceBlock,
        TransformationBlock,
        ForeachBlock,
        IfBlock,
        RuleBlock
    }
}
