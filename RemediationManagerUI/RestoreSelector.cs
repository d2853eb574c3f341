using System;
using System.Windows.Forms;

namespace RemediationManagerUI
{
    /// <summary>
    /// Asks where to restore: the original path (RestoreFile with empty text) or a chosen folder.
    /// </summary>
    public class RestoreSelector : Form
    {
        private readonly RadioButton _original = new RadioButton { Text = "Restore to the original location", AutoSize = true, Checked = true };
        private readonly RadioButton _custom = new RadioButton { Text = "Restore to this folder:", AutoSize = true };
        private readonly TextBox _folder = new TextBox { Width = 300 };

        public event EventHandler<TextArgs> RestoreFile;

        public RestoreSelector()
        {
            Text = "Restore";
            Width = 460;
            Height = 200;
            StartPosition = FormStartPosition.CenterParent;
            var browse = new Button { Text = "...", AutoSize = true };
            browse.Click += (s, e) => Browse();
            var ok = new Button { Text = "Restore", AutoSize = true, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => OnRestoreFile(_custom.Checked ? _folder.Text : string.Empty);
            var cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            var folderRow = new FlowLayoutPanel { AutoSize = true };
            folderRow.Controls.AddRange(new Control[] { _folder, browse });
            panel.Controls.AddRange(new Control[] { _original, _custom, folderRow });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(panel);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Opens the dialog with the custom folder chosen.
        /// </summary>
        public void SetCustomRestore()
        {
            _custom.Checked = true;
        }

        private void Browse()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _folder.Text = dialog.SelectedPath;
                    _custom.Checked = true;
                }
            }
        }

        private void OnRestoreFile(string folder)
        {
            var handler = RestoreFile;
            if (handler != null)
                handler(this, new TextArgs(folder));
        }
    }
}
