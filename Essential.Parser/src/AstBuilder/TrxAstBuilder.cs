/*
 * Turns a PEG parse tree for the Trx transformation language into a tree of Trx model elements.
 * BuildTree switches on each node's grammar id and hands the node to a Build method, which creates
 * the matching element, records its source span and fills its properties from the node's children.
 * Most children are read by fixed position (child_, then next_); optional parts are located by
 * their id instead. There are two expression builders: BuildExpression serves ordinary statements,
 * and BuildM2MRuleExpression serves model-to-model rules, where it adds list, call, derive and
 * index forms. Wrapper nodes such as Statement, Term or parenthesized terms are unwrapped and
 * dispatched again, so they produce no element of their own.
 */
namespace Essential.Parser.AstBuilder {

using System;
using System.ComponentModel;
using Essential.Core;
using System.Collections.Generic;
using Trx = Essential.Model.Trx;
using Peg.Base;

/// <summary>
/// Declares no fields of its own; every Build method creates a new element on each call and returns
/// it, so the builder can be reused across nodes of the same file.
/// </summary>
public class TrxAstBuilder : BaseAstBuilder {
    
    /// <summary>
    /// Only forwards the file name and the source text to the base builder.
    /// </summary>
    public TrxAstBuilder(string filename, string sourceData)
        : base(filename, sourceData) {
    }

    /// <summary>
    /// Central dispatch on the node's grammar id. Ids that are not listed here, and not handled by
    /// the two expression switches, end in the default branch.
    /// </summary>
    public override IModelElement BuildTree(PegNode node) {
        switch((ETrxPegParser)node.id_) {
            case ETrxPegParser.TrxSpec:
                return this.BuildTransformationFile(node);
            case ETrxPegParser.UsingDec:
                return this.BuildUsingDec(node);
            case ETrxPegParser.NameSpaceDef:
                return this.BuildNamespaceDef(node);
            case ETrxPegParser.Map:
                return this.BuildMap(node);
            case ETrxPegParser.MapItem:
                return this.BuildMapItem(node);
            case ETrxPegParser.Transformation:
                return this.BuildTransformation(node);
            case ETrxPegParser.Statement:
                return this.BuildStatement(node);
            case ETrxPegParser.M2MStatement:
                return this.BuildM2MStatement(node);
            case ETrxPegParser.DeclarationStatement:
                return this.BuildDeclarationStatement(node);
            case ETrxPegParser.TransformationCall:
                return this.BuildTransformationCallStatement(node);
            case ETrxPegParser.SerializeModel:
                return this.BuildSerializeModel(node);
            case ETrxPegParser.ApplyTemplate:
                return this.BuildApplyTemplate(node);
            case ETrxPegParser.TemplateCall:
                return this.BuildTemplateCall(node);
            case ETrxPegParser.FileExpression:
                return this.BuildFileExpression(node);
            case ETrxPegParser.ForeachStatement:
                return this.BuildForeachStatement(node);
            case ETrxPegParser.IfStatement:
                return this.BuildIfStatement(node);
            case ETrxPegParser.Modifier:
                return this.BuildModifier(node);
            case ETrxPegParser.TemplateExpression:
                return this.BuildTemplateExpression(node);
            case ETrxPegParser.TemplatedStringExpression:
                return this.BuildTemplatedStringExpression(node);
            case ETrxPegParser.EscapedText:
                return this.BuildEscapedText(node);
            case ETrxPegParser.M2MTransformation:
                return this.BuildM2MTransformation(node);
            case ETrxPegParser.M2MRule:
                return this.BuildM2MRule(node);
            case ETrxPegParser.FormalParam:
                return this.BuildFormalParam(node);
            case ETrxPegParser.M2MDeclarationStatement:
                return this.BuildM2MDeclarationStatement(node);
            case ETrxPegParser.ValueTransfer:
                return this.BuildValueTransferStatement(node);
            case ETrxPegParser.M2MReturnStatement:
                return this.BuildM2MReturnStatement(node);
            case ETrxPegParser.M2MIfStatement:
                return this.BuildM2MIfStatement(node);
            case ETrxPegParser.Expression:
                return this.BuildExpression(node);
            case ETrxPegParser.M2MRuleExpression:
                return this.BuildM2MRuleExpression(node);
            // A call argument is unwrapped to its single child and always built by the M2M
            // expression builder, never by BuildExpression.
            case ETrxPegParser.CallArgument:
                return this.BuildM2MRuleExpression(node.child_);
            default:
                // The message names the grammar id, so a grammar rule that has no builder case is
                // easy to spot; the exception is logged before it is thrown.
                InvalidEnumArgumentException e = new InvalidEnumArgumentException("Trx AST case missing: " + ((ETrxPegParser)node.id_).ToString());
                Logger.Log(e);
                throw e;
        }
    }

