using System;
using System.IO;
using BrataTo.Common.Controls;
using BrataTo.Common.Debugging;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Word.Main;
using Microsoft.Office.Core;

namespace BrataTo.Word
{
    public sealed partial class ThisAddIn
    {
        private WordRibbonServiceContext _ribbonServiceContext;
        private WordAddinServiceContext _addinServiceContext;

        /// <summary>
        /// Office asks for the ribbon before Startup, and ribbon callbacks may come before it too:
        /// the environment is set up and the service contexts are built here, on the UI thread;
        /// the ribbon is the MainRibbon of the ribbon context.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.TryLoadFromBaseDirectory;
            LoggingConfig.Configure(OfficeApp.WORD);
            Directory.CreateDirectory(OfficeApp.WORD.RemoteUserFolderPath);
            UserSettingsRepository.CreateInstance(OfficeApp.WORD.RemoteUserFolderPath);
            GlobalSyncContext.Init();
            VersionGetter.Initialize(OfficeApp.WORD, Application.Version, typeof(ThisAddIn).Assembly);

            _ribbonServiceContext = new WordRibbonServiceContext(new QvsServiceProvider());
            _addinServiceContext = new WordAddinServiceContext(_ribbonServiceContext);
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
