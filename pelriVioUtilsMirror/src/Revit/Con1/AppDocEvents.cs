/*
 * Subscribes two handlers to the application's document-opened and document-closing events and
 * removes them again. EnableEvents must run before DisableEvents, both on the application passed
 * to the constructor. Each handler logs the event's document title.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using pelriVio.UtilsMirror.General.Logging;

namespace pelriVio.UtilsMirror.Revit.Con1
{
    /// <summary>
    /// Die Dokument-Ereignisse der Anwendung für RevitConn: EnableEvents hängt die Handler an,
    /// DisableEvents hängt sie wieder ab. Die Handler schreiben nur ins RevitConn-Log.
    /// </summary>
    public class AppDocEvents
    {
        /// <summary>
        /// Static, so every instance writes to the same log.
        /// </summary>
        private static Logger LOGGER = Logger.getByEnum(Logger.ELogFile.eCsRevitConn);
        private ControlledApplication m_app;

        public AppDocEvents(ControlledApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Each call adds the handlers once more, so two calls log every event twice until
        /// DisableEvents runs as often.
        /// </summary>
        public void EnableEvents()
        {
            m_app.DocumentOpened += OnDocumentOpened;
            m_app.DocumentClosing += OnDocumentClosing;
        }

        public void DisableEvents()
        {
            m_app.DocumentOpened -= OnDocumentOpened;
            m_app.DocumentClosing -= OnDocumentClosing;
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // With a null Document, ?. yields null and only the prefix text is logged.
            LOGGER.log("Dokument geöffnet: " + args.Document?.Title);
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            LOGGER.log("Dokument wird geschlossen: " + args.Document?.Title);
        }
    }
}
