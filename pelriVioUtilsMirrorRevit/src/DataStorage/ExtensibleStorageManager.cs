/*
 * Stores and reads string, int and double key-value pairs in Revit extensible storage, using one
 * vendor-restricted schema per EProjectStorage category, each holding three string-keyed maps.
 * Document-level data lives on a DataStorage element found by its schema GUID and created on first
 * write, with ProjectInformation as the fallback for reads; element-level data sits directly on
 * the given element. The public append, delete and get overloads default to eGeneral and funnel
 * into generic internal methods that resolve the target element, get or create the entity, edit
 * the matching map and set the entity back. Writes open a transaction only when none is open,
 * while deletes, storage creation and schema transfers always open their own. repairSchema copies
 * one storage's data to the backup schema, erases the original schema and copies the data back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.DataStorage {
  /// <summary>
  /// Provides user provided linear data to be read on addin-startup and to be written persistently.
  /// </summary>
  public class ExtensibleStorageManager {

    public const string KEY_PRODUCT_DATA = "ProductData";

    /// <summary>
    /// Each category other than eUndefined has its own schema GUID, schema name suffix and
    /// DataStorage name, so data written under one category is invisible to lookups under another.
    /// eUndefined falls through to the eGeneral GUID and suffix in both mapping switches.
    /// </summary>
    public enum EProjectStorage
    {
      eUndefined, // invalid
      eGeneral, // data that is not project or device specific. This must always be present in a project/family document. Other addins might look for entities in this at startup.
      eHeating, // heating relevant data
      eCooling, // cooling relevant data
      ePotableWater,
      eWasteWater, // must always be present in a device family document.
      eGas,
      eVentilation,
      eBackup, // temporary storage to preserve the data of the repaired storage
    };

    /// <summary>
    /// Schema.Lookup and ExtensibleStorageFilter find stored data only by these GUIDs, so changing
    /// a value here makes entities already saved under the old GUID unreachable through this class.
    /// </summary>
    private static Guid getGuidForProjectStorage(EProjectStorage projectStorage)
    {
      switch (projectStorage)
      {
        case EProjectStorage.eGeneral:
          return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
        case EProjectStorage.eHeating:
          return new Guid("F5CB8977-E137-43DD-90D1-10D413B08B5D");
        case EProjectStorage.eCooling:
          return new Guid("F3BF059D-F400-4777-AB1B-AB28E8C22561");
        case EProjectStorage.ePotableWater:
          return new Guid("E8DB0A22-8213-4EA5-B276-0B2F49D948C4");
        case EProjectStorage.eWasteWater:
          return new Guid("CE5095F7-3BA8-49EA-9A33-1F51D3B29229");
        case EProjectStorage.eGas:
          return new Guid("0A1AE8D7-5E7B-48E5-9A70-725FF003335B");
        case EProjectStorage.eVentilation:
          return new Guid("B0547567-5232-4408-8140-5F298D2B69E8");
        case EProjectStorage.eBackup:
          return new Guid("D05EA30F-7CB9-46FA-BE0F-0DBCC2EB0054");
        // Any unmapped value, including eUndefined, resolves to the same schema as eGeneral.
        default:
          return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
      }
    }

    /// <summary>
    /// Built lazily on the first call to alsoLookInsideGeneralForKey and then kept for the lifetime
    /// of the process; it holds the keys that a read may also find in the eGeneral storage.
    /// </summary>
    private static HashSet<string> mpAlsoLookInsideGeneralForKey;
    /// <summary>
    /// Used only by getArbitraryTypeFromElement to decide whether its second search pass runs. The
    /// lookup is an exact, case-sensitive set match on the key string.
    /// </summary>
    private static bool alsoLookInsideGeneralForKey(string key)
    {
      if (mpAlsoLookInsideGeneralForKey == null)
      {
        mpAlsoLookInsideGeneralForKey = new HashSet<string>();
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_AW");
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_GS");
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_HZ");
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_KU");
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_LU");
        mpAlsoLookInsideGeneralForKey.Add("LINEAR_BLOCKNAMEMAP_TW");
      }
      return mpAlsoLookInsideGeneralForKey.Contains(key);
    }

    /// <summary>
    /// Builds the schema name from a fixed base and the category suffix: eGeneral (empty suffix)
    /// gives the base alone, while eHeating gives the base followed by "_Heating".
    /// </summary>
    private static string getNameForProjectStorage(EProjectStorage projectStorage)
    {
      string name = "liNearVarsMaps";
      string sNameAppendix = getNameSuffixForProjectStorage(projectStorage);
      if (sNameAppendix == "")
        return name;
      return name + "_" + sNameAppendix;
    }

    /// <summary>
    /// The same suffix is used for both the schema name and the name of a newly created DataStorage
    /// element, so the two stay aligned per category.
    /// </summary>
    private static string getNameSuffixForProjectStorage(EProjectStorage projectStorage)
    {
      switch (projectStorage)
      {
        case EProjectStorage.eGeneral:
          return "";
        case EProjectStorage.eHeating:
          return "Heating";
        case EProjectStorage.eCooling:
          return "Cooling";
        case EProjectStorage.ePotableWater:
          return "PotableWater";
        case EProjectStorage.eWasteWater:
          return "WasteWater";
        case EProjectStorage.eGas:
          return "Gas";
        case EProjectStorage.eVentilation:
          return "Ventilation";
        case EProjectStorage.eBackup:
          return "Backup";
        default:
          return "";
      }
    }

    /// <summary>
    /// Determines whether data can be appended to the storage element of the document.
    /// </summary>
    public static bool canAppendToDocument(Document doc, EProjectStorage projectStorage = EProjectStorage.eGeneral)
    {
      // Casting to object forces a reference null check, bypassing any == operator overload on
      // Document.
      if ((object)doc == null)
        throw new ArgumentNullException("doc");

      // Check if the document is workshared
      if (!doc.IsWorkshared)
        return true; // Non-workshared documents can always be edited

      // Get the element or project information where we intend to store the data
      Element element = getElementOrProjectInfo(doc, projectStorage, null, false);

      // If element is not found, return true
      if ((object)element == null)        
        return true;
      
      // Under worksharing this asks whether the current session may edit the storage element,
      // which in a workshared project depends on element ownership.
      return doc.CanEditElement(element.Id);
    }

    /// <summary>
    /// The steps run in a fixed order inside one outer transaction: confirm with the user, require
    /// exactly one open document, back up the data, erase the schema, then restore. The outer
    /// transaction is committed only after the final success message; every early return leaves the
    /// using block without calling commit.
    /// </summary>
    public static void repairSchema(Autodesk.Revit.DB.Document doc, EProjectStorage projectStorage)
    {
      using (var trans = TransactionManager.getTransaction(doc, i18n._TR("liNear-Schema reparieren"), true))
      {
        // Looked up by GUID only; null means the schema is not registered in this session, so
        // there is nothing to repair.
        Schema schema = Schema.Lookup(getGuidForProjectStorage(projectStorage));
        if (schema == null)
        {
          System.Windows.MessageBox.Show(i18n._TR("Das zu reparierende Schema existiert nicht im aktuellen Projekt. Es ist somit keine Reparatur notwendig."), "liNear", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
          return;
        }
        // The repair continues only when the user answers Yes in the confirmation dialog.
        if (System.Windows.MessageBoxResult.Yes != System.Windows.MessageBox.Show(i18n._TR("Sie sind dabei, ein Schema zu reparieren.\n\nWICHTIG:\nBitte stellen Sie sicher, dass\n- Revit neu gestartet wurde\n- danach genau ein Projekt/Dokument geöffnet wurde\n- in dieses keine anderen Dokumente eingebettet/verlinkt sind (wie z.B. Architekturprojekte).\n\nMöchten Sie forfahren?"), "liNear", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk))
          return;
        // Refuses to continue when more than one document is open in the application and asks the
        // user to restart with a single project.
        if (doc.Application.Documents.Size > 1)
        {
          System.Windows.MessageBox.Show(i18n._TR("Es scheint mehr als ein Dokument geöffnet zu sein. Bitte schließen Sie Revit und starten es erneut. Öffnen Sie dann genau ein Projekt, und starten dann diese Funktion erneut."), "liNear", System.Windows.MessageBoxButton.OK);
          return;
        }

        // 1. transfer data to other schema (an earlier backup is erased first, so that only this
        // storage's data is copied back):
        Schema backupSchema = getSchema(EProjectStorage.eBackup);
        if (backupSchema != null) doc.EraseSchemaAndAllEntities(backupSchema);
        // On failure the original schema has not yet been touched, so the user's data is still in
        // its original place.
        if (!transferDataFromSchemaToSchema(doc, projectStorage, EProjectStorage.eBackup))
        {
          System.Windows.MessageBox.Show(i18n._TR("Alte Daten konnten nicht gesichert werden.\n\nBitte stellen Sie sicher, dass Sie Schreibrechte auf das Projekt (und alle Elemente in diesem) besitzen. Falls es sich um die lokale Kopie einer Zentraldatei handelt, schließen Sie bitte das aktuelle Projekt und öffnen Sie stattdessen die Zentraldatei. Führen Sie auf dieser diese Funktion aus."), "liNear", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
          return;
        }
        // 2. delete defective schema
        doc.EraseSchemaAndAllEntities(schema);
        // 3. transfer data to original schema
        if (!transferDataFromSchemaToSchema(doc, EProjectStorage.eBackup, projectStorage))
        {
          System.Windows.MessageBox.Show(i18n._TR("Es ist ein Fehler aufgetreten. Reparatur nicht möglich.\n\nBitte speichern Sie das Projekt NICHT ab.\nKontaktieren Sie bitte den liNear Kundensupport."), "liNear", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
          return;
        }
        System.Windows.MessageBox.Show(i18n._TR("Reparatur erfolgreich abgeschlossen.\n\nAchtung: Falls Sie ein weiteres Dokument reparieren möchten, und dieses aufgrund eines Schemakonflikts nicht geöffnet werden kann, muss Revit vorher neu gestartet werden."), "liNear", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        trans.commit(false);
      }
    }

    /// <summary>
    /// Returns the registered schema when one exists and otherwise builds it. The field names
    /// "stringMap", "doubleMap" and "intMap" built here are the literal strings every read, write
    /// and delete in this class relies on, so renaming one breaks all the matching Get and Set
    /// calls. Reads and writes are restricted to the vendor id set below.
    /// </summary>
    internal static Schema getOrCreateSchema(EProjectStorage projectStorage, Document doc)
    {
      Schema oSchema = getSchema(projectStorage);
      if (oSchema != null)
        return oSchema;

      var builder = new SchemaBuilder(getGuidForProjectStorage(projectStorage));
      builder.SetReadAccessLevel(AccessLevel.Vendor);
      builder.SetWriteAccessLevel(AccessLevel.Vendor);
      builder.SetVendorId("lNar");
      builder.SetSchemaName(getNameForProjectStorage(projectStorage));
      var fieldBuilder = builder.AddMapField("stringMap", typeof(string), typeof(string));
      fieldBuilder.SetDocumentation("A string map for liNearVars.");
      fieldBuilder = builder.AddMapField("doubleMap", typeof(string), typeof(double));
      fieldBuilder.SetDocumentation("A double map for liNearVars.");
      // Because the double map is declared with SpecTypeId.Custom, every Get or Set on "doubleMap"
      // in this class passes UnitTypeId.Custom.
      fieldBuilder.SetSpec(SpecTypeId.Custom);
      fieldBuilder = builder.AddMapField("intMap", typeof(string), typeof(int));
      fieldBuilder.SetDocumentation("An int map for liNearVars.");
      if (projectStorage == EProjectStorage.eGeneral)
        fieldBuilder.SetDocumentation("A int map for liNearVars.");

      // Finish registers the schema in the current session, so later Schema.Lookup calls with the
      // same GUID return it.
      oSchema = builder.Finish();
      return oSchema;
    }

    /// <summary>
    /// Stores the key-value pair persistently in the provided revit document.
    /// </summary>
    public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, string sValue)
    {
      // Returns true only when a value was actually written. False is returned for a template
      // document, a missing storage element, an unchanged value or a failure inside the write.
      return appendToDocumentIntern<string>(doc, projectStorage, sKey, sValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently in the provided revit document.
    /// </summary>
    public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, int iValue)
    {
      return appendToDocumentIntern<int>(doc, projectStorage, sKey, iValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently in the provided revit document.
    /// </summary>
    public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, double dValue) {
      return appendToDocumentIntern<double>(doc, projectStorage, sKey, dValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently at the given revit element in the specified document.
    /// </summary>
    public static bool appendToElement(Document doc, ElementId elementId, string sKey, string sValue)
    {
      // Element-level writes always use the eGeneral schema and are stored on the element itself,
      // never on a DataStorage element.
      return appendToElementIntern<string>(doc, EProjectStorage.eGeneral, elementId, sKey, sValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently at the given revit element in the specified document.
    /// </summary>
    public static bool appendToElement(Document doc, ElementId elementId, string sKey, int iValue)
    {
      return appendToElementIntern<int>(doc, EProjectStorage.eGeneral, elementId, sKey, iValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently at the given revit element in the specified document.
    /// </summary>
    public static bool appendToElement(Document doc, ElementId elementId, string sKey, double dValue)
    {
      return appendToElementIntern<double>(doc, EProjectStorage.eGeneral, elementId, sKey, dValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently in the given document. Shortcut for <see cref="appendToDocument(Document, EProjectStorage, string, string)"/>
    /// </summary>
    public static bool appendToDocument(Document doc, string sKey, string sValue)
    {
      // Same as the category overload, with the category fixed to eGeneral.
      return appendToDocument(doc, EProjectStorage.eGeneral, sKey, sValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently in the given document. Shortcut for <see cref="appendToDocument(Document, EProjectStorage, string, int)"/>
    /// </summary>
    public static bool appendToDocument(Document doc, string sKey, int iValue)
    {
      return appendToDocument(doc, EProjectStorage.eGeneral, sKey, iValue);
    }

    /// <summary>
    /// Stores the key-value pair persistently in the given document. Shortcut for <see cref="appendToDocument(Document, EProjectStorage, string, double)"/>
    /// </summary>
    public static bool appendToDocument(Document doc, string sKey, double dValue)
    {
      return appendToDocument(doc, EProjectStorage.eGeneral, sKey, dValue);
    }

    /// <summary>
    /// Shared transaction name for every append and delete in this class.
    /// </summary>
    private static string getAppendTransactionString()
    {
      return "Appending internal variable";
    }

    /// <summary>
    /// Determines whether the provided document is a revit project template that contains liNear specific data.
    /// </summary>
    public static bool documentIsLinearTemplate(Document doc)
    {
      // All three substrings must appear, and the comparison is case-sensitive; a path like
      // "C:\Data\Revit Project Templates\liNear_DE.rte" matches, while the same file under another
      // folder does not. Write methods use this to refuse changes to such templates.
      return doc.PathName.Contains(".rte") && doc.PathName.Contains("\\Revit Project Templates\\") && doc.PathName.Contains("liNear");
    }

    /// <summary>
    /// Resolves the document's storage element with create = true, which may create a DataStorage
    /// element in its own transaction before any value is written.
    /// </summary>
    private static bool appendToDocumentIntern<T>(Document doc, EProjectStorage projectStorage, string sKey, T value)
    {
      if (documentIsLinearTemplate(doc))
        return false;

      // get project storage element:
      Element oElement = getElementOrProjectInfo(doc, projectStorage, null, true);
      if (oElement == null)
        return false;

      // A transaction is opened here only when the document is not already inside one and is not
      // read-only; when the caller already has a transaction open, the write joins it directly.
      if (!doc.IsModifiable && !doc.IsReadOnly)
      {
        using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
        {
          bool bReturn = appendToElementIntern<T>(doc, projectStorage, oElement, sKey, value);
          t.commit(false);
          return bReturn;
        }
      }
      else
        return appendToElementIntern<T>(doc, projectStorage, oElement, sKey, value);
    }

    /// <summary>
    /// A null elementId resolves to the document storage element without creating one, so this path
    /// can land on ProjectInformation when no DataStorage exists yet.
    /// </summary>
    private static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, T value)
    {
      Element oElement = getElementOrProjectInfo(doc, projectStorage, elementId);
      if (oElement == null)
        return false;
      else if (oElement is View && documentIsLinearTemplate(doc))
        return false;

      if (!doc.IsModifiable && !doc.IsReadOnly)
      {
        using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
        {
          bool bReturn = appendToElementIntern<T>(doc, projectStorage, oElement, sKey, value);
          t.commit(false);
          return bReturn;
        }
      }
      else
        return appendToElementIntern<T>(doc, projectStorage, oElement, sKey, value);
    }

    /// <summary>
    /// Works on the exact element it is given, because getOrCreateEntity is called with
    /// indirectionForProjectInfo = false. With create = true, an element with no entity first gets
    /// one holding three empty maps.
    /// </summary>
    private static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, Element element, string sKey, T value)
    {
      using (Entity oEntity = getOrCreateEntity(doc, projectStorage, element, true, false))
      {
        if (!oEntity.IsValid())
          return false;

        // The field is chosen from the runtime type of the value. A null value matches none of the
        // is-checks and falls through to the else branch below.
        string sFieldName;
        if (value is string) {
          sFieldName = "stringMap";
        }
        else if (value is int) {
          sFieldName = "intMap";
        }
        else if (value is double) {
          sFieldName = "doubleMap";
        }
        else
        {
          // empty string signifies an entry to be deleted in the data storage
          if (typeof(T) == typeof(string) && value == null)
          {
            // Deleting the key counts as no change for the caller, so this path returns false even
            // when an entry was removed.
            deleteStringFromElement(doc, projectStorage, element.Id, sKey);
            return false;
          }
          else
            throw new ArgumentException(string.Format("type {0} is not supported", typeof(T)));
        }

        ForgeTypeId doubleSpecId = null;
        if (value is double)
          doubleSpecId = UnitTypeId.Custom;

        try
        {
          // The schema is looked up again by category so the field handle matches the schema the
          // entity was created from.
          Field oField = getOrCreateSchema(projectStorage, doc).GetField(sFieldName);
          IDictionary<string, T> dict;
          if (doubleSpecId != null)
            dict = oEntity.Get<IDictionary<string, T>>(oField, doubleSpecId);
          else
            dict = oEntity.Get<IDictionary<string, T>>(oField);
          T currentValue = default(T);
          // When the key already holds an equal value, nothing is written and false is returned.
          // For example, appending ("A", 5) twice writes on the first call and returns false on
          // the second. Doubles are compared exactly.
          if (dict.TryGetValue(sKey, out currentValue) && currentValue.Equals(value))
          {
            return false;
          }
          // Adds the key or overwrites its value; the map must then be set back onto the entity
          // and the entity onto the element for the change to be stored.
          dict[sKey] = value;
          if (doubleSpecId != null)
            oEntity.Set<IDictionary<string, T>>(sFieldName, dict, doubleSpecId);
          else
            oEntity.Set<IDictionary<string, T>>(sFieldName, dict);

          element.SetEntity(oEntity);
        }
        catch
        {
          return false;
        }
      }
      return true;
    }

    public static void deleteStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      // A null element id makes the delete act on the document storage element of the given
      // category.
      deleteStringFromElement(doc, projectStorage, null, sKey);
    }

    public static void deleteIntFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      deleteIntFromElement(doc, projectStorage, null, sKey);
    }

    public static void deleteDoubleFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      deleteDoubleFromElement(doc, projectStorage, null, sKey);
    }

    public static void deleteStringFromDocument(Document doc, string sKey)
    {
      deleteStringFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static void deleteIntFromDocument(Document doc, string sKey)
    {
      deleteIntFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static void deleteDoubleFromDocument(Document doc, string sKey)
    {
      deleteDoubleFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static void deleteStringFromElement(Document doc, ElementId elementId, string sKey)
    {
      deleteStringFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    public static void deleteIntFromElement(Document doc, ElementId elementId, string sKey)
    {
      deleteIntFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    public static void deleteDoubleFromElement(Document doc, ElementId elementId, string sKey)
    {
      deleteDoubleFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    /// <summary>
    /// Opens its own transaction and never creates a storage element or an entity; when either is
    /// missing it returns without committing. A key that is absent still causes the map to be
    /// written back and the transaction to be committed. The int and double variants below follow
    /// the same steps on their own maps.
    /// </summary>
    private static void deleteStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
      {
        Element oElement = getElementOrProjectInfo(doc, projectStorage, elementId);
        if (oElement == null)
          return;
        // create = false and no indirection, so the entity is read from the very element that is
        // resolved above and set back onto it.
        Entity entity = getOrCreateEntity(doc, projectStorage, oElement, false, false);
        if (entity == null || !entity.IsValid())
          return;
        Field stringField = getOrCreateSchema(projectStorage, doc).GetField("stringMap");
        var dict = entity.Get <IDictionary<string, string>>(stringField);
        dict.Remove(sKey);
        entity.Set<IDictionary<string, string>>("stringMap", dict);
        oElement.SetEntity(entity);
        t.commit(false);
      }
    }

    private static void deleteIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
      {
        Element oElement = getElementOrProjectInfo(doc, projectStorage, elementId);
        if (oElement == null)
          return;
        Entity entity = getOrCreateEntity(doc, projectStorage, oElement, false, false);
        if (entity == null || !entity.IsValid())
          return;
        Field intField = getOrCreateSchema(projectStorage, doc).GetField("intMap");
        var dict = entity.Get<IDictionary<string, int>>(intField);
        dict.Remove(sKey);
        entity.Set<IDictionary<string, int>>("intMap", dict);
        oElement.SetEntity(entity);
        t.commit(false);
      }
    }

    private static void deleteDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
      {
        Element oElement = getElementOrProjectInfo(doc, projectStorage, elementId);
        if (oElement == null)
          return;
        Entity entity = getOrCreateEntity(doc, projectStorage, oElement, false, false);
        if (entity == null || !entity.IsValid())
          return;
        Field doubleField = getOrCreateSchema(projectStorage, doc).GetField("doubleMap");
        // The double map must be read and written with UnitTypeId.Custom to match the spec
        // declared on the field.
        var dict = entity.Get<IDictionary<string, double>>(doubleField, UnitTypeId.Custom);
        dict.Remove(sKey);
        entity.Set<IDictionary<string, double>>("doubleMap", dict, UnitTypeId.Custom);
        oElement.SetEntity(entity);
        t.commit(false);
      }
    }

    public static string getStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      // Returns null when the key is not found; the int and double variants return null in the
      // same case, so a stored 0 can be told apart from a missing key.
      return getStringFromElement(doc, projectStorage, null, sKey);
    }

    public static int? getIntFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      return getIntFromElement(doc, projectStorage, null, sKey);
    }

    public static double? getDoubleFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
    {
      return getDoubleFromElement(doc, projectStorage, null, sKey);
    }

    public static string getStringFromDocument(Document doc, string sKey)
    {
      return getStringFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static int? getIntFromDocument(Document doc, string sKey)
    {
      return getIntFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static double? getDoubleFromDocument(Document doc, string sKey)
    {
      return getDoubleFromElement(doc, EProjectStorage.eGeneral, null, sKey);
    }

    public static string getStringFromElement(Document doc, ElementId elementId, string sKey)
    {
      return getStringFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    public static int? getIntFromElement(Document doc, ElementId elementId, string sKey)
    {
      return getIntFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    public static double? getDoubleFromElement(Document doc, ElementId elementId, string sKey)
    {
      return getDoubleFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
    }

    /// <summary>
    /// Maps a failed lookup to null; a found value is returned as stored.
    /// </summary>
    private static string getStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      string sReturn;
      if (!getArbitraryTypeFromElement<string>(doc, projectStorage, elementId, sKey, out sReturn))
        return null;
      return sReturn;
    }

    private static int? getIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      int iReturn;
      if (!getArbitraryTypeFromElement<int>(doc, projectStorage, elementId, sKey, out iReturn))
        return null;
      return iReturn;
    }

    private static double? getDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
    {
      double dReturn;
      if (!getArbitraryTypeFromElement<double>(doc, projectStorage, elementId, sKey, out dReturn))
        return null;
      return dReturn;
    }

    /// <summary>
    /// Searches up to three places in order and stops at the first hit. Pass 0 uses the requested
    /// category on the resolved element. Pass 1 uses the eGeneral storage, only when the category
    /// is not eGeneral and the key is in the set from alsoLookInsideGeneralForKey. Pass 2 reads the
    /// eGeneral entity directly from ProjectInformation, only for document-level reads with a null
    /// elementId. For example, reading "LINEAR_BLOCKNAMEMAP_HZ" from eHeating falls back first to
    /// the general DataStorage and then to ProjectInformation.
    /// </summary>
    private static bool getArbitraryTypeFromElement<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, out T value)
    {
      ForgeTypeId doubleSpecId = null;

      value = default(T);
      string sFieldName;
      if (typeof(T) == typeof(string)) {
        sFieldName = "stringMap";
        doubleSpecId = null;
      }
      else if (typeof(T) == typeof(int)){
        sFieldName = "intMap";
        doubleSpecId = null;
      }
      else if (typeof(T) == typeof(double)) {
        sFieldName = "doubleMap";
        doubleSpecId = UnitTypeId.Custom;
      }
      else{
        // Unsupported types report not found rather than throwing, unlike the write path.
        return false;
      }

      bool success = false;
      IDictionary<string, T> dict = null;
      // look inside project info (data storage device)
      for (int pi = 0; pi < 3; ++pi) {
        ExtensibleStorageManager.EProjectStorage ps;
        Element element;
        bool searchThisTime = false;
        bool lookInsideGeneralForKey = projectStorage != ExtensibleStorageManager.EProjectStorage.eGeneral && alsoLookInsideGeneralForKey(sKey);

        switch (pi) {
          case 0:
            ps = projectStorage;
            element = getElementOrProjectInfo(doc, ps, elementId);
            searchThisTime = true;
            break;
          case 1:
            ps = ExtensibleStorageManager.EProjectStorage.eGeneral;
            element = getElementOrProjectInfo(doc, ps, elementId);
            searchThisTime = lookInsideGeneralForKey;
            break;
          case 2:
            ps = ExtensibleStorageManager.EProjectStorage.eGeneral;
            element = doc.ProjectInformation;
            searchThisTime = elementId == null;
            break;
          default:
            continue;
        }
        if (!searchThisTime) continue;

        // A null element ends the whole search, not just this pass. This happens, for example, for
        // a document-level read in a family document, where no storage element is resolved.
        if (element == null)
          return false;

        // Resolving the schema through getOrCreateSchema means a read can build and register a
        // missing schema, although no entity or element is created.
        Entity entity = element?.GetEntity(getOrCreateSchema(ps, doc));
        if (entity != null && entity.IsValid()){
          if (doubleSpecId != null)
            dict = entity.Get<IDictionary<string, T>>(sFieldName, doubleSpecId);
          else
            dict = entity.Get<IDictionary<string, T>>(sFieldName);
          if (dict != null)
            success = dict.TryGetValue(sKey, out value);
        }
        if (success) {
          break;
        }
      }
      // True only when a map was read and contained the key.
      return (dict != null) && success;
    }

    /// <summary>
    /// A flattened row for display: Value holds the value already converted to text, and Type turns
    /// the entry kind into "string", "double" or "int".
    /// </summary>
    public class ExtensibleStorageEntry
    {
      public enum EntryType
      {
        eString,
        eDouble,
        eInt
      };
      public string Key { get; set; }
      public string Value { get; set; }
      public string Type
      {
        get
        {
          switch (_type)
          {
            case EntryType.eString:
              return "string";
            case EntryType.eDouble:
              return "double";
            case EntryType.eInt:
              return "int";
            default:
              return "";
          }
        }
      }
      /// <summary>
      /// Public field that selects the Type text; getAllFromElement sets it for every entry it
      /// creates.
      /// </summary>
      public EntryType _type;
    }

    /// <summary>
    /// Holds an element, a key and a value; the setters are private and the constructor is
    /// internal, so code outside this assembly can only read them.
    /// </summary>
    public class ExtensibleStorageEventArgs
    {
      internal ExtensibleStorageEventArgs(Element e, string key, object value)
      {
        Element = e;
        Key = key;
        Value = value;
      }
      public Element Element { get; private set; }
      public string Key { get; private set; }
      public object Value { get; private set; }
    }

    /// <summary>
    /// Returns null, not an empty list, when no element is found or no valid entity exists for the
    /// category; otherwise the list holds the string entries, then the double entries, then the int
    /// entries. Each group is enumerated in the map's own order.
    /// </summary>
    public static List<ExtensibleStorageEntry> getAllFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId) {
      List<ExtensibleStorageEntry> entries = new List<ExtensibleStorageEntry>();
      Element element = getElementOrProjectInfo(doc, projectStorage, elementId);
      if (element == null)
        return null;

      Entity entity = element.GetEntity(getOrCreateSchema(projectStorage, doc));
      if (entity == null || !entity.IsValid())
        return null;
      var stringDict = entity.Get<IDictionary<string, string>>("stringMap");
      var intDict = entity.Get<IDictionary<string, int>>("intMap");
      var dblDict = entity.Get<IDictionary<string, double>>("doubleMap", UnitTypeId.Custom);
      if (stringDict != null) {
        foreach (var kvp in stringDict) {
          ExtensibleStorageEntry newEntry = new ExtensibleStorageEntry();
          newEntry.Key = kvp.Key;
          // Null string values are shown as empty strings.
          newEntry.Value = kvp.Value ?? "";
          newEntry._type = ExtensibleStorageEntry.EntryType.eString;
          entries.Add(newEntry);
        }
      }
      if(dblDict != null) {
        foreach (var kvp in dblDict) {
          ExtensibleStorageEntry newEntry = new ExtensibleStorageEntry();
          newEntry.Key = kvp.Key;
          newEntry.Value = pelriVio.UtilsMirror.General.PrimitiveUtils.LinConvert.doubleToString(kvp.Value) ?? "";
          newEntry._type = ExtensibleStorageEntry.EntryType.eDouble;
          entries.Add(newEntry);
        }
      }
      if (intDict != null) {
        foreach (var kvp in intDict) {
          ExtensibleStorageEntry newEntry = new ExtensibleStorageEntry();
          newEntry.Key = kvp.Key;
          newEntry.Value = kvp.Value.ToString() ?? "";
          newEntry._type = ExtensibleStorageEntry.EntryType.eInt;
          entries.Add(newEntry);
        }
      }
      return entries;
    }

    public static string getAllAsStringFromDocument(Document doc, EProjectStorage projectStorage = EProjectStorage.eGeneral)
    {
      return getAllAsStringFromElement(doc, projectStorage, null);
    }

    /// <summary>
    /// Concatenates every entry as the key, a line break, the value and a blank line; for example,
    /// an int 5 under key "A" adds "A:\r\n5\r\n\r\n". The order here is strings, then ints, then
    /// doubles, and doubles use double.ToString with the current culture. Returns null when no
    /// element or entity exists, and an empty string when the maps are empty.
    /// </summary>
    public static string getAllAsStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId)
    {
      string sOut = "";
      Element element = getElementOrProjectInfo(doc, projectStorage, elementId);
      if (element == null)
        return null;

      Entity entity = element?.GetEntity(getOrCreateSchema(projectStorage, doc));
      if (entity == null || !entity.IsValid())
        return null;
      var stringDict = entity.Get<IDictionary<string, string>>("stringMap");
      var intDict = entity.Get<IDictionary<string, int>>("intMap");
      var dblDict = entity.Get<IDictionary<string, double>>("doubleMap", UnitTypeId.Custom);
      if (stringDict != null)
      {
        foreach (var kvp in stringDict)
        {
          sOut += kvp.Key + ":\r\n" + kvp.Value + "\r\n\r\n";
        }
      }
      if (intDict != null)
      {
        foreach (var kvp in intDict)
        {
          sOut += kvp.Key + ":\r\n" + kvp.Value.ToString() + "\r\n\r\n";
        }
      }
      if (dblDict != null)
      {
        foreach (var kvp in dblDict)
        {
          sOut += kvp.Key + ":\r\n" + kvp.Value.ToString() + "\r\n\r\n";
        }
      }

      return sOut;
    }

    /// <summary>
    /// A non-null id is resolved directly and may yield null when no element has that id. A null id
    /// means document-level data: family documents have no storage element, so null is returned,
    /// while projects resolve to the category's DataStorage or, without create, to
    /// ProjectInformation.
    /// </summary>
    private static Element getElementOrProjectInfo(Document doc, EProjectStorage projectStorage, ElementId elementId, bool createDataStorage = false)
    {
      if (elementId != null)
        return doc.GetElement(elementId);
      else if (elementId == null && doc.IsFamilyDocument)
        return null;
      else
        return getProjectDataStorageElement(doc.ProjectInformation, projectStorage, getOrCreateSchema(projectStorage, doc), createDataStorage);
    }

    /// <summary>
    /// Get and potentially create an entity from the database on a generic data storage device.
    /// Returns the provided project info element if create is false and no schema is stored inside it.
    /// It does not create any missing Schemas. It only creates missing generic data storage.
    /// </summary>
    private static Element getProjectDataStorageElement(ProjectInfo projectInfo, EProjectStorage projectStorage, Schema schema, bool create)
    {
      var doc = projectInfo.Document;
      // Takes the first DataStorage element that carries an entity of this schema, so each
      // category is expected to have at most one such element.
      var genericDataStorage = (new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage)).WherePasses(new ExtensibleStorageFilter(schema.GUID)).FirstOrDefault()) as Autodesk.Revit.DB.ExtensibleStorage.DataStorage;

      if (genericDataStorage != null){
        return genericDataStorage;
      }
      else if (!create) {
        return projectInfo;
      }
      else{
        // The new DataStorage element has no entity yet; it only becomes findable by the filter
        // above after an entity of this schema is set on it, which getOrCreateEntity does when
        // called with create = true.
        using (LinTransaction t = TransactionManager.getTransaction(doc, "liNear DataStorage", true)){
          genericDataStorage = Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(doc);
          genericDataStorage.Name = "liNear DataStorage " + getNameSuffixForProjectStorage(projectStorage);
          t.commit(false);
        }
        return genericDataStorage;
      }
    }

    /// <summary>
    /// Returns the entity found at the provided element. 
    /// If it is project information, gets/creates a separate data storage element that is then returned.
    /// If create is false, returns null or an invalid entity and doesnt create any new element.
    /// </summary>
    /// <param name="indirectionForProjectInfo">Set to false to avoid that a ProjectInfo gets resolved to a separate generic data storage element (used by project base entries).</param>
    private static Entity getOrCreateEntity(Document doc, EProjectStorage projectStorage, Element elementOrProjectInfo, bool create, bool indirectionForProjectInfo = true)
    {
      // The schema is resolved before the element, so a missing schema is built even when create
      // is false.
      Schema schema = getOrCreateSchema(projectStorage, doc);

      var element = elementOrProjectInfo;
      // indirectionForProjectInfo = false keeps the entity on the ProjectInfo element itself.
      // transferDataFromSchemaToSchema and the writes and deletes on an element use this, so that
      // the entity is set back onto the same element it came from.
      if (indirectionForProjectInfo && elementOrProjectInfo is ProjectInfo)
        element = getProjectDataStorageElement(elementOrProjectInfo as ProjectInfo, projectStorage, schema, create);

      Entity entity = element.GetEntity(schema);

      // A new entity is given three empty maps up front, so later Get calls on any field return a
      // map instead of failing.
      if ((entity == null || !entity.IsValid()) && create) // create
      {
        entity = new Entity(schema);
        entity.Set<IDictionary<string, string>>("stringMap", new Dictionary<string, string>());
        entity.Set<IDictionary<string, double>>("doubleMap", new Dictionary<string, double>(), UnitTypeId.Custom);
        entity.Set<IDictionary<string, int>>("intMap", new Dictionary<string, int>());
        element.SetEntity(entity);
      }
      return entity;
    }

    /// <summary>
    /// Returns null when no schema with the category's GUID is registered in the current session;
    /// unlike getOrCreateSchema it never builds one.
    /// </summary>
    public static Schema getSchema(EProjectStorage projectStorage)
    {
      return Schema.Lookup(getGuidForProjectStorage(projectStorage));
    }

    /// <summary>
    /// Copies the data of all elements stored in one schema into another schema. Used by <see cref="repairSchema"/>.
    /// </summary>
    public static bool transferDataFromSchemaToSchema(Document doc, EProjectStorage eProjectStorageFrom, EProjectStorage eProjectStorageTo)
    {
      // Runs in its own transaction and rolls back on any exception, so on false no partial copy
      // is kept. A missing source schema also returns false, leaving the block without calling
      // commit.
      using (LinTransaction t = TransactionManager.getTransaction(doc, "Rescuing data to new schema", true))
      {
        try
        {
          Schema schemaFrom = getSchema(eProjectStorageFrom);
          // The target schema is created before the source is checked, so it may exist after the
          // call even when the call returns false.
          Schema schemaTo = getOrCreateSchema(eProjectStorageTo, doc);
          if (schemaFrom == null)
            return false;

          // copy the data of every element in the document
          foreach (Element item in (new FilteredElementCollector(doc).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)))))
          {
            Entity entityFrom = item.GetEntity(schemaFrom);
            if (entityFrom == null || !entityFrom.IsValid())
              continue;
            // No indirection: the copy lands on the same element as the source entity, including
            // ProjectInfo and DataStorage elements, which keeps the data in place for the restore
            // step of repairSchema.
            Entity entityTo = getOrCreateEntity(doc, eProjectStorageTo, item, true, false);
            var stringDict = entityFrom.Get<IDictionary<string, string>>("stringMap");
            var intDict = entityFrom.Get<IDictionary<string, int>>("intMap");
            var dblDict = entityFrom.Get<IDictionary<string, double>>("doubleMap", UnitTypeId.Custom);
            entityTo.Set<IDictionary<string, string>>("stringMap", stringDict);
            entityTo.Set<IDictionary<string, int>>("intMap", intDict);
            entityTo.Set<IDictionary<string, double>>("doubleMap", dblDict, UnitTypeId.Custom);
            // Setting the target entity adds or replaces only the target schema's entity; the
            // source entity stays on the element until its schema is erased.
            item.SetEntity(entityTo);
          }

          t.commit(false);
        }
        catch (Exception)
        {
          t.rollback();
          return false;
        }
      }
      return true;
    }
  }
}