    Trx.TransformationFile BuildTransformationFile(PegNode node) {
        Trx.TransformationFile root = new Trx.TransformationFile();
        this.BuildSpan(root, node);

        // Only children that carry these two ids are collected; any other child of the root is not
        // read here.
        BuildChildrenCollection(root.UsingDeclarations, node, (int)ETrxPegParser.UsingDec);
        BuildChildrenCollection(root.Namespaces, node, (int)ETrxPegParser.NameSpaceDef);

        return root;
    }

    Trx.UsingDecl BuildUsingDec(PegNode node) {
        Trx.UsingDecl root = new Trx.UsingDecl();
        this.BuildSpan(root, node);

        // The single child is built as an expression, so the using reference is stored as an
        // expression node rather than as plain text.
        root.Ref = BuildExpression(node.child_);
        return root;
    }

    Trx.Namespace BuildNamespaceDef(PegNode node) {
        Trx.Namespace root = new Trx.Namespace();
        this.BuildSpan(root, node);
        
        root.NameExpression = BuildExpression(node.child_);

        // The first child is the namespace name, so the transformations start at its next sibling,
        // and every sibling from there to the end of the chain is collected.
        BuildSiblingsCollection(root.Transformations, node.child_.next_);
        
        return root;
    }

    Trx.Map BuildMap(PegNode node) {
        Trx.Map root = new Trx.Map();
        this.BuildSpan(root, node);
        // The map name is taken as text from the first child.
        root.Name = BuildString(node.child_);

        BuildChildrenCollection(root.MapItems, node, (int)ETrxPegParser.MapItem);
        // The default value is optional and is the child of the stLaDefault marker node; without
        // that node DefaultValue is left unset.
        PegNode defaultValue = LocateChildNodeOfType(node, (int)ETrxPegParser.stLaDefault);
        if( defaultValue != null) {
            root.DefaultValue = BuildStringLiteral(defaultValue.child_);
        }
        
        return root;
    }

    Trx.MapItem BuildMapItem(PegNode node) {
        Trx.MapItem root = new Trx.MapItem();
        this.BuildSpan(root, node);

        // The key and the value are the first two children, and each is kept as a string literal
        // with its own span.
        root.Key = BuildStringLiteral(node.child_);
        root.Value = BuildStringLiteral(node.child_.next_);

        return root;
    }

    Trx.Transformation BuildTransformation( PegNode node ) {
        Trx.Transformation root = new Trx.Transformation();
        this.BuildSpan( root, node );
        // The name is assumed to be the first child, while parameters and body are optional and
        // are found by id, because either one may be missing.
        root.Name = BuildString( node.child_ );

        PegNode formalParams = LocateChildNodeOfType( node, (int)ETrxPegParser.FormalParams );
        if(formalParams != null) {
            BuildChildrenCollection( root.FormalParams, formalParams );
        }

        PegNode statementList = LocateChildNodeOfType( node, (int)ETrxPegParser.StatementList );
        if(statementList != null) {
            BuildChildrenCollection( root.Statements, statementList );
        }

        return root;
    }

    Trx.FormalParam BuildFormalParam(PegNode node) {
        Trx.FormalParam root = new Trx.FormalParam();
        this.BuildSpan( root, node );
        // Type first and name second; a FormalParam node with fewer than two children fails with a
        // NullReferenceException.
        root.Type = BuildTypeRef(node.child_);
        root.Name = BuildString( node.child_.next_);
        return root;
    }

    Trx.Statement BuildStatement(PegNode node) {
        // The Statement node only wraps the real statement. Its child goes through BuildTree again
        // and the result is cast, so a child that builds something other than a statement raises
        // InvalidCastException.
        return (Trx.Statement)BuildTree(node.child_);
    }

