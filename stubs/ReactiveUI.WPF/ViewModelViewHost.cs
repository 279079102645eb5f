// Stand-in for ReactiveUI.WPF's ViewModelViewHost (not served by the registry): shows the view that
// the view locator finds for the view model it is given.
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

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        void ShowViewFor(object viewModel)
        {
            if (viewModel == null) {
                Content = null;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel)
                       ?? throw new InvalidOperationException($"No view is registered for {viewModel.GetType().FullName}.");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
