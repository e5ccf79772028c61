/*
 * Supplies a display name to XAML markup by passing the PropertyName to DisplayNameFor on the
 * given Type.
 */
using System;
using System.Windows.Markup;
using Inventory.Common.Extensions;

namespace Inventory.Program.Extensions
{
    public class DisplayNameExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Type.DisplayNameFor(PropertyName);
        }

        public Type Type { get; set; }

        public string PropertyName { get; set; }
    }
}
