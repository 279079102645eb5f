/*
 * A named, described list of StringItem entries for text inputs, with a copy method that
 * duplicates both the list and each entry in it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ZenmeTix.Volumetrics.Models.Options
{
    public class TextInputItemModel : INotifyPropertyChanged
    {
        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                return args => PropertyChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Items is copied entry by entry, so adding, removing or editing entries in one list leaves
        /// the other alone.
        /// </summary>
        public TextInputItemModel Copy()
        {
            // Name and Description are assigned directly. Items must be non-null when Copy runs,
            // because Select is called on it.
            return new TextInputItemModel
            {
                Name = Name,
                Description = Description,
                Items = new ObservableCollection<StringItem>(Items.Select(x => new StringItem(x.Value))),
            };
        }

        /// <summary>
        /// Items starts as an empty collection, so a new model can be copied or added to without
        /// any setup.
        /// </summary>
        public ObservableCollection<StringItem> Items
        {
            get;
            set;
        } = new ObservableCollection<StringItem>();
    }
}
