/*
 * Turns a PEG parse tree for the Essential language into model objects. BuildTree reads each
 * PegNode's id_ as an EEssentialPegParser value and hands the node to the matching Build method.
 * That method creates the element, records its source span with BuildSpan and fills it from the
 * node's children. Collections are filled through the base class's BuildChildrenCollection, and
 * single children are found with LocateChildNodeOfType. Leaf values are not converted: literals,
 * names and cardinalities keep the raw source text that BuildString returns. A node id without a
 * matching case throws.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Peg.Base;


namespace Essential.Parser.AstBuilder
{
	public class EssentialAstBuilder : BaseAstBuilder
	{
		public EssentialAstBuilder(string filename, string sourceData)
			: base(filename, sourceData)
		{
		}

		/// <summary>
		/// Every child id this class passes to BuildChildrenCollection has a case here: UsingDec,
		/// NamespaceDef, DefItem, EnumItem, PropertyDef, PropValue, ValueRef and Instance. An id
		/// without a case throws InvalidEnumArgumentException naming it.
		/// </summary>
		public override IModelElement BuildTree(PegNode node)
		{
			switch ((EEssentialPegParser) node.id_)
			{
				case EEssentialPegParser.EssentialSpec: return BuildEssentialSpec(node);
				case EEssentialPegParser.UsingDec: return BuildUsingDec(node);
				case EEssentialPegParser.NamespaceDef: return BuildNamespaceDef(node);

				case EEssentialPegParser.DefItem: return BuildDefItem(node);


				case EEssentialPegParser.PropValue: return BuildPropertyValue(node);
				case EEssentialPegParser.ValueRef: return BuildValueRef(node);
				case EEssentialPegParser.Instance: return BuildInstance(node);
				case EEssentialPegParser.EnumItem: return BuildEnumItem(node);

				case EEssentialPegParser.ValueList: return BuildValueList(node);
				case EEssentialPegParser.PropertyDef: return BuildPropertyDef(node);


				// Strings dispatch on string_content rather than StringLiteral, so the value built
				// is the inner content node's text.
				case EEssentialPegParser.string_content: return BuildStringLiteral(node);
				case EEssentialPegParser.BoolLiteral: return BuildBoolLiteral(node);
				// Integer and DecimalLiteral both yield NumericLiteral, and the four date and time
				// ids all yield DateTimeLiteral, each keeping the source text unparsed.
				case EEssentialPegParser.Integer: return BuildInteger(node);
				case EEssentialPegParser.DecimalLiteral: return BuildDecimalLiteral(node);
				case EEssentialPegParser.DateLiteral: return BuildDateLiteral(node);
				case EEssentialPegParser.TimeLiteral: return BuildTimeLiteral(node);
				case EEssentialPegParser.DateTimeLiteral: return BuildDateTimeLiteral(node);
				case EEssentialPegParser.CharLiteral: return BuildCharLiteral(node);
				case EEssentialPegParser.TimeData: return BuildTimeData(node);
				default:
					throw new System.ComponentModel.InvalidEnumArgumentException(
						"case missing: " + ((EEssentialPegParser) node.id_).ToString());
			}
		}


		#region Essential Parsing

		/// <summary>
		/// Root of the model: using declarations fill NamespaceReferences and namespace definitions
		/// fill NameSpaces, both taken from the spec node's own children.
		/// </summary>
		private IModelElement BuildEssentialSpec(PegNode node)
		{
			var spec = new EssentialFile();
			BuildSpan(spec, node);

			BuildChildrenCollection(spec.NamespaceReferences, node, (int) EEssentialPegParser.UsingDec);
			BuildChildrenCollection(spec.NameSpaces, node, (int) EEssentialPegParser.NamespaceDef);

			return spec;
		}

		/// <summary>
		/// The first child holds the dotted name, taken whole as its source text through
		/// GetAsString.
		/// </summary>
		private IModelElement BuildUsingDec(PegNode node)
		{
			var ns = new UsingRef();
			BuildSpan(ns, node);

			//the namespace
			ns.Namespace = BuildFullQualifiedName(node.child_);
			return ns;
		}

		private string BuildFullQualifiedName(PegNode node)
		{
			return node.GetAsString(Source);
		}

		/// <summary>
		/// The first child gives the name. Extends is optional and is left unset when absent, and
		/// the definitions come from the DefItem children.
		/// </summary>
		private IModelElement BuildNamespaceDef(PegNode node)
		{

			var ns = new NameSpace();
			BuildSpan(ns, node);

			//the name
			ns.Name = BuildString(node.child_);

			//the extends
			var extends = LocateChildNodeOfType(node, (int)EEssentialPegParser.Extends);
			if (extends != null)
			{
				ns.Extends = BuildExtends(extends);
			}

			//the body
			BuildChildrenCollection(ns.Defs, node, (int)EEssentialPegParser.DefItem);
			
			return ns;
		}

		//extends
		private ExtendsRef BuildExtends(PegNode node)
		{
			ExtendsRef extends = new ExtendsRef();
			BuildSpan(extends, node);

			extends.Namespace = BuildString(node.child_);
			return extends;
		}



		/// def item top-level

		private IDefinition BuildDefItem(PegNode node)
		{
			// Only the first child is examined. EnumDef, TypeDef and Instance are the only kinds
			// accepted, and anything else throws.
			PegNode child = node.child_;
			if (child.id_ == (int) EEssentialPegParser.EnumDef)
				return BuildEnumDef(child);
			if (child.id_ == (int) EEssentialPegParser.TypeDef)
				return BuildTypeDef(child);
			if (child.id_ == (int) EEssentialPegParser.Instance)
				return BuildInstance(child);

			throw new System.ComponentModel.InvalidEnumArgumentException("Undefined defitem");
		}

		/// def enum item top-level

		private IDefinition BuildEnumDef(PegNode node)
		{
			var enumDef = new EnumDef();
			BuildSpan(enumDef, node);

			enumDef.Name = BuildString(node.child_);

			// Items are collected from the sibling after the name node, not from the enum node
			// itself, so the EnumItem nodes are looked for under that second child.
			BuildChildrenCollection(enumDef.Items, node.child_.next_, (int)EEssentialPegParser.EnumItem);

			return enumDef;
		}


		private EnumItem BuildEnumItem(PegNode node)
		{
			var enumItem = new EnumItem();
			BuildSpan(enumItem, node);

			enumItem.Key = BuildString(node.child_);
			// Every item gets Order -1 here; this builder never assigns another value.
			enumItem.Order = -1;
			return enumItem;
		}

		/// def Type top-level

		private IDefinition BuildTypeDef(PegNode node)
		{
			TypeDef typeDef = new TypeDef();
			BuildSpan(typeDef, node);

			PegNode name = LocateChildNodeOfType(node, (int)EEssentialPegParser.Name);
			typeDef.Name = BuildString(name);

			// Abstract is a flag: the keyword's node only has to exist.
			PegNode abstractNode = LocateChildNodeOfType(node,(int) EEssentialPegParser.Abstract);
			typeDef.Abstract = abstractNode != null; 
			
			PegNode inheritance = LocateChildNodeOfType(node, (int)EEssentialPegParser.Inheritance);
			if (inheritance != null)
			{
				BuildInheritanceForType(typeDef.Inheritance, inheritance);
			}

			// Property definitions are gathered from the type node's direct children; the check
			// only skips the call when there are none.
			PegNode propertyDef = LocateChildNodeOfType(node, (int)EEssentialPegParser.PropertyDef);
			if (propertyDef != null)
			{
				BuildChildrenCollection(typeDef.TypeDefinitions, node, (int) EEssentialPegParser.PropertyDef);
			}

			return typeDef;
		}

		//inheritance
		private void BuildInheritanceForType(ICollection<IRefType> col, PegNode node)
		{
			// Without an Inheritance node nothing is added. Otherwise each child in its sibling
			// chain becomes one RefType named by that child's text, in source order.
			if (node == null)
				return;
			PegNode child = node.child_;
			while (child != null)
			{
				var refType = new RefType();
				BuildSpan(refType,child);
				refType.Name = BuildString(child);
				col.Add(refType);
				child = child.next_;
			}
		}

		//instance
		private IDefinition BuildInstance(PegNode node)
		{
			Instance instance = new Instance();
			BuildSpan(instance,node);

			// The first child is the type reference and the second is the instance name; property
			// values are the PropValue children.
			instance.Type = BuildIType(node.child_);
			instance.Name = BuildString(node.child_.next_);
			
			BuildChildrenCollection(instance.Properties, node, (int)EEssentialPegParser.PropValue);

			return instance;
		}

		private IType BuildIType(PegNode node)
		{
			// Only TypeRefName is accepted as an instance type; any other node kind throws here.
			if (node.id_ == (int) EEssentialPegParser.TypeRefName)
			{
				var type = new RefType();
				BuildSpan(type, node);
				type.Name = BuildString(node);
				return type;
			}

			throw new System.ComponentModel.InvalidEnumArgumentException("Undefined BuildType");
		}


		////////////////////////////////////////////////////////////////////
		// property value of an instance

		private IPropertyValue BuildPropertyValue(PegNode node)
		{
			// The first child is the property name. Instances and refs may appear directly under
			// the node or wrapped in SubInstacesList and ValueRefList, and both forms feed the
			// same Instances and Refs collections.
			var propValue = new PropertyValue();
			BuildSpan(propValue, node);

			// ident
			propValue.Name = BuildString(node.child_);

			// Instances

			PegNode instancesNode = LocateChildNodeOfType(node, (int)EEssentialPegParser.Instance);
			if (instancesNode != null)
			{
				BuildChildrenCollection(propValue.Instances, node, (int)EEssentialPegParser.Instance);
			}

			PegNode valueRef = LocateChildNodeOfType(node, (int)EEssentialPegParser.ValueRef);
			if (valueRef != null)
			{
				BuildChildrenCollection(propValue.Refs, node, (int)EEssentialPegParser.ValueRef);
			}

			PegNode refs = LocateChildNodeOfType(node, (int)EEssentialPegParser.ValueRefList);
			if (refs != null)
			{
				BuildChildrenCollection(propValue.Refs, refs, (int)EEssentialPegParser.ValueRef);
			}

			PegNode subinstance = LocateChildNodeOfType(node, (int)EEssentialPegParser.SubInstacesList);
			if (subinstance != null)
			{
				BuildChildrenCollection(propValue.Instances, subinstance, (int)EEssentialPegParser.Instance);
			}

			// The second child is treated as an expression only when none of the four shapes is
			// present; for example, an Integer second child becomes a NumericLiteral through
			// BuildTree. A ValueList there can yield null, and with no second child Expression
			// stays unset.
			if (instancesNode == null
				&& valueRef == null
				&& refs == null 
				&& subinstance == null 
				&& node.child_.next_ != null)
			{
				propValue.Expression = (IExpression) BuildTree(node.child_.next_);
			}

			
			return propValue;
		}

		private ValueRef BuildValueRef(PegNode node)
		{
			var valueRef = new ValueRef();
			BuildSpan(valueRef, node);

			valueRef.Ref = BuildString(node.child_);

			return valueRef;
		}

		/// <summary>
		/// Builds and returns only the first child; with no child it returns null.
		/// </summary>
		private IModelElement BuildValueList(PegNode node)
		{
			if (node.child_ != null)
			{
				return BuildTree(node.child_);
			}
			return null;
		}

		/// <summary>
		/// Composition is a presence flag. Name, type and cardinality are looked up among the
		/// direct children, and an opposite end is added only when OppositeDef is present.
		/// </summary>
		private IModelElement BuildPropertyDef(PegNode node)
		{
			var propDef = new PropertyDef();
			BuildSpan(propDef, node);
			
			//Composition

			PegNode composition = BaseAstBuilder.LocateChildNodeOfType(node, (int)EEssentialPegParser.Composition);
			if (composition != null)  
				propDef.IsComposition = true;

			//identifer

			PegNode ident = BaseAstBuilder.LocateChildNodeOfType( node, (int) EEssentialPegParser.Name);
			propDef.Name = BuildString(ident);

			//type

			PegNode type = BaseAstBuilder.LocateChildNodeOfType(node, (int) EEssentialPegParser.TypeRef);
			propDef.Type = BuildTypeRef( type );

			//cardinality

			PegNode card = BaseAstBuilder.LocateChildNodeOfType(node, (int) EEssentialPegParser.Cardinality);
			propDef.Cardinality = BuildCardinality(card);

			//opposite

			PegNode opposite = BaseAstBuilder.LocateChildNodeOfType(node, (int) EEssentialPegParser.OppositeDef);
			if (opposite != null)
			{
				propDef.Opposite = BuildOpposite(opposite);
			}

			return propDef;
		}

		private ICardinality BuildCardinality(PegNode cardNode)
		{
			if (cardNode == null)
			{
				// With no Cardinality node, both bounds are "-1" and no span is recorded.
				return new Cardinality() { MinCard = "-1", MaxCard = "-1"};
			}
			
			// A node with children is the explicit-bounds form handled by BuildCardinalityToken. A
			// childless node must be one of the symbols below, and anything else throws.
			if (cardNode.child_ != null)
			{
				return BuildCardinalityToken(cardNode.child_);
			}
			var cardinality = new Cardinality();
			BuildSpan(cardinality, cardNode);

			var s = BuildString(cardNode);
			
			//*: p [0,n]
			//+: p [1,n]
			//?: p [0,1]

			if (s == "*") 
			{
				cardinality.MinCard = "0";
				cardinality.MaxCard = "*";
			}
			else if (s == "+")
			{
				cardinality.MinCard = "1";
				cardinality.MaxCard = "*";
			}
			else if (s == "?")
			{
				cardinality.MinCard = "0";
				cardinality.MaxCard = "1";

			}
			else
			{
				throw new Exception("invalid case for Cardinality: " + s);
			}
			return cardinality;
		}
		

		/// <summary>
		/// The opposite end has its own name and cardinality, read the same way as on the property,
		/// so a missing cardinality here also gives "-1"/"-1".
		/// </summary>
		private IOppositeProperty BuildOpposite(PegNode node)
		{
			var opposite = new OppositeProperty();
			BuildSpan(opposite, node);

			//identifier

			PegNode ident = BaseAstBuilder.LocateChildNodeOfType(node, (int) EEssentialPegParser.Name);
			opposite.Name = BuildString(ident);

			//cardinality

			PegNode card = BaseAstBuilder.LocateChildNodeOfType(node, (int) EEssentialPegParser.Cardinality);
			opposite.Cardinality = BuildCardinality(card);

			return opposite;
		}
		
		private ICardinality BuildCardinalityToken(PegNode node)
		{
			var cardinality = new Cardinality();
			BuildSpan(cardinality, node);

			cardinality.MinCard = BuildString(node.child_);
			// Min is the first child's text. When BuildString returns null for the second child,
			// the upper bound becomes "*".
			cardinality.MaxCard = BuildString(node.child_.next_) ?? "*";

			return cardinality;
		}



		/// <summary>
		/// Resolves the type recursively: a TypeRef wrapper unwraps to its first child, and list
		/// and dictionary types recurse into their element, key and value children. Nested forms
		/// such as a list of dictionaries therefore build a tree of type objects.
		/// </summary>
		private IType BuildTypeRef(PegNode node)
		{
			if (node.id_ == (int) EEssentialPegParser.TypeRef)
				return BuildTypeRef(node.child_);

			if (node.id_ == (int) EEssentialPegParser.PrimitiveType)
				return BuildPrimitiveType(node);

			if (node.id_ == (int) EEssentialPegParser.ListType)
				return BuildListType(node);

			if (node.id_ == (int) EEssentialPegParser.DicType)
				return BuildDicType(node);

			if (node.id_ == (int) EEssentialPegParser.Name)
				return BuildNamedRefType(node);

			throw new Exception("invalid node type at buildTypeRef: " + ((EEssentialPegParser) node.id_).ToString());
		}

		private RefType BuildNamedRefType(PegNode node)
		{
			RefType nameRefType = new RefType();
			BuildSpan(nameRefType,node);
			// The name is read from the Name node's first child, unlike BuildPrimitiveType, which
			// uses the node's own text.
			nameRefType.Name = BuildString( node.child_ );
			return nameRefType;
		}


		private ListType BuildListType(PegNode node)
		{
			var listType = new ListType();
			BuildSpan(listType,node);

			listType.ValueType = BuildTypeRef(node.child_);
			return listType;
		}

		private DictionaryType BuildDicType(PegNode node )
		{
			var dicType = new DictionaryType();
			BuildSpan(dicType, node);

			dicType.KeyType = BuildTypeRef(node.child_);
			// The key type is the first child and the value type is the second.
			dicType.ValueType = BuildTypeRef(node.child_.next_);
			return dicType;
		}

		private PrimitiveType BuildPrimitiveType(PegNode node)
		{
			var primitive = new PrimitiveType();
			BuildSpan(primitive,node);

			primitive.Name = BuildString(node);
			return primitive;
		}


		/// Literals //////////////////////////////////////////
		private StringLiteral BuildStringLiteral(PegNode node)
		{
			var str = new StringLiteral();
			BuildSpan(str, node);

			str.Value = BuildString(node);
			return str;
		}

		private BoolLiteral BuildBoolLiteral(PegNode node)
		{
			var boolLit = new BoolLiteral();
			BuildSpan(boolLit, node);

			boolLit.Value = BuildString(node);
			return boolLit;
		}
		private NumericLiteral BuildInteger(PegNode node)
		{
			var integer = new NumericLiteral();
			BuildSpan(integer, node);

			integer.Value = BuildString(node);
			return integer;
		}

		private NumericLiteral BuildDecimalLiteral(PegNode node)
		{
			var decimalLit = new NumericLiteral();
			BuildSpan(decimalLit, node);

			decimalLit.Value = BuildString(node);
			return decimalLit;
		}

		private DateTimeLiteral BuildDateLiteral(PegNode node)
		{
			var dateLit = new DateTimeLiteral();
			BuildSpan(dateLit, node);

			dateLit.Value = BuildString(node);
			return dateLit;
		}

		private DateTimeLiteral BuildTimeLiteral(PegNode node)
		{
			var timeLit = new DateTimeLiteral();
			BuildSpan(timeLit, node);

			timeLit.Value = BuildString(node);
			return timeLit;
		}

		private IModelElement BuildTimeData(PegNode node)
		{
			var timeLit = new DateTimeLiteral();
			BuildSpan(timeLit, node);

			//zeit und zeit zone zusammensetzen
			timeLit.Value = BuildString(node.child_) + BuildString(node.child_.next_);
			return timeLit;
		}

		private IModelElement BuildDateTimeLiteral(PegNode node)
		{
			var timeLit = new DateTimeLiteral();
			BuildSpan(timeLit, node);

			timeLit.Value = BuildString(node);
			return timeLit;
		}

		private CharLiteral BuildCharLiteral(PegNode node)
		{
			var charLit = new CharLiteral();
			BuildSpan(charLit, node);

			charLit.Value = BuildString(node);
			return charLit;
		}

		#endregion
	}
}
