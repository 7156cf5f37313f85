/*
 * Names the numeric ids the PEG parser stores in PegNode.id_. EssentialAstBuilder casts id_ to
 * this type to choose a builder, so each value must equal the id of the grammar rule it names.
 */
using System;

namespace Essential.Parser
{
	// Keep in sync with .peg file


    enum EEssentialPegParser
    {
        EssentialSpec = 1,
        UsingDec = 2,
        NamespaceDef = 3,
        Extends = 4,
        DefItem = 5,
        TypeDef = 6,
        Abstract = 7,
        Inheritance = 8,
        PropertyDef = 9,
        Composition = 10,
        OppositeDef = 11,
        Cardinality = 12,
        CardinalityToken = 13,
        TypeRef = 14,
        ListType = 15,
        DicType = 16,
        EnumDef = 20,
        EnumItems = 21,
        EnumItem = 22,
        Instance = 30,
        PropValue = 31,
        PropValueExpression = 32,
        Literal = 33,
        TimeData = 34,
        ValueList = 40,
        ValueRefList = 41,
        ValueRef = 42,
        SubInstacesList = 43,
        DateTimeLiteral = 100,
        DateLiteral = 101,
        TimeLiteral = 102,
        TimeZone = 103,
        CharLiteral = 105,
        BoolLiteral = 106,
        Integer = 107,
        DecimalLiteral = 108,
        FullQualifiedName = 110,
        PrimitiveType = 112,
        StringLiteral = 120,
        /// <summary>
        /// The AST builder dispatches strings on this id, not on StringLiteral.
        /// </summary>
        string_content = 121,
        S = 122,
        expect_file_end = 123,
        l_comment = 125,
        c_comment = 126,
        Ident = 130,
        Name = 131,
        /// <summary>
        /// The only id BuildIType accepts for an instance's type.
        /// </summary>
        TypeRefName = 133,
    }
}
