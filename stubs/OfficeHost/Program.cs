// Stand-in for Office starting a VSTO add-in: `OfficeHost.exe word|excel FILE ADDIN.dll` loads the add-in
// assembly, finds its ThisAddIn (the class of that name deriving from Microsoft.Office.Tools.AddInBase) and shows the host
// window (HostForm) on the document (text file) or workbook (CSV file). The add-in's dependencies are looked up
// beside it, as the VSTO runtime loads an add-in from its own folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;

namespace OfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 3 || (args[0] != "word" && args[0] != "excel"))
            {
                Console.Error.WriteLine("usage: OfficeHost.exe word|excel FILE ADDIN.dll");
                return 2;
            }
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new HostForm(args[0], Path.GetFullPath(args[1]), FindAddIn(args[2])));
            return 0;
        }

        /// <summary>Loads the add-in assembly and returns its ThisAddIn type.</summary>
        public static Type FindAddIn(string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var assembly = Assembly.LoadFrom(path);
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            // By name first: a type is loaded only when asked about, and some of the add-in's types cannot load under Mono.
            return types.Where(t => t.Name == "ThisAddIn").FirstOrDefault(t => typeof(AddInBase).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("No ThisAddIn class (an AddInBase) in " + path);
        }
    }
}
