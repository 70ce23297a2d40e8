namespace Obvoto.BaseClasses.UI {
    /// <summary>
    /// List entry for AdvancedComboBox. Text, data and icon are fixed at construction, and only
    /// Enabled can change.
    /// </summary>
    public class AdvancedComboBoxItem {
        private string text = "";
        private object itemData;
        /// <summary>
        /// Null means no icon. The row keeps its text offset if another item has an icon.
        /// </summary>
        private System.Drawing.Icon icon;
        private bool enabled = true;
        public string Text {
            get {
                return text;
            }
        }
    
        public object ItemData {
            get {
                return itemData;
            }
        }

        /// <summary>
        /// The icon shown within the list item.
        /// </summary>
        public System.Drawing.Icon Icon {
            get {
                return icon;
            }
        }

        /// <summary>
        /// Whether the item is enabled or not.
        /// </summary>
        public bool Enabled {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }

        /// <summary>
        /// Initializes a new item with a text and the holding object.
        /// </summary>
        public AdvancedComboBoxItem(string text, object itemData, System.Drawing.Icon icon) {
            this.text = text;
            this.itemData = itemData;
            this.icon = icon;
        }

        /// <summary>
        /// The ComboBox uses this for its default item text.
        /// </summary>
        public override string ToString() {
            return text;
        }
    }
}
