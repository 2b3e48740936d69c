namespace BrataTo.Word.RequirementMarking
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Office.Interop.Word;
	using BrataTo.Common.RequirementMarking;
	using BrataTo.Word.ContentControls;

	/// <summary>
	/// Used to erase requirement markings in a Word document.
	/// </summary>
	internal sealed class WordMarkingEraser : IMarkingEraser
	{
		public readonly Window _window;
		public readonly RequirementBindingManager _bindingManager;


		/// <summary>
		/// Initializes a new instance of the <see cref="WordMarkingEraser"/> class.
		/// </summary>
		/// <param name="window">The current Word document being worked on.</param>
		/// <param name="bindingManager">The manager which keeps track of this document's requirement markings.</param>
		public WordMarkingEraser(Window window, RequirementBindingManager bindingManager)
		{
			_window = window ?? throw new ArgumentNullException(nameof(window));
			_bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
		}


		/// <inheritdoc/>
		public void EraseAllMarks()
		{
			// Only content controls that ContentControlType.IsUsedControl accepts are collected,
			// so any other content controls in the document are left alone.
			this.EraseContentControls(_window.Document.ContentControls.Cast<ContentControl>().Where(ContentControlType.IsUsedControl));
		}

		/// <inheritdoc/>
		public void EraseMarksById(IReadOnlyList<string> requirementIds)
		{
			// Remove the marks from the bindingmanager to make everything in the bindingmanager.content control a part of the undo.
			_bindingManager.RemoveMarks(requirementIds);
		}

		/// <inheritdoc/>
		public void EraseSelectedMarks()
		{
			Selection selection = _window.Selection;
			// When the cursor sits inside a used control, that control alone is erased; otherwise
			// every content control within the selection is passed on and filtered later.
			if (ContentControlType.IsUsedControl(selection.ParentContentControl))
			{
				this.EraseContentControls(new[] { selection.ParentContentControl });
			}
			else
			{
				this.EraseContentControls(selection.ContentControls.Cast<ContentControl>());
			}
		}

		/// <summary>
		/// Erase the given content controls from the document.
		/// </summary>
		/// <param name="contentControls">The content controls to be erased.</param>
		private void EraseContentControls(IEnumerable<ContentControl> contentControls)
		{
			// A HashSet is used because a visible-id control and its requirement control can both
			// resolve to the same requirement id, and each id should reach RemoveMarks only once.
			HashSet<string> ids = new HashSet<string>();
			foreach (ContentControl control in contentControls)
			{
				// Visible-id controls carry their requirement id in the Tag, while requirement
				// controls are keyed by their own content control ID. Controls of any other kind
				// add nothing.
				if (ContentControlType.IsVisibleId(control))
				{
					ids.Add(ContentControlType.TextIdFromVisibleIdControl(control.Tag));
				}
				else if (ContentControlType.IsRequirement(control))
				{
					ids.Add(control.ID);
				}
			}

			// Remove the marks from the bindingmanager to make everything in the bindingmanager.content control a part of the undo.
			_bindingManager.RemoveMarks(ids);
		}
	}
}
