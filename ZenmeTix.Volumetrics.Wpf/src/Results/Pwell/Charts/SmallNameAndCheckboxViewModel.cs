/*
 * Holds one selectable, named entry: a Guid identity, a hex display colour, selected and header
 * flags, and an arbitrary Cargo object carried with it for the caller's use.
 */
using System;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public class SmallNameAndCheckboxViewModel : ReactiveObject
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            set { this.RaiseAndSetIfChanged(ref _Name, value); }
        }

        private Guid _Guid;
        public Guid Guid
        {
            get => _Guid;
            set { this.RaiseAndSetIfChanged(ref _Guid, value); }
        }

        /// <summary>
        /// This field default survives only when the second constructor is used. The first
        /// constructor overwrites it with its own colorHex default, "#FFFFFF".
        /// </summary>
        private string _ColorHex = "#BBBBBB";
        public string ColorHex
        {
            get => _ColorHex;
            set { this.RaiseAndSetIfChanged(ref _ColorHex, value); }
        }


        public bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set { this.RaiseAndSetIfChanged(ref _IsSelected, value); }
        }

        private bool _IsHeader;
        public bool IsHeader
        {
            get => _IsHeader;
            set { this.RaiseAndSetIfChanged(ref _IsHeader, value); }
        }
        public object Cargo { get; set; }

        /// <summary>
        /// A string passed as the third argument binds here, because string is more specific than
        /// object, and becomes the colour rather than the cargo.
        /// </summary>
        public SmallNameAndCheckboxViewModel(string name, Guid guid, string colorHex = "#FFFFFF", object cargo = null)
        {
            Name = name;
            Guid = guid;
            ColorHex = colorHex;
            Cargo = cargo;
        }

        /// <summary>
        /// Leaves ColorHex at its field default of "#BBBBBB".
        /// </summary>
        public SmallNameAndCheckboxViewModel(string name, Guid guid, object cargo = null)
        {
            Name = name;
            Guid = guid;
            Cargo = cargo;
        }
    }
}
