/*
 * Stores tagged value lists on Revit elements through extensible storage, with one schema per
 * registered application name and each entity holding parallel arrays of short type codes and
 * strings. getResBufSchema finds or builds that schema and caches it by name. readEed returns the
 * stored arrays. Writes go through an EedWritingTransaction obtained from startEedWriting, which
 * rebuilds the arrays; submit then stores them on the element and commits. A static field holds
 * the element being written, so only one writing transaction may be open at a time, and submit or
 * Dispose frees it; writeToElementViaProNode maps a ProNode's attributes onto such a write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZenvoTra.telreTor;

namespace pelriVio.UtilsMirror.Revit.DataStorage {
  //* Nur ein Thread hat den Schreibzugriff auf die Eed.
  public class EedManager {

    /// <summary>
    /// Set by startEedWriting and cleared by submit or Dispose; while it is not null, every further
    /// startEedWriting throws.
    /// </summary>
    static Element activeWritingTransactionElement = null;
    /// <summary>
    /// Process-wide cache keyed by schema name, so each application name's schema is looked up or
    /// built at most once per session.
    /// </summary>
    static Dictionary<string, Schema> mpSchemaName2Schema = new Dictionary<string, Schema>();

    /// <summary>
    /// The GUID has fixed leading fields plus four trailing bytes taken from the product of the
    /// name's character codes. For "AB", 65*66 = 4290 = 0x10C2, which gives the trailing bytes 00
    /// 00 10 C2.
    /// </summary>
    static Schema getResBufSchema(string in_sRegApp) {
      string sSchemaName = "linResbufArray_" + in_sRegApp;
      int iProduct = 1;
      for (int i = 0; i < in_sRegApp.Length; i++)
        iProduct *= (int)in_sRegApp[i];                                       // Product of AppName chars to check, that existing Eed comes from this appName.

      if (!mpSchemaName2Schema.ContainsKey(sSchemaName)) {
        byte first = (byte)((iProduct >> 24) & 0xFF);
        byte second = (byte)((iProduct >> 16) & 0xFF);
        byte third = (byte)((iProduct >> 8) & 0xFF);
        byte fourth = (byte)((iProduct >> 0) & 0xFF);

        uint guid_0 = 0xc120d328;
        ushort guid_1 = 0xaae3;
        ushort guid_2 = 0x4afa;
        byte guid_3 = 0xbc;
        byte guid_4 = 0x65;
        byte guid_5 = 0xc2;
        byte guid_6 = 0xbf;

        Guid schemaGuid = new Guid(
            guid_0, guid_1, guid_2, guid_3, guid_4, guid_5, guid_6, first, second, third, fourth);
        // A document opened in this session may already have brought the schema along; building
        // it again would throw.
        Schema schema = Schema.Lookup(schemaGuid);
        if (schema != null) {
          mpSchemaName2Schema.Add(sSchemaName, schema);
          return schema;
        }

        // Of the three array fields, the methods here fill and read only rbArrType and
        // rbArrString, always in parallel, with the same index pairing a type code with its
        // string.
        SchemaBuilder builder = new SchemaBuilder(schemaGuid);
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Public);
        builder.SetVendorId("lNar");
        builder.SetSchemaName(sSchemaName);
        FieldBuilder fieldBuilder;

        fieldBuilder = builder.AddArrayField("rbArrType", typeof(short));
        fieldBuilder.SetDocumentation("A linResbuf array, Datentyp.");

        fieldBuilder = builder.AddArrayField("rbArrInt", typeof(int));
        fieldBuilder.SetDocumentation("A linResbuf array, Datenint.");

        fieldBuilder = builder.AddArrayField("rbArrString", typeof(string));
        fieldBuilder.SetDocumentation("A linResbuf array, Datenstring.");

        schema = builder.Finish();
        mpSchemaName2Schema.Add(sSchemaName, schema);
      }

      return mpSchemaName2Schema[sSchemaName];
    }

    /// <summary>
    /// Each attribute name becomes a short type code and its first value the string. Returns false
    /// without writing when the element is null, the node has no attributes, the first attribute is
    /// not named 1001 or carries no application name, or any attribute name does not parse as a
    /// short. Returns true after a submitted write.
    /// </summary>
    public static bool writeToElementViaProNode(Document doc, Element elementToWriteTo, ProNode eedNode) {
      if (elementToWriteTo == null) return false;
      if (eedNode.m_attrs.Count < 1) return false;

      string sRegApp = "";
      ProNodeAttr firstAttr = eedNode.m_attrs[0] as ProNodeAttr;
      if (firstAttr.m_strName != "1001") return false;

      sRegApp = firstAttr.m_values[0] as string;
      if (string.IsNullOrEmpty(sRegApp)) return false;

      // An attribute whose first value is "?" keeps the string already stored at the same
      // position, counted from the first attribute; for example, "?" as the third attribute takes
      // the stored rbArrString[2].
      Dictionary<int, string> mpSourceIndex2Value = new Dictionary<int, string>();          // cause ProNode lacks addional Attr values, keep them saved here
      int iCnt = 0;
      for (ProNodeAttr attr = eedNode.getFirstAttr(); attr != null; attr = eedNode.getNextAttr()) {
        if (attr.m_values[0] as string == "?")
          mpSourceIndex2Value.Add(iCnt, null);
        iCnt++;
      }

      IList<short> rbArrType; IList<string> rbArrString;
      EedManager.readEed(doc, sRegApp, elementToWriteTo, out rbArrType, out rbArrString);
      // Positions beyond the stored arrays stay null and are later written as empty strings.
      foreach (int index in mpSourceIndex2Value.Keys.ToList()) {
        if (index >= rbArrType.Count || index >= rbArrString.Count) continue;
        mpSourceIndex2Value[index] = rbArrString[index];
      }

      // The using block disposes the transaction on every path, so an early return of false
      // releases the write lock and leaves the element unchanged, because submit was never
      // reached.
      using (EedManager.EedWritingTransaction wrTrans = EedManager.startEedWriting(doc, sRegApp, elementToWriteTo)) {
        int iAttrCnt = 0;
        for (ProNodeAttr attr = eedNode.getFirstAttr(); attr != null; attr = eedNode.getNextAttr()) {
          try {
            string sKey = attr.Name;
            // A name that is not a number in short range throws here, which ends the whole write
            // with false.
            short iKey = Convert.ToInt16(sKey);
            string sValue = null;

            if (mpSourceIndex2Value.ContainsKey(iAttrCnt))
              sValue = mpSourceIndex2Value[iAttrCnt];
            else
              sValue = attr.m_values[0] as string;

            wrTrans.write(iKey, sValue != null ? sValue : "");

          } catch (Exception) {
            return false;
          }
          iAttrCnt++;
        }
        wrTrans.submit();
      }

      return true;
    }

    /// <summary>
    /// The lock is checked before the arguments, so a call with bad arguments while another write
    /// is open reports the lock.
    /// </summary>
    public static EedWritingTransaction startEedWriting(Document doc, string sRegApp, Element elementToWriteTo) {
      if (activeWritingTransactionElement != null)
        throw new Exception("Only one thread can write eed information to a specific element at any time.");
      if (string.IsNullOrEmpty(sRegApp))
        throw new Exception("Parameter 'RegApp' missing while writing eed information.");
      if (elementToWriteTo == null)
        throw new Exception("Parameter 'elementToWriteTo' must not be null.");

      // The lock is taken once the transaction is built, so a constructor that throws leaves it
      // free.
      EedWritingTransaction wrTrans = new EedWritingTransaction(doc, sRegApp, elementToWriteTo);
      activeWritingTransactionElement = elementToWriteTo;

      return wrTrans;
    }

    /// <summary>
    /// When the element has no valid entity of this application's schema, empty lists are returned
    /// so callers can take Count without null checks; otherwise the stored lists are returned.
    /// </summary>
    public static void readEed(Document doc, string sRegApp, Element elementToReadFrom, out IList<short> rbArrType, out IList<string> rbArrString) {
      if (string.IsNullOrEmpty(sRegApp))
        throw new Exception("Parameter 'RegApp' missing while writing eed information.");
      if (elementToReadFrom == null)
        throw new Exception("Parameter 'elementToWriteTo' must not be null.");

      Schema schema;
      // Reading alone can build and register the schema if it does not yet exist in the session.
      schema = getResBufSchema(sRegApp);
      Field fieldType; fieldType = schema.GetField("rbArrType");
      Field fieldString; fieldString = schema.GetField("rbArrString");

      Entity retrievedEntity = elementToReadFrom.GetEntity(schema);
      if (retrievedEntity == null || !retrievedEntity.IsValid()) {
        rbArrType = new List<short>();
        rbArrString = new List<string>();
      } else {
        rbArrType = retrievedEntity.Get<IList<short>>(fieldType);
        rbArrString = retrievedEntity.Get<IList<string>>(fieldString);
      }
    }

    /// <summary>
    /// Dumps every extensible storage entity on the element that has both array fields, one line
    /// per type/string pair up to the shorter list, for example "    5: abc".
    /// </summary>
    public static string getEedAsDebugText(Element elementToReadFrom) {
      string str = "";
      str += string.Format("Eed (Element = {0})\r\n", elementToReadFrom.Id);

      IList<Guid> lstGuids = elementToReadFrom.GetEntitySchemaGuids();

      foreach (Guid guid in lstGuids) {
        Schema schema = Schema.Lookup(guid);
        Entity entity = elementToReadFrom.GetEntity(schema);
        Field fieldRbArrType = schema.GetField("rbArrType");
        Field fieldRbArrString = schema.GetField("rbArrString");
        // Extensible storage of other schemas on the element is not eed.
        if (fieldRbArrType == null || fieldRbArrString == null) continue;

        IList<short> rbArrType = entity.Get<IList<short>>(fieldRbArrType);
        IList<string> rbArrString = entity.Get<IList<string>>(fieldRbArrString);

        str += string.Format("  Schema: {0}\r\n", guid);
        for (int i = 0; i < rbArrType.Count && i < rbArrString.Count; i++) {
          short iType = rbArrType[i];
          string strValue = rbArrString[i];
          str += string.Format("    {0}: {1}\r\n", iType, strValue);
        }
      }

      return str;
    }

    /// <summary>
    /// Collects a fresh list of pairs for one element; nothing reaches the element until submit,
    /// and Dispose must follow in every case to release the lock and the model transaction.
    /// </summary>
    public class EedWritingTransaction : IDisposable {

      IList<short> rbArrType = null;
      IList<string> rbArrString = null;
      Element element = null;
      Entity retrievedEntity = null;
      Field fieldType = null;
      Field fieldString = null;
      LinTransaction trans = null;
      String sRegApp = "";

      public EedWritingTransaction(Document doc, string sRegApp, Element elementToWriteTo) {
        this.sRegApp = sRegApp;

        element = elementToWriteTo;
        Schema schema;
        schema = getResBufSchema(sRegApp);
        fieldType = schema.GetField("rbArrType");
        fieldString = schema.GetField("rbArrString");

        retrievedEntity = elementToWriteTo.GetEntity(schema);
        if (retrievedEntity == null || !retrievedEntity.IsValid()) {
          retrievedEntity = new Entity(schema);
          retrievedEntity.Set<IList<short>>(fieldType, new List<short>(), DisplayUnitType.DUT_UNDEFINED);
          retrievedEntity.Set<IList<string>>(fieldString, new List<string>(), DisplayUnitType.DUT_UNDEFINED);
        }

        // Clearing the lists read back means a submit replaces everything previously stored for
        // this application name instead of adding to it.
        rbArrType = retrievedEntity.Get<IList<short>>(fieldType);
        rbArrString = retrievedEntity.Get<IList<string>>(fieldString);
        rbArrType.Clear();
        rbArrString.Clear();

        // The model transaction is opened last, so that nothing is left open when a step above
        // throws; the entity is changed on the element only by submit.
        trans = TransactionManager.getTransaction(doc, "Append Eed", true);
      }

      public EedWritingTransaction write(short type, string sContents) {
        // For example, write(1000, "x") on an empty list yields the pairs (RegAppName code,
        // sRegApp) and then (1000, "x").
        if (rbArrType.Count == 0 && type != (short)EDxfCode.kDxfRegAppName) {                       // Anfügen eines REGAPP bei 1. Eed Write für ein Element, wenn es nicht schon von außen erfolgte.
          rbArrType.Add((short)EDxfCode.kDxfRegAppName);
          rbArrString.Add(sRegApp);
        }

        rbArrType.Add(type);
        rbArrString.Add(sContents);
        // Returning this lets calls be chained.
        return this;
      }

      /// <summary>
      /// Any value is stored through ToString, so a null field throws.
      /// </summary>
      public void add(EDxfCode type, object field) {
        write((short)type, field.ToString());
      }

      /// <summary>
      /// Both lists go into the entity and the entity onto the element before the lock is released
      /// and the transaction committed; Dispose still runs afterwards.
      /// </summary>
      public void submit() {
        retrievedEntity.Set<IList<short>>(fieldType, rbArrType);
        retrievedEntity.Set<IList<string>>(fieldString, rbArrString);
        element.SetEntity(retrievedEntity);

        activeWritingTransactionElement = null;

        trans.commit(false);
      }

      /// <summary>
      /// Also runs after submit, when the lock is already free; without submit, the model
      /// transaction is disposed without a commit.
      /// </summary>
      public void Dispose() {
        activeWritingTransactionElement = null;
        trans.Dispose();
      }
    }
  }
}
