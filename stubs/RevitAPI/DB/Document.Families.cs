// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }

        public int MaximumBackups { get; set; } = 20;
    }

    // Family files (the stand-in's own format, see FamilyFile): saving family documents, editing
    // and loading families.
    public partial class Document
    {
        /// <summary>
        /// Revit can save any document and writes its usual file format; this stub saves only
        /// family documents, as its own XML, and never keeps the backup copies that MaximumBackups
        /// counts.
        /// </summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (!IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("Only family documents can be saved here.");
            if (IsModifiable || openGroups.Count > 0)
                throw new Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            if (File.Exists(filepath) && !(options?.OverwriteExistingFile ?? false))
                throw new Exceptions.InvalidOperationException("The file '" + filepath + "' already exists.");
            FamilyFile.Write(this).Save(filepath);
            PathName = filepath;
        }

        // A new family document with the content of the loaded family.
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null || loadedFamily.Content == null)
                throw new Exceptions.ArgumentException("The family cannot be edited.");
            if (IsModifiable)
                throw new Exceptions.InvalidOperationException("EditFamily cannot be called while a transaction is open.");
            var familyDocument = new Document(Application, "", true, loadedFamily.Name);
            FamilyFile.Read(loadedFamily.Content, familyDocument);
            return familyDocument;
        }

        // Loads this family document into the project; runs its own transaction there.
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (!IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("Only a family document can be loaded into another document.");
            if (targetDocument.IsModifiable)
                throw new Exceptions.InvalidOperationException("The family cannot be loaded while a transaction is open in the target document.");
            XElement content = FamilyFile.Write(this);
            using (var transaction = new Transaction(targetDocument, "Load Family"))
            {
                transaction.Start();
                Family family = targetDocument.LoadFamilyContent(content, Title, familyLoadOptions, null);
                transaction.Commit();
                return family;
            }
        }

        public bool LoadFamily(string filename)
        {
            Family family;
            return LoadFamily(filename, null, out family);
        }

        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            family = null;
            XElement content = ReadFamilyFile(filename);
            if (content == null)
                return false;
            family = LoadFamilyContent(content, Path.GetFileNameWithoutExtension(filename), familyLoadOptions, null);
            return family != null;
        }

        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol) => LoadFamilySymbol(filename, name, null, out symbol);

        // Loads only the type of that name (the family with it, when it is not loaded yet).
        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            symbol = null;
            XElement content = ReadFamilyFile(filename);
            if (content == null)
                return false;
            Family family = LoadFamilyContent(content, Path.GetFileNameWithoutExtension(filename), familyLoadOptions, name);
            symbol = family == null ? null : Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == family && s.Name == name);
            return symbol != null;
        }

        // The content of a family file; null when the file is missing or not a family file.
        private XElement ReadFamilyFile(string filename)
        {
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("Loading a family needs an open transaction.");
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;
            try
            {
                XElement content = XElement.Load(filename);
                return content.Name == "RevitFamily" ? content : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        // Adds the family (or, when one of that name is loaded and the options allow it, reloads
        // it); null when it is not loaded.
        internal Family LoadFamilyContent(XElement content, string name, IFamilyLoadOptions options, string onlySymbol)
        {
            var source = new Document(Application, "", true, name, false);
            FamilyFile.Read(content, source);
            Family family = Elements.OfType<Family>().FirstOrDefault(f => f.Name == name);
            bool overwriteParameterValues = true;
            if (family != null)
            {
                bool inUse = Elements.OfType<FamilyInstance>().Any(i => i.Symbol.Family == family);
                if (options == null || !options.OnFamilyFound(inUse, out overwriteParameterValues))
                    return onlySymbol != null && family.Symbols().Any(s => s.Name == onlySymbol) ? family : null;
            }
            else
            {
                family = new Family(this, name, Settings.Categories.Find(source.OwnerFamily.FamilyCategory.Id));
            }
            family.Load(content, source, overwriteParameterValues, onlySymbol);
            return family;
        }

        // Reading DWG files is not done here: the import reports failure.
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            elementId = ElementId.InvalidElementId;
            return false;
        }
    }

    public enum ImportPlacement
    {
        Origin,
        Centered,
        Shared,
    }

    public enum ImportUnit
    {
        Default,
        Foot,
        Inch,
        Meter,
        Decimeter,
        Centimeter,
        Millimeter,
    }

    public class DWGImportOptions
    {
        public ImportPlacement Placement { get; set; } = ImportPlacement.Origin;

        public ImportUnit Unit { get; set; } = ImportUnit.Default;

        public bool OrientToView { get; set; } = true;
    }
}
