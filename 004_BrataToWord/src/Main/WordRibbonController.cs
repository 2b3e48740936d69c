/*
 * Word-specific ribbon controller that resolves the document, requirements model and view service
 * from the service context held by the base class, and implements export, the marked-requirement
 * count, background toggling and automatic requirement finding. It listens for the document
 * service context's Disposed event to tear itself down through Destroy, and removes that handler
 * in InnerDispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using BrataTo.Analysis;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Model;
using BrataTo.Core;
using BrataTo.Word.Exporter;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.RequirementMarking.Finder;

namespace BrataTo.Word.Main
{
  /// <summary>
  /// Controls the behavior of the Word add-in's command bar.
  /// </summary>
  internal sealed class WordRibbonController : RibbonController
  {
    private readonly WordDocumentServiceContext _documentServiceContext;
    private readonly WordWindowServiceContext _windowServiceContext;
    private readonly DocumentViewService _viewService;
    private readonly Microsoft.Office.Tools.Word.Document _document;
    private readonly RequirementsModel<WordRequirementBinding> _model;

    /// <summary>
    /// Initialize the Word ribbon controller.
    /// </summary>
    /// <param name="contextId">Identifier int of the context in which the user control is shown.</param>
    /// <param name="documentId">Identifier string of the specific document being shown.</param>
    /// <param name="documentServiceContext">The WordDocumentServiceContext associated with the documentId.</param>
    /// <param name="windowServiceContext">The shared WordWindowServiceContext.</param>
    public WordRibbonController(int contextId, string documentId, WordDocumentServiceContext documentServiceContext, WordWindowServiceContext windowServiceContext)
    : base(contextId, documentId, windowServiceContext)
    {
      _documentServiceContext = documentServiceContext ?? throw new ArgumentNullException(nameof(documentServiceContext));
      _windowServiceContext = windowServiceContext ?? throw new ArgumentNullException(nameof(windowServiceContext));

      // Construction depends on the context already holding a document, a requirements model and a
      // view service.
      _document = _serviceContext.GetRequired<Microsoft.Office.Tools.Word.Document>();
      _model = _serviceContext.GetRequired<RequirementsModel<WordRequirementBinding>>();
      _viewService = _serviceContext.GetRequired<DocumentViewService>();

      // Ties this controller's lifetime to the document context.
      _documentServiceContext.Disposed += DocumentServiceContext_Disposed;
    }

    private void DocumentServiceContext_Disposed() => Destroy();

    public override void Export(IWin32Window owner = null)
    {
      // Export does nothing for a document protected as read-only; otherwise the dialog uses the
      // given owner, or _owningWindow when owner is null.
      if (_document.ProtectionType != Microsoft.Office.Interop.Word.WdProtectionType.wdAllowOnlyReading)
        ExportDialog.Show(_document, owner ?? _owningWindow);
    }

    /// <summary>
    /// Reports the number of entries in the requirements model.
    /// </summary>
    public override int MarkedRequirementCount => _model.Count;

    public override void ToggleMarkBackground(bool enabled)
    {
      // After storing the setting, the current selection's highlighting is reapplied so the change
      // shows at once.
      _settingsModel.BackgroundColorEnabled = enabled;
      RestoreSelectedReqHighlight();
    }

    /// <summary>
    /// Does nothing unless a requirement is selected and the current analysis results hold an entry
    /// with the same OfficeId; then it reselects that requirement in the quality result control and
    /// reruns its highlighting command.
    /// </summary>
    public void RestoreSelectedReqHighlight()
    {
      Requirement selectedReq = _mainUserControl.SelectionProvider.Selection;
      if (selectedReq != null)
      {
        AnalyzedRequirement analyzedReq = _mainUserControl.AnalysisResultMgr.AnalysisResults.AnalyzedRequirements
          .FirstOrDefault(r => r.Requirement.OfficeId == selectedReq.OfficeId);
        if (analyzedReq != null)
        {
          _mainUserControl.qualityAnalysisResultControl.ReselectRequirement(selectedReq);
          _mainUserControl.qualityAnalysisResultControl.ExecuteAnalyzedRequirementHighlightingCommand(analyzedReq);
        }
      }
    }

    public override void FindRequirements()
    {
      // The full requirement list from the model is handed to the progress dialog.
      var unboundReqs = _model.GetAllRequirements();
      var reqMarker = ServiceContextUtilities.CreateInstance<RequirementMarker>(_serviceContext.ServiceProvider);
      // The finder is built from the same service provider and gets the marker as an extra
      // constructor argument.
      var autoFinder = ServiceContextUtilities.CreateInstance<AutoFinder>(_serviceContext.ServiceProvider, reqMarker);

      bool? success = AutoFindProgressDialog.Show(_document, unboundReqs, autoFinder, _viewService, _owningWindow);

      // EnsureContext is called again after each modal dialog returns.
      GlobalSyncContext.EnsureContext();

      // GetValueOrDefault treats a null result as false, so the follow-up dialog appears only on
      // an explicit true and when the setting allows it.
      if (success.GetValueOrDefault() && WordSystemSettings.Default.ShowAfterAutofindMsgDialog)
      {
        AfterAutoFindDialog.Show(autoFinder.RequirementsWereFound, _owningWindow);
        GlobalSyncContext.EnsureContext();
      }
    }

    protected override void InnerDispose()
    {
      // Removes the handler so a later Disposed event no longer reaches this controller, then lets
      // the base class finish disposal.
      _documentServiceContext.Disposed -= DocumentServiceContext_Disposed;
      base.InnerDispose();
    }
  }
}
