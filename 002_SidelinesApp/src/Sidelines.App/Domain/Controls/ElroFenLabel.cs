/*
 * Label that carries extra data for tap handlers and styling: a player guid, a public manager
 * guid, a serialized view model string and a base color. Each is exposed as a bindable property
 * whose change callback copies the new value into a plain CLR property of the same name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using System;
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenLabel : Label
    {
        public static readonly BindableProperty PlayerGuidProperty =
            BindableProperty.Create(nameof(PlayerGuid),
                typeof(Guid),
                typeof(ElroFenLabel),
                defaultValue: Guid.Empty,
                propertyChanged: PlayerGuidChanged);

        /// <summary>
        /// The CLR properties are ordinary auto-properties, not GetValue/SetValue wrappers.
        /// Bindings reach them only through these callbacks, and setting a CLR property directly
        /// leaves the bindable value unchanged.
        /// </summary>
        private static void PlayerGuidChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenLabel item)
                item.PlayerGuid = (Guid)newvalue;
        }

        public Guid PlayerGuid { get; set; }

        public static readonly BindableProperty PublicManagerGuidProperty =
            BindableProperty.Create(nameof(PublicManagerGuid),
                typeof(Guid),
                typeof(ElroFenLabel),
                defaultValue: Guid.Empty,
                propertyChanged: PublicManagerGuidChanged);

        private static void PublicManagerGuidChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenLabel item)
                item.PublicManagerGuid = (Guid) newvalue;
        }

        public Guid PublicManagerGuid { get; set; }

        /// <summary>
        /// No default is given, so VmJson stays null until a value is bound or assigned.
        /// </summary>
        public static readonly BindableProperty VmJsonProperty =
            BindableProperty.Create(nameof(VmJson),
                typeof(string),
                typeof(ElroFenLabel),
                propertyChanged: VmJsonChanged);

        private static void VmJsonChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenLabel item)
                item.VmJson = (string)newvalue;
        }

        public string VmJson { get; set; }

        /// <summary>
        /// Deserialises VmJson into T on every call through JsonTools.TryFromJson, and returns
        /// default(T), such as null for a class, when that call reports failure.
        /// </summary>
        public T GetVm<T>() =>
            JsonTools.TryFromJson<T>(VmJson, out var vm) 
                ? vm 
                : default;

        public static readonly BindableProperty BaseColorProperty =
            BindableProperty.Create(nameof(BaseColor),
                typeof(Color),
                typeof(ElroFenLabel),
                propertyChanged: BaseColorChanged);

        private static void BaseColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenLabel item)
                item.BaseColor = (Color) newvalue;
        }

        public Color BaseColor { get; set; }
    }
}
