namespace ZenmeTix.Wpf
{
	using ZenmeTix.Extensions;
	using MaterialDesignThemes.Wpf;
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	
	public static class Workarounds
	{
		/// <summary>
		/// This is a fix for the use of a MessageBox (only when also using material-design-in-xaml) from the Splash Screen
		/// resulting in an exception being thrown by material-design-in-xaml's SnackbarMessageQueue (see
		/// https://github.com/MaterialDesignInXAML/MaterialDesignInXamlToolkit/issues/168 and
		/// https://github.com/MaterialDesignInXAML/MaterialDesignInXamlToolkit/pull/1007). A possibly better, more-thorough
		/// future fix is noted in https://github.com/MaterialDesignInXAML/MaterialDesignInXamlToolkit/issues/1137.
		/// 
		/// This should also remove the need for callers to capture the main window and use that as an owner for MessageBoxes.
		/// </summary>
		public static Window SplashScreenMessageBoxFix
		{
			get { return _SplashScreenMessageBoxFix.Value; }
		}
		/// <summary>
		/// Created on first access and then reused, so every caller gets the same one hidden window
		/// and it is shown only once.
		/// </summary>
		private static readonly Lazy<Window> _SplashScreenMessageBoxFix = new Lazy<Window>(() => createHiddenWindow());
		
		private static Window createHiddenWindow()
		{
			var hiddenWindow = new Window()
			{
				Title = "Helper Window",
				AllowsTransparency = true,
				Background = Brushes.Transparent,
				WindowStyle = WindowStyle.None,
				Top = 0,
				Left = 0,
				Width = 1,
				Height = 1,
				ShowInTaskbar = false,
			};
			// The window must be shown before it can act as a message box owner; at 1x1 at the
			// origin with a transparent background and no taskbar entry it stays invisible.
			hiddenWindow.Show();
			return hiddenWindow;
		}
		
		/// <summary>
		/// This is an ugly hack to work around an issue with material-design-in-xaml's SmartHint's hint being right-aligned in
		/// WPF. See https://github.com/MaterialDesignInXAML/MaterialDesignInXamlToolkit/issues/551.
		/// </summary>
		public static void ForceAlignAllTextBoxFloatingHints(this DependencyObject dependencyObject, HorizontalAlignment alignment)
		{
			// Only hints already in the visual tree are changed, so call this after the template
			// has been applied; textboxes created later keep their default alignment.
			var textBoxes = dependencyObject.GetVisualChildren<TextBox>();
			// Only SmartHint parts named "Hint" are touched; other SmartHint instances inside the
			// textbox keep their alignment.
			textBoxes.SelectMany(x => x.GetVisualChildren<SmartHint>()).Where(x => x.Name == "Hint").ForEach(x => x.SetValue(FrameworkElement.HorizontalAlignmentProperty, alignment));
		}
	}
}
