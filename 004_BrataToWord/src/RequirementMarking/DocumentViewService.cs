/*
 * Switches a Word window to normal view for marking and later restores the view type it had
 * before. SetToMarkingViewState must run first. Only one saved type is kept, so a second call
 * overwrites it with normal view.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.RequirementMarking {
    internal sealed class DocumentViewService {
        private readonly Window _window;
        private WdViewType _viewType;

        public DocumentViewService(Window window) {
            this._window = window ?? throw new ArgumentNullException(nameof(window));
        }

        internal void SetToMarkingViewState() {
            _viewType = _window.View.Type;
            _window.View.Type = WdViewType.wdNormalView;
        }

        internal void RestoreViewState() {
            _window.View.Type = _viewType;
        }
    }
}
