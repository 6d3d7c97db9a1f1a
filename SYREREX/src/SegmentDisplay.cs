/*
 * Puts a segment-style LCD value control on a COM-visible user control and exposes its display
 * settings. Every property forwards to the inner LCDValue, and each setter calls Refresh so the
 * new value or format is drawn at once. Resizing refreshes as well. The static Register method
 * registers the control as an ActiveX control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZALDEDEX;
using ZALDEDEX.WinForms;

namespace SYREREX
{
    [ClassInterface( ClassInterfaceType.None )]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(ISegmentDisplay), typeof(IAOBase))]
    [Guid( "167551B2-D3D2-4F21-B52C-C8B6EEED89B1" )]
    public class SegmentDisplay : AOControl, ISegmentDisplay
    {
        private System.ComponentModel.IContainer components;
        private ZALDEDEX.WinForms.LCDValue vd42;

        public SegmentDisplay()
        {
            InitializeComponent();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            ActiveX.RegisterControl(t, 105, OLEMISC_normal);
        }
        /// <summary>
        /// The inner control fills this one, so a resize changes its drawing area; Refresh repaints
        /// it at the new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged( e );
            Refresh();
        }

        /// <summary>
        /// Each setter assigns first and then refreshes, so the repaint already sees the new
        /// setting.
        /// </summary>
        public float Value { get { return vd42.Value; } set { vd42.Value = value; Refresh(); } }
        public ColorScheme ColorScheme { get { return vd42.ColorScheme; } set { vd42.ColorScheme = value; Refresh(); } }
        public int Digits { get { return vd42.Digits; } set { vd42.Digits = value; Refresh(); } }
        public int FixedDecimal { get { return vd42.FixedDecimal; } set { vd42.FixedDecimal = value; Refresh(); } }
        public Units Unit { get { return vd42.Unit; } set { vd42.Unit = value; Refresh(); } }
        public Exponent ShowExponent { get { return vd42.ShowExponent; } set { vd42.ShowExponent = value; Refresh(); } }
        public SignDrawing ShowSign { get { return vd42.ShowSign; } set { vd42.ShowSign = value; Refresh(); } }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The LCD value is docked to fill the control and set to grow and shrink, so it follows
        /// this control's size.
        /// </summary>
        private void InitializeComponent()
        {
            vd42 = new ZALDEDEX.WinForms.LCDValue();
            SuspendLayout();
            // 
            // vd42
            // 
            vd42.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            vd42.Dock = DockStyle.Fill;
            vd42.Location = new Point(0, 0);
            vd42.Name = "vd42";
            vd42.Size = new Size(333, 156);
            vd42.TabIndex = 0;
            // 
            // ValueDisplay
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(vd42);
            Name = "ValueDisplay";
            Size = new Size(333, 156);
            ResumeLayout(false);
        }
    }
}
