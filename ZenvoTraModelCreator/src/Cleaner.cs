using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// Owns what is only needed while a family is built: Dispose closes the documents without
    /// saving and deletes the files.
    /// </summary>
    class Cleaner : IDisposable
    {
        private List<Document> documents = new List<Document>();
        private List<string> files = new List<string>();

        public void addRevitDocument(Document document)
        {
            documents.Add(document);
        }

        public void addFile(string sFilePath)
        {
            files.Add(sFilePath);
        }

        public void Dispose()
        {
            foreach (Document document in documents)
                document.Close(false);

            foreach (string sFilePath in files)
                if (File.Exists(sFilePath))
                    File.Delete(sFilePath);
        }
    }
}
