/*
 * Wraps a ZALDEDEX.Net.WebServer in a COM-visible ActiveX control, so a COM host can set ports,
 * prefix and document root, start and stop the server, and receive its events. The constructor
 * subscribes to the server's Connect and AXTestResponse events and raises them again as the COM
 * events declared in IWebControlEvents. For a test request, the query-string pairs go to the host
 * by reference, and the response string the host fills in is sent back to the client.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using ZALDEDEX.Net;

namespace SYREREX
{
    [ComVisible(true)]
    [Guid("7AAA1232-E3DB-4268-966C-CDB9FBA3CAD6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IWebControlEvents), typeof(IWebControl))]
    public class WebControl :
        AOControl,
        IWebControl
    {
        #region COM Registration
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction()]
        public static new void Register(Type t)
        {
            ActiveX.RegisterControl(t, 103, OLEMISC_icon);
        }
        #endregion

        #region AXTestResponse
        [ComVisible(false)]
        public delegate void AXTestResponseHandler(ref string[] Keys, ref string[] Values, ref string Response);
        public event AXTestResponseHandler VBAXTestResponse;
        protected void AXTestResponse(System.Net.HttpListenerContext ctx, WebServer Server)
        {
            // With no subscriber, this returns before anything is sent to the client.
            if (VBAXTestResponse == null)
                return;
            string[] Keys = ctx.Request.QueryString.AllKeys;
            string[] Values = new string[ctx.Request.QueryString.AllKeys.Length];
            string Response = string.Empty;

            // Only the first value of each key is kept, so for ?a=1&a=2 Values[0] is "1"; Keys and
            // Values stay index-aligned.
            for (int j = 0; j < Values.Length; j++)
                Values[j] = ctx.Request.QueryString.GetValues(j)[0];

            // The host may replace any of the three arguments, but only Response is used
            // afterwards; if it is left unchanged, an empty string is sent.
            VBAXTestResponse(ref Keys, ref Values, ref Response);

            WebServer.SendString(ctx, Response);

        }
        #endregion

        #region ctor
        /// <summary>
        /// Created with the control, so the properties below can be set before Run; they forward to
        /// this server and keep no copies of their own.
        /// </summary>
        protected ZALDEDEX.Net.WebServer WebServer = new ZALDEDEX.Net.WebServer();

        public WebControl() : base()
        {
            WebServer.AXTestResponse += AXTestResponse;
            WebServer.Connect += WebServer_Connect;
        }
        #endregion

        #region Port
        public int HttpPort
        {
            get { return WebServer.Http; }
            set { WebServer.Http = value; }
        }
        public int HttpsPort
        {
            get { return WebServer.Https; }
            set { WebServer.Https = value; }
        }
        #endregion

        #region Prefix
        public string Prefix
        {
            get { return WebServer.Prefix; }
            set { WebServer.Prefix = value; }
        }
        #endregion

        #region DocumentRoot
        public string DocumentRoot
        {
            get { return WebServer.DocumentRoot; }
            set { WebServer.DocumentRoot = value; }
        }
        #endregion

        #region Methods
        public void Run()
        {
            WebServer.Run();
        }
        public void Stop()
        {
            WebServer.Stop();
        }
        #endregion

        #region Events
        [ComVisible(false)]
        public delegate void ConnectHandler();
        public event ConnectHandler Connect;

        private void WebServer_Connect(object sender, EventArgs e)
        {
            // The null-conditional call ignores a server Connect when no host handler is attached.
            Connect?.Invoke();
        }
        #endregion

        #region Control handling
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WebServer
            // 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WebServer";
            this.Size = new System.Drawing.Size(269, 92);
            this.ResumeLayout(false);
        }
        #endregion
    }

    [ComVisible(true)]
    [Guid("1D6DEAD2-BEAD-48AB-A412-30E863552060")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebControl
    {
        int HttpPort { get; set; }
        int HttpsPort { get; set; }
        string Prefix { get; set; }
        string DocumentRoot { get; set; }

        void Run();
        void Stop();
    }

    [ComVisible(true)]
    [Guid("B1BAB10D-6D1E-46B6-A708-6931B6B4DBBC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebControlEvents
    {
        /// <summary>
        /// These DispIds tie each COM event to the WebControl event of the same name, so a host can
        /// tell Connect from VBAXTestResponse.
        /// </summary>
        [DispId(1)]
        void Connect();

        [DispId(2)]
        void VBAXTestResponse(ref string[] Keys, ref string[] Values, ref string Response);
    }
}
