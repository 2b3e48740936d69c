using System;
using System.IO;
using BrataTo.Common.Controls;
using BrataTo.Common.Debugging;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Excel.Main;
using Microsoft.Office.Core;

namespace BrataTo.Excel
{
    public sealed partial class ThisAddIn
    {
        private ExcelRibbonServiceContext _ribbonServiceContext;
        private ExcelAddinServiceContext _addinServiceContext;

        /// <summary>
        /// Office asks for the ribbon before Startup, and ribbon callbacks may come before it too:
        /// the environment is set up (logging with the telemetry log, user settings) and the
        /// service contexts are built here, on the UI thread; the ribbon is the MainRibbon of the
        /// ribbon context.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.TryLoadFromBaseDirectory;
            LoggingConfig.Configure(OfficeApp.EXCEL);
            Directory.CreateDirectory(OfficeApp.EXCEL.RemoteUserFolderPath);
            UserSettingsRepository.CreateInstance(OfficeApp.EXCEL.RemoteUserFolderPath);
            GlobalSyncContext.Init();
            VersionGetter.Initialize(OfficeApp.EXCEL, Application.Version, typeof(ThisAddIn).Assembly);

            _ribbonServiceContext = new ExcelRibbonServiceContext(new QvsServiceProvider());
            _addinServiceContext = new ExcelAddinServiceContext(_ribbonServiceContext);
            return _ribbonServiceContext.GetRequired<IRibbonExtensibility>();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            _addinServiceContext?.Dispose();
            _ribbonServiceContext?.Dispose();
        }

        private void InternalStartup()
        {
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }
}
