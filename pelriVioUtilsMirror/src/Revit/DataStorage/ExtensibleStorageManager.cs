using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using pelriVio.UtilsMirror.General.PrimitiveUtils;

namespace pelriVio.UtilsMirror.Revit.DataStorage
{
	/// <summary>
	/// Handles ExtensibleStorage and handles repair of broken documents
	/// </summary>
	public class ExtensibleStorageManager
	{
		#region Constants for ExtensibleStorageManager
		public const string KEY_PRODUCT_DATA = "ProductData";
		#endregion Constants for ExtensibleStorageManager

		#region Inner class ExtensibleStorageEntry
		public class ExtensibleStorageEntry
		{
			public enum EntryType
			{
				eString,
				eDouble,
				eInt
			}
			public EntryType _type;

			public string Key { get; set; }
			public string Value { get; set; }
			/// <summary>
			/// Maps _type to the name shown for the entry; an unknown value gives an empty string.
			/// </summary>
			public string Type 
			{
				get 
				{
					switch (_type)
					{
						case EntryType.eString: return "string";
						case EntryType.eDouble: return "double";
						case EntryType.eInt: return "int";
						default: return "";
					}
				}
			}
		}
		#endregion Inner class ExtensibleStorageEntry

		#region Inner class ExtensibleStorageEventArgs
		public class ExtensibleStorageEventArgs
		{
			internal ExtensibleStorageEventArgs(Element e, string key, Object value)
			{
				Element = e;
				Key = key;
				Value = value;
			}

			public Element Element { get; private set; }
			public string Key { get; private set; }
			public Object Value { get; private set; }
		}
		#endregion Inner class ExtensibleStorageEventArgs

		#region EProjectStorage
		public enum EProjectStorage
		{
			eUndefined, // undefined

			eGeneral, // General information
			eHeating, // Information for Heating
			eCooling, // Information for Cooling
			ePotableWater, // Potable Water
			eWasteWater, // Waste Water
			eGas, // Gas
			eVentilation, // Ventilation
			eBackup // Backup all other schemas
		}
		#endregion Enum EProjectStorageEnum

		#region getGuidForProjectStorage
		/// <summary>
		/// These GUIDs identify the schemas stored in saved documents, and changing one orphans
		/// existing data. Unknown values, including eUndefined, map to the general GUID.
		/// </summary>
		private static Guid getGuidForProjectStorage(EProjectStorage projectStorage)
		{
			switch (projectStorage)
			{
				case EProjectStorage.eGeneral:		return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
				case EProjectStorage.eHeating:		return new Guid("F5CB8977-E137-43DD-90D1-10D413B08B5D");
				case EProjectStorage.eCooling:		return new Guid("F3BF059D-F400-4777-AB1B-AB28E8C22561");
				case EProjectStorage.ePotableWater: return new Guid("E8DB0A22-8213-4EA5-B276-0B2F49D948C4");
				case EProjectStorage.eWasteWater:	return new Guid("CE5095F7-3BA8-49EA-9A33-1F51D3B29229");
				case EProjectStorage.eGas:			return new Guid("0A1AE8D7-5E7B-48E5-9A70-725FF003335B");
				case EProjectStorage.eVentilation:	return new Guid("B0547567-5232-4408-8140-5F298D2B69E8");
				case EProjectStorage.eBackup:		return new Guid("D05EA30F-7CB9-46FA-BE0F-0DBCC2EB0054");
					
				default: return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
			}
		}
		#endregion getGuidForProjectStorage


		#region alsoLookInsideGeneralForKey
		/// <summary>
		/// Filled lazily on first use and never changed after. These keys are also searched in the
		/// general storage when read from another storage.
		/// </summary>
		private static HashSet<string> mpAlsoLookInsideGeneralForKey;
		private static bool alsoLookInsideGeneralForKey(string key)
		{
			if (mpAlsoLookInsideGeneralForKey == null)
			{
				mpAlsoLookInsideGeneralForKey = new HashSet<string>();
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_AW");
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_GS");
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_HZ");
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_KU");
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_LU");
				mpAlsoLookInsideGeneralForKey.Add("PELRIVIO_BLOCKNAMEMAP_TW");
			}
			return mpAlsoLookInsideGeneralForKey.Contains(key);
		}
		#endregion alsoLookInsideGeneralForKey

		#region getDocumentNameForProjectStorage
		/// <summary>
		/// Returns schema name for specified project storage. Important for Backup which shouldn't be displayed in main Extensible Storage
		/// </summary>
		private static string getNameForProjectStorage(EProjectStorage projectStorage)
		{
			// Schema names are kept distinct per storage, so the backup schema can be told apart
			// from the general one, which has no suffix.
			string baseName = "pelriVioVarsMaps";
			string suffix = getNameSuffixForProjectStorage(projectStorage);

			if (suffix == "") return baseName;

			return baseName + "_" + suffix;
		}
		#endregion getDocumentNameForProjectStorage

