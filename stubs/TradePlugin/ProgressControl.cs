// Part of the stand-in plugin assembly: the loading bar that the frame shows while the trading
// form loads.
using System.Windows.Forms;

namespace TradePlugin
{
    public class ProgressControl : UserControl
    {
        private readonly Label label = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill };

        public ProgressControl()
        {
            Controls.Add(bar);
            Controls.Add(label);
        }

        public void InitProgressCtrl()
        {
            SetProgressCtrlInfo("", 0);
        }

        public void SetProgressCtrlInfo(string text, int percent)
        {
            label.Text = text;
            bar.Value = percent < 0 ? 0 : percent > 100 ? 100 : percent;
        }
    }
}
