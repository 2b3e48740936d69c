/*
 * Base for configurable entities that carries an identifier, a display name and a description
 * fixed at construction, plus an Enabled flag that raises PropertyChanged only when its value
 * really changes. Derived types call NotifyPropertyChanged with no argument from a property
 * setter, so the caller's member name becomes the property name.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Controls.Config.ViewModels
{
    public abstract class EntityViewModel : INotifyPropertyChanged
    {
        #region Private fields 
        private bool _enabled;
        #endregion

        protected EntityViewModel(Guid id, string displayName, string description)
        {
            Id = id;
            // A null name or description throws here, so neither property is ever null after
            // construction.
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        #region Public properties
        public Guid Id { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value!=_enabled)
                {
                    _enabled = value;
                    NotifyPropertyChanged();
                }   
            }
        }
        #endregion

        #region Public Events 
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
