using System.Windows.Forms;

namespace RemediationManagerUI
{
    /// <summary>
    /// A column's filter: the text it contains, empty, or any value.
    /// </summary>
    public class Filter : Form
    {
        public enum FilterTypes { Contains, Empty, HasValue }

        private readonly RadioButton _contains = new RadioButton { Text = "Contains:", AutoSize = true };
        private readonly RadioButton _empty = new RadioButton { Text = "Is empty", AutoSize = true };
        private readonly RadioButton _hasValue = new RadioButton { Text = "Has a value", AutoSize = true };
        private readonly TextBox _value = new TextBox { Width = 220 };

        public Filter(string column, FilterTypes filterType, string value)
        {
            Text = "Filter " + column;
            Width = 320;
            Height = 220;
            StartPosition = FormStartPosition.CenterParent;
            _value.Text = value;
            (filterType == FilterTypes.Empty ? _empty : filterType == FilterTypes.HasValue ? _hasValue : _contains).Checked = true;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { _contains, _value, _empty, _hasValue });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(panel);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public FilterTypes FilterType
        {
            get { return _empty.Checked ? FilterTypes.Empty : _hasValue.Checked ? FilterTypes.HasValue : FilterTypes.Contains; }
        }

        public string FilterValue { get { return _value.Text; } }
    }
}
