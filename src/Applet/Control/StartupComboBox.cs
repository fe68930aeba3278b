/*
 * Combo box preloaded with the Automatic, Manual and Disabled start modes, shown by their Title.
 * itemValue converts between the selection and a ServiceStartMode.
 */
using System.Windows.Forms;
using System.ServiceProcess;

namespace drabevan.EventRedirector.Applet.Control {
    class StartupComboBox : ComboBox {
        public StartupComboBox() {
            // 引数なしのコンストラクタ
            // Itemsプロパティを使って項目を追加する
            this.Items.AddRange(new StartupComboBoxItem[]{
                new StartupComboBoxItem("自動", ServiceStartMode.Automatic),
                new StartupComboBoxItem("手動", ServiceStartMode.Manual),
                new StartupComboBoxItem("無効", ServiceStartMode.Disabled),
            });
            //DisplayMemberプロパティで表示設定する
            this.DisplayMember = "Title";
        }

        /// <summary>
        /// The getter needs a selected item, because at SelectedIndex -1 the Items indexer throws.
        /// The setter selects the first item with the given mode, and a mode not in the list, such
        /// as Boot, clears the selection.
        /// </summary>
        public ServiceStartMode itemValue {
            get {
                return ((StartupComboBoxItem)Items[this.SelectedIndex]).Value;
            }
            set {
                foreach(object o in Items) {
                    if(o is StartupComboBoxItem && ((StartupComboBoxItem)o).Value == value) {
                        this.SelectedItem = o;
                        return;
                    }
                }
                this.SelectedIndex = -1;
            }
        }
    }
}