		#region getNameSuffixForProjectStorage
		/// <summary>
		/// Returns name suffix for specified project storage.
		/// </summary>
		private static string getNameSuffixForProjectStorage(EProjectStorage projectStorage)
		{
			switch (projectStorage)
			{
				case EProjectStorage.eGeneral:		return "";
				case EProjectStorage.eHeating:		return "Heating";
				case EProjectStorage.eCooling:		return "Cooling";
				case EProjectStorage.ePotableWater: return "PotableWater";
				case EProjectStorage.eWasteWater:	return "WasteWater";
				case EProjectStorage.eGas:			return "Gas";
				case EProjectStorage.eVentilation:	return "Ventilation";
				case EProjectStorage.eBackup:		return "Backup";
					
				default: return "";
			}
		}
		#endregion getNameSuffixForProjectStorage

		#region canAppendToDocument
		/// <summary>
		/// Tests if data can be appended to the document element.
		/// This is specificly a concern for worksharing.
		/// </summary>
		/// <returns>True if no element is found or append can be done because of worksharing.</returns>
		public static bool canAppendToDocument(Document doc, EProjectStorage projectStorage = EProjectStorage.eGeneral)
		{
			if (doc == null) throw new ArgumentNullException("doc");
			if (!doc.IsWorkshared)
				return true; // a non workshared element can always be modified

			// create is false here, so checking never adds a DataStorage; with none present this
			// checks the ProjectInfo fallback instead.
			Element element = getElementOrProjectInfo(doc, projectStorage, null, false);
			// When no project element is found, as in a family document, appending is reported as
			// allowed.
			return element == null ? true : doc.CanEditElement(element.Id);

		}
		#endregion canAppendToDocument