    IModelElement BuildDeclarationStatement(PegNode node) {
        Trx.DeclarationStatement root = new Trx.DeclarationStatement();
        this.BuildSpan( root, node );
        // The type is the first child and the variable name the second; the initializer is
        // optional and is found by its DeclarationInit id.
        root.Type = BuildTypeRef(node.child_);
        root.Name = BuildString(node.child_.next_);

        PegNode initNode = LocateChildNodeOfType(node, (int)ETrxPegParser.DeclarationInit);
        if(initNode != null) {
            root.InitExpression = this.BuildInitExpression(initNode); 
        }

        return root;
    }

    Trx.Expression BuildInitExpression(PegNode node) {
        // A transformation call used as an initializer is wrapped in a
        // TransformationCallExpression. InitExpression holds an expression, while the call builder
        // returns a statement.
        if(node.child_.id_ == (int)ETrxPegParser.TransformationCall)
            return BuildTransformationCallExpression(node.child_);
        return BuildExpression(node.child_);
    }

    Trx.Expression BuildTransformationCallExpression(PegNode node) {
        Trx.TransformationCallExpression root = new Trx.TransformationCallExpression();
        this.BuildSpan(root, node);
        root.Statement = BuildTransformationCallStatement(node);
        return root;
    }

    Trx.TransformationCallStatement BuildTransformationCallStatement(PegNode node) {
        Trx.TransformationCallStatement root = new Trx.TransformationCallStatement();
        this.BuildSpan(root, node);

        // The transformation name is the first child; the argument list is optional.
        root.TrxName = BuildString(node.child_);
        PegNode actualParams = LocateChildNodeOfType(node, (int)ETrxPegParser.ActualParams);
        if(actualParams != null) {
            BuildChildrenCollection(root.Parameters, actualParams);
        }

        return root;
    }

    Trx.SerializeModelStatement BuildSerializeModel(PegNode node) {
        Trx.SerializeModelStatement root = new Trx.SerializeModelStatement();
        this.BuildSpan( root, node );

        // The variable is kept as plain text and the target file as an expression, so the file
        // name can be computed.
        root.Variable = BuildString(node.child_);
        root.File = BuildExpression(node.child_.next_);

        return root;
    }

    Trx.ApplyTemplateStatement BuildApplyTemplate(PegNode node) {
        Trx.ApplyTemplateStatement root = new Trx.ApplyTemplateStatement();
        this.BuildSpan( root, node );
        
        root.TemplateCall = BuildTemplateCall(node.child_);
        // The second child is a marker token. Append and GenOnlyOnce come from comparing its id,
        // so at most one of them is true and any other id leaves both false. The file is always
        // read from the third child.
        root.Append = node.child_.next_.id_ == (int)ETrxPegParser.stLaAppend;
        root.GenOnlyOnce = node.child_.next_.id_ == (int)ETrxPegParser.stLaGenOnlyOnce;
        root.File = BuildExpression(node.child_.next_.next_);

        return root;
    }

    Trx.TemplateCallRef BuildTemplateCall(PegNode node) {
        Trx.TemplateCallRef root = new Trx.TemplateCallRef();
        this.BuildSpan( root, node );
        // The template reference is an expression built from the first child; its arguments are
        // optional.
        root.Ref = BuildExpression(node.child_);

        PegNode actualParams = LocateChildNodeOfType(node, (int)ETrxPegParser.ActualParams);
        if(actualParams != null) {
            BuildChildrenCollection(root.Parameters, actualParams);
        }

        return root;
    }

    Trx.Expression BuildFileExpression(PegNode node) {
        // A file expression creates no element of its own; its templated string child stands in
        // its place.
        return BuildTemplatedStringExpression(node.child_);
    }

    IModelElement BuildForeachStatement( PegNode node ) {
        Trx.ForeachStatement root = new Trx.ForeachStatement();
        this.BuildSpan( root, node );

        // Children come in a fixed order of type, iterator name and collection expression. Every
        // sibling after the collection becomes a body statement.
        root.Type = BuildTypeRef(node.child_);
        root.Iterator = BuildString( node.child_.next_);
        root.CollectionExpression =  BuildExpression(node.child_.next_.next_) ;

        BuildSiblingsCollection( root.Statements,  node.child_.next_.next_.next_);
        return root;
    }

