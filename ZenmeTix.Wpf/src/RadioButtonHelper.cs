/*
 * Ties a group of WPF radio buttons to one value of type TValue, in both directions. Buttons are
 * first registered with their values. Bind then stores a setter and subscribes to the source
 * observable, checking the button that matches each incoming value. When a button becomes checked,
 * its handler passes that button's value to the setter. Register throws once Bind has run, and
 * checking a registered button before Bind throws.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using ZenmeTix.Helpers;

using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf
{
    public class RadioButtonHelper<TValue>
    {
        private readonly Dictionary<RadioButton, TValue> radioButtonValues;
        private readonly Dictionary<TValue, RadioButton> valueRadioButtons;
        private readonly string groupName;

        private RadioButton defaultRadioButton = null;
        private Action<TValue> setter;

        public RadioButtonHelper(string groupName = null)
        {
            radioButtonValues = new Dictionary<RadioButton, TValue>();
            valueRadioButtons = new Dictionary<TValue, RadioButton>();
            // Without a given name, a fresh GUID keeps this group's buttons from being mutually
            // exclusive with the buttons of other groups.
            this.groupName = groupName ?? Guid.NewGuid().ToString();
        }

        public void Register(RadioButton radioButton, TValue value)
        {
            Ensure.ArgumentNotNull(value, "value");

            if(setter != null)
            {
                throw new ApplicationException("Register must not be called after Bind!");
            }

            // The first registered button becomes the fallback for values that match no button. A
            // repeated button or value makes Dictionary.Add throw.
            defaultRadioButton = defaultRadioButton ?? radioButton;
            radioButtonValues.Add(radioButton, value);
            valueRadioButtons.Add(value, radioButton);
            radioButton.Checked += RadioButton_CheckedChanged;
            radioButton.GroupName = groupName;
        }

        public IDisposable Bind(IObservable<TValue> observable, Action<TValue> setter)
        {
            Ensure.ArgumentNotNull(observable, "observable");
            Ensure.ArgumentNotNull(setter, "setter");

            this.setter = setter;

            return observable.Subscribe(value => ValueChanged(value));
        }

        private void ValueChanged(TValue value)
        {
            RadioButton radioButton;
            if(valueRadioButtons.TryGetValue(value, out radioButton))
            {
                radioButton.IsChecked = true;
                return;
            }

            // An unknown value checks the first registered button. That button's Checked handler
            // then passes its own value to the setter, so the source is overwritten with the
            // fallback value.
            defaultRadioButton.IsChecked = true;
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = sender as RadioButton;
            if(radioButton == null)
            {
                return;
            }

            if(radioButton.IsChecked == false)
            {
                return;
            }

            TValue value;
            if(radioButtonValues.TryGetValue(radioButton, out value))
            {
                if(setter == null)
                {
                    throw new ApplicationException("Bind has not been called!");
                }

                setter(value);
            }
        }
    }
}
