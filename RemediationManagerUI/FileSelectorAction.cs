using System;
using System.Linq;
using System.Windows.Forms;

namespace RemediationManagerUI
{
    /// <summary>
    /// Picks the files to quarantine, delete or import, with the incident tag and (not for an
    /// import) whether to ignore the file's reputation. Files is empty when cancelled.
    /// </summary>
    public class FileSelectorAction : Form
    {
        public enum FSA_Actions { Quarantine, Delete, Import }

        private readonly FSA_Actions _action;
        private readonly ListBox _files = new ListBox { Dock = DockStyle.Fill };
        private readonly TextBox _tag = new TextBox { Dock = DockStyle.Fill };
        private readonly CheckBox _ignoreReputation = new CheckBox { Text = "Ignore reputation", AutoSize = true };
        private bool _accepted;

        public FileSelectorAction(FSA_Actions action)
        {
            _action = action;
            Text = action + " files";
            Width = 520;
            Height = 340;
            StartPosition = FormStartPosition.CenterParent;

            var add = new Button { Text = "Add files...", AutoSize = true };
            add.Click += (s, e) => AddFiles();
            var remove = new Button { Text = "Remove", AutoSize = true };
            remove.Click += (s, e) => { if (_files.SelectedIndex >= 0) _files.Items.RemoveAt(_files.SelectedIndex); };
            var ok = new Button { Text = action.ToString(), AutoSize = true, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => _accepted = true;
            var cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok, remove, add });
            var options = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            options.Controls.Add(new Label { Text = "Incident:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            options.Controls.Add(_tag, 1, 0);
            options.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            if (action != FSA_Actions.Import)
                options.Controls.Add(_ignoreReputation, 1, 1);

            Controls.Add(_files);
            Controls.Add(options);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string[] Files
        {
            get { return _accepted ? _files.Items.Cast<string>().ToArray() : new string[0]; }
        }

        public string ActionTAG { get { return _tag.Text; } }

        public bool IgnoreReputation { get { return _ignoreReputation.Checked; } }

        private void AddFiles()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Title = Text })
            {
                if (_action == FSA_Actions.Import)
                    dialog.Filter = "Quarantine archives (*.zip)|*.zip|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    foreach (var file in dialog.FileNames.Where(f => !_files.Items.Contains(f)))
                        _files.Items.Add(file);
            }
        }
    }
}
