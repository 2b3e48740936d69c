using System;
using BrataTo.Common.Controls;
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
        /// Office asks for the ribbon before Startup: the service contexts are built here, on the
        /// UI thread, and the ribbon is the MainRibbon of the ribbon context.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            GlobalSyncContext.Init();
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.TryLoadFromBaseDirectory;
            VersionGetter.Initialize(OfficeApp.EXCEL, Application.Version, typeof(ThisAddIn).Assembly);
            UserSettingsRepository.CreateInstance(OfficeApp.EXCEL.RemoteUserFolderPath);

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
