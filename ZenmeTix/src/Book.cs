using System;
using System.ComponentModel;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix
{
    [JsonObject(IsReference = true)]
    public abstract class Book<T> : IBook where T : IBook
    {
        public abstract T Copy();
        public abstract ValidationResult Validate();

        #region Properties

        public string Name
        {
            get { return _Name; }
            set { this.MutateAndNotify(ref _Name, value, RaisePropertyChanged); }
        }
        private string _Name;


        public string Abbreviation
        {
            get { return _Abbreviation; }
            set { this.MutateAndNotify(ref _Abbreviation, value, RaisePropertyChanged); }
        }
        private string _Abbreviation;

        public int Index
        {
            get { return _Index; }
            set { this.MutateAndNotify(ref _Index, value, RaisePropertyChanged); }
        }
        private int _Index = 100; // 100 is default.

        [JsonProperty]
        public virtual string Description
        {
            get { return _Description; }
            set { this.MutateAndNotify(ref _Description, value, RaisePropertyChanged); }
        }
        private string _Description;


        [JsonProperty]
        public Guid Uid { get; protected set; }

        protected Book(string name, IPortfolio portfolio, Guid? uid = null)
        {
            Name = name;
            Portfolio = portfolio;

            ColorHex = "#eee";
            IsActive = true;
            Uid = uid ?? Guid.NewGuid();

            Notes = new NoteCollection();
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                this.MutateAndNotify(ref _IsActive, value, RaisePropertyChanged);
                if (!value)
                {
                    ScenarioWeighting = 0;
                }
            }
        }

        private bool _IsActive;

        public string ColorHex
        {
            get { return _ColorHex; }
            set { this.MutateAndNotify(ref _ColorHex, value, RaisePropertyChanged); }
        }
        private string _ColorHex;

        public double ScenarioWeighting
        {
            get { return _ScenarioWeighting; }
            set { this.MutateAndNotify(ref _ScenarioWeighting, value, RaisePropertyChanged); }
        }
        private double _ScenarioWeighting;



        [JsonIgnore]
        public IPortfolio Portfolio { get; protected set; }

        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public INoteCollection Notes { get; private set; }

        public void SetPortfolio(IPortfolio portfolio)
        {
            Portfolio = portfolio;
        }

        public void RegenerateGuid()
        {
            Uid = Guid.NewGuid();
        }
        #endregion

        IBook ICopiesByValue<IBook>.Copy()
        {
            return Copy();
        }

        /// <summary>
        /// Helper function that be used in derived class Copy() to copy all values of this base.
        /// </summary>
        protected void SyncBaseProperties(T source)
        {
            Name = source.Name;
            Uid = source.Uid;
            IsActive = source.IsActive;
            ColorHex = source.ColorHex;
            ScenarioWeighting = source.ScenarioWeighting;
            var sourceBook = (object)source as Book<T>;
            if (sourceBook != null)
            {
                Description = sourceBook.Description;
                Abbreviation = sourceBook.Abbreviation;
                Index = sourceBook.Index;
            }
            
            Portfolio = source.Portfolio;
            Notes = source.Notes.Copy();
        }

        #region Overrides

        public override string ToString()
        {
            return Name ?? "";
        }

        #endregion


        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => (args) => PropertyChanged?.Invoke(this, args);
        #endregion
    }
}
