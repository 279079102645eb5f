/*
 * Tree group node holding a display string, a path, an expandable state that raises
 * PropertyChanged, and an initially empty list of child items that it owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZenmeTix.Extensions;

namespace ZenmeTix.Wpf.Controls
{
	internal class SelectorTreeGroup : ISelectorTreeNode, INotifyPropertyChanged
	{
		private bool _IsExpanded;
		private bool _isDisposed;

		public SelectorTreeGroup(string displayString, string path)
		{
			this.DisplayString = displayString;
			this.Path = path;
			this.Children = new List<ISelectorTreeItem>();
		}

		public string DisplayString { get; }

		public string Path { get; }

		public bool IsExpanded
		{
			get => this._IsExpanded;
			set => this.MutateAndNotify(ref this._IsExpanded, value, this.RaisePropertyChanged);
		}

		public IList<ISelectorTreeItem> Children { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected Action<PropertyChangedEventArgs> RaisePropertyChanged
		{
			get
			{
				// Returns a new delegate on each read; it reads PropertyChanged when invoked, so
				// handlers added later are still called.
				return (args) =>
				{
					this.PropertyChanged?.Invoke(this, args);
				};
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls a no-op, so children are disposed at most
			// once.
			if (!this._isDisposed)
			{
				if (disposing)
				{
					// dispose managed state (managed objects)
					foreach (var child in this.Children)
						child.Dispose();
				}

				this._isDisposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
