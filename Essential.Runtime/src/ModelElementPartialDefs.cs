/*
 * Groups every definition of one fully qualified name by the file it came from. A name split
 * across several files yields one element per file, and one file's part can be dropped on its own
 * when that file is removed or reparsed.
 */
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Runtime
{
    /// <summary>
    /// Encapsula a todos los IModelElement que tienen el mismo id FullQualifiedName
    /// </summary>
    internal class ModelElementPartialDefs
    {
        /// <summary>
        /// Keyed by FileDataCache.File. Inserting again from the same file replaces that file's
        /// earlier element instead of adding a second one.
        /// </summary>
        private Dictionary<string, ModelElementPartialDef> dicPartialDefs = new Dictionary<string, ModelElementPartialDef>();

        public string FullQualifiedName
        {
            get; set;
        }

        public IList<IModelElement> ModelItemDefinitions
        {
            get
            {
                // A fresh list is built on each read, so callers can't change the stored set
                // through it, and Count always reflects the files currently present.
                IList<IModelElement> lst = new List<IModelElement>();

                foreach (ModelElementPartialDef partial in dicPartialDefs.Values)
                {
                    lst.Add(partial.ModelElement);
                }

                return lst;
            }
        }

        internal void InsertItem(IModelElement item, FileDataCache fdc)
        {
            ModelElementPartialDef md = new ModelElementPartialDef(item, fdc);

            dicPartialDefs[fdc.File] = md;
        }

        internal void RemoveItem(FileDataCache fdc)
        {
            if (dicPartialDefs.ContainsKey(fdc.File))
            {
                dicPartialDefs.Remove(fdc.File);
            }
        }
    }

    internal class ModelElementPartialDef
    {
        public ModelElementPartialDef(IModelElement item, FileDataCache fdc)
        {
            FileDataCache = fdc;
            ModelElement = item;
        }

        public FileDataCache FileDataCache
        {
            get; set;
        }

        public IModelElement ModelElement
        {
            get; set;
        }
     }
}
