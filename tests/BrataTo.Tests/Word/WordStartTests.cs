/*
 * Runs the Word add-in's startup sequence inside a separate AppDomain and checks what that startup
 * leaves behind. The test builds a StartRunner in the new domain through a cross-domain proxy and
 * calls Start. Start drives ThisAddIn through IStartup in a fixed order: Initialize, the ribbon
 * request and its XML, FinishInitialization, then OnShutdown. It records each observation as a
 * string. The test compares those strings with an expected array and unloads the domain in every
 * case.
 */
using System;
using System.IO;
using BrataTo.Common.Controls;
using BrataTo.Common.Debugging;
using BrataTo.Common.Main;
using BrataTo.Common.Utils;
using BrataTo.Core;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Xunit;

namespace BrataTo.Tests.Word
{
    /// <summary>
    /// The Word add-in starts as Office starts it: the VSTO runtime's calls on ThisAddIn against
    /// the Word stand-in, in their own AppDomain since the start sets up process-wide state
    /// (settings, logging, Globals) once.
    /// </summary>
    public class WordStartTests
    {
        [Fact]
        public void ThisAddInStartsWithTheMainRibbonAndShutsDown()
        {
            // Copying the current SetupInformation gives the new domain the same base directory
            // and configuration, so it can load the test and add-in assemblies.
            var domain = AppDomain.CreateDomain("word-start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // StartRunner derives from MarshalByRefObject, so runner is a proxy and Start
                // executes inside the new domain.
                var runner = (StartRunner)domain.CreateInstanceAndUnwrap(typeof(StartRunner).Assembly.FullName, typeof(StartRunner).FullName);
                var seen = runner.Start();

                // Each position matches the array built in Start; "True" means that check held.
                Assert.Equal(new[] { typeof(MainRibbon).FullName, "True", "True", "True", "WORD", "True", "True" }, seen);
            }
            finally
            {
                // Unloading in finally discards the domain's process-wide state even when the
                // assertion fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Plays the VSTO runtime in the test's AppDomain.</summary>
        public sealed class StartRunner : MarshalByRefObject
        {
            public string[] Start()
            {
                var app = new Microsoft.Office.Interop.Word.Application();
                var addIn = new BrataTo.Word.ThisAddIn(new Microsoft.Office.Tools.Word.ApplicationFactory(), new Services(app));
                IStartup runtime = addIn;

                runtime.Initialize();
                // The ribbon is fetched between Initialize and FinishInitialization.
                var ribbon = (IRibbonExtensibility)runtime.RequestService(typeof(IRibbonExtensibility).GUID);
                string xml = ribbon.GetCustomUI("Microsoft.Word.Document");
                runtime.FinishInitialization();
                // Only a string array crosses back, since it is marshalled by value.
                var seen = new[]
                {
                    ribbon.GetType().FullName,
                    (BrataTo.Word.Globals.ThisAddIn == addIn && addIn.Application == app).ToString(),
                    (addIn.CustomTaskPanes != null).ToString(),
                    (xml != null && xml.Contains("btnQvsAddIns")).ToString(),
                    VersionGetter.Instance.OfficeApp == OfficeApp.WORD ? "WORD" : "?",
                    Directory.Exists(LoggingConfig.LogFileDirectory).ToString(),
                    (GlobalSyncContext.SynchronizationContext != null && UserSettingsRepository.Instance != null).ToString()
                };
                // Shutdown comes after every value is read, because the checks inspect state the
                // start created.
                runtime.OnShutdown();
                return seen;
            }

            private sealed class Services : IServiceProvider
            {
                private readonly object _application;
                public Services(object application) { _application = application; }
                /// <summary>
                /// Returns the application only when the requested type matches it, such as the
                /// Word Application interface, and null for any other type.
                /// </summary>
                public object GetService(Type serviceType) => serviceType.IsInstanceOfType(_application) ? _application : null;
            }
        }
    }
}
