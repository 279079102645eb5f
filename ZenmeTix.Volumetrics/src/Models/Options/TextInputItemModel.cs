using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models.Options
{
    /// <summary>
    /// A single named pick list of string choices.
    /// </summary>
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
        /// Name and Description are copied, but Items is shared by reference, so adding or removing
        /// entries in one list changes the other too.
        /// </summary>
        public TextInputItemModel Copy()
        {
            return new TextInputItemModel
            {
                Name = Name,
                Description = Description,
                Items = Items,
            };
        }

        /// <summary>
        /// Starts empty rather than null. Being observable lets bound views follow changes to the
        /// list.
        /// </summary>
        public ObservableCollection<StringItem> Items
        {
            get;
            set;
        } = new ObservableCollection<StringItem>();
    }
}
