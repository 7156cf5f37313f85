using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Essential.Core.Naming;

namespace Essential.Core
{
    /// <summary>
    /// An abstract class representing one element in the model.
    /// All model elements are derived from this class
    /// </summary>
	public abstract class ModelElement : IModelElement
	{
	    private SourceLocation sourceLocation;
        #region ModelElement Members
        [DesignOnlyMember]
        public SourceLocation SourceLocation
	    {
            get
	        {
                // Rebuilt whenever FileName or Span has changed, so callers get a location that
                // matches the current values.
                if (this.sourceLocation == null || this.sourceLocation.FileName != this.FileName || this.sourceLocation.Span != this.Span)
                    this.sourceLocation = new SourceLocation(this.Span, this.FileName);
                return this.sourceLocation;
            }
        }
        #endregion

        #region Protected Members

        protected ModelElement()
        {}

        /// <summary>
        /// implementations may override this method and use it to call the <c>IModelElement.Visit</c> method of nested model items.
        /// The callee will visit <b>itself</b> and all the items that were nested and pass them as a parameter to the <c>action/> 
        /// </summary>
        /// <param name="action">A method that will be called with this item and then called recursively with items nested inside</param>
        /// <remarks><c>action</c> is guaranteed not to be null</remarks>
        /// <seealso cref="IModelElement.Visit"/>
        public abstract void Visit(Action<IModelElement> action);
        #endregion

        #region Public Members
		/// <summary>
		/// A unique id 
		/// </summary>
		public Guid UniqueId
		{
			get
			{
				// The id is made on first read, so two elements only compare as distinct after
				// each has been asked for its id.
				if (_uniqueId == Guid.Empty)
				{
					_uniqueId = Guid.NewGuid();
				}
				return _uniqueId;
			}
		}

		/// <summary>
		/// Contains naming and hierarchy info about the model element
		/// </summary>
		[DesignOnlyMember]
		public ModelElementInfo ElementInfo { get; set; }

	    /// <summary>
        /// Gets all direct children of the Model Element.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IModelElement> GetChildren()
        {
            return GetDirectChildrenFor(this);
        }

        /// <summary>
        /// Gets all direct and indirect children of the Model Element.
        /// </summary>
        /// <returns></returns>
		public IEnumerable<IModelElement> GetAll()
		{
			// Duplicate ids are dropped so shared or repeated children appear once; the root is
			// recorded but not added to the result.
			var nonDuplicates = new Dictionary<Guid, object>();
			var result = new List<IModelElement>();

			Guid uid = UniqueId;
			// This check always passes because the dictionary is new; it only seeds the root id.
			if (!nonDuplicates.ContainsKey(uid))
			{
				nonDuplicates[uid] = this;
				// Depends on Visit passing itself as well, which the root filter drops; cycles are
				// only safe if Visit itself stops on them.
				Visit(n =>
				      	{
				      		Guid nodeUid = n.UniqueId;
				      		if (!nonDuplicates.ContainsKey(nodeUid))
				      		{
				      			nonDuplicates[nodeUid] = n;
				      			result.Add(n);
				      		}
				      	});
			}
			return result;
		}

		[DesignOnlyMember]
		public SourceSpan Span { get; set; }

		[DesignOnlyMember]
        public string FileName { get; set; }
		
		#endregion

		#region Methods
        /// <summary>
        /// Checks if current element has name atribute set
        /// </summary>
        /// <returns>True if yes</returns>
        [DesignOnlyMember]
        public bool HasName()
        {
            return ModelInfoBuilder.ModelElementTypeHasNameDefined(this);
        }

		public Hashtable ToHashtable()
		{
			return ToHashtable(this);
		}

		/// <summary>
		/// Looks only at public properties typed as model elements or as ICollection&lt;T&gt;; list
		/// types such as List&lt;T&gt; are not treated as collections.
		/// </summary>
		private static IList<IModelElement> GetDirectChildrenFor(IModelElement parent)
		{
            PropertyAccessors accessors = GetPropertiesToRetrieveFrom(parent.GetType());
			var children = new List<IModelElement>();
			foreach (MethodInfo methodInfo in accessors.SimpleProps)
			{
				var item = methodInfo.Invoke(parent, null) as IModelElement;
				if (item != null)
				{
					children.Add(item);
				}
			}
			foreach (MethodInfo methodInfo in accessors.CollectionProps)
			{
				var collection = methodInfo.Invoke(parent, null) as ICollection;
				if (collection != null)
				{
					foreach (object collectionItem in collection)
					{
						var item = collectionItem as IModelElement;
						if (item != null)
						{
							children.Add(item);
						}
					}
				}
			}
			return children;
		}

