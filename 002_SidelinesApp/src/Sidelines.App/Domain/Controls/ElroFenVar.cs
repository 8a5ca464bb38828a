/*
 * Binds a named property of the given source object to an internal BindableProperty and copies
 * each new value into Data through the change callback, so Data follows the source's
 * notifications.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenVar<T> : BindableObject
    {
        public T Data { get; set; }

        // Bind to data in another class
        private readonly BindableProperty _propData = BindableProperty.Create(
            "Data",
            typeof(T),
            typeof(ElroFenVar<T>),
            null,
            BindingMode.OneWay,
            propertyChanged: DataChanged);

        public ElroFenVar(string propertyName, INotifyPropertyChanged bindingContext)
        {
            BindingContext = bindingContext;
            // The property name is the binding path, resolved against the BindingContext set just
            // above.
            this.SetBinding(_propData, propertyName);
        }

        private static void DataChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenVar<T> view)
            {
                view.Data = (T) newvalue;
            }
        }
    }
}
