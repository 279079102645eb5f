/*
 * Extension helpers that let property setters on ObservableObject subclasses update a backing
 * field and raise PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZenmeTix.Volumetrics 
{
    public static class ObservableObjectExtensions
    {

        public static void RaiseAndSetIfChanged<TObj, TRet>(this TObj This, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
            where TObj : ObservableObject
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            // Default equality decides here: setting 5 over 5 returns silently, while 5 to 7
            // stores 7 first so handlers read the new value.
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
                return;

            backingField = newValue;

            This.RaisePropertyChanged(propertyName);

        }


        public static void RaisePropertyChanged<TObj, TRet>(this TObj This, [CallerMemberName] string propertyName = null)
            where TObj : ObservableObject
        {

            This.RaisePropertyChanged(propertyName);

        }

    }

}
