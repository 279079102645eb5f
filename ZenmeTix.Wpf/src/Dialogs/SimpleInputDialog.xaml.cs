/*
 * Shows a title, a prompt and an input box pre-filled with defaultInput, copying the constructor
 * arguments straight into the named XAML elements.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleInputDialog.xaml
    /// </summary>
    public partial class SimpleInputDialog : UserControl
    {
        public SimpleInputDialog(string title, string prompt, string defaultInput = null, Func<string, IEnumerable<string>> validator = null)
        {
            InitializeComponent();
            Title.Text = title;
            Prompt.Text = prompt;
            Input.Text = defaultInput;
        }
    }
}
