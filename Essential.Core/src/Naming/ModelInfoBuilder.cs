namespace Essential.Core.Naming
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Provides services for trasversing and building model information for generators and other clients of the model
    /// </summary>
    public static class ModelInfoBuilder
    {
        /// <summary>
        /// Names every element top-down first, then lets the model resolve namespaces once all
        /// ElementInfo objects exist.
        /// </summary>
        public static void BuildModel(IModel model)
        {
            if (model == null)
            {
                return;
            }
            BuildElement(model, null, model);
            model.ResolveNamespaces();
        }

        private static void BuildElement(IModel model, IModelElement parent, IModelElement element)
        {
            if (element == null)
            {
                return;
            }

            // ElementInfo must be set on the parent before its children are built, since
            // GetCurrentNameSpace walks ElementInfo.ParentElement upward.
            var name = GetNameForElement(element);
            var nameSpace = GetCurrentNameSpace(parent);
            var children = GetDirectChildrenFor(element);

            // Set model element info
            element.ElementInfo = new ModelElementInfo(model, element, parent, nameSpace, name, children);
            if (children != null)
            {
                foreach (IModelElement child in children)
                {
                    // Recursion has no visited set, so a cycle in the object graph recurses
                    // without end.
                    BuildElement(model, element, child);
                }
            }
        }
        
        private static string GetCurrentNameSpace(IModelElement parent)
        {
            if (parent == null)
            {
                return string.Empty;
            }

            string nameSpace = string.Empty;
            // Parent's information object may have not been created yet
            if (parent.ElementInfo != null && parent.ElementInfo.ParentElement != null)
            {
                nameSpace = GetCurrentNameSpace(parent.ElementInfo.ParentElement);
            }

            // Unnamed parents add no segment. Example: named A holding unnamed B holding C gives
            // namespace A for C.
            if (ModelElementTypeHasNameDefined(parent))
            {
                var parentName = GetNameForElement(parent);
                return BuildQualifiedName(nameSpace, parentName);
            }
            return nameSpace;
        }
        
        private static string BuildQualifiedName(string nameSpace, string elementName)
        {
            if (string.IsNullOrEmpty(nameSpace))
            {
                return elementName;
            }
            // Invariant culture keeps the dot separator the same on every machine.
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", nameSpace, elementName);
        }

        private struct PropertyAccessors
        {
            public List<MethodInfo> SimpleProps;
            public List<MethodInfo> CollectionProps;
        }

        static readonly Dictionary<Type, PropertyAccessors> ReflectionChildrenCache = new Dictionary<Type, PropertyAccessors>();
        /// <summary>
        /// FindInterfaces calls this with each interface; it matches by the full type name,
        /// comparing with the IModelElement FullName.
        /// </summary>
        private static readonly TypeFilter typeFilter = new TypeFilter(EqualsToInterfaceFilter);

        private static IList<IModelElement> GetDirectChildrenFor(IModelElement parent)
        {
            PropertyAccessors accessors = GetPropertiesToRetrieveFrom(parent.GetType());
            var children = new List<IModelElement>();
            foreach (MethodInfo methodInfo in accessors.SimpleProps)
            {
                var item = methodInfo.Invoke(parent, null) as IModelElement;
                if (item != null)
                    children.Add(item);
            }
            foreach (MethodInfo methodInfo in accessors.CollectionProps)
            {
                var collection = methodInfo.Invoke(parent, null) as ICollection;
                if (collection != null)
                {
                    foreach (var collectionItem in collection)
                    {
                        var item = collectionItem as IModelElement;
                        if (item != null)
                            children.Add(item);
                    }
                }
            }
            return children;
        }

        // These are cached MethodInfo objects to use in reflection
        // Given a method info we can easily call setter or getter to obtain nested model items

        private static PropertyAccessors GetPropertiesToRetrieveFrom(Type ty)
        {
            if (ReflectionChildrenCache.ContainsKey(ty))
            {
                return ReflectionChildrenCache[ty];
            }
            
            PropertyInfo[] propInfos = ty.GetProperties();
            var accessors = new PropertyAccessors()
                                {
                                    SimpleProps = new List<MethodInfo>(),
                                    CollectionProps = new List<MethodInfo>()
                                };
            foreach (PropertyInfo propInfo in propInfos)
            {
                // FindInterfaces misses a property typed as IModelElement itself, since an
                // interface does not list itself among its interfaces, so that type is tested apart.
                if ((propInfo.PropertyType == typeof(IModelElement) || ImplementsInterface<IModelElement>(propInfo)) && propInfo.PropertyType.IsPublic)
                {
                     accessors.SimpleProps.Add(propInfo.GetGetMethod());
                }
                else if (propInfo.PropertyType.Name == "ICollection`1" && propInfo.PropertyType.IsGenericType && propInfo.PropertyType.IsPublic)
                {
                     accessors.CollectionProps.Add(propInfo.GetGetMethod());
                }
            }
            ReflectionChildrenCache[ty] = accessors;
            return accessors;
        }

        /// <summary>
        /// Utility method allowing us to check the type of a parameter for an interface.
        /// For instance <c> if(ImplementsInterface<IModelItem>(myPropInfo)) </c> {...}
        /// </summary>
        /// <typeparam name="T">The interface name to look for</typeparam>        
        /// <param name="prop">A property to check</param>        
        /// <returns>True if property implements a given interface</returns>
        private static bool ImplementsInterface<T>(PropertyInfo prop)
        {
            string fullName = typeof(T).FullName;
            var res = prop.PropertyType.FindInterfaces(typeFilter, fullName);
            if (res == null || res.Length == 0)
                return false;
            return true;
        }

        // Used to test if an interface is found by FindInterfaces 
        private static bool EqualsToInterfaceFilter(Type typeObj, Object criteriaObj)
        {
            if (typeObj.ToString() == criteriaObj.ToString())
            {
                return true;
            }
            return false;
        }

        internal static readonly Dictionary<Type, bool> ModelElementHasNameCache = new Dictionary<Type, bool>();

        /// <summary>
        /// Gets whether speciifed IModelItem defines an attribute for the names it holds inside
        /// </summary>
        public static bool ModelElementTypeHasNameDefined(IModelElement element)
        {
            Type ty = element.GetType();
            if (!ModelElementHasNameCache.ContainsKey(ty))
            {
                var atts = element.GetType().GetCustomAttributes(typeof (ModelElementAttribute), true);
                // Cached per concrete type; inherited attributes count because inherit is true.
                ModelElementHasNameCache[ty] = atts.Length>0 && atts[0] is ModelElementAttribute;
            }
            return ModelElementHasNameCache[ty];
        }

        /// <summary>
        /// Gets name defined on IModelItem with [ModelElement(NamedBy="")] attribute
        /// </summary>        
        /// <param name="modelItem"></param>
        public static string GetNameForElement(IModelElement modelItem)
        {
            Type ty = modelItem.GetType();
            MethodInfo mInfo;
            if (NamingCache.ContainsKey(ty))
            {
                mInfo = NamingCache[ty];
            }
            else
            {
                var atts = (ModelElementAttribute[])modelItem.GetType().GetCustomAttributes(typeof (ModelElementAttribute), true);
                if (atts.Length == 0)
                {
                    mInfo = null;
                }
                else
                {
                    // Throws a NullReferenceException when NamedBy names no public property on the
                    // type.
                    mInfo = ty.GetProperty(atts[0].NamedBy).GetGetMethod();
                }
                NamingCache[ty] = mInfo;
            }
            if (mInfo == null)
            {
                return string.Empty;    
            }
            // A non-string property gives null, not its text.
            return mInfo.Invoke(modelItem, null) as string;
        }

        private static Dictionary<Type, MethodInfo> NamingCache = new Dictionary<Type,MethodInfo>();
    }
}
