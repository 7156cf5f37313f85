/*
 * Provides the base state handed to every rule: the error reporter, the resource locator used for
 * name lookups, and a list of the elements model.GetAll returned at construction. Elements added
 * to the model afterwards are not in AllElements.
 */
using System;
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Parser.ModelCheck
{
    public class ValidationContext
    {
        [CLSCompliant(false)]
        public ValidationContext(IModel model, IErrorReporter errorReporter, IResourceLocator resourceLocator)
        {
            ErrorReporter = errorReporter;
            VisitStack = new Stack<Object>();
            ResourceLocator = resourceLocator;
            
            allElements.AddRange(model.GetAll());
        }

        public IResourceLocator ResourceLocator { get; private set; }

        public IErrorReporter ErrorReporter { get; private set; }

        Stack<Object> VisitStack = null;
        List<IModelElement> allElements = new List<IModelElement>();

        public IList<IModelElement> AllElements
        {
            get { return allElements; }
        }
    }
}
