using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZALDEDEX.IO;

namespace ZALDEDEX.WinForms
{
    /// <summary>
    /// Text view of an IO component: a title line and the component's last reading. While the timer
    /// is enabled it takes a reading of the connected component every TimerInterval ms (but not
    /// more often than every DataRefreshMinTime ms), shows it and raises DataAvailable.
    /// </summary>
    public class IOCVTextOnly : UserControl
    {
        private readonly Label lblTitle;
        private readonly Label lblValue;
        private readonly Timer timer;
        private DateTime lastData = DateTime.MinValue;

        public event EventHandler DataAvailable;

        public IOCVTextOnly()
        {
            lblTitle = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 16, Name = "lblTitle" };
            lblValue = new Label { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, Name = "lblValue" };
            Controls.Add(lblValue);
            Controls.Add(lblTitle);
            timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => RefreshData();
        }

        public string Title { get { return lblTitle.Text; } set { lblTitle.Text = value; } }

        /// <summary>
        /// Number of values shown of a reading that holds several (an array); 0 shows all.
        /// </summary>
        public int Elements { get; set; }

        public IComponent IOComponent { get; set; }

        public int TimerInterval { get { return timer.Interval; } set { timer.Interval = value; } }

        /// <summary>
        /// Shortest time between two readings in ms.
        /// </summary>
        public int DataRefreshMinTime { get; set; }

        public bool TimerEnabled { get { return timer.Enabled; } set { timer.Enabled = value; } }

        /// <summary>
        /// The text shown for the last reading.
        /// </summary>
        public string ValueText => lblValue.Text;

        /// <summary>
        /// Takes a reading of the connected component and shows it; a failed reading shows its
        /// error message.
        /// </summary>
        public void RefreshData()
        {
            var component = IOComponent;
            if (component == null || component.ConnectionState != ConnectionState.Connected) return;
            if ((DateTime.Now - lastData).TotalMilliseconds < DataRefreshMinTime) return;
            lastData = DateTime.Now;
            Response r;
            try { r = component.GetDataGeneric(); }
            catch (Exception ex)
            {
                lblValue.Text = ex.Message;
                return;
            }
            lblValue.Text = Format(r?.DataObj);
            DataAvailable?.Invoke(this, EventArgs.Empty);
        }

        private string Format(object data)
        {
            if (data == null) return string.Empty;
            if (data is string s) return s;
            if (data is IEnumerable e)
            {
                var items = e.Cast<object>();
                if (Elements > 0) items = items.Take(Elements);
                return string.Join("; ", items.Select(o => Convert.ToString(o, CultureInfo.CurrentCulture)));
            }
            return Convert.ToString(data, CultureInfo.CurrentCulture);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
