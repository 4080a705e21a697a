using DSkin.Controls;
using System;
using System.Windows.Forms;
using DSkin.DirectUI;
using DSkin.Forms;
using Common;
namespace QuavaZa
{
    public partial class Home : DSkinForm
    {
        private void AppendLog(object o, EventArgs e)
        {
			var s = PubliConfig.LogData;
			if(s!="")
			{
				// Once the box reaches 30000 characters it is emptied before the new entry goes
				// in, so the text never grows without bound; older entries are dropped all at
				// once.
				if(this.debugTextBox.Text.Length>=30000) this.debugTextBox.Text=""; 
				// New entries go at the top, newest first, each stamped with the current time.
				this.debugTextBox.Text=DateTime.Now.ToString("HH:mm:ss")+s+"\n"+this.debugTextBox.Text;
			}
        }
        private void ShowMessageDialog(object o, EventArgs e)
        {
            FrmMessage(Language.GetMsg("Message003"), "确定后将退出此页面", false);
        }
        private void RemoveSelectedItem(object o, EventArgs e)
        {
			String title = itemListBox.SelectedItem.Text;
			// The id is the part of the entry's text before the first '-', trimmed.
			String id = title.Split('-')[0].Trim();
			foreach(var i in itemListBox.Items) {
				var item = i as DuiLabel;
				// Only the first entry with matching text is removed; the loop stops right after,
				// so the collection is not changed while it is still being iterated.
				if(item.Text == title) {
					itemListBox.Items.Remove(item);
					break;
				}
			}
			RemoveHistory(id);
			SaveHistory();
        }
        private void HomeSizeChanged(object o, EventArgs e)
        {
            ResizeDownloadItems();
            // A window manager may apply a maximize or restore after the request returns.
            LayoutControls();
        }

        private void OnMaximizeRestoreClick(object o, EventArgs e)
        {
            // A maximized form goes back to normal size and any other is maximized; the layout is
            // redone by HomeSizeChanged when the size changes.
            if (base.WindowState == FormWindowState.Maximized)
            {
                base.WindowState = FormWindowState.Normal;
            }
            else
                base.WindowState = FormWindowState.Maximized;
        }
		
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
