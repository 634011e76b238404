/*
 * Queues string values for elements of one Revit document and writes each to any writable
 * parameter named IfcExportAs or IFCExportAs on the element and, for a FamilyInstance, on its type
 * and family. add records entries and commit drives the work: it writes what it can, and for
 * entries still unwritten it gets the IfcExportAs text definition from the shared parameter file
 * given to the constructor, binds it to their categories (or adds it to a family document), then
 * writes again. The queue and the document captured by the first add are the state every step
 * shares, and a written entry leaves the queue. With internalDefinitionOnly set, no values are
 * queued and commit only ensures the family parameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.Linq;


// ReSharper disable once CheckNamespace
namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class IfcExportAs
    {
        UIApplication uiApp = null;
        string sSharedParamDefFilePath = "";

        /// <summary>
        /// Entries still waiting for a value. writeParamsToElements removes each one it writes, so
        /// after commit the list holds only failures, and createParameterInternalDefinition takes
        /// its categories from whatever is left at that moment.
        /// </summary>
        List<IfcParamToBeWritten> ifcParamsToBeWritten = new List<IfcParamToBeWritten>();
        /// <summary>
        /// Set by the first add and never changed afterwards; null here means add was never called,
        /// and commit then returns true at once.
        /// </summary>
        Document doc = null;
        bool internalDefinitionOnly = false;

        /// <summary>
        /// One queued write: the target element and the text to store on it.
        /// </summary>
        private class IfcParamToBeWritten
        {
            public ElementId elementId;
            public string sValue;
        }


        public IfcExportAs(UIApplication uiApp, string sSharedParamDefFilePath, bool internalDefinitionOnly = false)
        {
            this.uiApp = uiApp;
            this.sSharedParamDefFilePath = sSharedParamDefFilePath;
            this.internalDefinitionOnly = internalDefinitionOnly;
        }


        /// <summary>
        /// Only the first document passed is kept, and a call with a different one returns without
        /// queuing anything. In internalDefinitionOnly mode the call only records the document, so
        /// elementId and sValue given here are dropped.
        /// </summary>
        public void add(Document doc, ElementId elementId, string sValue)
        {
            if (this.doc != null && this.doc != doc)
                return;

            this.doc = doc;
            if (this.internalDefinitionOnly)
                return;

            IfcParamToBeWritten ifcParam = new IfcParamToBeWritten();
            ifcParam.elementId = elementId;
            ifcParam.sValue = sValue;

            ifcParamsToBeWritten.Add(ifcParam);
        }


        /// <summary>
        /// Returns true when nothing was added or every queued value was written. In
        /// internalDefinitionOnly mode it returns false for a project document, and otherwise only
        /// adds the family parameter when no family parameter named IfcExportAs exists yet and
        /// returns whether the family has it afterwards.
        /// </summary>
        public bool commit()
        {
            if (doc == null)
                return true;

            if (this.internalDefinitionOnly)
            {
                if (doc.IsFamilyDocument == false)
                    return false;

                FamilyParameter ifcExportAsParam = doc?.FamilyManager.GetParameters().Where(cur => cur.Definition.Name == "IfcExportAs").FirstOrDefault();
                // In this mode the queue is always empty, so createParameterInternalDefinition
                // builds no category sets and only its family-document branch can act.
                if (ifcExportAsParam == null)
                    createParameterInternalDefinition();
                return doc.FamilyManager.GetParameters().Any(cur => cur.Definition.Name == "IfcExportAs");
            }

            // The first pass tries parameters that already exist, and the definition is created or
            // bound only if some entries stay unwritten; the second pass retries just those.
            // Example: with three entries where one element already has the parameter, that entry
            // is removed and the categories bound next come from the other two only.
            writeParamsToElements();
            if (ifcParamsToBeWritten.Count == 0)
                return true;

            createParameterInternalDefinition();
            writeParamsToElements();
            return (ifcParamsToBeWritten.Count == 0);
        }


        /// <summary>
        /// Walks the queue from the end so that RemoveAt(i) shifts only entries already visited.
        /// All six lookups run for every entry, even after one succeeded, so the value reaches each
        /// matching parameter and not just the first; an entry counts as written when at least one
        /// of them accepted it.
        /// </summary>
        void writeParamsToElements()
        {
            for (var i = ifcParamsToBeWritten.Count - 1; i >= 0; i--)
            {
                var curIfcParam = ifcParamsToBeWritten[i];

                var sValue = curIfcParam.sValue;
                ElementId elementId = curIfcParam.elementId;

                Element element = doc.GetElement(elementId);

                bool bParamWritten = false;

                writeParamValueToParams(element.GetParameters("IfcExportAs"), sValue, ref bParamWritten);
                writeParamValueToParams(element.GetParameters("IFCExportAs"), sValue, ref bParamWritten);

                // For an element that is not a FamilyInstance, or one lacking a type or family,
                // the chain yields null and writeParamValueToParams returns without opening a
                // transaction.
                writeParamValueToParams((element as FamilyInstance)?.Symbol?.GetParameters("IfcExportAs"), sValue, ref bParamWritten);
                writeParamValueToParams((element as FamilyInstance)?.Symbol?.GetParameters("IFCExportAs"), sValue, ref bParamWritten);

                writeParamValueToParams((element as FamilyInstance)?.Symbol?.Family?.GetParameters("IfcExportAs"), sValue, ref bParamWritten);
                writeParamValueToParams((element as FamilyInstance)?.Symbol?.Family?.GetParameters("IFCExportAs"), sValue, ref bParamWritten);

                if (bParamWritten)
                    ifcParamsToBeWritten.RemoveAt(i);
            }
        }

        /// <summary>
        /// bParamWritten is only ever set to true here, never cleared, so it collects the result of
        /// all six calls for one entry. Read-only parameters are skipped, a Set that returns false
        /// leaves the flag as it was, and each call opens its own transaction and commits it
        /// whether or not anything changed.
        /// </summary>
        void writeParamValueToParams(IList<Parameter> curParams, string sValue, ref bool bParamWritten)
        {
            if (curParams == null)
                return;
            using (var trans = TransactionManager.getTransaction(doc, "Writing IfcExport Parameters", true))
            {
                foreach (Parameter p in curParams)
                {
                    if (p.IsReadOnly)
                        continue;
                    if (p.Set(sValue))
                        bParamWritten = true;
                }
                trans.commit(false);
            }
        }


        Family getFamily(Element element)
        {
            FamilyInstance fi = element as FamilyInstance;
            if (fi == null || fi.Symbol == null || fi.Symbol.Family == null)
                return null;
            return fi.Symbol.Family;
        }


        /// <summary>
        /// Any exception is caught and dropped, leaving the definition or bindings absent. Callers
        /// can only notice this through entries that stay unwritten, or a family parameter that
        /// is still missing.
        /// </summary>
        void createParameterInternalDefinition()
        {
            var groupName = "IFC";
            var paramName = "IfcExportAs";
            BuiltInParameterGroup builtInParameterGroup = BuiltInParameterGroup.PG_IFC;

            try
            {
                // Categories come from the entries still queued, split into MEP spaces and
                // everything else; since these are sets, many elements of one category add that
                // category once.
                CategorySet otherCategorySet = new CategorySet();
                CategorySet mepSpaceCategorySet = new CategorySet();
                foreach (var curIfcParam in this.ifcParamsToBeWritten)
                {
                    Element element = doc.GetElement(curIfcParam.elementId);
                    if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MEPSpaces)
                        mepSpaceCategorySet.Insert(element.Category);
                    else
                        otherCategorySet.Insert(element.Category);

                }

                // The DefFileSwitcher stays in effect for the using scope, around opening the
                // shared parameter file and every step that uses it. The family parameter or the
                // bindings are added in a transaction of their own, as the values are written.
                using (new SharedParametersManagerUtils.DefFileSwitcher(uiApp, sSharedParamDefFilePath))
                {
                    using (var trans = TransactionManager.getTransaction(doc, "Adding IfcExport Parameters", true))
                    using (var defFile = doc.Application.OpenSharedParameterFile())
                    {
                        // A null definition returns from inside the using blocks before
                        // trans.commit is reached, so the transaction is disposed without being
                        // committed.
                        var definition = getOrCreateParameterExternalDefinition(defFile, groupName, paramName);
                        if (definition == null)
                            return;


                        if (doc.IsFamilyDocument)
                        {
                            // isInstanceParam is true only when the family's own category is MEP
                            // spaces; the queued entries play no part in this branch.
                            var builtInCategory = (BuiltInCategory)doc.OwnerFamily.FamilyCategory.Id.IntegerValue;
                            bool isInstanceParam = (builtInCategory == BuiltInCategory.OST_MEPSpaces);
                            WritingTransaction_v2.addSingleParamDefinitionToFamilyIfNecessary(doc.FamilyManager, definition.GUID, definition, builtInParameterGroup, paramName, "---", isInstanceParam);
                        }
                        else
                        {
                            // An exception while binding is swallowed here, so trans.commit below
                            // still runs and keeps whatever bindings were made before the failure.
                            try
                            {
                                // Pass 0 binds the categories other than MEP spaces and pass 1
                                // binds MEP spaces, each with an InstanceBinding, so every queued
                                // element gets its own value. An empty set skips its pass.
                                for (int j = 0; j < 2; j++)
                                {
                                    CategorySet curCategories = (j == 0) ? otherCategorySet : mepSpaceCategorySet;
                                    if (curCategories.IsEmpty)
                                        continue;

                                    // An existing binding, of whichever kind, is extended with the
                                    // new categories and reinserted, rather than replaced, so
                                    // categories bound earlier are kept.
                                    if (doc.ParameterBindings.Contains(definition))
                                    {
                                        ElementBinding binding = doc.ParameterBindings[definition] as ElementBinding;

                                        foreach (Category curCategory in curCategories)
                                            binding.Categories.Insert(curCategory);

                                        doc.ParameterBindings.ReInsert(definition, binding, builtInParameterGroup);
                                    }
                                    else
                                    {
                                        ElementBinding binding = doc.Application.Create.NewInstanceBinding(curCategories);

                                        doc.ParameterBindings.Insert(definition, binding, builtInParameterGroup);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        trans.commit(false);
                    }
                }
            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Searches every group for a definition matching sParamName ignoring case, so one found
        /// under a group other than sGroupName is returned as is. Otherwise it makes sure the group
        /// exists, creates a user-modifiable Text definition whose GUID comes from GuidGenerator
        /// for this group, name and type, and looks it up again so the returned object is the
        /// ExternalDefinition read back from the file. It returns null if the group or the new
        /// definition still cannot be found.
        /// </summary>
        ExternalDefinition getOrCreateParameterExternalDefinition(DefinitionFile defFile, string sGroupName, string sParamName)
        {
            var definition = defFile.Groups.OfType<DefinitionGroup>().SelectMany(g => g.Definitions.OfType<ExternalDefinition>()).FirstOrDefault(d => d.Name.Equals(sParamName, StringComparison.InvariantCultureIgnoreCase));

            if (definition == null)
            {
                var group = defFile.Groups.OfType<DefinitionGroup>().Where(g => string.Compare(g.Name, sGroupName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
                if (group == null)
                    defFile.Groups.Create("IFC");

                var defGroup = defFile.Groups.OfType<DefinitionGroup>().Where(g => string.Compare(g.Name, sGroupName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
                if (defGroup == null)
                {
                    return null;
                }
                var definitionCreationOptions = new ExternalDefinitionCreationOptions(sParamName, ParameterType.Text)
                {
                    GUID = GuidGenerator.getGuid(sGroupName, sParamName, ParameterType.Text),
                    UserModifiable = true
                };
                defGroup.Definitions.Create(definitionCreationOptions);

                definition = defFile.Groups.OfType<DefinitionGroup>().SelectMany(g => g.Definitions.OfType<ExternalDefinition>()).FirstOrDefault(d => d.Name.Equals(sParamName, StringComparison.InvariantCultureIgnoreCase));

                if (definition == null)
                {
                    return null;
                }
            }
            return definition;
        }


    }


}
