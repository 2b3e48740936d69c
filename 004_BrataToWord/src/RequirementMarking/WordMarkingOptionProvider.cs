namespace BrataTo.Word.RequirementMarking
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using log4net;
	using log4net.Core;
	using Microsoft.Office.Interop.Word;
	using BrataTo.Common.RequirementMarking;
	using BrataTo.Word.ContentControls;
	using BrataTo.Word.RequirementMarking.Options;

	/// <summary>
	/// Supplies and manages the available methods for marking requirements in a Word document.
	/// </summary>
	internal sealed class WordMarkingOptionProvider : IMarkingOptionProvider, IDisposable
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(WordMarkingOptionProvider));

		private readonly Window _window;
		private readonly Application _application;
		private readonly System.Windows.Forms.IWin32Window _owningWindow;
		private readonly RequirementBindingManager _bindingManager;
		private readonly IReadOnlyList<IWordMarkingOption> _markingOptions;
		/// <summary>
		/// Runs parallel to _markingOptions: entry i holds the enabled state of option i and is
		/// only written by RefreshSelectionOptions.
		/// </summary>
		private readonly bool[] _markingOptionsEnabled;
		private bool _disposedValue;

		/// <inheritdoc/>
		public event EventHandler OptionsChanged;

		public WordMarkingOptionProvider(Window window, IReadOnlyList<IWordMarkingOption> markingOptions, System.Windows.Forms.IWin32Window owningWindow, RequirementBindingManager bindingManager)
		{
			_window = window ?? throw new ArgumentNullException(nameof(window));
			_markingOptions = markingOptions ?? throw new ArgumentNullException(nameof(markingOptions));
			_owningWindow = owningWindow;
			_bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
			_application = window.Application;
			_markingOptionsEnabled = new bool[markingOptions.Count];

			_application.WindowSelectionChange += Application_WindowSelectionChange;
			_bindingManager.RequirementBindingAfterAdd += BindingManager_RequirementBindingAfterAdd;
			_bindingManager.RequirementBindingAfterDelete += BindingManager_RequirementBindingAfterDelete;
			RefreshSelectionOptions(_window.Selection);
		}

		public void Dispose()
		{
			if (!_disposedValue)
			{
				_application.WindowSelectionChange -= Application_WindowSelectionChange;
				_bindingManager.RequirementBindingAfterAdd -= BindingManager_RequirementBindingAfterAdd;
				_bindingManager.RequirementBindingAfterDelete -= BindingManager_RequirementBindingAfterDelete;
				_disposedValue = true;
			}
		}

		#region Event Handlers
		/// <summary>
		/// Handles requirements being added to the document.
		/// </summary>
		/// <param name="requirement">The requirements that were added.</param>
		/// <param name="reason">Why the requirements were added.</param>
		private void BindingManager_RequirementBindingAfterAdd(IReadOnlyList<WordRequirementBinding> requirement, AddEventReason reason)
		{
			// The added marks become content controls, which can change whether the current
			// selection is still markable, so the options are rechecked.
			this.RefreshSelectionOptions(_window.Selection);
		}

		/// <summary>
		/// Handles a change of the selection in a Word window.
		/// </summary>
		/// <param name="selection">The new Word selection.</param>
		private void Application_WindowSelectionChange(Selection selection)
		{
			// The selection-change event is raised application-wide, so selections in other Word
			// windows are ignored for this window's options.
			if (_window.Active)
			{
				this.RefreshSelectionOptions(selection);
			}
		}

		/// <summary>
		/// Handles requirements being removed from the document.
		/// </summary>
		/// <param name="requirement">The requirements that were removed.</param>
		/// <param name="reason">Why the requirements were removed.</param>
		private void BindingManager_RequirementBindingAfterDelete(IReadOnlyList<WordRequirementBinding> requirement, DeleteEventReason reason)
		{
			this.RefreshSelectionOptions(_window.Selection);
		}

		/// <summary>
		/// Handles the triggering of an event that requires this class to recalculate what options are available.
		/// </summary>
		/// <param name="selection">The current Word selection.</param>
		private void RefreshSelectionOptions(Selection selection)
		{
			if (IsGenerallyValid(selection))
			{
				for (int i = 0; i < this.OptionCount; i++)
				{
					bool valid;
					try
					{
						// One failing option is logged and disabled rather than allowed to abort
						// the refresh for the remaining options.
						valid = _markingOptions[i].ValidForSelection(selection);
					}
					catch (Exception e)
					{
						valid = false;
						_logger.Error("An exception occured during marking option validation.", e);
					}

					_markingOptionsEnabled[i] = valid;
				}
			}
			else
			{
				// A selection inside a content control or outside the main story disables every
				// option without asking them.
				for (int i = 0; i < this.OptionCount; i++)
				{
					_markingOptionsEnabled[i] = false;
				}
			}

			// Raised after every refresh, even if no enabled state actually changed.
			this.OptionsChanged?.Invoke(this, new EventArgs());
		}
		#endregion

		#region IMarkingOptionProvider
		/// <inheritdoc/>
		public int OptionCount
		{
			get { return _markingOptions.Count; }
		}

		/// <inheritdoc/>
		public void MarkWithOption(int index)
		{
			Selection selection = _window.Selection;
			// The check is repeated here because the selection may have changed since the options
			// were last refreshed.
			if (!IsGenerallyValid(selection))
			{
				return;
			}

			IReadOnlyList<RequirementRanges> markings = _markingOptions[index].LocsToMark(_owningWindow, selection);
			// An option returns null when there is nothing to mark, and nothing is added in that
			// case.
			RequirementRanges[] locsToMark = markings?.ToArray();
			if (locsToMark != null)
			{
				// WarnIfIffy is true because this method might be called by the user using the associated button on the ribbon,
				// rather than part of a background process. In this case, whoever is working with the tool would benefit from warnings.
				_bindingManager.AddRequirements(locsToMark, warnIfIffy: true);
			}
		}

		/// <inheritdoc/>
		public bool GetEnabled(int index)
		{
			// Only the upper bound is checked, so a negative index still throws.
			if (index >= this.OptionCount)
			{
				return false;
			}

			return _markingOptionsEnabled[index];
		}

		/// <inheritdoc/>
		public string GetLabel(int index)
		{
			if (index >= this.OptionCount)
			{
				return null;
			}

			return _markingOptions[index].Label;
		}

		/// <inheritdoc/>
		public string GetTooltip(int index)
		{
			if (index >= this.OptionCount)
			{
				return null;
			}

			return _markingOptions[index].Tooltip;
		}
		#endregion

		/// <summary>
		/// Determines whether anything can actually be done with the given Selection.
		/// </summary>
		/// <param name="selection">The current Word selection.</param>
		/// <returns>True if nothing is in a content control and the Selection is from the main text story; false otherwise.</returns>
		private static bool IsGenerallyValid(Selection selection)
		{
			// The Information indexer returns an object, so it has to be cast to bool.
			return !(bool)selection.Information[WdInformation.wdInContentControl] &&   // Not in a content control
				selection.StoryType == WdStoryType.wdMainTextStory;                   // In the main document, probably (not a header, footer, or comment)
		}
	}
}
