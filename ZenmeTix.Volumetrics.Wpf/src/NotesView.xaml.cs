/*
 * Shows notes for the active prospect and for each of its zones, with a NotesView that creates its
 * own NotesViewModel. On activation it binds DataContext, builds a prospect-level notes dump for
 * every Prospect value, and feeds the zone dumps to SegmentDumps. It re-executes Invalidate on the
 * dumps when the view model's Invalidate fires or zones are added. Every subscription, including
 * each command execution, ends when the view deactivates.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows.Controls;
    using ZenmeTix.Wpf.Controls;
    using ReactiveUI;
    using ZenmeTix.Extensions;
    
    
    using ZenmeTix.Wpf;
    
    /// <summary>
    /// Gives the XAML partial class a non-generic base that carries the NotesViewModel type.
    /// </summary>
    public class NotesViewBase : ReactiveUserControl<NotesViewModel> {
        public NotesViewBase() {}
    }
    
    /// <summary>
    /// NotesView.xaml 的交互逻辑
    /// </summary>
    public partial class NotesView : NotesViewBase {
        public NotesView() {
            InitializeComponent();
            // The view model exists before activation, so the bindings below have a value as soon
            // as they attach.
            this.ViewModel = new NotesViewModel();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                // A new dump view model is built for every Prospect value. A null prospect yields
                // a dump with null notes, which covers the Metadata and ZoneList sections.
                this.WhenAnyValue(x => x.ViewModel.Prospect)
                    .Select(p => new NotesDumpViewModel(((IHasNotes)p?.Data), new [] {
                            new NotesDumpItemDefinition("Metadata", "Prospect Details"),
                            new NotesDumpItemDefinition("ZoneList", "Zones")
                        }) { EntityName = "Prospect" }
                    )
                    .BindTo(this, x => x.ProspectNotesDump.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.ZoneVms,
                    v => v.SegmentDumps.ItemsSource).DisposeWith(disposables);

                this.WhenAnyObservable(x => x.ViewModel.Invalidate)
                    .Subscribe(_ => {
                        // Executing a command yields an observable, so Subscribe is needed to run
                        // it. The subscription is tied to the activation's lifetime.
                        this.ProspectNotesDump.ViewModel.Invalidate.Execute(Unit.Default).Subscribe().DisposeWith(disposables);
                        this.ViewModel.ZoneVms.ForEach(z =>
                            z.Invalidate.Execute(Unit.Default).Subscribe().DisposeWith(disposables)
                        );
                    }).DisposeWith(disposables);

                // Any addition re-executes Invalidate on every zone dump, not only on the new
                // ones.
                this.WhenAnyObservable(x => x.ViewModel.ZoneVms.ItemsAdded)
                    .Subscribe(_ => this.ViewModel.ZoneVms.ForEach(z =>
                        z.Invalidate.Execute(Unit.Default).Subscribe().DisposeWith(disposables)
                    )).DisposeWith(disposables);
            });
        }
    }
}
