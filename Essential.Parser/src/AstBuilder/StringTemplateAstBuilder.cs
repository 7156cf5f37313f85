/*
 * Converts a PEG parse tree for StringTemplate group source into the model objects of
 * Essential.Model.StringTemplate. BuildTree is the one dispatcher: it switches on a node's grammar
 * id and hands the node to a single private builder. Many builders call back into BuildTree,
 * directly or through BuildStExpression, for their children, so the tree is walked recursively
 * from the group node down to literals and identifiers. Each model object created here gets its
 * source span from its node through the inherited BuildSpan. Children are reached either by fixed
 * position (child_, child_.next_) or by LocateChildNodeOfType, so the builders rely on the node
 * shapes the grammar produces.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Essential.Core;
using Essential.Model.StringTemplate;
using Peg.Base;

namespace Essential.Parser.AstBuilder
{
    /// <summary>
    /// Builder for the StringTemplate grammar; the filename and source text are passed unchanged to
    /// the base builder, which the span and string helpers used below work from.
    /// </summary>
    public class StringTemplateAstBuilder : BaseAstBuilder
    {
        public StringTemplateAstBuilder(string filename, string sourceData)
            : base(filename, sourceData)
        {
        }

        /// <summary>
        /// Entry point for any node and the target of every recursive call here; the return type is
        /// the common IModelElement, so callers cast the result to the interface they expect
        /// (ISTAction, ISTExpression).
        /// </summary>
        public override IModelElement BuildTree(PegNode node)
        {
            // The node id is an int in the PEG runtime and is read here as the grammar's node
            // enum, so each case below matches one grammar rule.
            var typedNode = (EStringTemplatePegParser)node.id_;
            switch (typedNode)
            {
                case EStringTemplatePegParser.STSpecGroup:
                    return BuildStringTemplateSpec(node);
                case EStringTemplatePegParser.Template:
                    return BuildTemplate(node);
                case EStringTemplatePegParser.Map:
                    return BuildMap(node);
                case EStringTemplatePegParser.MapItem:
                    return BuildMapItem(node);
                case EStringTemplatePegParser.EscapedText:
                    return BuildEscapedText(node);
                case EStringTemplatePegParser.STAction:
                    return BuildStAction(node);
                case EStringTemplatePegParser.STIfAction:
                    return BuildStIfAction(node);
                case EStringTemplatePegParser.STEndIfAction:
                    return BuildStEndIfAction(node);
                case EStringTemplatePegParser.STElseAction:
                    return BuildStElseAction(node);
                case EStringTemplatePegParser.STElseIfAction:
                    return BuildStElseIfAction(node);
                case EStringTemplatePegParser.STActionApplyTemplate:
                    return BuildStActionApplyTemplate(node);
                case EStringTemplatePegParser.STActionResolve:
                    return BuildStActionResolve(node);
                case EStringTemplatePegParser.STModifier:
                    return BuildModifier(node);
                case EStringTemplatePegParser.ParamValue:
                    return BuildParamValue(node);
                case EStringTemplatePegParser.STExpression:
                    return BuildStExpression(node);
                case EStringTemplatePegParser.AttributeExpression:
                    return BuildAttributeExpression(node);
                case EStringTemplatePegParser.STNotExpression:
                    return BuildNotExpression(node);
                case EStringTemplatePegParser.STLookupExpression:
                    return BuildLookupExpression(node);
                case EStringTemplatePegParser.BinaryExpression:
                    return BuildBinaryExpression(node);
                case EStringTemplatePegParser.STFunctionCall:
                    return BuildSTFunctionCall(node);
                case EStringTemplatePegParser.STTerm:
                    return BuildStTerm(node);
                case EStringTemplatePegParser.BooleanLiteral:
                    return BuildBooleanLiteral(node);
                case EStringTemplatePegParser.StringLiteral:
                    return BuildStringLiteral(node);
                case EStringTemplatePegParser.string_content:
                    return BuildStringContent(node);
                case EStringTemplatePegParser.NumericLiteral:
                    return BuildNumericLiteral(node);
                case EStringTemplatePegParser.DotId:
                    return BuildDotId(node);
                case EStringTemplatePegParser.Id:
                    return BuildId(node);
                default:
                    // Any rule without a case, such as wrapper rules that are only reached through
                    // LocateChildNodeOfType, ends up here, so passing such a node straight to
                    // BuildTree throws instead of returning null.
                    throw new InvalidEnumArgumentException("ST AST case missing: " + ((EStringTemplatePegParser)node.id_));
            }
        }

        private STGroup BuildStringTemplateSpec(PegNode node)
        {
            var spec = new STGroup();
            BuildSpan(spec, node);
            // The group name is read from the first child, so the group node must start with its
            // name.
            spec.Name = BuildString(node.child_);
            // The parent group and the implemented interfaces are both optional, and their
            // properties stay unset when the node is absent.
            var superTemplateNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.ParentGroup);
            if (superTemplateNode != null)
            {
                spec.SuperTemplate = BuildString(superTemplateNode.child_);
            }
            var implementationsNode = LocateChildNodeOfType(node, (int) EStringTemplatePegParser.Implements);
            if (implementationsNode != null)
            {
                BuildChildrenCollection(
                    spec.Interfaces,
                    implementationsNode, 
                    (int)EStringTemplatePegParser.Id);
            }
            // Templates are gathered before maps, so in Definitions all templates come ahead of
            // all maps whatever their order in the source.
            BuildChildrenCollection(spec.Definitions, node, (int)EStringTemplatePegParser.Template);
            BuildChildrenCollection(spec.Definitions, node, (int)EStringTemplatePegParser.Map);
            return spec;
        }

        private STMap BuildMap(PegNode node)
        {
            var map = new STMap();
            BuildSpan(map, node);
            // As with the group, the map name is the first child; items and the optional default
            // are searched for among the children by type.
            map.Name = BuildString(node.child_);
            BuildChildrenCollection(map.MapItems, node, (int)EStringTemplatePegParser.MapItem);
            var defaultMapItemNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.DefaultMapItem);
            if (defaultMapItemNode != null)
            {
                map.DefaultValue = BuildDefaultMapItem(defaultMapItemNode);
            }

            return map;
        }

        private STMapItem BuildMapItem(PegNode node)
        {
            var mapItem = new STMapItem();
            BuildSpan(mapItem, node);
            // A map item is read as exactly two positional children, key then value, both taken as
            // plain strings.
            mapItem.Key = BuildString(node.child_);
            mapItem.Value = BuildString(node.child_.next_);
            return mapItem;
        }

        /// <summary>
        /// Returns the literal text for a string default, the placeholder text "$key$" when the
        /// default is the key form, and null for any other first child.
        /// </summary>
        private string BuildDefaultMapItem(PegNode node)
        {
            if (node.child_.id_ == (int)EStringTemplatePegParser.StringLiteral)
            {
                return BuildString(node.child_);
            }

            if (node.child_.id_ == (int)EStringTemplatePegParser.DefaultMapItemKey)
            {
                return "$key$";
            }

            return null;
        }

        private STTemplate BuildTemplate(PegNode node)
        {
            var template = new STTemplate();
            BuildSpan(template, node);
            // The name is the first child; the parameter list is optional, while the content node
            // is looked up and passed on without a null check.
            template.Name = BuildString(node.child_);
            var templateParamsNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.TemplateParams);
            if (templateParamsNode != null)
            {
                BuildTemplateParameters(template.Parameters, templateParamsNode);
            }
            var templateContentNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.TemplateContent);
            BuildChildrenCollection(template.Content, templateContentNode);
            return template;
        }

        private void BuildTemplateParameters(ICollection<Parameter> col, PegNode nodeParams)
        {
            // Returns early on a null node, so a template with no parameter list leaves the
            // collection unchanged.
            if (nodeParams == null)
            {
                return;
            }

            // Each sibling under the parameter node becomes one Parameter whose name is that
            // child's text, in source order, whatever its node type.
            var child = nodeParams.child_;
            while (child != null)
            {
                var param = new Parameter();
                BuildSpan(param, child);
                param.Name = BuildString(child);
                col.Add(param);
                child = child.next_;
            }
        }

        private TemplateChunk BuildEscapedText(PegNode node)
        {
            var plainText = new TemplateChunk();
            BuildSpan(plainText, node);
            // The text is taken from the whole node, so the chunk's value is the raw matched
            // source.
            plainText.Value = BuildString(node);
            return plainText;
        }

        private ISTAction BuildStAction(PegNode node)
        {
            // An action node without children yields null, which the caller receives in place of
            // an action.
            if (node.child_ == null)
            {
                return null;
            }

            // The action wrapper adds nothing of its own: its first child is built through
            // BuildTree and cast, so that child must map to an ISTAction.
            return (ISTAction)BuildTree(node.child_);
        }

        private STIfAction BuildStIfAction(PegNode node)
        {
            var stIf = new STIfAction();
            BuildSpan(stIf, node);
            // BuildStExpression descends one level, so the condition is the first child of the if
            // node's first child.
            stIf.Condition = BuildStExpression(node.child_);
            return stIf;
        }

        private STEndIfAction BuildStEndIfAction(PegNode node)
        {
            var stEndIf = new STEndIfAction();
            BuildSpan(stEndIf, node);
            return stEndIf;
        }

        private STElseAction BuildStElseAction(PegNode node)
        {
            var stElse = new STElseAction();
            BuildSpan(stElse, node);
            return stElse;
        }

        private IModelElement BuildStElseIfAction(PegNode node)
        {
            var stElseIf = new STElseIfAction();
            BuildSpan(stElseIf, node);
            stElseIf.Condition = BuildStExpression(node.child_);
            return stElseIf;
        }

        private STActionApplyTemplate BuildStActionApplyTemplate(PegNode node)
        {
            var stApplyTemplate = new STActionApplyTemplate();
            BuildSpan(stApplyTemplate, node);
            // The property (model) expression is optional; when absent, Property stays unset.
            var propertyNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.ModelExpression);
            if (propertyNode != null)
            {
                stApplyTemplate.Property = BuildStExpression(propertyNode);
            }
            var templateNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.TemplateExpression);
            // Unlike the property, the template expression is always assigned, and a missing
            // TemplateExpression node is passed on as is.
            stApplyTemplate.Template = BuildStExpression(templateNode);
            var paramsNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.ListParamValue);
            if (paramsNode != null)
            {
                BuildCustomListParamValue(stApplyTemplate.ParameterValues, paramsNode);
            }

            var modifiersNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.STModifiers);
            if (modifiersNode != null)
            {
                BuildChildrenCollection(stApplyTemplate.Modifiers, modifiersNode, (int)EStringTemplatePegParser.STModifier);
            }

            return stApplyTemplate;
        }

        /// <summary>
        /// Only ParamValue children are collected, in source order. Scanning stops at the first
        /// TripleDot ("..."), so any parameters after it are not added. Other node kinds are
        /// skipped.
        /// </summary>
        private void BuildCustomListParamValue(ICollection<ParamValue> col, PegNode paramValues)
        {
            var child = paramValues.child_;
            while (child != null)
            {
                if (child.id_ == (int)EStringTemplatePegParser.TripleDot)
                {
                    break;
                }

                if (child.id_ == (int)EStringTemplatePegParser.ParamValue)
                {
                    var model = BuildParamValue(child);
                    col.Add(model);
                }

                child = child.next_;
            }
        }

        private STActionResolve BuildStActionResolve(PegNode node)
        {
            var stValue = new STActionResolve();
            BuildSpan(stValue, node);
            stValue.Expression = BuildStExpression(node.child_);
            var modifiersNode = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.STModifiers);
            if (modifiersNode != null)
            {
                BuildChildrenCollection(stValue.Modifiers, modifiersNode, (int)EStringTemplatePegParser.STModifier);
            }

            return stValue;
        }

        private STModifier BuildModifier(PegNode node)
        {
            var modifier = new STModifier();
            BuildSpan(modifier, node);
            modifier.Key = BuildString(node.child_);
            modifier.Value = BuildString(node.child_.next_);
            return modifier;
        }

        private ParamValue BuildParamValue(PegNode node)
        {
            var model = new ParamValue();
            BuildSpan(model, node);
            // A parameter value is positional when its first child is already an expression;
            // otherwise the first child is the parameter name and the second is its expression, as
            // in name=value.
            if (node.child_.id_ == (int)EStringTemplatePegParser.AttributeExpression)
            {
                model.ExpressionValue = BuildAttributeExpression(node.child_);
            }
            else
            {
                model.ParameterName = BuildString(node.child_);
                model.ExpressionValue = BuildAttributeExpression(node.child_.next_);
            }

            return model;
        }

        private ISTExpression BuildAttributeExpression(PegNode node)
        {
            // When a ListAttributeExpression child is present, the expression is wrapped in a
            // BinaryOperator tagged "exec()", whose left side is the base expression and whose
            // right side comes from the next sibling.
            var hasParamValueList = LocateChildNodeOfType(node, (int)EStringTemplatePegParser.ListAttributeExpression) != null;
            if (hasParamValueList)
            {
                var op = new BinaryOperator();
                BuildSpan(op, node);
                op.Operator = "exec()";
                op.Left = BuildStExpression(node.child_);
                if (node.child_.next_ == null)
                {
                    op.Right = null;
                }
                else
                {
                    op.Right = BuildListAttributeExpression(node.child_.next_);
                }

                return op;
            }

            // Without a list, the attribute expression is just the expression under its first
            // child.
            return BuildStExpression(node.child_);
        }

        private ISTExpression BuildListAttributeExpression(PegNode pegNode)
        {
            return null;
        }

        /// <summary>
        /// Builds from the given node's first child rather than from the node itself, so callers
        /// pass the wrapper node that sits above the actual expression; passing the expression node
        /// directly would skip one level.
        /// </summary>
        private ISTExpression BuildStExpression(PegNode node)
        {
            var child = node.child_;
            return BuildTree(child) as ISTExpression;
        }

        private ISTExpression BuildNotExpression(PegNode node)
        {
            var notOp = new UnaryOperator();
            BuildSpan(notOp, node);
            // The operand is read through BuildStExpression, so it is the child of the not node's
            // first child.
            notOp.Operator = "!";
            notOp.Expression = BuildStExpression(node.child_);
            return notOp;
        }

        private ISTExpression BuildLookupExpression(PegNode node)
        {
            var lookup = new BinaryOperator();
            BuildSpan(lookup, node);
            lookup.Left = BuildStExpression(node.child_);
            // Lookups are stored as a BinaryOperator whose operator text ".(" marks the kind, with
            // the looked-up expression on the left and the key expression on the right.
            lookup.Operator = ".(";
            lookup.Right = BuildStExpression(node.child_.next_);
            return lookup;
        }

        private ISTExpression BuildSTFunctionCall(PegNode node)
        {
            var call = new BinaryOperator();
            BuildSpan(call, node);
            call.Left = BuildStExpression(node.child_);
            // Function calls reuse BinaryOperator with the marker "FunCall": the callee is built
            // from the first child and the argument from the second.
            call.Operator = "FunCall";
            call.Right = BuildStExpression(node.child_.next_);
            return call;
        }

        private ISTExpression BuildBinaryExpression(PegNode node)
        {
            // A binary node has either three children (left, operator text, right) or one; only
            // the three-child form makes a BinaryOperator, with the operator taken as the middle
            // child's text.
            if (node.child_.next_ != null)
            {
                var op = new BinaryOperator();
                BuildSpan(op, node);
                op.Left = BuildStExpression(node.child_);
                op.Operator = BuildString(node.child_.next_);
                op.Right = BuildStExpression(node.child_.next_.next_);
                return op;
            }

            // With a single child, no operator node is created and the child's own expression is
            // returned.
            return (ISTExpression)BuildTree(node.child_);
        }

        private ISTExpression BuildStTerm(PegNode node)
        {
            // A term is a wrapper; its first child is built and cast to an expression.
            return (ISTExpression)BuildTree(node.child_);
        }

        private BooleanTermExpression BuildBooleanLiteral(PegNode node)
        {
            var boolLit = new BooleanTermExpression();
            BuildSpan(boolLit, node);
            // The value is true only when the matched text is exactly "true"; any other text,
            // including a different case, gives false.
            boolLit.Value = BuildString(node) == "true";
            return boolLit;
        }

        private StringLiteralExpression BuildStringLiteral(PegNode node)
        {
            // A string literal is built from its content child, so the value and span come from
            // the text inside the literal node rather than from the literal node itself.
            return BuildStringContent(node.child_);
        }

        private StringLiteralExpression BuildStringContent(PegNode node)
        {
            var stringLit = new StringLiteralExpression();
            BuildSpan(stringLit, node);
            stringLit.Value = BuildString(node);
            return stringLit;
        }

        private NumberExpression BuildNumericLiteral(PegNode node)
        {
            var numberLit = new NumberExpression();
            BuildSpan(numberLit, node);
            // The number is kept as its source text; no numeric parsing happens here.
            numberLit.Value = BuildString(node);
            return numberLit;
        }

        private ISTExpression BuildDotId(PegNode node)
        {
            // Each child of the dotted-name node becomes one TermExpression, in source order,
            // before the list is folded into a tree.
            var list = new List<TermExpression>();
            var child = node.child_;
            while (child != null)
            {
                var term = CreateTerm(child);
                list.Add(term);
                child = child.next_;
            }

            return ListToDotIdTree(null, list, node);
        }

        /// <summary>
        /// Folds the term list from the end into a right-nested tree and empties the list as it
        /// goes. For a.b.c the list is [a, b, c]: the first call takes c as last, the next makes
        /// Dot(b, c), and the last makes Dot(a, Dot(b, c)). A single identifier returns its
        /// TermExpression alone, and an empty list returns null.
        /// </summary>
        private ISTExpression ListToDotIdTree(ISTExpression last, List<TermExpression> terms, PegNode node)
        {
            if (terms.Count == 0)
            {
                return last;
            }

            var term = terms[terms.Count - 1];
            // Remove takes out the first equal element; with the term objects created fresh for
            // each child, that is the last one picked above, so each call shrinks the list by one
            // and the recursion ends.
            terms.Remove(term);
            if (last != null)
            {
                var dotId = new DotExpression();
                // Every DotExpression in the chain receives the span of the whole dotted-name
                // node, not the span of its own parts.
                BuildSpan(dotId, node);
                dotId.Left = term;
                dotId.Right = last;
                return ListToDotIdTree(dotId, terms, node);
            }
            return ListToDotIdTree(term, terms, node);
        }

        private TermExpression CreateTerm(PegNode idNode)
        {
            var term = new TermExpression();
            BuildSpan(term, idNode);
            // The term's value is the node's full matched text.
            term.Value = BuildString(idNode);
            return term;
        }

        /// <summary>
        /// A plain identifier is built the same way as a single part of a dotted name.
        /// </summary>
        private TermExpression BuildId(PegNode node)
        {
            return CreateTerm(node);
        }
    }
}
