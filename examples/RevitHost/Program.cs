/*
 * Starts the add-ins with one shared UIControlledApplication, resolving each Assembly path against
 * its manifest's folder, and keeps only those whose OnStartup returns Succeeded for shutdown.
 * Failures while loading, idling or shutting down are logged, so one failing add-in does not stop
 * the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Does Revit's part for the add-ins named by the .addin manifests on the command line: loads
    /// each assembly, creates its IExternalApplication and starts it, opens a project document,
    /// runs the idle loop until standard input closes, then shuts the add-ins down.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var application = new Application();
            var uiControlledApplication = new UIControlledApplication(application);
            var started = new List<KeyValuePair<string, IExternalApplication>>();

            foreach (string manifest in args)
            {
                Console.WriteLine("Manifest " + manifest);
                foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn"))
                {
                    string className = (string)addIn.Element("FullClassName");
                    try
                    {
                        string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)), (string)addIn.Element("Assembly"));
                        Console.WriteLine("  loading " + assemblyPath);
                        // Passing true makes GetType throw instead of returning null when
                        // FullClassName is not in the assembly, and the cast throws when the class
                        // is no IExternalApplication; both land in the catch below, so the add-in
                        // is skipped and the next one still loads.
                        Type type = Assembly.LoadFrom(assemblyPath).GetType(className, true);
                        var externalApplication = (IExternalApplication)Activator.CreateInstance(type);
                        Console.WriteLine("  " + className + ".OnStartup");
                        Result result = externalApplication.OnStartup(uiControlledApplication);
                        Console.WriteLine("  " + className + ".OnStartup: " + result);
                        if (result == Result.Succeeded)
                            started.Add(new KeyValuePair<string, IExternalApplication>(className, externalApplication));
                    }
                    catch (Exception e)
                    {
                        // GetBaseException unwraps the TargetInvocationException that
                        // Activator.CreateInstance throws for a failing constructor, so the log
                        // shows the constructor's own error.
                        Console.WriteLine("  " + className + " failed: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
                    }
                }
            }

            // The project document is opened only after the OnStartup calls, so add-ins start with
            // no document open.
            var document = new Document(application, "Project.rvt");
            new UIApplication(application).ActiveUIDocument = new UIDocument(document);
            Console.WriteLine("Opened project document " + document.Title);

            Console.WriteLine("Idling until standard input closes");
            var inputClosed = new ManualResetEvent(false);
            // The reader thread only drains lines until ReadLine returns null at end of input; as
            // a background thread it cannot keep the process alive while blocked.
            new Thread(() => { while (Console.In.ReadLine() != null) { } inputClosed.Set(); }) { IsBackground = true }.Start();
            // WaitOne returns false on each 100 ms timeout, so Idle runs about ten times a second;
            // a failing pass is logged and the loop goes on.
            while (!inputClosed.WaitOne(100))
            {
                try
                {
                    uiControlledApplication.Idle();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Idling failed: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
                }
            }

            // Shuts down in start order; a failing OnShutdown is logged and the rest still run.
            foreach (KeyValuePair<string, IExternalApplication> entry in started)
            {
                try
                {
                    Console.WriteLine("  " + entry.Key + ".OnShutdown: " + entry.Value.OnShutdown(uiControlledApplication));
                }
                catch (Exception e)
                {
                    Console.WriteLine("  " + entry.Key + ".OnShutdown failed: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
                }
            }
            Console.WriteLine("Done");
            // The exit code is 0 even when add-ins failed to load or shut down.
            return 0;
        }
    }
}
