#pragma warning disable 1591

namespace Essential.Model.Project {
    using System.Xml.Serialization;
    using Essential.Core;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("uxsd", "1.0.0.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
    [System.Reflection.ObfuscationAttribute(Feature="properties renaming")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [ModelElementAttribute("Name")]
    public class EssentialProject : Essential.Model.Project.IVisitable {
        
        private string _Name;
        
        private string _Author;
        
        private System.DateTime _LastChange;
        
        private System.Collections.Generic.List< Property> _Property = new System.Collections.Generic.List< Property>();
        
        private Content _Content;

        [XmlIgnore]
        public string LoadFromDirectory { get; set; }

        public string ReadProperty(EWellKnownProperties key)
        {
            return ReadProperty(key.ToString());
        }

        public string ReadProperty(string key)
        {
            Property p = FindProperty(key);
            if (p != null) return p.Value;
            else return null;
        }

        public Property FindProperty(EWellKnownProperties key)
        {
            return FindProperty(key.ToString());
        }

        public Property FindProperty(string key)
        {
            foreach(Property p in this.Property)
                if (key == p.Key)
                    return p;
            return null;
        }

        public void SaveProperty(EWellKnownProperties key, string value)
        {
            SaveProperty(key.ToString(), value);
        }

        public void SaveProperty(string key, string value)
        {
            Property p = FindProperty(key);
            if (p == null)
            {
                p = new Property();
                p.Key = key;
                this.Property.Add(p);
            }
            p.Value = value;
        }

        public void RemoveProperty(EWellKnownProperties key)
        {
            RemoveProperty(key.ToString());
        }

        public void RemoveProperty(string key)
        {
            Property p = FindProperty(key);
            if (p != null)
                this.Property.Remove(p);
        }

        public System.Collections.Generic.IEnumerable<string> GetPropertyKeys()
        {
            foreach (Property p in this.Property)
                yield return p.Key;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this._Name = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Author")]
        public string Author {
            get {
                return this._Author;
            }
            set {
                this._Author = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("LastChange")]
        public System.DateTime LastChange {
            get {
                return this._LastChange;
            }
            set {
                this._LastChange = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Property")]
        public System.Collections.Generic.List< Property> Property {
            get {
                return this._Property;
            }
            set {
                this._Property = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Content")]
        public Content Content {
            get {
                return this._Content;
            }
            set {
                this._Content = value;
            } 
        }

        public void Accept(Essential.Model.Project.IVisitor visitor) {
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PreOrder) {
            visitor.Visit_EssentialProject(this);
          }
          if((this._Property != null)) {
                foreach (Essential.Model.Project.Property a in this._Property) {
              a.Accept(visitor);
          }
          }
          if((this._Content != null)) {
              this._Content.Accept(visitor);
          }
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PostOrder) {
            visitor.Visit_EssentialProject(this);
          }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("uxsd", "1.0.0.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
    [System.Reflection.ObfuscationAttribute(Feature="properties renaming")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Property : Essential.Model.Project.IVisitable {
        private string _Key;
        
        private string _Value;
        
        [System.Xml.Serialization.XmlAttributeAttribute("Key")]
        public string Key {
            get {
                return this._Key;
            }
            set {
                this._Key = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public string Value {
            get {
                return this._Value;
            }
            set {
                this._Value = value;
            }
        }

        public void Accept(Essential.Model.Project.IVisitor visitor) {
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PreOrder) {
            visitor.Visit_Property(this);
          }
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PostOrder) {
            visitor.Visit_Property(this);
          }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("uxsd", "1.0.0.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
    [System.Reflection.ObfuscationAttribute(Feature="properties renaming")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Content : Essential.Model.Project.IVisitable {
        
        private System.Collections.Generic.List< File> _File;
        
        [System.Xml.Serialization.XmlElementAttribute("File")]
        public System.Collections.Generic.List< File> File {
            get {
                return this._File;
            }
            set {
                this._File = value;
            }
        }

        public void Accept(Essential.Model.Project.IVisitor visitor) {
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PreOrder) {
            visitor.Visit_Content(this);
          }
          if((this._File != null)) {
                foreach (Essential.Model.Project.File a in this._File) {
              a.Accept(visitor);
          }
          }
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PostOrder) {
            visitor.Visit_Content(this);
          }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("uxsd", "1.0.0.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Reflection.ObfuscationAttribute(Feature="renaming", ApplyToMembers=true)]
    [System.Reflection.ObfuscationAttribute(Feature="properties renaming")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class File : Essential.Model.Project.IVisitable {
        
        private string _Path;
        
        [System.Xml.Serialization.XmlAttributeAttribute("Path")]
        public string Path {
            get {
                return this._Path;
            }
            set {
                this._Path = value;
            }
        }

        public void Accept(Essential.Model.Project.IVisitor visitor) {
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PreOrder) {
            visitor.Visit_File(this);
          }
          if(visitor.RootEvalOrder == Essential.Model.Project.ERootEvaluationOrder.PostOrder) {
            visitor.Visit_File(this);
          }
        }
    }

  public static class EssentialLoader
  {
    public static EssentialProject LoadModel(string infile)
    {
      using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(infile))
      {
        System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(EssentialProject));
        EssentialProject project = (EssentialProject)ser.Deserialize(reader);
        project.LoadFromDirectory = System.IO.Path.GetDirectoryName(infile);
        return project;
      }
    }

    public static EssentialProject Index(EssentialProject model)
    {
      model.Accept(new EssentialProjectIndexerVisitor());
      return model;
    }

    public static EssentialProject LoadAndIndex(string infile)
    {
      return Index(LoadModel(infile));
    }
  }
}
namespace Essential.Model.Project {

  public static class Loader
  {
    public static EssentialProject LoadModel(string infile)
    {
      using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(infile))
      {
        System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(EssentialProject));
        return (EssentialProject)ser.Deserialize(reader);
      }
    }

    public static EssentialProject Index(EssentialProject model)
    {
      model.Accept(new EssentialProjectIndexerVisitor());
      return model;
    }

    public static EssentialProject LoadAndIndex(string infile)
    {
      return Index(LoadModel(infile));
    }
  }
  
  public class EssentialProjectIndexerVisitor : IVisitor
  {
    public ERootEvaluationOrder RootEvalOrder {
      get { return ERootEvaluationOrder.PreOrder; }
    }

    public void Visit_EssentialProject(Essential.Model.Project.EssentialProject obj)
    {
    }

    public void Visit_Property(Property obj)
    {
    }

    public void Visit_Content(Content obj)
    {
    }

    public void Visit_File(File obj)
    {
    }
  }
}

#pragma warning restore 1591
