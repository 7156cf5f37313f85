/*
 * Records one type or enum definition together with the distinct list of files that declare it, so
 * a namespace-keyed locator can tell when no file defines a name any more. AddFile ignores a file
 * already listed, and RemoveFile deletes only the first exact, case-sensitive match and does
 * nothing when the file is absent.
 */
using System.Collections.Generic;
using Essential.Core.Types;

namespace Essential.Parser.ModelCheck
{
    public class DefLocatorEntry
    {
        public IDefinition Definition { get; set; }

        List<string> definedInFiles = new List<string>();

        public ICollection<string> DefinedInFiles { get { return definedInFiles; } }

        public string DefinitionNameSpace {
            get;
            set;
        }

        public void AddFile(string file){
            foreach (string f in this.definedInFiles) {
                if (f == file) {
                    return;
                }
            }
            definedInFiles.Add (file);
        }

        public void RemoveFile(string file){
            int index = 0;
            bool found = false;
            foreach (string f in this.definedInFiles) {
                if (f == file) {
                    found = true;
                    break;
                }
                ++index;
            }
            if (found) {
                definedInFiles.RemoveAt (index);
            }
        }
    }
}
