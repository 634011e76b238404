// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// These collections have no Erase, ForwardIterator or ReverseIterator, whereas Revit's sets
    /// and arrays have them.
    /// </summary>
    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> items = new List<Parameter>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Parameter item) => items.Contains(item);
        public bool Insert(Parameter item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> items = new List<Document>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Document item) => items.Contains(item);
        public bool Insert(Document item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> items = new List<Curve>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Curve get_Item(int index) => items[index];
        public void Append(Curve item) => items.Add(item);
        public void Clear() => items.Clear();
        internal IEnumerable<Curve> Curves => items;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class CurveArrArray : IEnumerable
    {
        private readonly List<CurveArray> items = new List<CurveArray>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public CurveArray get_Item(int index) => items[index];
        public void Append(CurveArray item) => items.Add(item);
        public void Clear() => items.Clear();
        internal IEnumerable<CurveArray> Arrays => items;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
