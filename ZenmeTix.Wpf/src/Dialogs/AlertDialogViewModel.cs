/*
 * Holds the dialog's state: a title and description that raise change notifications, one button
 * entry per caption carrying its position, and an identity command that re-emits the index it is
 * executed with. For captions {"OK","Cancel"}, Cancel gets index 1, and running the command with 1
 * emits 1.
 */
namespace ZenmeTix.Wpf.Dialogs
{
	using ReactiveUI;
	using ReactiveUI.Legacy;
	using System.Linq;
	
	public class AlertDialogViewModel : ReactiveObject
	{
		private string _Title;
		private string _Description;
		public ReactiveUI.Legacy.ReactiveList<AlertDialogButtonViewModel> Buttons { get; } = new ReactiveUI.Legacy.ReactiveList<AlertDialogButtonViewModel>();
		public AlertDialogViewModel(string title, string description, string[] captions)
		{
			this.Title = title;
			this.Description = description;
			
			// Items are added silently, and Reset then raises a single reset notification instead
			// of one per button.
			using (this.Buttons.SuppressChangeNotifications())
			{
				this.Buttons.Clear();
				
				// A null captions array throws from Count, and an empty one yields no buttons.
				// Duplicate captions are told apart by their index.
				for (var b = 0; b < captions.Count(); b++)
				{
					this.Buttons.Add(new AlertDialogButtonViewModel(captions[b], b));
				}
				
				this.Buttons.Reset();
			}
			
			this.ButtonCommand = ReactiveCommand.Create<int, int>(x => x);
		}
		
		public string Title { get { return _Title; } set { this.RaiseAndSetIfChanged(ref _Title, value); } }
		
		public string Description { get { return _Description; } set { this.RaiseAndSetIfChanged(ref _Description, value); } }
		
		public ReactiveCommand<int, int> ButtonCommand { get; }
	}
	
	/// <summary>
	/// A plain data holder whose setters raise no change notification, so later edits don't reach
	/// bound UI.
	/// </summary>
	public class AlertDialogButtonViewModel
	{
		public AlertDialogButtonViewModel(string caption, int index)
		{
			this.Caption = caption;
			this.Index = index;
		}
		
		public string Caption { get; set; }
		public int Index { get; set; }
	}
}
