/*
 * Assigns name-lookup search spaces to a language file's elements and walks the file as a tree.
 * The file itself gets the referenced namespaces plus an empty-string entry. Elements of each
 * declared namespace get that list extended by the namespace's own name. Visit applies an action
 * to the file, then its namespace references, then its namespaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;
using Essential.Core.Naming;

namespace Essential.Model.EssentialLang {
  public class EssentialFile : ModelElement, IModel
  {
    /// <summary>
    /// Dictionary keys drop duplicates, so a namespace referenced twice appears once; with
    /// references A and B, namespace N's elements get the values of {"", A, B, N}.
    /// </summary>
    public void ResolveNamespaces() {
      IDictionary<string, string> searchSpaces = new Dictionary<string, string>();
      searchSpaces[""] = "";
      foreach (NameSpaceRef namespaceRef in NamespaceReferences) {
        searchSpaces[namespaceRef.Namespace] = namespaceRef.Namespace;
      }
      ElementInfo.SearchSpace = searchSpaces.Values.ToList();
      foreach (var nameSpace in NameSpaces) {
        // A fresh copy per namespace keeps one namespace's name out of its siblings' lists.
        var nestedSearchSpaces = CloneDic(searchSpaces);
        nestedSearchSpaces[nameSpace.Name] = nameSpace.Name;
        var nestedSearchSpaceList = nestedSearchSpaces.Values.ToList();
        foreach (var item in nameSpace.GetAll()) {
          item.ElementInfo.SearchSpace = nestedSearchSpaceList;
        }
      }
    }

    private static IDictionary<string, string> CloneDic(IDictionary<string, string> searchSpaces) {
      Dictionary<string, string> newDic = new Dictionary<string, string>();
      foreach (string key in searchSpaces.Keys) {
        newDic[key] = key;
      }
      return newDic;
    }

    private List<UsingRef> namespaceReferences = new List<UsingRef>();
    private List<NameSpace> nameSpaces = new List<NameSpace>();

    public ICollection<UsingRef> NamespaceReferences {
      get { return namespaceReferences; }
    }

    public ICollection<NameSpace> NameSpaces {
      get { return nameSpaces; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (UsingRef namespaceRef in namespaceReferences) {
        namespaceRef.Visit(action);
      }
      foreach (NameSpace nameSpace in NameSpaces) {
        nameSpace.Visit(action);
      }
    }

    #endregion
  }

}