		private static PropertyAccessors GetPropertiesToRetrieveFrom(Type ty)
		{
			// The cache is a plain Dictionary with no lock, so concurrent first use from several
			// threads is not protected.
			if (ReflectionChildrenCache.ContainsKey(ty))
			{
				return ReflectionChildrenCache[ty];
			}

			PropertyInfo[] propInfos = ty.GetProperties();
			var accessors = new PropertyAccessors
			                	{
			                		SimpleProps = new List<MethodInfo>(),
			                		CollectionProps = new List<MethodInfo>()
			                	};

			foreach (PropertyInfo propInfo in propInfos)
			{
				// Assignable check includes properties typed as the interface itself, unlike the
				// FindInterfaces check in ModelInfoBuilder.
				if (typeof(IModelElement).IsAssignableFrom(propInfo.PropertyType) && propInfo.PropertyType.IsPublic)
				{
					accessors.SimpleProps.Add(propInfo.GetGetMethod());
				}
				else if (propInfo.PropertyType.Name == "ICollection`1" && propInfo.PropertyType.IsGenericType &&
				         propInfo.PropertyType.IsPublic)
				{
					accessors.CollectionProps.Add(propInfo.GetGetMethod());
				}
			}
			ReflectionChildrenCache[ty] = accessors;
			return accessors;
		}

		private static readonly Dictionary<Type, PropertyAccessors> ReflectionChildrenCache = new Dictionary<Type, PropertyAccessors>();
		private static readonly Dictionary<Type, PropertyAccessors> Type2HashTableCache = new Dictionary<Type, PropertyAccessors>();
		/// <summary>
		/// Recurses with no cycle guard, so an element that reaches itself through properties
		/// recurses until the stack runs out.
		/// </summary>
		private static Hashtable ToHashtable(IModelElement modelItem)
		{
			if (modelItem == null)
			{
				return null;
			}

			var hashtable = new Hashtable();
            PropertyAccessors accessors = GetProperties4HashTable(modelItem.GetType());
			//Simple properties
			foreach (MethodInfo methodInfo in accessors.SimpleProps)
			{
				object item = methodInfo.Invoke(modelItem, null);
				if (item == null)
				{
					continue;
				}

				var imodelItem = item as IModelElement;
				if (imodelItem != null)
				{
					// Keys are property names with the get_ prefix removed, for example get_Name
					// gives Name.
					string key = methodInfo.Name.Replace("get_", "");
					hashtable[key] = ToHashtable(imodelItem);
				}
				else
				{
					string key = methodInfo.Name.Replace("get_", "");
					hashtable[key] = item;
				}
			}

			//Collection properties
			foreach (MethodInfo methodInfo in accessors.CollectionProps)
			{
				var collection = methodInfo.Invoke(modelItem, null) as ICollection;
				if (collection != null)
				{
					IList<Hashtable> hashtables = new List<Hashtable>();
					foreach (object collectionItem in collection)
					{
						var item = collectionItem as IModelElement;

						if (item != null)
						{
							Hashtable hashChildren = ToHashtable(item);
							hashtables.Add(hashChildren);
						}
					}
					string key = methodInfo.Name.Replace("get_", "");
					hashtable[key] = hashtables;
				}
			}
			return hashtable;
		}

		/// <summary>
		/// Returns true if the propertyInfo is [design only]
		/// </summary>
		/// <param name="propertyInfo"></param>
		private static bool IsDesignProperty(PropertyInfo propertyInfo)
		{
			var atts = propertyInfo.GetCustomAttributes(typeof(DesignOnlyMemberAttribute), true);
			return atts != null && atts.Length > 0;
		}

		private static PropertyAccessors GetProperties4HashTable(Type ty)
		{
			if (Type2HashTableCache.ContainsKey(ty))
			{
				return Type2HashTableCache[ty];
			}

			PropertyInfo[] propInfos = ty.GetProperties();
			var accessors = new PropertyAccessors
			                	{
			                		SimpleProps = new List<MethodInfo>(),
			                		CollectionProps = new List<MethodInfo>()
			                	};

			foreach (PropertyInfo propInfo in propInfos)
			{
				// DesignOnlyMember properties such as Span, FileName and ElementInfo are left out
				// of the table.
				if (IsDesignProperty(propInfo))
				{
					continue;
				}

				// Checked before the simple case, since ICollection<T> is also a public type and
				// would otherwise be stored as a plain value.
				if (propInfo.PropertyType.Name == "ICollection`1" && propInfo.PropertyType.IsGenericType &&
				    propInfo.PropertyType.IsPublic)
				{
					accessors.CollectionProps.Add(propInfo.GetGetMethod());
				}
				else if (propInfo.PropertyType.IsPublic)
				{
					accessors.SimpleProps.Add(propInfo.GetGetMethod());
				}
			}
			Type2HashTableCache[ty] = accessors;
			return accessors;
		}

		#endregion

		#region Fields
		private Guid _uniqueId = Guid.Empty;

        #endregion

        private struct PropertyAccessors
        {
            public List<MethodInfo> SimpleProps;
            public List<MethodInfo> CollectionProps;
        }
    }
}