		#region repairSchema
		/// <summary>
		/// Function for repairing broken Schemas
		/// </summary>
		public static void repairSchema(Document doc, EProjectStorage projectStorage)
		{
			using (LinTransaction t = TransactionManager.getTransaction(doc, i18n._TR("pelriVio-Schema reparieren"), true))
			{
				// The erased schema is the one for projectStorage, and steps 1 and 2 copy the data of
				// that same storage.
				Schema schemaToDelete = Schema.Lookup(getGuidForProjectStorage(projectStorage));
				if (schemaToDelete == null)
				{
					MessageBox.Show(i18n._TR("Das zu reparierende Schema existiert nicht im aktuellen Projekt. Es ist somit keine Reparatur notwendig."), "pelriVio", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				if (MessageBoxResult.Yes != MessageBox.Show(i18n._TR("Sie sind dabei, ein Schema zu reparieren.\n\nWICHTIG:\nBitte stellen Sie sicher, dass\n- Revit neu gestartet wurde\n- danach genau ein Projekt/Dokument geöffnet wurde\n- in dieses keine anderen Dokumente eingebettet/verlinkt sind (wie z.B. Architekturprojekte).\n\nMöchten Sie forfahren?"), "pelriVio", MessageBoxButton.YesNo, MessageBoxImage.Information))
					return;

				// The size is checked after the user confirms. Erasing a schema affects every open
				// document, so the repair runs only with a single document open.
				if (doc.Application.Documents.Size > 1)
				{
					MessageBox.Show(i18n._TR("Es scheint mehr als ein Dokument geöffnet zu sein. Bitte schließen Sie Revit und starten es erneut. Öffnen Sie dann genau ein Projekt, und starten dann diese Funktion erneut."), "pelriVio", MessageBoxButton.OK);
					return;
				}

				#region step 1: Backup old data
				// The data must be safely copied into the backup schema before its schema is erased.
				// If the copy fails, nothing but an earlier backup has been erased yet; that one is
				// erased first, so that only this storage's data is copied back.
				Schema schemaBackup = getSchema(EProjectStorage.eBackup);
				if (schemaBackup != null) Schema.EraseSchemaAndAllEntities(schemaBackup, true);
				if (!transferDataFromSchemaToSchema(doc, projectStorage, EProjectStorage.eBackup))
				{
					MessageBox.Show(i18n._TR("Alte Daten konnten nicht gesichert werden.\n\nBitte stellen Sie sicher, dass Sie Schreibrechte auf das Projekt (und alle Elemente in diesem) besitzen. Falls es sich um die lokale Kopie einer Zentraldatei handelt, schließen Sie bitte das aktuelle Projekt und öffnen Sie stattdessen die Zentraldatei. Führen Sie auf dieser diese Funktion aus."), "pelriVio", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}	
				#endregion step 1: Backup old data

				#region step 2: remove Schema, write back data from SchemaBackup
				// das löschen des Schemas
				Schema.EraseSchemaAndAllEntities(schemaToDelete, true);
				
				// getOrCreateSchema recreates the schema under the same GUID, name and fields, now
				// freshly built, and the data is copied back.
				if (!transferDataFromSchemaToSchema(doc, EProjectStorage.eBackup, projectStorage))
				{
					MessageBox.Show(i18n._TR("Es ist ein Fehler aufgetreten. Reparatur nicht möglich.\n\nBitte speichern Sie das Projekt NICHT ab.\nKontaktieren Sie bitte den pelriVio Kundensupport."), "pelriVio", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				#endregion step 2: remove Schema, write back data from SchemaBackup

				MessageBox.Show(i18n._TR("Reparatur erfolgreich abgeschlossen.\n\nAchtung: Falls Sie ein weiteres Dokument reparieren möchten, und dieses aufgrund eines Schemakonflikts nicht geöffnet werden kann, muss Revit vorher neu gestartet werden."), "pelriVio", MessageBoxButton.OK, MessageBoxImage.Information);

				// The outer transaction is committed only after both copies succeed. On an early
				// return it is disposed without commit.
				t.commit(false);
			}
		}
		#endregion repairSchema

		#region getOrCreateSchema
		/// <summary>
		/// erstellt das Schema falls es noch nicht vorhanden ist
		/// </summary>
		internal static Schema getOrCreateSchema(EProjectStorage projectStorage, Document doc)
		{
			Schema schema = getSchema(projectStorage);
			if (schema != null) return schema;

			// Only reached when Schema.Lookup finds nothing in the session. A schema already
			// loaded from another document is reused as it is.
			SchemaBuilder builder = new SchemaBuilder(getGuidForProjectStorage(projectStorage));
			// Vendor read and write access limits entity access to add-ins registered with this
			// vendor id.
			builder.SetReadAccessLevel(AccessLevel.Vendor);
			builder.SetWriteAccessLevel(AccessLevel.Vendor);
			builder.SetVendorId("lNar");

			builder.SetSchemaName(getNameForProjectStorage(projectStorage));

			FieldBuilder fieldBuilder = builder.AddMapField("stringMap", typeof(string), typeof(string));
			fieldBuilder.SetDocumentation("A string map for pelriVioVars.");
			fieldBuilder = builder.AddMapField("doubleMap", typeof(string), typeof(double));
			fieldBuilder.SetDocumentation("A double map for pelriVioVars.");
			fieldBuilder.SetUnitType(UnitType.UT_Custom);
			fieldBuilder = builder.AddMapField("intMap", typeof(string), typeof(int));
			fieldBuilder.SetDocumentation("An int map for pelriVioVars.");
			// For eGeneral this only replaces the int map's documentation text. The fields are
			// identical for every storage.
			if (projectStorage == EProjectStorage.eGeneral)
				fieldBuilder.SetDocumentation("A int map for pelriVioVars.");

			schema = builder.Finish();
			return schema;
		}
		#endregion getOrCreateSchema


		#region Methods to store an object into the Document of an UIApplication or an element in it

		#region void appendToDocuentment(Document, [projectStorage], string/int/double)

		/// <summary>
		/// appends the given object to the document with the specified project storage (General, Heating, etc)
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="sValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, string sValue)
		{
			return appendToDocumentIntern(doc, projectStorage, sKey, sValue);
		}

		/// <summary>
		/// appends the given object to the document with the specified project storage (General, Heating, etc)
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="iValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, int iValue)
		{
			return appendToDocumentIntern(doc, projectStorage, sKey, iValue);
		}

		/// <summary>
		/// appends the given object to the document with the specified project storage (General, Heating, etc)
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="dValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, double dValue)
		{
			return appendToDocumentIntern(doc, projectStorage, sKey, dValue);
		}

		#endregion void appendToDocuentment(..)

		#region void appendToElement(Document doc, ElementId id, string/int/double)

		/// <summary>
		/// appends the given object to the element with the given ElementId
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="elementId">The elementId that the data should be appended to</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="sValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToElement(Document doc, ElementId elementId, string sKey, string sValue)
		{
			return appendToElementIntern(doc, EProjectStorage.eGeneral, elementId, sKey, sValue);
		}

		/// <summary>
		/// appends the given object to the element with the given ElementId
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="elementId">The elementId that the data should be appended to</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="iValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToElement(Document doc, ElementId elementId, string sKey, int iValue)
		{
			return appendToElementIntern(doc, EProjectStorage.eGeneral, elementId, sKey, iValue);
		}

		/// <summary>
		/// appends the given object to the element with the given ElementId
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="elementId">The elementId that the data should be appended to</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="dValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToElement(Document doc, ElementId elementId, string sKey, double dValue)
		{
			return appendToElementIntern(doc, EProjectStorage.eGeneral, elementId, sKey, dValue);
		}
		#endregion void appendToElement(Document doc, ElementId id, string/int/double)

		#region void appendToDocument(Document, string/int/double)

		/// <summary>
		/// appends the given object to the document with default schema
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="sValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, string sKey, string sValue)
		{
			return appendToDocument(doc, EProjectStorage.eGeneral, sKey, sValue);
		}

		/// <summary>
		/// appends the given object to the document with default schema
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="iValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, string sKey, int iValue)
		{
			return appendToDocument(doc, EProjectStorage.eGeneral, sKey, iValue);
		}

		/// <summary>
		/// appends the given object to the document with default schema
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="dValue">the value to add to the document</param>
		/// <returns>true, if there were no errors, false otherwise</returns>
		public static bool appendToDocument(Document doc, string sKey, double dValue)
		{
			return appendToDocument(doc, EProjectStorage.eGeneral, sKey, dValue);
		}
		#endregion

		#region void appendToDocumentIntern

		private static string getAppendTransactionString()
		{
			return "Appending internal variable";
		}

		public static bool documentIsPelrivioTemplate(Document doc)
		{
			// Matches on path substrings only: the file must have a ".rte" name, sit in a "Revit
			// Project Templates" folder, and contain "pelriVio".
			return doc.PathName.Contains(".rte") && doc.PathName.Contains(@"\Revit Project Templates\") && doc.PathName.Contains("pelriVio");
		}

		/// <summary>
		/// Writes the given value into the data storage of the document.
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="value">the value to add to the document</param>
		/// <returns>Returns true if there were no errors, false otherwise</returns>
		private static bool appendToDocumentIntern<T>(Document doc, EProjectStorage projectStorage, string sKey, T value)
		{
			// do not append to project normally, except while we are initializing the pelrivio document templates
			if (documentIsPelrivioTemplate(doc))
				return false;

			Element element = getElementOrProjectInfo(doc, projectStorage, null, true);
			if (element == null)
				return false;

			// A transaction is opened only when none is active and the document can be written.
			// Inside an outer transaction the write joins it, and on a read-only document it is
			// attempted directly and fails inside appendToElementIntern.
			if (!doc.IsModifiable && !doc.IsReadOnly)
			{
				using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
				{
					bool retVal = appendToElementIntern(doc, projectStorage, element, sKey, value);
					t.commit(false);
					return retVal;
				}
			}
			else
				return appendToElementIntern(doc, projectStorage, element, sKey, value);
		}
		#endregion void appendToDocumentIntern

		#region void appendToElementIntern

		/// <summary>
		/// Writes the given value into the element with the given ElementId.
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="elementId">The elementId that the data should be appended to</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="value">the value to add to the element</param>
		/// <returns>Returns true if there were no errors, false otherwise</returns>
		private static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, T value)
		{
			Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
			if (element == null)
				return false;

			// Views in a pelriVio template are excluded the same way; other elements in a template
			// can still be written.
			if ((element is View) && documentIsPelrivioTemplate(doc))
				return false;

			if (!doc.IsModifiable && !doc.IsReadOnly)
			{
				using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
				{
					bool retVal = appendToElementIntern(doc, projectStorage, element, sKey, value);
					t.commit(false);
					return retVal;
				}
			}
			else
				return appendToElementIntern(doc, projectStorage, element, sKey, value);
		}

		/// <summary>
		/// Writes the given value into the given element.
		/// --------------
		/// appends the given object but doesn't put it in a transaction.
		/// Will fail if document is not modifiable!
		/// </summary>
		/// <param name="doc">The document to store the object</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="element">The element to append to</param>
		/// <param name="sKey">the key for the given data</param>
		/// <param name="value">the value to add to the element</param>
		/// <returns>Returns true if there were no errors, false otherwise</returns>
		private static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, Element element, string sKey, T value)
		{
			using (Entity entity = getOrCreateEntity(doc, projectStorage, element, true, false))
			{
				if (!entity.IsValid())
					return false;

				string mapFieldName;
				if (value is string) mapFieldName = "stringMap";
				else if (value is int) mapFieldName = "intMap";
				else if (value is double) mapFieldName = "doubleMap";
				else
				{
					// A null string is treated as a request to remove the key. It still returns
					// false, like a failed write.
					if (typeof(T) == typeof(string) && value == null)
					{
						deleteStringFromElement(doc, projectStorage, element.Id, sKey);
						return false;
					}
					// Only string, int and double have map fields in the schema; any other T
					// throws instead of returning false.
					throw new ArgumentException(String.Format("type {0} is not supported", typeof(T)));
				}
				DisplayUnitType unitType = DisplayUnitType.DUT_UNDEFINED;
				// Double maps are declared with UT_Custom in the schema and must be read and
				// written with DUT_CUSTOM. The int and string maps take DUT_UNDEFINED.
				if (value is double) unitType = DisplayUnitType.DUT_CUSTOM;
				try
				{
					Field field = getOrCreateSchema(projectStorage, doc).GetField(mapFieldName);
					IDictionary<string, T> map = entity.Get<IDictionary<string, T>>(field, unitType);
					T currentValue;
					// Writing an unchanged value returns false, not true, so callers cannot tell
					// "no change" apart from failure. The element's entity is then left untouched.
					if (map.TryGetValue(sKey, out currentValue) && currentValue.Equals(value))
						return false;
					map[sKey] = value;
					entity.Set<IDictionary<string, T>>(mapFieldName, map, unitType);
					element.SetEntity(entity);
				}
				catch
				{
					return false;
				}
			}
			return true;
		}
		#endregion void appendToElementIntern

		#endregion Methods to store an object into the Document of an UIApplication or an element in it

		#region Methods to delete an object into the Document of an UIApplication or an element in it

		#region void deleteXXXFromDocument

		public static void deleteStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
		{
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

		#endregion

		#region void deleteXXXFromElement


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

		private static void deleteStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			// The delete methods always ask for a transaction, unlike appends. With no entity
			// present they return before commit, and nothing is written.
			using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
			{
				Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
				if (element == null) return;

				Entity entity = getOrCreateEntity(doc, projectStorage, element, false, false);
				if (entity == null || !entity.IsValid()) return;

				IDictionary<string, string> map = entity.Get<IDictionary<string, string>>(getOrCreateSchema(projectStorage, doc).GetField("stringMap"));

				// Removing a missing key is not an error, but the unchanged map is still written
				// back.
				map.Remove(sKey);
				entity.Set<IDictionary<string, string>>("stringMap", map, DisplayUnitType.DUT_UNDEFINED);
				element.SetEntity(entity);
				t.commit(false);
			}
		}

		private static void deleteIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
			{
				Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
				if (element == null) return;

				Entity entity = getOrCreateEntity(doc, projectStorage, element, false, false);
				if (entity == null || !entity.IsValid()) return;

				IDictionary<string, int> map = entity.Get<IDictionary<string, int>>(getOrCreateSchema(projectStorage, doc).GetField("intMap"));

				map.Remove(sKey);
				entity.Set<IDictionary<string, int>>("intMap", map, DisplayUnitType.DUT_UNDEFINED);
				element.SetEntity(entity);
				t.commit(false);
			}
		}

		private static void deleteDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			using (LinTransaction t = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
			{
				Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
				if (element == null) return;

				Entity entity = getOrCreateEntity(doc, projectStorage, element, false, false);
				if (entity == null || !entity.IsValid()) return;

				IDictionary<string, double> map = entity.Get<IDictionary<string, double>>(getOrCreateSchema(projectStorage, doc).GetField("doubleMap"), DisplayUnitType.DUT_CUSTOM);

				map.Remove(sKey);
				entity.Set<IDictionary<string, double>>("doubleMap", map, DisplayUnitType.DUT_CUSTOM);
				element.SetEntity(entity);
				t.commit(false);
			}
		}
		#endregion

		#endregion Methods to delete an object into the Document of an UIApplication or an element in it
	
		#region Methods to get an object from the Document of an UIApplication or an element in it

		#region getXXXFromDocument


		public static string getStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
		{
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
		#endregion


		#region getXXXFromElement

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

		private static string getStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			string value;

			return getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value) ? value : null;
		}

		private static int? getIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			int value;

			return getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value) ? (int?) value : null;

		}

