/*
 * Borderless, fixed-size setup window that hosts a WebBrowser page. It becomes visible once the
 * page loads or a two-second timer fires, whichever comes first. The page URL is built from build
 * config, UI language, DPI, browser size and OS version. Navigation outside the configured API URL
 * is cancelled and opened externally. On document completion an InstallerBridge is attached for
 * script calls, and the page's handleReady answer picks the browser view or an error view with
 * retry, manual download and cancel. User closes ask for confirmation; CloseForm closes without
 * asking.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

public partial class SetupForm : Form
{
    private const int WM_NCHITTEST = 0x84;
    private const int WM_NCLBUTTONDBLCLK = 0xA3;
    private const int HTCLIENT = 1;
    private const int HTCAPTION = 2;
    /// <summary>
    /// Built in the static constructor with OS version and brand appended. It is passed to each
    /// bridge and reused by the manual download.
    /// </summary>
    private readonly static string SetupUrl;
    /// <summary>
    /// Milliseconds before the window is shown even if the page has not finished loading.
    /// </summary>
    private const int InterfaceDelay = 2000;
    private readonly string _webUrl;
    private readonly BuildConfig _config;
    private IContainer components;
    private WebBrowser webBrowser;
    private PictureBox loadingPictureBox;
    private Label errorLabel;
    private Button retryButton;
    private Button manualDownloadButton;
    private PictureBox errorPictureBox;
    private LinkLabel linkCancel;

    static SetupForm()
    {
        SetupUrl = "https://api.vendor.example/client/download";
        SetupUrl += string.Format("?osVersion={0}&brand={1}", Environment.OSVersion.Version, BrandConstants.BrandKey);
    }
    /// <summary>
    /// While true, SetVisibleCore keeps the window hidden whatever visibility is requested.
    /// </summary>
    private bool _loading = true;
    public SetupForm()
    {
        Icon = Resources.AppIcon;
        InitializeComponent();
        Text = LocalizedStrings.BrandSetupKey.Replace(":brand", BrandConstants.BrandName);

        NativeMethods.CornerPreference attributeArg = NativeMethods.CornerPreference.Round;
        // A nonzero result means the rounded-corner preference was not applied. The window is then
        // clipped to a region with 20-pixel corner ellipses instead.
        if (NativeMethods.DwmSetWindowAttribute(Handle, NativeMethods.DwmWindowAttribute.WindowCornerPreference, ref attributeArg, sizeof(uint)) != 0)
        {
            Region = Region.FromHrgn(NativeMethods.CreateRoundRectRgn(0, 0, Width, Height, 20, 20));
        }

        retryButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(20, 20, 20);
        retryButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(40, 40, 40);

        manualDownloadButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(20, 20, 20);
        manualDownloadButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(40, 40, 40);

        errorLabel.Text = LocalizedStrings.ConnectionErrorKey.Replace(":brand", BrandConstants.BrandName);
        retryButton.Text = LocalizedStrings.RetryKey;
        manualDownloadButton.Text = LocalizedStrings.ManualDownloadKey;
        linkCancel.Text = LocalizedStrings.CancelKey;
        float dpiX;
        using (var gr = CreateGraphics())
        {
            dpiX = gr.DpiX;
        }
        var width = webBrowser.Size.Width;
        var height = webBrowser.Size.Height;
        var osVersion = Environment.OSVersion.Version.ToString();

        _config = BuildConfig.LoadFromExecutable();
        // BuildId is sent as the token parameter, and dpi is the horizontal DPI read above.
        _webUrl = string.Format("{0}/client/setup?token={1}&lang={2}&dpi={3}&width={4}&height={5}&osVersion={6}&brand={7}", _config.ApiUrl, _config.BuildId, LocalizedStrings.GetUiLanguage(), dpiX, width, height, osVersion, BrandConstants.BrandKey);
        webBrowser.Navigate(_webUrl);

        DelayedAction(InterfaceDelay, ShowForm);
    }

    private void DelayedAction(double delay, Action action)
    {
        // Elapsed fires on a thread-pool thread, so the action is marshalled to the UI thread with
        // BeginInvoke. The timer stops and disposes itself, so it fires once.
        var timer = new System.Timers.Timer(delay);
        timer.Elapsed += delegate(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            timer = null;
            BeginInvoke(action);
        };
        timer.Start();
    }
    protected override void WndProc(ref Message m)
    {
        // Swallowing non-client double-clicks stops the caption behaviour below from maximizing or
        // restoring the window.
        if (m.Msg == WM_NCLBUTTONDBLCLK)
        {
            m.Result = IntPtr.Zero;
            return;
        }

        base.WndProc(ref m);

        // Treating client hits as caption hits lets the user drag the borderless window from any
        // area not covered by a child control.
        if (m.Msg == WM_NCHITTEST && m.Result == (IntPtr)HTCLIENT)
        {
            m.Result = (IntPtr)HTCAPTION;
        }
    }

    protected override void SetVisibleCore(bool value)
    {
        base.SetVisibleCore(value && !_loading);
    }

    void Form_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Only user closes prompt. Yes lets the close proceed; No or Cancel keeps the form open.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            if (MessageBox.Show(this, LocalizedStrings.ConfirmCancelKey, LocalizedStrings.BrandSetupKey.Replace(":brand", BrandConstants.BrandName), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                e.Cancel = true;
            }
        }
    }

    internal void CloseForm()
    {
        this.FormClosing -= new FormClosingEventHandler(Form_FormClosing);
        Close();
    }

    private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
        // Blocks further navigation once the page has loaded. Retry re-enables it before
        // navigating again.
        webBrowser.AllowNavigation = false;

        // A fresh bridge for each completed document, so install state starts over after a retry.
        webBrowser.ObjectForScripting = new InstallerBridge(this, webBrowser, SetupUrl);

        object readyResult = webBrowser.Document.InvokeScript("handleReady");
        // Anything but a boolean true, including null, counts as not ready.
        bool isReady = readyResult is bool && (bool)readyResult;

        // Also shows the window when the page completes before the delay timer fires.
        _loading = false;
        Visible = true;

        if (CheckIEVersion() && isReady)
        {
            ShowWebBrowser();
        }
        else
        {
            ShowErrorInterface();
        }
    }

    private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
    {
        // Prefix check against the configured API URL; any other address is opened externally
        // instead.
        if (!e.Url.ToString().StartsWith(_config.ApiUrl))
        {
            e.Cancel = true;
            OpenUrl(e.Url.ToString());
        }
    }

    private bool CheckIEVersion()
    {
        // Below major version 11 the error view is shown even if the page reported ready.
        return (webBrowser.Version.Major >= 11);
    }

    private void ShowLoadingInterface()
    {
        webBrowser.Visible = false;
        AutoScaleMode = AutoScaleMode.None;
        SetControlsVisibility(false);
        loadingPictureBox.Visible = true;
    }

    private void ShowWebBrowser()
    {
        AutoScaleMode = AutoScaleMode.None;
        loadingPictureBox.Visible = false;
        SetControlsVisibility(false);
        webBrowser.Visible = true;
    }

    private void ShowErrorInterface()
    {
        webBrowser.Visible = false;
        AutoScaleMode = AutoScaleMode.None;
        loadingPictureBox.Visible = false;
        SetControlsVisibility(true);
    }

    private void SetControlsVisibility(bool isVisible)
    {
        errorPictureBox.Visible = isVisible;
        errorLabel.Visible = isVisible;
        retryButton.Visible = isVisible;
        manualDownloadButton.Visible = isVisible;
        linkCancel.Visible = isVisible;

        // Focusing Retry lets Enter trigger it straight away.
        if (isVisible)
            retryButton.Focus();
    }

    private void RetryButton_Click(object sender, System.EventArgs e)
    {
        ShowLoadingInterface();
        // DocumentCompleted disabled navigation, so it must be re-allowed before navigating again.
        webBrowser.AllowNavigation = true;
        webBrowser.Navigate(_webUrl);
    }

    private void ManualDownloadButton_Click(object sender, EventArgs e)
    {
        // The token is saved first so the resulting init status can be appended to the URL, along
        // with the browser's major version.
        InstallerBridge.SaveInstallerToken(_config.BuildId);
        OpenUrl(SetupUrl + "&src=stub-error&init=" + InstallerBridge.GetInitStatus() + "&ie=" + webBrowser.Version.Major);
    }

    public void OpenUrl(string url)
    {
        // Only https addresses are opened; anything else, including null, is ignored.
        if (url != null && url.StartsWith("https://"))
        {
            try
            {
                Process.Start(url);
            }
            catch
            {
                // Any failure to start the URL shows it in an error message instead.
                MessageBox.Show(this, LocalizedStrings.UrlErrorKey.Replace(":url", url), LocalizedStrings.BrandSetupKey.Replace(":brand", BrandConstants.BrandName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    private void Label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Close raises FormClosing, so the confirmation prompt still applies.
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Lays out a 470 by 460 black borderless window. The browser fills it below a 25-pixel top
    /// strip, and the error controls start hidden. FormClosing is hooked here, and CloseForm later
    /// unhooks it.
    /// </summary>
    private void InitializeComponent()
    {
        webBrowser = new WebBrowser();
        loadingPictureBox = new PictureBox();
        errorLabel = new Label();
        errorPictureBox = new PictureBox();
        manualDownloadButton = new Button();
        retryButton = new Button();
        linkCancel = new LinkLabel();
        ((ISupportInitialize)(loadingPictureBox)).BeginInit();
        ((ISupportInitialize)(errorPictureBox)).BeginInit();
        SuspendLayout();
        webBrowser.AllowWebBrowserDrop = false;
        webBrowser.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left)
                    | AnchorStyles.Right));
        webBrowser.IsWebBrowserContextMenuEnabled = false;
        webBrowser.Location = new Point(0, 25);
        webBrowser.MinimumSize = new Size(20, 20);
        webBrowser.Name = "webBrowser";
        webBrowser.ScriptErrorsSuppressed = true;
        webBrowser.ScrollBarsEnabled = false;
        webBrowser.Size = new Size(470, 435);
        webBrowser.TabIndex = 6;
        webBrowser.Visible = false;
        webBrowser.WebBrowserShortcutsEnabled = false;
        webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
        webBrowser.Navigating += WebBrowser_Navigating;
        loadingPictureBox.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
        loadingPictureBox.BackColor = Color.Transparent;
        loadingPictureBox.BackgroundImageLayout = ImageLayout.None;
        loadingPictureBox.Image = Resources.LoadingImage;
        loadingPictureBox.Location = new Point(185, 206);
        loadingPictureBox.Name = "loadingPictureBox";
        loadingPictureBox.Size = new Size(100, 33);
        loadingPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        loadingPictureBox.TabIndex = 7;
        loadingPictureBox.TabStop = false;
        errorLabel.Anchor = ((((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)))
                    | AnchorStyles.Right));
        errorLabel.BackColor = Color.Transparent;
        errorLabel.Font = new Font("Calibri", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        errorLabel.ForeColor = Color.White;
        errorLabel.Location = new Point(47, 183);
        errorLabel.Name = "errorLabel";
        errorLabel.Padding = new Padding(40, 0, 40, 0);
        errorLabel.Size = new Size(376, 57);
        errorLabel.TabIndex = 5;
        errorLabel.Text = "Setup requires an active internet connection. Please check your settings.";
        errorLabel.TextAlign = ContentAlignment.MiddleCenter;
        errorLabel.UseMnemonic = false;
        errorLabel.Visible = false;
        errorPictureBox.Anchor = ((((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)))
                    | AnchorStyles.Right));
        errorPictureBox.BackColor = Color.Transparent;
        errorPictureBox.BackgroundImageLayout = ImageLayout.None;
        errorPictureBox.Image = Resources.ErrorImage;
        errorPictureBox.Location = new Point(((470 - 50) / 2), 147);
        errorPictureBox.Name = "errorPictureBox";
        errorPictureBox.Size = new Size(50, 33);
        errorPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        errorPictureBox.TabIndex = 4;
        errorPictureBox.TabStop = false;
        errorPictureBox.Visible = false;
        manualDownloadButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
        manualDownloadButton.BackColor = Color.Transparent;
        manualDownloadButton.FlatStyle = FlatStyle.Flat;
        manualDownloadButton.Font = new Font("Calibri", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        manualDownloadButton.ForeColor = Color.White;
        manualDownloadButton.Location = new Point(238, 247);
        manualDownloadButton.Name = "manualDownloadButton";
        manualDownloadButton.Size = new Size(150, 34);
        manualDownloadButton.TabIndex = 2;
        manualDownloadButton.Text = "Manual Download";
        manualDownloadButton.UseMnemonic = false;
        manualDownloadButton.UseVisualStyleBackColor = false;
        manualDownloadButton.Visible = false;
        manualDownloadButton.Click += ManualDownloadButton_Click;
        retryButton.BackColor = Color.Transparent;
        retryButton.FlatStyle = FlatStyle.Flat;
        retryButton.Font = new Font("Calibri", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        retryButton.ForeColor = Color.White;
        retryButton.Location = new Point(82, 247);
        retryButton.Name = "retryButton";
        retryButton.Size = new Size(150, 34);
        retryButton.TabIndex = 1;
        retryButton.Text = "Retry";
        retryButton.UseMnemonic = false;
        retryButton.UseVisualStyleBackColor = false;
        retryButton.Visible = false;
        retryButton.Click += RetryButton_Click;
        linkCancel.ActiveLinkColor = Color.Silver;
        linkCancel.AutoSize = true;
        linkCancel.BackColor = Color.Transparent;
        linkCancel.DisabledLinkColor = Color.Silver;
        linkCancel.Font = new Font("Calibri", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        linkCancel.LinkColor = Color.Silver;
        linkCancel.Location = new Point(79, 293);
        linkCancel.Name = "cancelLink";
        linkCancel.Size = new Size(43, 14);
        linkCancel.TabIndex = 3;
        linkCancel.TabStop = true;
        linkCancel.Text = "Cancel";
        linkCancel.Visible = false;
        linkCancel.VisitedLinkColor = Color.Silver;
        linkCancel.LinkClicked += Label_LinkClicked;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.Black;
        ClientSize = new Size(470, 460);
        ControlBox = false;
        Controls.Add(linkCancel);
        Controls.Add(errorPictureBox);
        Controls.Add(manualDownloadButton);
        Controls.Add(loadingPictureBox);
        Controls.Add(retryButton);
        Controls.Add(errorLabel);
        Controls.Add(webBrowser);
        DoubleBuffered = true;
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MaximumSize = new Size(470, 460);
        MinimumSize = new Size(470, 460);
        Name = "Main";
        SizeGripStyle = SizeGripStyle.Hide;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Setup";
        FormClosing += new FormClosingEventHandler(Form_FormClosing);
        ((ISupportInitialize)(loadingPictureBox)).EndInit();
        ((ISupportInitialize)(errorPictureBox)).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Called on the UI thread by the delay timer. Clearing _loading first lets SetVisibleCore
    /// actually show the window.
    /// </summary>
    private void ShowForm()
    {
        _loading = false;
        Visible = true;
    }

    #endregion
}
