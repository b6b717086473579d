/*
 * The worker thread calls SetTxet and SetProgressClose. Both go through OnFormThread, which queues
 * calls until OnShown and then marshals them onto the UI thread. The timer starts in the
 * constructor and ticks every 100 ms on the UI thread. OnFormClosing passes the finish callback 0
 * or 1, depending on closedByWork.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace ECATBuilder
{
    /// <summary>
    /// Shows the progress of an upload or download running on another thread: a timer polls the
    /// value getter and closes the form at 100; the worker sets the step text and closes the form when it stops. Closing the form before the
    /// work has finished (the cancel button) hands status 1 to the finish callback, which stops it.
    /// </summary>
    public class ProgressBarForm : XtraForm
    {
        private readonly Func<int> getValue;
        private readonly Action<int> finish;
        /// <summary>
        /// Set only by SetProgressClose, just before it calls Close, so that OnFormClosing can tell
        /// a close by the work or the timer from Cancel.
        /// </summary>
        private bool closedByWork;
        /// <summary>
        /// shown and beforeShown are guarded by shownLock, because the worker may call before
        /// OnShown has run.
        /// </summary>
        private bool shown;
        private Action beforeShown;
        private readonly object shownLock = new object();
        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControl_Text;
        private ProgressBar progressBar;
        private SimpleButton simpleButton_Cancel;
        private Timer timer;
        private Infralution.Localization.CultureManager cultureManager1;

        public ProgressBarForm(string text, Func<int> getValue, Action<int> finish)
        {
            InitializeComponent();
            this.getValue = getValue;
            this.finish = finish;
            labelControl_Text.Text = text;
            timer.Start();
        }

        public void SetTxet(string text)
        {
            OnFormThread(() => labelControl_Text.Text = text);
        }

        public void SetProgressClose()
        {
            OnFormThread(() => { closedByWork = true; Close(); });
        }

        /// <summary>
        /// Runs the action on the form's thread. A call made before the form is shown (Upload starts its worker before
        /// ShowDialog) waits for Shown; a call after the form was closed (Cancel) is dropped, its window being gone.
        /// </summary>
        private void OnFormThread(Action action)
        {
            lock (shownLock)
            {
                if (!shown)
                {
                    // Delegate combination keeps call order, so queued text changes and the close
                    // run in the order they were made.
                    beforeShown += action;
                    return;
                }
            }
            // Once the form is closed, its handle is gone and the action is dropped.
            if (IsDisposed || !IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // shown is set under the lock, so any later call goes straight to BeginInvoke and
            // nothing is queued after the queue has run.
            lock (shownLock)
                shown = true;
            beforeShown?.Invoke();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The value is clamped to the bar's range; for example, 120 becomes 100 and -5 becomes
            // 0.
            progressBar.Value = Math.Max(0, Math.Min(100, getValue()));
            if (getValue() >= 100)
                SetProgressClose();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The timer stops first, so no tick runs after finish.
            timer.Stop();
            // Passes 0 when the work closed the form and 1 for any other close, such as Cancel.
            finish?.Invoke(closedByWork ? 0 : 1);
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox is off, so the Cancel button is the only user close path; its Close leaves
        /// closedByWork false.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressBarForm));
            this.labelControl_Text = new DevExpress.XtraEditors.LabelControl();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.simpleButton_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            // 
            // labelControl_Text
            // 
            this.labelControl_Text.AutoSize = false;
            this.labelControl_Text.Location = new System.Drawing.Point(12, 12);
            this.labelControl_Text.Name = "labelControl_Text";
            this.labelControl_Text.Size = new System.Drawing.Size(376, 20);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 38);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(376, 22);
            // 
            // simpleButton_Cancel
            // 
            resources.ApplyResources(this.simpleButton_Cancel, "simpleButton_Cancel");
            this.simpleButton_Cancel.Location = new System.Drawing.Point(308, 70);
            this.simpleButton_Cancel.Name = "simpleButton_Cancel";
            this.simpleButton_Cancel.Size = new System.Drawing.Size(80, 28);
            this.simpleButton_Cancel.Click += new System.EventHandler((s, e) => this.Close());
            // 
            // timer
            // 
            this.timer.Interval = 100;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // ProgressBarForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 110);
            this.ControlBox = false;
            this.Controls.Add(this.simpleButton_Cancel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelControl_Text);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressBarForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
