/*
 * Common contract for model elements: a unique id, a source span and file name, traversal through
 * Visit, GetAll and GetChildren, and conversion to a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Essential.Core
{
    public interface IModelElement
    {
        void Visit(Action<IModelElement> action);

        Guid UniqueId { get; }

        IEnumerable<IModelElement> GetAll();

        IEnumerable<IModelElement> GetChildren();

        SourceSpan Span { get; set; }

        String FileName { get; set; }

        bool HasName();

        Hashtable ToHashtable();

        ModelElementInfo ElementInfo { get; set; }
    }
}
