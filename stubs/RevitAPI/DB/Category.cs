// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Category
    {
        internal Category(Document document, ElementId id, string name, Category parent)
        {
            Document = document;
            Id = id;
            Name = name;
            Parent = parent;
            SubCategories = new CategoryNameMap();
        }

        internal Document Document { get; }

        public ElementId Id { get; }

        public string Name { get; }

        public Category Parent { get; }

        public CategoryNameMap SubCategories { get; }

        private Color lineColor = new Color(0, 0, 0);
        private Material material;

        public Color LineColor
        {
            get => lineColor;
            set
            {
                Color old = lineColor;
                Document.RecordChange(() => lineColor = old);
                lineColor = value;
            }
        }

        public Material Material
        {
            get => material;
            set
            {
                Material old = material;
                Document.RecordChange(() => material = old);
                material = value;
            }
        }

        // Top level categories take bound (project) parameters, subcategories do not.
        public bool AllowsBoundParameters => Parent == null;

        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            return document.Settings.Categories.get_Item(categoryId);
        }

        public static Category GetCategory(Document document, ElementId categoryId)
        {
            return document.Settings.Categories.Find(categoryId);
        }
    }

    public class CategoryNameMap : IEnumerable
    {
        private readonly SortedDictionary<string, Category> categories = new SortedDictionary<string, Category>(StringComparer.Ordinal);

        public int Size => categories.Count;

        public bool IsEmpty => categories.Count == 0;

        public bool Contains(string name) => categories.ContainsKey(name);

        public Category get_Item(string name)
        {
            Category category;
            return categories.TryGetValue(name, out category) ? category : null;
        }

        internal void Add(Category category) => categories.Add(category.Name, category);

        internal void Remove(Category category) => categories.Remove(category.Name);

        public IEnumerator GetEnumerator() => categories.Values.GetEnumerator();
    }

    // The categories of a document; those of the built-in categories exist from the start.
    public class Categories : IEnumerable
    {
        private readonly Document document;
        private readonly Dictionary<int, Category> byId = new Dictionary<int, Category>();
        private int nextSubcategoryId = -1;

        internal Categories(Document document)
        {
            this.document = document;
        }

        public int Size => AllTopLevel().Count();

        public Category get_Item(BuiltInCategory categoryId)
        {
            if (categoryId == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), categoryId))
                return null;
            Category category;
            if (!byId.TryGetValue((int)categoryId, out category))
            {
                string name = categoryId.ToString();
                category = new Category(document, new ElementId(categoryId), name.StartsWith("OST_") ? name.Substring(4) : name, null);
                byId.Add((int)categoryId, category);
            }
            return category;
        }

        public Category get_Item(string name)
        {
            return AllTopLevel().FirstOrDefault(c => c.Name == name);
        }

        internal Category Find(ElementId id)
        {
            if (id == null)
                return null;
            Category category;
            if (byId.TryGetValue(id.IntegerValue, out category))
                return category;
            return Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue) ? get_Item((BuiltInCategory)id.IntegerValue) : null;
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory == null || parentCategory.Parent != null)
                throw new Exceptions.ArgumentException("Subcategories can only be added to a top level category.");
            if (string.IsNullOrEmpty(name) || parentCategory.SubCategories.Contains(name))
                throw new Exceptions.ArgumentException("The name is empty or already used by a subcategory of the category.");
            // Subcategory ids are counted below the built-in categories' ids.
            var category = new Category(document, new ElementId(BuiltInCategoryIds.Lowest + nextSubcategoryId), name, parentCategory);
            nextSubcategoryId--;
            document.RecordChange(() =>
            {
                parentCategory.SubCategories.Remove(category);
                byId.Remove(category.Id.IntegerValue);
            });
            parentCategory.SubCategories.Add(category);
            byId.Add(category.Id.IntegerValue, category);
            return category;
        }

        private IEnumerable<Category> AllTopLevel()
        {
            return Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID).Select(get_Item);
        }

        public IEnumerator GetEnumerator() => AllTopLevel().GetEnumerator();
    }

    public class CategorySet : IEnumerable
    {
        private readonly List<Category> categories = new List<Category>();

        public int Size => categories.Count;

        public bool IsEmpty => categories.Count == 0;

        public bool Contains(Category item) => item != null && categories.Any(c => c.Id == item.Id);

        public bool Insert(Category item)
        {
            if (Contains(item))
                return false;
            categories.Add(item);
            return true;
        }

        public void Clear() => categories.Clear();

        public IEnumerator GetEnumerator() => categories.GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document document)
        {
            Categories = new Categories(document);
        }

        public Categories Categories { get; }
    }
}
