/*
 * Lists the minor error causes of the XAML editor; BadImageInsert is the only one.
 */
namespace Inventory.UI {
    public enum MinorXamlEditorErrorCause { BadImageInsert }
}