    Trx.IfStatement BuildIfStatement( PegNode node ) {
        Trx.IfStatement root = new Trx.IfStatement();
        this.BuildSpan( root, node );

        // The condition is the first child. The then-list is found by id and is passed on
        // unchecked, so it is expected to be present; in the else branch the statement list is the
        // first child of the ElseStatement node.
        root.Condition = BuildExpression( node.child_ );

        PegNode statementList = LocateChildNodeOfType( node, (int)ETrxPegParser.StatementList );
        BuildChildrenCollection( root.ThenStatements, statementList );

        PegNode elseStat = LocateChildNodeOfType( node, (int)ETrxPegParser.ElseStatement);
        if(elseStat != null) {
            BuildChildrenCollection(root.ElseStatements, elseStat.child_);
        }

        return root;
    }

    /// <summary>
    /// Wrapper ids recurse into their child until a concrete form is reached; for example,
    /// Expression, then Term, then Id yields a bare TerminalExpression.
    /// </summary>
    Trx.Expression BuildExpression(PegNode node) {
        switch((ETrxPegParser)node.id_) {
            case ETrxPegParser.Expression:
                return BuildExpression(node.child_);
            case ETrxPegParser.M2MRuleExpression:
                return BuildM2MRuleExpression(node);
            case ETrxPegParser.NotExpression:
                return BuildNotExpression(node);
            case ETrxPegParser.RelationalOperator:
                return BuildRelationalExpression(node);
            case ETrxPegParser.ParentizedTerm:
                return BuildParentizedExpression(node);
            case ETrxPegParser.BooleanLiteral:
                return BuildBooleanLiteral(node);
            case ETrxPegParser.string_content:
                return BuildStringLiteral(node);
            case ETrxPegParser.NumericLiteral:
                return BuildNumericLiteral(node);
            case ETrxPegParser.Null:
                return BuildNullLiteral(node);
            case ETrxPegParser.DotId:
                return BuildDotId(node);
            case ETrxPegParser.Id:
                return BuildId(node);
            case ETrxPegParser.TemplatedStringExpression:
                return BuildTemplatedStringExpression(node);
            case ETrxPegParser.AndExpression:
                return BuildAndExpression(node);
            case ETrxPegParser.OrExpression:
                return BuildOrExpression(node);
            case ETrxPegParser.BinaryExpression:
                return BuildBinaryExpression(node);
            case ETrxPegParser.Term:
                return BuildTermExpression(node);
            default:
                // Unlike BuildTree, this throws a plain Exception and reports the numeric id
                // rather than the enum name.
                Exception e = new Exception("invalid trx type expression: " + node.id_.ToString());
                Logger.Log(e);
                throw e;
        }
    }

    Trx.BoolLiteral BuildBooleanLiteral(PegNode node) {
        Trx.BoolLiteral root = new Trx.BoolLiteral();
        this.BuildSpan( root, node );
        // Only the exact lowercase text "true" gives true; any other text, including "True", gives
        // false.
        root.Value = this.BuildString(node) == "true" ? true : false;
        return root;
    }

    Trx.StringLiteral BuildStringLiteral(PegNode node) {
        Trx.StringLiteral root = new Trx.StringLiteral();
        this.BuildSpan( root, node );
        root.Value = BuildString(node);
        return root;
    }

    Trx.NumericLiteral BuildNumericLiteral(PegNode node) {
        Trx.NumericLiteral root = new Trx.NumericLiteral();
        this.BuildSpan( root, node );
        // The number is kept as its source text; it is not parsed here, so its format and range
        // are not checked.
        root.Value = BuildString(node);
        return root;
    }

    Trx.NullLiteral BuildNullLiteral(PegNode node) {
        Trx.NullLiteral root = new Trx.NullLiteral();
        // A null literal carries only its span.
        this.BuildSpan( root, node );
        return root;
    }

    Trx.Expression BuildParentizedExpression(PegNode node) {
        return BuildExpression(node.child_);
    }

    Trx.Expression BuildRelationalExpression(PegNode node) {
        // A single child means no operator was written, so the child is returned directly instead
        // of an expression with one side. The operator text comes from BuildString on the whole
        // node, not on a child.
        if(node.child_.next_ == null) {
            return BuildExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );

            root.Operator = BuildString( node );
            root.Left = BuildExpression( node.child_ );
            root.Right = BuildExpression( node.child_.next_ );

            return root;
        }
    }

