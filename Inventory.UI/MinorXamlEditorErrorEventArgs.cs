/*
 * Event data that carries a MinorXamlEditorErrorCause value, set once by the constructor.
 */
using System;

namespace Inventory.UI {
    public sealed class MinorXamlEditorErrorEventArgs : EventArgs {
        public MinorXamlEditorErrorEventArgs(MinorXamlEditorErrorCause cause) {
            Cause = cause;
        }

        public MinorXamlEditorErrorCause Cause { get; private set; }
    }
}
