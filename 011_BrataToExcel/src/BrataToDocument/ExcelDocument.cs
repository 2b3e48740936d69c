/*
 * Adapts an Excel workbook to the QVSDocument base so document-level operations can run against
 * it. The constructor subscribes to the name binding manager's requirement events. Additions are
 * forwarded as content-added notifications, and removals as arrays of office ids, both marked as
 * not affecting the corpus. Dispose detaches both handlers.
 */
using log4net;
using Microsoft.Office.Interop.Excel;
using BrataTo.Analysis;
using BrataTo.Common.Model;
using BrataTo.Common.BrataToDocument;
using BrataTo.Excel.Main;
using BrataTo.Excel.NamedRanges;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Excel.BrataToDocument {
	// Concrete QVSDocument, supporting document-level BrataTo operations using Excel.
	internal sealed class ExcelDocument : QVSDocument, IDisposable {
		private readonly Workbook _workbook;
		private readonly NameBindingManager _namedRangeBinding;
		private readonly ExcelHighlightingService _highlighting;
		private bool _disposedValue;
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelDocument));

		public ExcelDocument(Microsoft.Office.Tools.Excel.Workbook workbook, NameBindingManager namedRangeBinding, ExcelHighlightingService highlighting) {
			// Throws when the wrapper is null, and also when it has no inner interop workbook,
			// because the null-conditional result falls through to the throw.
			_workbook = workbook?.InnerObject ?? throw new ArgumentNullException(nameof(workbook));
			_namedRangeBinding = namedRangeBinding ?? throw new ArgumentNullException(nameof(namedRangeBinding));
			_highlighting = highlighting ?? throw new ArgumentNullException(nameof(highlighting));

			_namedRangeBinding.RequirementsAdded += NamedRangeBinding_RequirementsAdded;
			_namedRangeBinding.RequirementsRemoved += NamedRangeBinding_RequirementsRemoved;
		}

		private void NamedRangeBinding_RequirementsAdded(object sender, IReadOnlyList<DocumentRequirement> e) {
			NotifyContentAdded(e, affectsCorpus: false);
		}

		private void NamedRangeBinding_RequirementsRemoved(object sender, IReadOnlyList<Requirement> e) {
			// Only each removed requirement's OfficeId is passed on to the base notification.
			string[] officeIds = e.Select(r => r.OfficeId).ToArray();
			NotifyContentRemoved(officeIds, affectsCorpus: false);
		}

		public override string DocumentName => _workbook.Name;

		public override string ReportClientName => "EXCEL";

		public override IRequirementContent GetRequirementContent(string contentId) {
			// The content id is used as the workbook name key, with Type.Missing filling the two
			// optional lookup arguments.
			return new ExcelRequirementContent(_workbook.Names.Item(contentId, Type.Missing, Type.Missing));
		}

		public void Dispose() {
			// The flag makes repeated Dispose calls unsubscribe only once.
			if (!_disposedValue) {
				_namedRangeBinding.RequirementsAdded -= NamedRangeBinding_RequirementsAdded;
				_namedRangeBinding.RequirementsRemoved -= NamedRangeBinding_RequirementsRemoved;
				_disposedValue = true;
			}
		}
	}
}
