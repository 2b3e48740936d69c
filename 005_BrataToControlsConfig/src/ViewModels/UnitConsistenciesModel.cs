/*
 * Describes a unit-consistency entity that holds the units in use plus a separate list of default
 * units, along with the unit records themselves. ResetUnitsDefault rebuilds the live list from
 * copies of the defaults, so later edits to live units leave the defaults untouched. Each unit
 * raises PropertyChanged for its scalar properties on real changes, and for Abbreviations whenever
 * that collection changes.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrataTo.Controls.Config.ViewModels
{
    public sealed class UnitConsistencyEntityModel : EntityViewModel
    {
        public UnitConsistencyEntityModel(Guid id, string displayName, string description) 
            : base(id, displayName, description)
        {
            Units = new ObservableCollection<UnitResourceModel>();
            DefaultUnits = new List<UnitResourceModel>();
        }

        /// <summary>
        /// Template list that ResetUnitsDefault copies from.
        /// </summary>
        public IList<UnitResourceModel> DefaultUnits { get; }

        public ObservableCollection<UnitResourceModel> Units { get; }

        public void ResetUnitsDefault()
        {
            // Clearing first means the result holds exactly one copy per default, in default
            // order, whatever Units held before.
            Units.Clear();
            foreach (var defaultUnit in DefaultUnits)
            {
                Units.Add(defaultUnit.Copy());
            }
        }
    }
    public sealed class UnitResourceModel : INotifyPropertyChanged
    {
        private string _name;
        private bool _enabled;
        private bool _isSiUnit;
        private string _type;
        private ObservableCollection<string> _abbreviations;

        public UnitResourceModel(Guid id)
        {
            Id = id;
            _abbreviations = new ObservableCollection<string>();

            Abbreviations.CollectionChanged += AbrreviationsObservable_CollectionChanged;
        }

        /// <summary>
        /// Reports any add, remove or clear of abbreviations as a change of the Abbreviations
        /// property itself.
        /// </summary>
        private void AbrreviationsObservable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(Abbreviations));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public Guid Id { get; }
        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (value!=_enabled)
                {
                    _enabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string QuantityType
        {
            get => _type;
            set
            {
                if (value != _type)
                {
                    _type = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsSiUnit
        {
            get => _isSiUnit;
            set
            {
                if (value!=_isSiUnit)
                {
                    _isSiUnit = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public ObservableCollection<string> Abbreviations
        {
            get => _abbreviations;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the PropertyChanged delegate and the
        /// abbreviations reference. The copy therefore drops the original's listeners and gets its
        /// own abbreviation list with the same strings, hooked to its own handler. Without this,
        /// edits to a copy would notify the original's listeners or change the default's
        /// abbreviations.
        /// </summary>
        internal UnitResourceModel Copy()
        {
            var copy = (UnitResourceModel)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._abbreviations = new ObservableCollection<string>(_abbreviations);
            copy._abbreviations.CollectionChanged += copy.AbrreviationsObservable_CollectionChanged;
            return copy;
        }
    }

}
