// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.IO;
using System.Xml.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        // The file named by SharedParametersFilename; null when none is set, it is missing or it
        // is not a shared parameter file.
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
                return null;
            try
            {
                return DefinitionFile.Read(SharedParametersFilename);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        // A new family document from a family template file (which must exist); a template that
        // is a family file (as SaveAs writes one) gives the document its content.
        public Document NewFamilyDocument(string templateFileName)
        {
            if (string.IsNullOrEmpty(templateFileName))
                throw new ArgumentException("No family template was named.", nameof(templateFileName));
            if (!File.Exists(templateFileName))
                throw new Exceptions.FileNotFoundException("The family template '" + templateFileName + "' does not exist.");
            var document = new Document(this, "", true);
            if (new FileInfo(templateFileName).Length > 0)
                FamilyFile.Read(XElement.Load(templateFileName), document);
            return document;
        }
    }
}