		private static double? getDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
		{
			double value;

			return getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value) ? (double?)value : null;
		}

		/// <summary>
		/// Reads the value for the given key. Looks in the specified project storage first, then (for some keys)
		/// in the general storage and finally in the project information itself.
		/// </summary>
		/// <returns>true if the value was found, false otherwise</returns>
		private static bool getArbitraryTypeFromElement<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, out T value)
		{
			DisplayUnitType unitType = DisplayUnitType.DUT_UNDEFINED;
			value = default(T);

			string mapFieldName;
			if (typeof(T) == typeof(string))
			{
				mapFieldName = "stringMap";
				unitType = DisplayUnitType.DUT_UNDEFINED;
			}
			else if (typeof(T) == typeof(int))
			{
				mapFieldName = "intMap";
				unitType = DisplayUnitType.DUT_UNDEFINED;
			}
			else if (typeof(T) == typeof(double))
			{
				mapFieldName = "doubleMap";
				unitType = DisplayUnitType.DUT_CUSTOM;
			}
			else
				return false;

			bool found = false;
			IDictionary<string, T> map = null;
			// Up to three lookups in order: the requested storage, then the general storage for
			// the block-name-map keys only, then the project information itself. The loop stops at
			// the first hit.
			for (int attempt = 0; attempt < 3; attempt++)
			{
				Element element;
				EProjectStorage storage;
				bool lookHere;
				// The general storage is only searched as a fallback when a different storage was
				// requested and the key is in the fixed block-name-map set. Otherwise attempt 1 is
				// skipped.
				bool lookInsideGeneral = projectStorage != EProjectStorage.eGeneral && alsoLookInsideGeneralForKey(sKey);
				switch (attempt)
				{
					case 0:
						storage = projectStorage;
						element = getElementOrProjectInfo(doc, storage, elementId, false);
						lookHere = true;
						break;
					case 1:
						storage = EProjectStorage.eGeneral;
						element = getElementOrProjectInfo(doc, storage, elementId, false);
						lookHere = lookInsideGeneral;
						break;
					default:
						storage = EProjectStorage.eGeneral;
						element = doc.ProjectInformation;
						// The project information is searched only for document-level reads; a
						// read for a specific element never reaches it.
						lookHere = elementId == null;
						break;
				}

				if (!lookHere)
					continue;

				// A missing element ends the whole lookup with false, even when a later attempt
				// would have read directly from doc.ProjectInformation.
				if (element == null)
					return false;

				Entity entity = element.GetEntity(getOrCreateSchema(storage, doc));
				if (entity != null && entity.IsValid())
				{
					map = entity.Get<IDictionary<string, T>>(mapFieldName, unitType);
					if (map != null)
						found = map.TryGetValue(sKey, out value);
				}

				if (found)
					break;
			}
			// Both must hold. found alone could be true from an earlier attempt while map was
			// overwritten, but since the loop breaks on the first hit, this equals found in
			// practice.
			return map != null && found;
		}
		#endregion getXXXFromElement

		#endregion Methods to get an object from the Document of an UIApplication or an element in it
	
		#region List<ExtensibleStorageEntry> getAllFromElement

		public static List<ExtensibleStorageEntry> getAllFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId)
		{
			List<ExtensibleStorageEntry> retVal = new List<ExtensibleStorageEntry>();

			Element e = getElementOrProjectInfo(doc, projectStorage, elementId, false);
			// Null, not an empty list, means no element or no valid entity; an empty list means an
			// entity with no keys.
			if (e == null)
				return null;

			Entity entity = e.GetEntity(getOrCreateSchema(projectStorage, doc));
			if (entity == null || !entity.IsValid())
				return null;

			IDictionary<string, string> stringMap = entity.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
			IDictionary<string, int> intMap = entity.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
			IDictionary<string, double> doubleMap = entity.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);

			if (stringMap != null)
			{
				// Entries are listed grouped by type as strings, doubles, then ints;
				// getAllAsStringFromElement uses the order strings, ints, doubles.
				foreach (KeyValuePair<string, string> pair in stringMap)
				{
					ExtensibleStorageEntry element = new ExtensibleStorageEntry();
					element.Key = pair.Key;
					element.Value = pair.Value ?? "";
					element._type = ExtensibleStorageEntry.EntryType.eString;

					retVal.Add(element);
				}
			}
			if (doubleMap != null)
			{
				foreach (KeyValuePair<string, double> pair in doubleMap)
				{
					ExtensibleStorageEntry element = new ExtensibleStorageEntry();
					element.Key = pair.Key;
					// Doubles go through LinConvert, while getAllAsStringFromElement uses
					// double.ToString(), so the two outputs can format the same value differently.
					element.Value = LinConvert.doubleToString(pair.Value) ?? "";
					element._type = ExtensibleStorageEntry.EntryType.eDouble;

					retVal.Add(element);
				}
			}
			if (intMap != null)
			{
				foreach (KeyValuePair<string, int> pair in intMap)
				{
					ExtensibleStorageEntry element = new ExtensibleStorageEntry();
					element.Key = pair.Key;
					element.Value = pair.Value.ToString() ?? "";
					element._type = ExtensibleStorageEntry.EntryType.eInt;

					retVal.Add(element);
				}
			}
			return retVal;
		}
		#endregion List<ExtensibleStorageEntry> getAllFromElement

		#region string getAllAs(..)FromDocument, ..FromElement);

		#region string getAllAsStringFromDocument
		/// <summary>
		/// Returns human readable summary of all Strings/Ints/Doubles stored in the specified document
		/// </summary>
		public static string getAllAsStringFromDocument(Document doc, EProjectStorage projectStorage = EProjectStorage.eGeneral)
		{
			return getAllAsStringFromElement(doc, projectStorage, null);
		}
		#endregion string getAllAsStringFromDocument

		#region string getAllAsStringFromElement(...);

		/// <summary>
		/// Returns human readable summary of all Strings/Ints/Doubles stored in the specified element
		/// </summary>
		public static string getAllAsStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId)
		{
			string retVal = "";


			Element e = getElementOrProjectInfo(doc, projectStorage, elementId, false);
			if (e == null)
				return null;

			Entity entity = e.GetEntity(getOrCreateSchema(projectStorage, doc));
			if (entity == null || !entity.IsValid())
				return null;

			IDictionary<string, string> stringMap = entity.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
			IDictionary<string, int> intMap = entity.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
			IDictionary<string, double> doubleMap = entity.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);

			if (stringMap != null)
			{
				foreach (KeyValuePair<string, string> pair in stringMap)
				{
					// Each entry becomes "key:", a line break, the value, and a blank line. For
					// example, key A with int 5 gives "A:\r\n5\r\n\r\n".
					retVal += pair.Key + ":\r\n" + pair.Value + "\r\n\r\n";
				}
			}
			if (intMap != null)
			{
				foreach (KeyValuePair<string, int> pair in intMap)
				{
					retVal += pair.Key + ":\r\n" + pair.Value.ToString() + "\r\n\r\n";
				}
			}
			if (doubleMap != null)
			{
				foreach (KeyValuePair<string, double> pair in doubleMap)
				{
					retVal += pair.Key + ":\r\n" + pair.Value.ToString() + "\r\n\r\n";
				}
			}
			return retVal;
		}
		#endregion string getAllAsStringFromElement(...);

		#endregion string getAllAs(..)FromDocument, ..FromElement);



		#region Element getElementOrProjectInfo(Document doc, ElementId elementId, bool createDataStorage)
		/// <summary>
		/// either returns specified element, or in case elementId==null the data storage element of the project
		/// (or the project info if there is none)
		/// </summary>
		private static Element getElementOrProjectInfo(Document doc, EProjectStorage projectStorage, ElementId elementId, bool createDataStorage = false)
		{
			// A non-null id is returned as-is and may be null if the id is not in the document.
			// projectStorage is then ignored for choosing the element and only selects the schema.
			if (elementId != null)
				return doc.GetElement(elementId);

			// no active view is determined when we get an element of a family document. We don't want to set 
			// something in that case...
			if (elementId == null && doc.IsFamilyDocument)
				return null;

			// return project info if elementId==null, but create a data storage element to hold data... (using
			// projectinfo directly leads to weird effects in Revit)
			return getProjectDataStorageElement(doc.ProjectInformation, projectStorage, getOrCreateSchema(projectStorage, doc), createDataStorage);
		}
		#endregion Element getElementOrProjectInfo(Document doc, ElementId elementId, bool createDataStorage)

		#region Element getProjectDataStorageElement(ProjectInfo projectInfo, Schema schema, bool create)
		private static Element getProjectDataStorageElement(ProjectInfo projectInfo, EProjectStorage projectStorage, Schema schema, bool create)
		{
			// The DataStorage is found by the schema GUID it already carries, so each storage
			// keeps its own element. An empty, newly created DataStorage is not found again until
			// an entity of that schema has been set on it.
			Document context = projectInfo.Document;
			// Find DataStorage that holds the information
			Autodesk.Revit.DB.ExtensibleStorage.DataStorage dataStorage = new FilteredElementCollector(context).OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage)).WherePasses(new ExtensibleStorageFilter(schema.GUID)).FirstOrDefault() as Autodesk.Revit.DB.ExtensibleStorage.DataStorage;

			// return DataStorage for entry
			if (dataStorage != null)
				return dataStorage;

			// return if no need to create element
			if (!create)
				return projectInfo;

			// else: create new DataStorage and return it
			using (LinTransaction processingTransaction = TransactionManager.getTransaction(context, "pelriVio DataStorage", true))
			{
				dataStorage = Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(context);
				// For eGeneral the suffix is empty, giving "pelriVio DataStorage " with a trailing
				// space.
				dataStorage.Name = "pelriVio DataStorage " + getNameSuffixForProjectStorage(projectStorage);
				processingTransaction.commit(false);
			}

			return dataStorage;
		} 
		#endregion Element getProjectDataStorageElement(ProjectInfo projectInfo, Schema schema, bool create)


		#region Entity getOrCreateEntity(Document doc, Element e, bool create)

		/// <summary>
		/// Gets existing entity for the given element e or creates and returns a new one (if create == true).
		/// </summary>
		/// <param name="doc">The document of the element</param>
		/// <param name="projectStorage">the project storage to use (General, Heating, etc)</param>
		/// <param name="elementOrProjectInfo">The element to add the data to </param>
		/// <param name="create">Whether a new ExtensibleStorage should be created if not already present</param>
		/// <param name="indirectionForProjectInfo">Whether the data storage element is used instead of the project info</param>
		private static Entity getOrCreateEntity(Document doc, EProjectStorage projectStorage, Element elementOrProjectInfo, bool create, bool indirectionForProjectInfo = true)
		{
			Schema schema = getOrCreateSchema(projectStorage, doc);

			Element element = elementOrProjectInfo;
			// Indirection for ProjectInfo
			if (indirectionForProjectInfo && elementOrProjectInfo is ProjectInfo)
				element = getProjectDataStorageElement(elementOrProjectInfo as ProjectInfo, projectStorage, schema, create);

			Entity entity = element.GetEntity(schema);
			// A new entity gets all three maps set empty, so later Get calls on any field return a
			// dictionary rather than failing.
			if ((entity == null || !entity.IsValid()) && create)
			{
				entity = new Entity(schema);
				entity.Set<IDictionary<string, string>>("stringMap", new Dictionary<string, string>(), DisplayUnitType.DUT_UNDEFINED);
				entity.Set<IDictionary<string, double>>("doubleMap", new Dictionary<string, double>(), DisplayUnitType.DUT_CUSTOM);
				entity.Set<IDictionary<string, int>>("intMap", new Dictionary<string, int>(), DisplayUnitType.DUT_UNDEFINED);
				// The entity is attached only when create is true. With create false this may
				// return null or an invalid entity, and the delete methods check for both.
				element.SetEntity(entity);
			}
			return entity;
		}
		#endregion Entity getOrCreateEntity(Document doc, Element e, bool create)

		#region Schema getSchema

		public static Schema getSchema(EProjectStorage projectStorage)
		{
			return Schema.Lookup(getGuidForProjectStorage(projectStorage));
		}

		#endregion Schema getSchema

		#region transferDataFromSchemaToSchema

		public static bool transferDataFromSchemaToSchema(Document doc, EProjectStorage eProjectStorageFrom, EProjectStorage eProjectStorageTo)
		{
			using (LinTransaction t = TransactionManager.getTransaction(doc, "Rescuing data to new schema", true))
			{
				try
				{
					Schema schemaOrigin = getSchema(eProjectStorageFrom);
					// The target schema is created before the origin is checked. A missing origin
					// returns false, and disposing the uncommitted transaction decides what
					// happens to any change.
					Schema schemaTarget = getOrCreateSchema(eProjectStorageTo, doc);
					if (schemaOrigin == null)
						return false;

					// The or of type and non-type filters matches every element, so entities on
					// element types are also moved.
					FilteredElementCollector collector = new FilteredElementCollector(doc).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)));
					foreach (Element e in collector)
					{
						// bestehende Entity holen...
						Entity entityOrigin = e.GetEntity(schemaOrigin);
						if ((entityOrigin == null) || !entityOrigin.IsValid())
							continue;

						// Neue entity anlegen
						Entity entityTarget = getOrCreateEntity(doc, eProjectStorageTo, e, true, false);
						IDictionary<string, string> stringMap = entityOrigin.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
						IDictionary<string, int> intMap = entityOrigin.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
						IDictionary<string, double> doubleMap = entityOrigin.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);
						
						// The maps read from the origin are set unchanged, so keys already in the
						// target entity for the same field are replaced, not merged.
						entityTarget.Set<IDictionary<string, string>>("stringMap", stringMap, DisplayUnitType.DUT_UNDEFINED);
						entityTarget.Set<IDictionary<string, int>>("intMap", intMap, DisplayUnitType.DUT_UNDEFINED);
						entityTarget.Set<IDictionary<string, double>>("doubleMap", doubleMap, DisplayUnitType.DUT_CUSTOM);

						e.SetEntity(entityTarget);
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
		#endregion transferDataFromSchemaToSchema
	}
}
