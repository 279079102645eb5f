// Stand-in for ReactiveUI.WPF's ViewModelViewHost (not served by the registry): shows the view that
// the view locator finds for the view model it is given, or DefaultContent while it has none.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    public class ViewModelViewHost : ContentControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(object), typeof(ViewModelViewHost),
                                        new PropertyMetadata(null, (d, e) => ((ViewModelViewHost)d).ShowViewFor(e.NewValue)));

        public static readonly DependencyProperty DefaultContentProperty =
            DependencyProperty.Register(nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost),
                                        new PropertyMetadata(null, (d, e) => ((ViewModelViewHost)d).ShowDefaultContent()));

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public object DefaultContent
        {
            get => GetValue(DefaultContentProperty);
            set => SetValue(DefaultContentProperty, value);
        }

        void ShowDefaultContent()
        {
            if (ViewModel == null) {
                Content = DefaultContent;
            }
        }

        /// <summary>
        /// Resolves the view without a contract, unlike ReactiveUI's ViewModelViewHost, whose
        /// ViewContract property is passed to the view locator.
        /// </summary>
        void ShowViewFor(object viewModel)
        {
            if (viewModel == null) {
                Content = DefaultContent;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel)
                       ?? throw new InvalidOperationException($"No view is registered for {viewModel.GetType().FullName}.");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