    /// <summary>
    /// &amp;&amp; is stored in the same RelationalExpression type as the other operators; the first
    /// two children become Left and Right.
    /// </summary>
    Trx.Expression BuildAndExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );
            
            root.Operator = "&&";
            root.Left = BuildExpression( node.child_ );
            root.Right = BuildExpression( node.child_.next_ );

            return root;
        }
    }

    /// <summary>
    /// Same pattern as the AND builder, with the operator fixed as "||".
    /// </summary>
    Trx.Expression BuildOrExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );
            
            root.Operator = "||";
            root.Left = BuildExpression( node.child_ );
            root.Right = BuildExpression( node.child_.next_ );

            return root;
        }
    }

    /// <summary>
    /// Three positional children: left operand, operator token, right operand. For example, the
    /// children a, "+", b give Left a, Operator "+", Right b.
    /// </summary>
    Trx.Expression BuildBinaryExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );

            root.Left = BuildExpression(node.child_);
            root.Operator = BuildString(node.child_.next_);
            root.Right = BuildExpression(node.child_.next_.next_);

            return root;
        }
    }

    Trx.Expression BuildTermExpression(PegNode node) {
        return BuildExpression(node.child_);
    }

    Trx.Expression BuildNotExpression(PegNode node) {
        // Negation reuses RelationalExpression with operator "!", and Right is left null to mark
        // the form as unary.
        Trx.RelationalExpression root = new Trx.RelationalExpression();
        this.BuildSpan( root, node );
        root.Operator = "!";
        // An M2M not takes an M2M term, which only the M2M builder knows.
        root.Left = node.id_ == (int)ETrxPegParser.M2MNotExpression ? BuildM2MRuleExpression( node.child_ ) : BuildExpression( node.child_ );
        root.Right = null;
        return root;
    }

    /// <summary>
    /// Escaped text becomes a plain string literal holding the node's text, built the same way as
    /// BuildStringLiteral.
    /// </summary>
    Trx.StringLiteral BuildEscapedText(PegNode node) {
        Trx.StringLiteral root = new Trx.StringLiteral();
        this.BuildSpan( root, node );
        root.Value = BuildString(node);
        return root;
    }
    
    Trx.Expression BuildDotId(PegNode node) {
        List<Trx.TerminalExpression> terms = new List<Trx.TerminalExpression>();
        // Each child of the DotId node becomes a TerminalExpression, in sibling order, before the
        // tree is built.
        for(PegNode idNode = node.child_; idNode != null; idNode = idNode.next_) {
            Trx.TerminalExpression id = this.CreateTerm( idNode );
            terms.Add( id );
        }

        return this.ListToDotIdTree(null, terms, node);
    }

    /// <summary>
    /// Consumes the list from its end and nests to the right. For a.b.c the list [a,b,c] first
    /// yields c, then Dot(b,c), then Dot(a,Dot(b,c)). A single identifier comes back as its bare
    /// term, an empty list returns null, and the list is left empty.
    /// </summary>
    Trx.Expression ListToDotIdTree(Trx.Expression last, List<Trx.TerminalExpression> terms, PegNode node) {
        if(terms.Count == 0) {
            return last;
        }

        Trx.TerminalExpression term = terms[terms.Count-1];
        terms.Remove(term);
        
        if(last != null) {
            Trx.DotIdExpression newLast = new Trx.DotIdExpression();
            // Every DotIdExpression in the chain gets the span of the whole dotted node, not the
            // span of its own parts.
            this.BuildSpan( newLast, node );
            newLast.Left = term;
            newLast.Right = last;
            return this.ListToDotIdTree(newLast, terms, node);
        } else {
            return this.ListToDotIdTree(term, terms, node);
        }
    }

    Trx.TerminalExpression CreateTerm( PegNode idNode ) {
        Trx.TerminalExpression root = new Trx.TerminalExpression();
        this.BuildSpan( root, idNode );
        // A terminal stores the identifier text and its own span.
        root.Value = BuildString( idNode );
        return root;
    }

    Trx.TerminalExpression BuildId( PegNode node ) {
        return this.CreateTerm( node );
    }

    Trx.SimpleTypeRefExpression BuildTypeRef(PegNode node) {
        Trx.SimpleTypeRefExpression root = new Trx.SimpleTypeRefExpression();
        this.BuildSpan( root, node );
        
        // The whole node text becomes the type name; a dotted type name is not split here.
        root.TypeName = BuildString(node);
        return root;
    }

    Trx.TemplateExpression BuildTemplateExpression(PegNode node) {
        Trx.TemplateExpression root = new Trx.TemplateExpression();
        this.BuildSpan( root, node );

        // The expression is the first child, and every following sibling is collected as a
        // modifier.
        root.Expression = BuildExpression( node.child_ );
        BuildSiblingsCollection( root.Modifiers, node.child_.next_);
        return root;
    }

    Trx.EvaluatorModifier BuildModifier(PegNode node) {
        Trx.EvaluatorModifier root = new Trx.EvaluatorModifier();
        this.BuildSpan( root, node );

        // The modifier's name is the first child and its value expression the second.
        root.Modifier = BuildString(node.child_);
        root.Value = BuildExpression(node.child_.next_);

        return root;
    }

    Trx.TemplatedStringExpresion BuildTemplatedStringExpression(PegNode node) {
        Trx.TemplatedStringExpresion root = new Trx.TemplatedStringExpresion();
        this.BuildSpan( root, node );

        // Each child of the node is collected into Chunks in one pass; there is no separate text
        // or expression list.
        BuildChildrenCollection( root.Chunks, node );

        return root;
    }

    Trx.M2MTransformation BuildM2MTransformation( PegNode node ) {
        Trx.M2MTransformation root = new Trx.M2MTransformation();
        this.BuildSpan( root, node );
        // Return type first and name second; parameters are optional, and the rules are the
        // children with the m2mRules id.
        root.ReturnType = this.BuildTypeRef(node.child_);
        root.Name = BuildString( node.child_.next_ );

        PegNode formalParams = LocateChildNodeOfType( node, (int)ETrxPegParser.FormalParams );
        if(formalParams != null) {
            BuildChildrenCollection( root.FormalParams, formalParams );
        }
        BuildChildrenCollection( root.Rules, node, (int)ETrxPegParser.m2mRules );

        return root;
    }

    Trx.M2MRule BuildM2MRule( PegNode node ) {
        Trx.M2MRule root = new Trx.M2MRule();
        this.BuildSpan( root, node );

        // The label is optional. The target is the first FormalParam child found; the input list
        // comes from the FormalParams node, which is passed on unchecked.
        PegNode labelNode = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mCosetLabel );
        if(labelNode != null) {
            root.Name = this.BuildM2MLabel( labelNode );
        }
        PegNode targetParamNode = LocateChildNodeOfType( node, (int)ETrxPegParser.FormalParam );
        root.Target = this.BuildFormalParam( targetParamNode );

        PegNode inputParams = LocateChildNodeOfType( node, (int)ETrxPegParser.FormalParams );

        BuildChildrenCollection( root.InputParams, inputParams );

        // The guard is optional, and its first child becomes WhereClause; the rule body is the set
        // of M2MStatement children.
        PegNode guardNode = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mGuard );
        if(guardNode != null) {
            root.WhereClause = BuildWhereExpression(guardNode);
        }
        BuildChildrenCollection( root.Statements, node, (int)ETrxPegParser.M2MStatement );

        return root;
    }

    Trx.Expression BuildWhereExpression(PegNode node) {
        return BuildExpression(node.child_);
    }

    string BuildM2MLabel(PegNode labelNode) {
        return BuildString(labelNode.child_);
    }

    Trx.M2MStatement BuildM2MStatement( PegNode node ) {
        // Unwraps the M2MStatement node and dispatches its child the same way BuildStatement does,
        // with the same risk of a cast failure.
        return (Trx.M2MStatement)BuildTree(node.child_);
    }

    Trx.M2MDeclarationStatement BuildM2MDeclarationStatement(PegNode node) {
        Trx.M2MDeclarationStatement root = new Trx.M2MDeclarationStatement();
        this.BuildSpan( root, node );
        root.Type = this.BuildTypeRef( node.child_ );

        //We know the structure of the node
        PegNode varList = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mVarList );
        // The declared names are stored as plain strings, not as expressions, and all of them
        // share the single type built above.
        foreach(string s in BuildChildrenAsString( varList )) {
            root.Variables.Add(s);
        }

        return root;
    }

    Trx.ValueTransferStatement BuildValueTransferStatement(PegNode node) {
        Trx.ValueTransferStatement root = new Trx.ValueTransferStatement();
        this.BuildSpan( root, node );
        // The target and the assigned value are the first and second children, and both are built
        // as M2M expressions.
        root.Target = BuildM2MRuleExpression( node.child_ );
        root.Expression = BuildM2MRuleExpression( node.child_.next_ );
        return root;
    }

    Trx.M2MReturnStatement BuildM2MReturnStatement(PegNode node) {
        Trx.M2MReturnStatement root = new Trx.M2MReturnStatement();
        this.BuildSpan( root, node );

        //return expressions

        PegNode m2mExprList = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mExprList );
        // The return list is optional; without it ExpressionList is left as the constructor made
        // it.
        if(m2mExprList != null) {
            BuildChildrenCollection( root.ExpressionList, m2mExprList );
        }

        return root;
    }

    Trx.M2MIfStatement BuildM2MIfStatement( PegNode node ) {
        Trx.M2MIfStatement root = new Trx.M2MIfStatement();
        this.BuildSpan( root, node );

        // Mirrors BuildIfStatement, but uses the m2m statement-list and else ids and builds the
        // condition with the M2M expression builder.
        root.Condition = BuildM2MRuleExpression( node.child_ );

        PegNode statementList = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mStatementList );
        BuildChildrenCollection( root.ThenStatements, statementList );

        PegNode elseStat = LocateChildNodeOfType( node, (int)ETrxPegParser.m2mElseStatement);
        if(elseStat != null) {
           BuildChildrenCollection(root.ElseStatements, elseStat.child_);
        }

        return root;
    }

    /// <summary>
    /// Runs parallel to BuildExpression but adds forms that exist only in M2M rules.
    /// M2MRuleExpression and M2MTerm just unwrap their child; M2MNotExpression goes to
    /// BuildNotExpression, which checks the id to choose this builder for its operand.
    /// </summary>
    Trx.Expression BuildM2MRuleExpression(PegNode node) {
        switch((ETrxPegParser)node.id_) {
            case ETrxPegParser.M2MRuleExpression :
                return BuildM2MRuleExpression(node.child_);
            case ETrxPegParser.M2MNotExpression :
                return BuildNotExpression(node);
            case ETrxPegParser.RelationalOperator:
                return BuildRelationalExpression(node);
            case ETrxPegParser.BooleanLiteral:
                return BuildBooleanLiteral(node);
            case ETrxPegParser.string_content:
                return BuildStringLiteral(node);
            case ETrxPegParser.NumericLiteral:
                return BuildNumericLiteral(node);
            case ETrxPegParser.Null:
                return BuildNullLiteral(node);
            case ETrxPegParser.DotId:
                return BuildDotId(node);
            case ETrxPegParser.Id:
                return BuildId(node);
            case ETrxPegParser.TemplatedStringExpression:
                return BuildTemplatedStringExpression(node);
            case ETrxPegParser.ListExpression :
                return BuildListExpression(node);
            case ETrxPegParser.CallExpression :              
                return BuildCallExpression(node);
            case ETrxPegParser.DeriveExpression :
                return BuildDeriveExpression(node);
            case ETrxPegParser.M2MAndExpression :
                return this.BuildM2MAndExpression(node);
            case ETrxPegParser.M2MOrExpression :
                return this.BuildM2MOrExpression(node);
            case ETrxPegParser.M2MBinaryExpression :
                return this.BuildM2MBinaryExpression(node);
            case ETrxPegParser.IndexedExpression :
                return BuildIndexedExpression(node);
            case ETrxPegParser.M2MTerm :
                return this.BuildM2MRuleExpression( node.child_ );
            default:
                Exception e = new Exception("invalid trx type m2mRuleExpression:" + node.id_.ToString());
                Logger.Log(e);
                throw e;
        }
    }

    Trx.ListBuilderExpression BuildListExpression(PegNode node) {
        Trx.ListBuilderExpression root = new Trx.ListBuilderExpression();
        this.BuildSpan( root, node );
        
        //enumerate items of the list
        if(node.child_.id_ == (int)ETrxPegParser.DeriveExpression) {
            root.Expression = BuildM2MRuleExpression( node.child_ );
            return root;
        } else if(node.child_.id_ == (int)ETrxPegParser.ActualParams) {
            BuildChildrenCollection( root.ExpressionList, node.child_ );
            return root;
        }

        throw new Exception("invalid BuildListExpression");
    }

    Trx.Expression BuildIndexedExpression(PegNode node) {
        // With no index, the base expression is returned as it is. Otherwise the indexes nest to
        // the left: the children a, i, j give Indexed(Indexed(a,i), j).
        if(node.child_.next_ == null) {
            return BuildM2MRuleExpression(node.child_);
        } else {
            Trx.Expression first = BuildM2MRuleExpression(node.child_);
            return BuildIndexExpressionTree( node, first, node.child_.next_ );
        }
    }

    Trx.Expression BuildIndexExpressionTree(PegNode node, Trx.Expression first, PegNode nodeIndex) {
        Trx.IndexedExpression root = new Trx.IndexedExpression();
        this.BuildSpan( root, node );

        root.Object = first;
        root.Key = BuildM2MRuleExpression(nodeIndex);
        if(nodeIndex.next_ != null) {
            // Deeper levels take their span from the previous index node, so only the innermost
            // level carries the span of the whole indexed node.
            return BuildIndexExpressionTree( nodeIndex, root, nodeIndex.next_ );
        } else {
            return root;
        }
    }

    /// <summary>
    /// Same shape as BuildAndExpression, but both operands are built as M2M expressions.
    /// </summary>
    Trx.Expression BuildM2MAndExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildM2MRuleExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );
            
            root.Operator = "&&";
            root.Left = BuildM2MRuleExpression( node.child_ );
            root.Right = BuildM2MRuleExpression( node.child_.next_ );

            return root;
        }
    }

    /// <summary>
    /// Same shape as BuildOrExpression, but both operands are built as M2M expressions.
    /// </summary>
    Trx.Expression BuildM2MOrExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildM2MRuleExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );
            
            root.Operator = "||";
            root.Left = BuildM2MRuleExpression( node.child_ );
            root.Right = BuildM2MRuleExpression( node.child_.next_ );

            return root;
        }
    }

    /// <summary>
    /// Positional left, operator and right, as in BuildBinaryExpression, with M2M operands.
    /// </summary>
    Trx.Expression BuildM2MBinaryExpression(PegNode node) {
        if(node.child_.next_ == null) {
            return BuildM2MRuleExpression(node.child_);
        } else {
            Trx.RelationalExpression root = new Trx.RelationalExpression();
            this.BuildSpan( root, node );

            root.Left = BuildM2MRuleExpression(node.child_);
            root.Operator = BuildString(node.child_.next_);
            root.Right = BuildM2MRuleExpression(node.child_.next_.next_);

            return root;
        }
    }

    Trx.CallExpression BuildCallExpression(PegNode node) {
        Trx.CallExpression root = new Trx.CallExpression();
        this.BuildSpan( root, node );
        
        // The function name is the first child; its arguments come from an m2mActualParams node,
        // not from ActualParams, and are optional.
        root.FunctionName = BuildString(node.child_);
        PegNode actualParams = LocateChildNodeOfType(node, (int)ETrxPegParser.m2mActualParams);
        if(actualParams != null) {
            BuildChildrenCollection( root.Arguments, actualParams );
        }

        return root;
    }

    Trx.Expression BuildDeriveExpression(PegNode node) {
        // With the forAll modifier the children are type, modifier and expression, so the
        // expression is read from the third position; without it, the expression follows the type
        // directly.
        PegNode forAllNode = LocateChildNodeOfType(node, (int)ETrxPegParser.forAllModifier);
        if(forAllNode != null) {
            //for all
            Trx.ForAllDeriveExpression root = new Trx.ForAllDeriveExpression();
            this.BuildSpan( root, node );

            root.ReturnType = this.BuildTypeRef(node.child_);
            root.Expression =  this.BuildM2MRuleExpression(node.child_.next_.next_);

            return root;
        } else {
            Trx.DeriveExpression root = new Trx.DeriveExpression();
            this.BuildSpan( root, node );

            root.ReturnType = this.BuildTypeRef(node.child_);
            root.Expression =  this.BuildM2MRuleExpression(node.child_.next_);

            return root;
        }
    }
}

}
