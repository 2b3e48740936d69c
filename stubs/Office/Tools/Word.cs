// Stand-in for the VSTO Word runtime (Microsoft.Office.Tools.Word): ApplicationFactory, the Document host item
// over an interop document (Disposed when the document closes, BeforeSave before it is written), its
// ControlCollection and the RichTextContentControl host control raising Added, Deleting, Entering and Exiting
// from the document's content control events.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WordApi = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
    public class ApplicationFactory : Factory
    {
        private readonly ConditionalWeakTable<WordApi.Document, Document> _documents = new ConditionalWeakTable<WordApi.Document, Document>();

        /// <summary>The one host item of an interop document.</summary>
        public Document GetVstoObject(WordApi.Document document)
            => _documents.GetValue(document ?? throw new ArgumentNullException(nameof(document)), d => new Document(d));

        public bool HasVstoObject(WordApi.Document document) => _documents.TryGetValue(document, out _);
    }

    public class SaveEventArgs : EventArgs
    {
        public SaveEventArgs(bool showSaveAsDialog, bool cancel)
        {
            ShowSaveAsDialog = showSaveAsDialog;
            Cancel = cancel;
        }

        public bool ShowSaveAsDialog { get; set; }
        public bool Cancel { get; set; }
    }

    public delegate void SaveEventHandler(object sender, SaveEventArgs e);

    public class Document
    {
        internal Document(WordApi.Document document)
        {
            InnerObject = document;
            Controls = new ControlCollection(this);
            document.BeforeSave += (ui, cancel) =>
            {
                var e = new SaveEventArgs(ui, cancel.Cancel);
                BeforeSave?.Invoke(this, e);
                cancel.Cancel = e.Cancel;
            };
            document.Closed += () =>
            {
                Controls.DisposeAll();
                Disposed?.Invoke(this, EventArgs.Empty);
            };
        }

        public WordApi.Document InnerObject { get; }
        public ControlCollection Controls { get; }
        public WordApi.Application Application => InnerObject.Application;
        public string Name => InnerObject.Name;
        public string FullName => InnerObject.FullName;
        public string Path => InnerObject.Path;
        public bool Saved { get => InnerObject.Saved; set => InnerObject.Saved = value; }
        public WordApi.WdProtectionType ProtectionType => InnerObject.ProtectionType;
        public WordApi.ContentControls ContentControls => InnerObject.ContentControls;
        public WordApi.Paragraphs Paragraphs => InnerObject.Paragraphs;
        public WordApi.Tables Tables => InnerObject.Tables;
        public WordApi.Range Content => InnerObject.Content;
        public Microsoft.Office.Core.DocumentProperties CustomDocumentProperties => InnerObject.CustomDocumentProperties;

        public event EventHandler Disposed;
        public event SaveEventHandler BeforeSave;

        public WordApi.Range Range(ref object Start, ref object End)
            => InnerObject.Range(Start == null || Start is global::System.Reflection.Missing ? 0 : Convert.ToInt32(Start),
                End == null || End is global::System.Reflection.Missing ? -1 : Convert.ToInt32(End));
    }

    public class ControlCollection
    {
        private readonly Document _document;
        private readonly Dictionary<string, RichTextContentControl> _controls = new Dictionary<string, RichTextContentControl>();

        internal ControlCollection(Document document)
        {
            _document = document;
        }

        public int Count => _controls.Count;

        public bool Contains(string name) => _controls.ContainsKey(name);

        public object this[string name] => _controls[name];

        /// <summary>Wraps an existing content control in a host control named name.</summary>
        public RichTextContentControl AddRichTextContentControl(WordApi.ContentControl contentControl, string name)
        {
            // A name already in use throws a plain ArgumentException here, where VSTO throws its
            // ControlNameAlreadyExistsException.
            if (_controls.ContainsKey(name))
                throw new ArgumentException("A control named " + name + " already exists.");
            var control = new RichTextContentControl(_document.InnerObject, contentControl, name);
            _controls.Add(name, control);
            return control;
        }

        public bool Remove(string name)
        {
            if (!_controls.TryGetValue(name, out var control))
                return false;
            _controls.Remove(name);
            control.Dispose();
            return true;
        }

        internal void DisposeAll()
        {
            var all = new List<RichTextContentControl>(_controls.Values);
            _controls.Clear();
            foreach (var c in all)
                c.Dispose();
        }
    }

    public class ContentControlAddedEventArgs : EventArgs
    {
        public ContentControlAddedEventArgs(bool inUndoRedo) { InUndoRedo = inUndoRedo; }
        public bool InUndoRedo { get; }
    }

    public class ContentControlDeletingEventArgs : EventArgs
    {
        public ContentControlDeletingEventArgs(bool inUndoRedo) { InUndoRedo = inUndoRedo; }
        public bool InUndoRedo { get; }
    }

    public class ContentControlEnteringEventArgs : EventArgs { }

    public class ContentControlExitingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class RichTextContentControl : IDisposable
    {
        private readonly WordApi.Document _document;

        internal RichTextContentControl(WordApi.Document document, WordApi.ContentControl inner, string name)
        {
            _document = document;
            InnerObject = inner;
            Name = name;
            document.ContentControlAfterAdd += OnAfterAdd;
            document.ContentControlBeforeDelete += OnBeforeDelete;
            document.ContentControlOnEnter += OnEnter;
            document.ContentControlOnExit += OnExit;
        }

        public WordApi.ContentControl InnerObject { get; }
        public string Name { get; }
        public string ID => InnerObject.ID;
        public string Tag { get => InnerObject.Tag; set => InnerObject.Tag = value; }
        public string Title { get => InnerObject.Title; set => InnerObject.Title = value; }
        public WordApi.Range Range => InnerObject.Range;
        public bool IsDisposed { get; private set; }

        public event EventHandler<ContentControlAddedEventArgs> Added;
        public event EventHandler<ContentControlDeletingEventArgs> Deleting;
        public event EventHandler<ContentControlEnteringEventArgs> Entering;
        public event EventHandler<ContentControlExitingEventArgs> Exiting;
        public event EventHandler Disposed;

        public void Delete() => InnerObject.Delete(false);

        private void OnAfterAdd(WordApi.ContentControl cc, bool inUndoRedo)
        {
            if (cc == InnerObject)
                Added?.Invoke(this, new ContentControlAddedEventArgs(inUndoRedo));
        }

        private void OnBeforeDelete(WordApi.ContentControl cc, bool inUndoRedo)
        {
            if (cc == InnerObject)
                Deleting?.Invoke(this, new ContentControlDeletingEventArgs(inUndoRedo));
        }

        private void OnEnter(WordApi.ContentControl cc)
        {
            if (cc == InnerObject)
                Entering?.Invoke(this, new ContentControlEnteringEventArgs());
        }

        private void OnExit(WordApi.ContentControl cc, ref bool cancel)
        {
            if (cc != InnerObject)
                return;
            var e = new ContentControlExitingEventArgs { Cancel = cancel };
            Exiting?.Invoke(this, e);
            cancel = e.Cancel;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            _document.ContentControlAfterAdd -= OnAfterAdd;
            _document.ContentControlBeforeDelete -= OnBeforeDelete;
            _document.ContentControlOnEnter -= OnEnter;
            _document.ContentControlOnExit -= OnExit;
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
