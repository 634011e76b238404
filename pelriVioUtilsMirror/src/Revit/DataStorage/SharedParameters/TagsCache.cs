/*
 * Collects, for each tag family, the set of words found in the string values of the text elements
 * inside that family's own document. The constructor fills the cache for the families of every
 * IndependentTag in the document. Later lookups return the stored set, or open the family document
 * once to fill it. getAttributeNamesFromParameter splits each value into words, and each word goes
 * into the family's set.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class TagsCache
    {
        /// <summary>
        /// Keyed by Family element id. A stored set is returned as the same object on every later
        /// call, so a caller that changes it changes the cache.
        /// </summary>
        private Dictionary<ElementId, HashSet<string>> tagFamilyIdToParamNames = new Dictionary<ElementId, HashSet<string>>(502 + 1);
        private Document doc = null;
        
        /// <summary>
        /// Throws ArgumentNullException on a null document. Tags whose type is not a FamilySymbol,
        /// or whose symbol has no Family, are skipped. The returned sets are ignored here, because
        /// the call only fills the cache.
        /// </summary>
        public TagsCache(Document doc)
        {
            if (doc == null) throw new System.ArgumentNullException("doc");
            this.doc = doc;
            IEnumerable<IndependentTag> tags = new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>();
            foreach (IndependentTag tag in tags)
            {
                FamilySymbol fs = doc.GetElement(tag.GetTypeId()) as FamilySymbol;
                if (fs == null) continue;

                Family f = fs.Family;
                if (f == null)
                {
                    continue;
                }

                // parameters from tag family file
                getParamNames(f);
            }
        }

        public HashSet<string> getParamNames(ElementId independentTagFamilyId)
        {
            // The exception names "independentTagFamily", not the parameter's actual name.
            if (independentTagFamilyId == null) throw new System.ArgumentNullException("independentTagFamily");
            Family independentTagFamily = doc.GetElement(independentTagFamilyId) as Family;
            // Returns null, rather than throwing, when the id does not resolve to a Family in the
            // document.
            if (independentTagFamily == null) return null;
            return getParamNames(independentTagFamily);
        }

        public HashSet<string> getParamNames(Family independentTagFamily)
        {
            HashSet<string> sharedParamNames = null;
            // On a miss, the new set is stored before the family document is opened and is then
            // filled in place. Only parameters that have a value are read, through AsString.
            if (!tagFamilyIdToParamNames.TryGetValue(independentTagFamily.Id, out sharedParamNames) || sharedParamNames == null)
            {
                sharedParamNames = new HashSet<string>();
                tagFamilyIdToParamNames[independentTagFamily.Id] = sharedParamNames;

                using (new LinTransactionInterruptor(doc))
                {
                    Document textElementsFamilyDoc = doc.EditFamily(independentTagFamily);

                    IEnumerable<TextElement> textElems = new FilteredElementCollector(textElementsFamilyDoc).OfClass(typeof(TextElement)).Cast<TextElement>();
                    foreach (TextElement textElem in textElems)
                    {
                        ICollection<Parameter> ps = textElem.GetOrderedParameters();
                        if (ps == null || ps.Count == 0) continue;
                        foreach (Parameter p in ps)
                        {
                            // parameter exists and has value
                            if (p == null || !p.HasValue) continue;

                            string val = p.AsString();

                            getAttributeNamesFromParameter(val, ref sharedParamNames);
                        }
                    }

                    // do not save because TransactionHandling is interrupted anyway to prevent displaying question on whether the family's changes should be saved
                    textElementsFamilyDoc.Close(false);
                }
            }
            return sharedParamNames;
        }

        /// <summary>
        /// Splits on only the first separator found, in the order CRLF, CR, LF, space. For example,
        /// "A\nB C" yields "B C" and "A", and the space inside a line is kept. Blank text adds
        /// nothing.
        /// </summary>
        public static void getAttributeNamesFromParameter(string text, ref HashSet<string> sharedParamNames)
        {
            if (string.IsNullOrWhiteSpace(text)) return;

            if (text.Contains("\r\n")) text = getAttributesFromSubstring(ref sharedParamNames, text, "\r\n");
            else if (text.Contains("\r")) text = getAttributesFromSubstring(ref sharedParamNames, text, "\r");
            else if (text.Contains("\n")) text = getAttributesFromSubstring(ref sharedParamNames, text, "\n");
            else if (text.Contains(" ")) text = getAttributesFromSubstring(ref sharedParamNames, text, " ");
            else sharedParamNames.Add(text.Trim());
        }

        /// <summary>
        /// Peels parts off from the end. For "X\r\nY" the last separator is at index 1, so "Y"
        /// (from index 3) is added and the text becomes "X", which is added after the loop. Blank
        /// text or an empty separator returns null and adds nothing.
        /// </summary>
        private static string getAttributesFromSubstring(ref HashSet<string> sharedParamNames, string text, string separator)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrEmpty(separator)) return null;

            while (text.Contains(separator))
            {
                int ind = text.LastIndexOf(separator);
                if (ind >= 0 && ind < text.Length)
                {
                    string str = text.Substring(ind + separator.Length).Trim();
                    if (!string.IsNullOrEmpty(str)) sharedParamNames.Add(str.Trim());
                    text = text.Remove(ind);
                }
            }

            sharedParamNames.Add(text.Trim());
            return text;
        }
    }
}
