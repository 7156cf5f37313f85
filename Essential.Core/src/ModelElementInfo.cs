/*
 * Holds the naming and hierarchy data that ModelInfoBuilder attaches to each model element: the
 * model root, the element, its parent, the namespace built from its named ancestors, its own name
 * and its direct children.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Essential.Core
{
	public class ModelElementInfo
	{
		private List<IModelElement> childElements = new List<IModelElement>();
		
		public ModelElementInfo(IModel model, IModelElement element, IModelElement parentElement, string currentNameSpace, string elementName, IList<IModelElement> children)
		{
			ModelRoot = model;
			Element = element;
			Namespace = currentNameSpace;
			ElementName = elementName;
			ParentElement = parentElement;
			SearchSpace = null;
			// The passed list is copied entry by entry, so later changes to it do not reach
			// ChildElements; a null list leaves no children.
			ChildElements.Clear();
			if (children != null)
			{
				foreach (IModelElement child in children)                               
				{
					ChildElements.Add(child);
				}
			}
		}
		
        public IModel ModelRoot
        {
            get;
            private set;
        }

        public IModelElement Element
        {
            get;
            private set;
        }

        public IModelElement ParentElement
        {
            get;
            private set;
        }

		/// <summary>
		/// Returns the live backing list, so callers can still add or remove children after
		/// construction.
		/// </summary>
		public ICollection<IModelElement> ChildElements
		{
			get { return childElements; }
		}

        public string Namespace
        {
            get;
            private set;
        }

        public string ElementName {
            
            get;
            private set;
        }

        public string FullQualifiedName
        {
            get
            {
				// For Namespace "A.B" and ElementName "C" this gives "A.B.C"; a null or empty
				// namespace gives just "C".
				if (String.IsNullOrEmpty(Namespace))
                {
                    return ElementName;
                }
                return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", Namespace, ElementName);
            }
        }

        public bool ElementHasName
        {
            get
            {
                return !String.IsNullOrEmpty(ElementName);
            }
        }

        /// <summary>
        /// Starts as null from the constructor; it is the only property here with a public setter.
        /// </summary>
        public IList<string> SearchSpace
        {
            get;
            set;   
        }
	}
}
