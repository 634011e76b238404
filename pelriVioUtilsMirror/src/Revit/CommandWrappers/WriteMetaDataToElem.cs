/*
 * Writes metadata from a ProNode tree onto elements of the active Revit document and reports the
 * outcome as a new ProNode named "Success" or "Failure". A node named "MetadataBatch" runs this
 * method recursively on each of its children inside one transaction. Any other node names its
 * target element through an "elementId" attribute. It may carry an "Attributes" child, written as
 * shared parameters, and an "EED" child, handed to EedManager, in that order.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System.Windows;
using ZenvoTra.telreTor;

namespace pelriVio.UtilsMirror.Revit.CommandWrappers
{
    public class WriteMetaDataToElem
    {
        public static ProNode execute(UIApplication uiApp, ProNode par)
        {
            // In the batch case the children's own results are discarded, so the batch reports
            // Success once the commit returns, and Failure only when a child or the commit throws.
            if (par.m_strName == "MetadataBatch")
            {
                try
                {
                    // A single transaction around every child, so all of their writes are
                    // committed together by one commit call.
                    using (LinTransaction tr = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "liNear Building Update"))
                    {
                        foreach (var child in par.children)
                            execute(uiApp, child);
                        tr.commit(visualizeWorking: false);
                    }
                    return new ProNode("Success");
                }
                catch
                {
                    return new ProNode("Failure");
                }
            }

            var proNodeAttr = par.findAttr("elementId", null);
            if (proNodeAttr == null)
            {
                return new ProNode("Failure");
            }

            // Only the first value of the attribute is used; the cast yields null when that value
            // is not a string.
            string elementIdString = proNodeAttr.m_values[0] as string;
            // The null-conditional access turns a string that resolves to no element into a null
            // id, which is reported as Failure.
            ElementId elementId = ElementGetters.getElementWithAnyId(uiApp.ActiveUIDocument.Document, elementIdString)?.Id;
            if (elementId == null)
            {
                return new ProNode("Failure");
            }



            var proNodeAttributes = par.findChild("Attributes", null);
            if (proNodeAttributes != null)
            {
                try
                {
                    // Shared-parameter writing is built as a chain: target the application, take
                    // the values from the Attributes node for this element, then submit with IFC
                    // whitelisting enabled. Any exception ends the call before EED is handled.
                    SharedParametersManager.WriteToElements(uiApp).ViaProNode(proNodeAttributes, elementId).Submit(IfcWhitelisting: true);
                }
                catch (Exception)
                {
                    return new ProNode("Failure");
                }
            }



            // handle EED here
            var eed = par.findChild("EED", null);
            // The EED writer needs the Element itself, so it is fetched again by the resolved id.
            var element = uiApp.ActiveUIDocument.Document.GetElement(elementId);
            if (eed != null && element != null)
            {
                try
                {
                    EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, element, eed);
                }
                catch (Exception ex)
                {
                    // Unlike the attribute path, an EED failure also shows a message box with the
                    // exception text before reporting Failure.
                    MessageBox.Show("Schreiben der EED fehlgeschlagen: " + ex.Message);
                    return new ProNode("Failure");
                }
            }

            // Also reached when the node has neither an Attributes nor an EED child.
            return new ProNode("Success");
        }

    }
}
