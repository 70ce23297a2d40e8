/*
 * Runs a modal dialog that takes a username and password, trades them in the background for an
 * access token through UstreamManager, then loads the account's channels and lets the user pick
 * one. ShowDialog prefills the fields, runs the form and, on OK, copies the username, token and
 * selected channel back through its ref parameters. The Add button drives a two-step flow: the
 * first click runs Login and then UpdateChannellist on BackgroundWorker threads, whose callbacks
 * hand UI work back with BeginInvoke. The second click, made once the channel combo box is
 * visible, closes with OK. The token, the requested channel ID and the combo box items carry state
 * between these steps.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.UI;

namespace Obvoto.BaseClasses.Streaming.Ustream
{
  /// <summary>
  /// Dialog that logs in to the Ustream API and picks a channel; callers use the ref-parameter
  /// ShowDialog overload rather than the inherited one.
  /// </summary>
  public class FormUstreamStreaming : Form
  {
    /// <summary>
    /// This event is thrown when the user clicks the more info button.
    /// </summary>
    public event VoidDelegate OnMoreInfoClicked;

    /// <summary>
    /// Callback signature for the channel-list step; it is invoked on the worker thread on failure
    /// and on the UI thread on success, so handlers must marshal UI work themselves.
    /// </summary>
    public delegate void UstreamResponseDelegate( System.Net.HttpStatusCode statusCode, UstreamManager.UstreamErrorCode errorCode );

    /// <summary>
    /// Callback signature for the login step; always invoked from the BackgroundWorker thread, or
    /// synchronously when no manager exists.
    /// </summary>
    public delegate void UstreamTokenDelegate( string accessToken, System.Net.HttpStatusCode statusCode, UstreamManager.UstreamErrorCode errorCode );

    private IContainer components = null;
    private AdvancedTableLayoutPanel tableLayoutPanelContent;
    private AdvancedTableLayoutPanel tableLayoutPanelMain;
    private Button buttonCancel;
    private Button buttonAdd;
    private Label labelUsername;
    private TextBox textBoxUsername;
    private TextBox textBoxPassword;
    private Label labelPassword;
    private Label labelModus;
    private ComboBox comboBoxChannel;
    private Label labelChannelNote;
    private PictureBox pictureBoxLogo;
    private PictureBox pictureBoxWait;
    private Button buttonMoreInfo;

    /// <summary>
    /// Supplies every localized caption and message text and the right-to-left flag read in the
    /// constructor.
    /// </summary>
    private LocalizationManager _localizationManager = new LocalizationManager( true );

    /// <summary>
    /// Client credentials passed from the constructor and forwarded unchanged to
    /// GetAuthorizationToken.
    /// </summary>
    private string _clientID = "";
    private string _clientSecret = "";

    private UstreamManager _ustreamManager = new UstreamManager( "", "" );

    /// <summary>
    /// Set by the login callback before the channel list is fetched, and returned to the caller
    /// only when the dialog ends with OK.
    /// </summary>
    private string _accessToken = "";

    /// <summary>
    /// When non-empty, UpdateChannellist keeps only the channel with this ID in the combo box
    /// instead of listing all channels.
    /// </summary>
    private string _initialChannelId = "";

    public FormUstreamStreaming( Icon icon, string title, string clientID, string clientSecret )
    {
      // Right-to-left is applied before InitializeComponent so the controls are created with the
      // mirrored setting already in place.
      if ( _localizationManager.IsRightToLeftText == true )
      {
        this.RightToLeft = RightToLeft.Yes;
        this.RightToLeftLayout = true;
      }

      InitializeComponent();

      // Icon and title are assigned after InitializeComponent because the designer code sets Text
      // to a fixed caption and would overwrite the title.
      this.Icon = icon;
      this.Text = title;

      _clientID = clientID;
      _clientSecret = clientSecret;
    }

    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      _localizationManager.LocalizeControls( this );

      // A prefilled username means an existing entry is being edited, so the button reads OK
      // instead of Add; this works because ShowDialog fills the textbox before base.ShowDialog
      // creates the controls.
      if ( String.IsNullOrEmpty( textBoxUsername.Text ) == false )
      {
        buttonAdd.Text = _localizationManager.GetString( "eUIStringOK" );
      }
      else
      {
        buttonAdd.Text = _localizationManager.GetString( "eUIStringAdd" );
      }

      buttonCancel.Text = _localizationManager.GetString( "eUIStringCancel" );

      buttonMoreInfo.Text = _localizationManager.GetString( "eUIStringMoreInformation" );
    }

    /// <summary>
    /// Shows the channel add dialog
    /// </summary>
    /// <param name="outUserName">the username of the channel / user, prefilled if given</param>
    /// <param name="outChannelName">receives the name of the selected channel</param>
    /// <param name="outChannelId">the 32-char hexadecimal channel ID (e.g. "E3A0428FCF439BF33BA0440E94435125") Optional; receives the selected channel's ID</param>
    /// <param name="outAccessToken">receives the access token gotten through OAuth2 request</param>
    public DialogResult ShowDialog( ref string outUserName, ref string outChannelName, ref string outChannelId, ref string outAccessToken )
    {
      // Prefilled values are applied before the form is shown so that OnCreateControl and the
      // focus logic below can see them.
      if ( String.IsNullOrEmpty( outUserName ) == false )
      {
        textBoxUsername.Text = outUserName;
      }

      if ( String.IsNullOrEmpty( outChannelId ) == false )
      {
        _initialChannelId = outChannelId;
      }

      // Starts every showing in the login step: Add stays disabled until both textboxes hold text,
      // and the channel controls stay hidden until a login succeeds.
      buttonAdd.Enabled = false;
      labelModus.Visible = false;
      comboBoxChannel.Visible = false;
      labelChannelNote.Visible = false;

      // With the username already known, focus goes straight to the password box.
      if ( textBoxUsername.Text.Length > 0 )
      {
        textBoxPassword.Select();
      }

      DialogResult result = base.ShowDialog();

      // Outputs are written only on OK; the channel name and ID keep their incoming values when no
      // combo box item is selected.
      if ( result == DialogResult.OK )
      {
        outUserName = textBoxUsername.Text;
        outAccessToken = _accessToken;

        UstreamChannelComboBoxEntry item = comboBoxChannel.SelectedItem as UstreamChannelComboBoxEntry;

        if ( item != null )
        {
          outChannelId = item.ChannelId;
          outChannelName = item.Name;
        }
      }

      return result;
    }

    /// <summary>
    /// The add button was pressed.
    /// </summary>
    private void buttonAdd_Click( object sender, EventArgs e )
    {
      // A visible combo box means login and channel loading already succeeded, so this click only
      // confirms the chosen channel.
      if ( comboBoxChannel.Visible == true )
      {
        this.DialogResult = DialogResult.OK;
        this.Close();
        return;
      }

      // The button's designer DialogResult is OK, which WinForms copies to the form before Click
      // runs; resetting it to None keeps the modal dialog open while the background login runs.
      this.DialogResult = DialogResult.None;

      pictureBoxWait.Visible = true;
      buttonAdd.Enabled = false;

      Login( ( accessToken, loginStatusCode, loginErrorCode ) =>
             {
               // This runs on the worker thread, so every control change below goes through
               // BeginInvoke.
               if ( loginStatusCode != System.Net.HttpStatusCode.OK )
               {
                 this.BeginInvoke( (MethodInvoker) delegate
                                   {
                                     pictureBoxWait.Visible = false;
                                     buttonAdd.Enabled = true;

                                     // Builds the text inserted into the message, for example 401
                                     // with an error code X gives "401, Error: X"; None and
                                     // Unknown codes add nothing, so the text is just "401".
                                     String status = ( (int) loginStatusCode ).ToString();

                                     if ( loginErrorCode != UstreamManager.UstreamErrorCode.None &&
                                          loginErrorCode != UstreamManager.UstreamErrorCode.Unknown )
                                     {
                                       status += ", Error: " + loginErrorCode.ToString();
                                     }

                                     String messageText = String.Format( _localizationManager.GetString( "eDialogUstreamLoginFailedText" ),
                                                                         status );
                                     String note = _localizationManager.GetString( "eDialogUstreamRemoteSettingsInfoHeadline" );

                                     AdvancedMessageBox.Show( "",
                                                              messageText,
                                                              note,
                                                              _localizationManager.GetString( "eUIStringOK" ),
                                                              MessageBoxIcon.Error );
                                   } );
                 return;
               }

               // The token is stored before the channel request so ShowDialog can return it once
               // the user confirms.
               _accessToken = accessToken;

               // Channel loading starts only after a successful login, which keeps the two
               // requests in order.
               UpdateChannellist( accessToken, ( statusCode, errorCode ) =>
                                               {
                                                 if ( statusCode != System.Net.HttpStatusCode.OK )
                                                 {
                                                   this.BeginInvoke( (MethodInvoker) delegate
                                                                     {
                                                                       pictureBoxWait.Visible = false;
                                                                       buttonAdd.Enabled = true;

                                                                       String status = ( (int) statusCode ).ToString();

                                                                       if ( errorCode != UstreamManager.UstreamErrorCode.None &&
                                                                            errorCode != UstreamManager.UstreamErrorCode.Unknown )
                                                                       {
                                                                         status += ", Error: " + errorCode.ToString();
                                                                       }

                                                                       String messageText = String.Format( _localizationManager.GetString( "eDialogUstreamAPIAccessFailedText" ),
                                                                                                           status );

                                                                       String note = _localizationManager.GetString( "eDialogUstreamAPIAccessFailedHeadline" );

                                                                       // The first button of this message box opens the
                                                                       // OAuth authorize page in the default browser; a
                                                                       // failure to launch it is ignored.
                                                                       if ( AdvancedMessageBox.Show( "",
                                                                                                     messageText,
                                                                                                     note,
                                                                                                     _localizationManager.GetString( "eDialogUstreamMoreInformation" ),
                                                                                                     Loc.GetString( "eUIStringCancel" ),
                                                                                                     MessageBoxIcon.Error,
                                                                                                     false ) == DialogResult.OK )
                                                                       {
                                                                         try
                                                                         {
                                                                           Process.Start( "http://www.twitch.tv/kraken/oauth2/authorize?response_type=token&client_id=YOUR_CLIENT_ID&redirect_uri=http://www.redirect.example&scope=user_read" );
                                                                         }
                                                                         catch
                                                                         {
                                                                         }
                                                                       }
                                                                     } );
                                                   return;
                                                 }

                                                 this.BeginInvoke( (MethodInvoker) delegate
                                                                   {
                                                                     pictureBoxWait.Visible = false;
                                                                     buttonAdd.Enabled = true;

                                                                     // Only the channels UpdateChannellist put into the
                                                                     // combo box are counted here; with an initial
                                                                     // channel ID this is at most one entry.
                                                                     int count = comboBoxChannel.Items.Count;

                                                                     // with a single channel there is nothing to choose
                                                                     if ( count <= 1 )
                                                                     {
                                                                       this.DialogResult = DialogResult.OK;
                                                                       this.Close();
                                                                       return;
                                                                     }

                                                                     // Credentials are locked once the channel list is
                                                                     // shown, so the token in _accessToken keeps matching
                                                                     // the shown user.
                                                                     textBoxUsername.Enabled = false;
                                                                     textBoxPassword.Enabled = false;

                                                                     labelModus.Visible = true;
                                                                     comboBoxChannel.Visible = true;
                                                                     labelChannelNote.Visible = true;

                                                                     comboBoxChannel.Focus();
                                                                   } );
                                               } );
             } );
    }

    /// <summary>
    /// The cancel button was pressed.
    /// </summary>
    private void buttonCancel_Click( object sender, EventArgs e )
    {
      // Sets the result explicitly as well, although the designer already gives this button
      // DialogResult.Cancel.
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    /// <summary>
    /// One of the textboxes' content changed. Validate user input.
    /// </summary>
    private void textBox_TextChanged( object sender, EventArgs e )
    {
      // Add is enabled only while both username and password are non-empty; the guard avoids
      // setting Enabled when it would not change.
      bool result = true;

      if ( String.IsNullOrEmpty( textBoxUsername.Text ) == true || String.IsNullOrEmpty( textBoxPassword.Text ) == true )
      {
        result = false;
      }

      if ( buttonAdd.Enabled != result )
      {
        buttonAdd.Enabled = result;
      }
    }

    /// <summary>
    /// The more info button was pressed.
    /// </summary>
    private void buttonMoreInfo_Click( object sender, EventArgs e )
    {
      // Raised on the UI thread; nothing happens when no handler is attached.
      if ( OnMoreInfoClicked != null )
      {
        OnMoreInfoClicked();
      }
    }

    /// <summary>
    /// Loggs in to Ustreams API and retrieves the access token.
    /// </summary>
    private void Login( UstreamTokenDelegate callback )
    {
      if ( _ustreamManager == null )
      {
        if ( callback != null )
        {
          // Without a manager the callback runs at once on the calling thread with a null token
          // and status 500.
          callback( null, System.Net.HttpStatusCode.InternalServerError, UstreamManager.UstreamErrorCode.Unknown );
        }
      }
      else
      {
        BackgroundWorker worker = new BackgroundWorker();
        worker.DoWork += delegate( object s, DoWorkEventArgs arg )
                         {
                           Log.Instance.TraceInit();

                           System.Net.HttpStatusCode statusCode = System.Net.HttpStatusCode.OK;
                           UstreamManager.UstreamErrorCode errorCode = UstreamManager.UstreamErrorCode.None;

                           // The first argument passed to GetAuthorizationToken is the form's
                           // Text, which holds the title given to the constructor.
                           String password = this.Text;

                           String accessToken = _ustreamManager.GetAuthorizationToken( password, _clientID,
                                                                                       _clientSecret,
                                                                                       textBoxUsername.Text,
                                                                                       textBoxPassword.Text,
                                                                                       out statusCode,
                                                                                       out errorCode );

                           // A null token with status OK is turned into 500, so callers can rely
                           // on the status alone to detect failure.
                           if ( accessToken == null && statusCode == System.Net.HttpStatusCode.OK )
                           {
                             statusCode = System.Net.HttpStatusCode.InternalServerError;
                           }

                           if ( callback != null )
                           {
                             callback( accessToken, statusCode, errorCode );
                           }

                           Log.Instance.TraceTerminate();
                         };
        worker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Retrieves the list of available channels.
    /// </summary>
    private void UpdateChannellist( String accessToken, UstreamResponseDelegate callback )
    {
      // Returns without invoking the callback, so a caller waiting on it gets no response in this
      // case.
      if ( _ustreamManager == null )
      {
        return;
      }

      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += delegate( object s, DoWorkEventArgs arg )
                       {
                         Log.Instance.TraceInit();

                         System.Net.HttpStatusCode statusCode = System.Net.HttpStatusCode.OK;
                         UstreamManager.UstreamErrorCode errorCode = UstreamManager.UstreamErrorCode.None;

                         var channels = _ustreamManager.GetChannels( accessToken, out statusCode, out errorCode );

                         // no channel was found - so we will create one
                         if ( statusCode == System.Net.HttpStatusCode.NotFound && channels.Count == 0 )
                         {
                           String channelName = "";

                           // Invoke blocks the worker until the UI thread has read the username,
                           // so channelName is filled before it is used.
                           textBoxUsername.Invoke( (MethodInvoker) delegate
                                                                   {
                                                                     channelName = textBoxUsername.Text;
                                                                   } );

                           System.Net.HttpStatusCode statusCodeCreateChannel = System.Net.HttpStatusCode.OK;
                           UstreamManager.UstreamErrorCode tempErrorCode = UstreamManager.UstreamErrorCode.None;

                           if ( String.IsNullOrEmpty( channelName ) == false )
                           {
                             Stopwatch watch = new Stopwatch();
                             watch.Start();

                             // Tries the username and then the username with a suffix of 1 to 9;
                             // for "mychannel" that is "mychannel", "mychannel1" up to
                             // "mychannel9". After a successful create the list is fetched again
                             // and the loop stops; any error other than ChannelAlreadyExists also
                             // stops it.
                             for ( int i = 0; i < 10; i++ )
                             {
                               String tempChannelName = channelName;

                               if ( i > 0 )
                               {
                                 tempChannelName += i.ToString();
                               }

                               _ustreamManager.CreateChannel( accessToken, tempChannelName, out statusCodeCreateChannel, out tempErrorCode );

                               if ( statusCodeCreateChannel == System.Net.HttpStatusCode.OK )
                               {
                                 channels = _ustreamManager.GetChannels( accessToken, out statusCode, out errorCode );
                                 break;
                               }
                               else
                               {
                                 if ( tempErrorCode != UstreamManager.UstreamErrorCode.ChannelAlreadyExists )
                                 {
                                   break;
                                 }
                               }
                             }

                             watch.Stop();
                           }
                         }

                         // A failing status, including one from the list fetched again after a
                         // create, is reported from the worker thread and the combo box is left
                         // unchanged.
                         if ( statusCode != System.Net.HttpStatusCode.OK )
                         {
                           if ( callback != null )
                           {
                             callback( statusCode, errorCode );
                           }

                           Log.Instance.TraceTerminate();
                           return;
                         }

                         // Combo box changes and the success callback run on the UI thread.
                         this.BeginInvoke( (MethodInvoker) delegate
                                                           {
                                                             comboBoxChannel.Items.Clear();

                                                             foreach ( UstreamManager.UstreamChannelJson channel in channels )
                                                             {
                                                               UstreamChannelComboBoxEntry entry = new UstreamChannelComboBoxEntry( channel.Title, channel.Id );

                                                               // Without an initial ID every channel is added; with
                                                               // one, only the matching channel is added and
                                                               // selected, and the loop stops there.
                                                               if ( String.IsNullOrEmpty( _initialChannelId ) == true )
                                                               {
                                                                 comboBoxChannel.Items.Add( entry );
                                                               }
                                                               else if ( channel.Id == _initialChannelId )
                                                               {
                                                                 comboBoxChannel.Items.Add( entry );

                                                                 if ( String.IsNullOrEmpty( _initialChannelId ) == false )
                                                                 {
                                                                   if ( channel.Id == _initialChannelId )
                                                                   {
                                                                     comboBoxChannel.SelectedItem = entry;
                                                                     break;
                                                                   }
                                                                 }
                                                               }
                                                             }

                                                             // Selects the first entry when channels exist but
                                                             // none was selected, so the selection is not left
                                                             // empty.
                                                             if ( comboBoxChannel.Items.Count > 0 &&
                                                                  comboBoxChannel.SelectedItem == null )
                                                             {
                                                               comboBoxChannel.SelectedIndex = 0;
                                                             }

                                                             if ( callback != null )
                                                             {
                                                               // An empty combo box, for example when the initial
                                                               // ID matches no channel, is reported as a failure
                                                               // with 400 and NotFound so the caller shows the API
                                                               // error message.
                                                               if ( comboBoxChannel.Items.Count > 0 )
                                                               {
                                                                 callback( System.Net.HttpStatusCode.OK, UstreamManager.UstreamErrorCode.None );
                                                               }
                                                               else
                                                               {
                                                                 callback( System.Net.HttpStatusCode.BadRequest, UstreamManager.UstreamErrorCode.NotFound );
                                                               }
                                                             }
                                                           } );

                         Log.Instance.TraceTerminate();
                       };
      worker.RunWorkerAsync();
    }

    /// <summary>
    /// Mirrors the layout only for RightToLeft.Yes; No and Inherit turn mirroring off.
    /// </summary>
    public void SetRightToLeft( RightToLeft rtl )
    {
      this.RightToLeft = rtl;
      this.RightToLeftLayout = this.RightToLeft == RightToLeft.Yes;
    }

    protected override void Dispose( bool disposing )
    {
      // Only managed components are released, and only when Dispose is called explicitly.
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }

      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds the layout: a main table holds the content table (logo, username, password, channel
    /// rows) across all columns and a bottom row with More Info, the wait animation, Add and
    /// Cancel. Add is the AcceptButton and Cancel the CancelButton, so Enter and Escape trigger the
    /// same handlers as the clicks.
    /// </summary>
    private void InitializeComponent()
    {
      this.tableLayoutPanelMain = new AdvancedTableLayoutPanel();
      this.buttonMoreInfo = new Button();
      this.pictureBoxWait = new PictureBox();
      this.buttonCancel = new Button();
      this.tableLayoutPanelContent = new AdvancedTableLayoutPanel();
      this.labelChannelNote = new Label();
      this.labelModus = new Label();
      this.textBoxPassword = new TextBox();
      this.labelPassword = new Label();
      this.labelUsername = new Label();
      this.textBoxUsername = new TextBox();
      this.comboBoxChannel = new ComboBox();
      this.pictureBoxLogo = new PictureBox();
      this.buttonAdd = new Button();
      this.tableLayoutPanelMain.SuspendLayout();
      ( (ISupportInitialize) this.pictureBoxWait ).BeginInit();
      this.tableLayoutPanelContent.SuspendLayout();
      ( (ISupportInitialize) this.pictureBoxLogo ).BeginInit();
      this.SuspendLayout();
      //
      // tableLayoutPanelMain
      //
      this.tableLayoutPanelMain.AutoSize = true;
      this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanelMain.BackgroundImageLayout = ImageLayout.None;
      this.tableLayoutPanelMain.ColumnCount = 6;
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle() );
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle() );
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle() );
      this.tableLayoutPanelMain.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelMain.Controls.Add( this.buttonMoreInfo, 1, 2 );
      this.tableLayoutPanelMain.Controls.Add( this.pictureBoxWait, 2, 2 );
      this.tableLayoutPanelMain.Controls.Add( this.buttonCancel, 4, 2 );
      this.tableLayoutPanelMain.Controls.Add( this.tableLayoutPanelContent, 0, 0 );
      this.tableLayoutPanelMain.Controls.Add( this.buttonAdd, 3, 2 );
      this.tableLayoutPanelMain.Dock = DockStyle.Fill;
      this.tableLayoutPanelMain.Location = new Point( 0, 0 );
      this.tableLayoutPanelMain.Margin = new Padding( 0 );
      this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
      this.tableLayoutPanelMain.RowCount = 4;
      this.tableLayoutPanelMain.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
      this.tableLayoutPanelMain.RowStyles.Add( new RowStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelMain.RowStyles.Add( new RowStyle( SizeType.Absolute, 25F ) );
      this.tableLayoutPanelMain.RowStyles.Add( new RowStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelMain.Size = new Size( 330, 354 );
      this.tableLayoutPanelMain.TabIndex = 2;
      //
      // buttonMoreInfo
      //
      this.buttonMoreInfo.Anchor = AnchorStyles.Left;
      this.buttonMoreInfo.AutoSize = true;
      this.buttonMoreInfo.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.buttonMoreInfo.Font = new Font( "Segoe UI", 9F );
      this.buttonMoreInfo.Location = new Point( 10, 319 );
      this.buttonMoreInfo.Margin = new Padding( 0 );
      this.buttonMoreInfo.MaximumSize = new Size( 500, 25 );
      this.buttonMoreInfo.MinimumSize = new Size( 80, 25 );
      this.buttonMoreInfo.Name = "buttonMoreInfo";
      this.buttonMoreInfo.Size = new Size( 80, 25 );
      this.buttonMoreInfo.TabIndex = 2;
      this.buttonMoreInfo.Text = "More Information";
      this.buttonMoreInfo.UseMnemonic = false;
      this.buttonMoreInfo.UseVisualStyleBackColor = true;
      this.buttonMoreInfo.Click += new EventHandler( this.buttonMoreInfo_Click );
      //
      // pictureBoxWait
      //
      this.pictureBoxWait.Anchor = AnchorStyles.Right;
      this.pictureBoxWait.BackColor = Color.Transparent;
      this.pictureBoxWait.Image = global::BaseClasses.Properties.Resources.WaitAnimation;
      this.pictureBoxWait.Location = new Point( 136, 324 );
      this.pictureBoxWait.Margin = new Padding( 0, 5, 3, 4 );
      this.pictureBoxWait.Name = "pictureBoxWait";
      this.pictureBoxWait.Size = new Size( 16, 16 );
      this.pictureBoxWait.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pictureBoxWait.TabIndex = 30;
      this.pictureBoxWait.TabStop = false;
      this.pictureBoxWait.Visible = false;
      //
      // buttonCancel
      //
      this.buttonCancel.Anchor = AnchorStyles.Right;
      this.buttonCancel.AutoSize = true;
      this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.buttonCancel.DialogResult = DialogResult.Cancel;
      this.buttonCancel.Font = new Font( "Segoe UI", 9F );
      this.buttonCancel.Location = new Point( 240, 319 );
      this.buttonCancel.Margin = new Padding( 0 );
      this.buttonCancel.MaximumSize = new Size( 500, 25 );
      this.buttonCancel.MinimumSize = new Size( 80, 25 );
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new Size( 80, 25 );
      this.buttonCancel.TabIndex = 1;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseMnemonic = false;
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new EventHandler( this.buttonCancel_Click );
      //
      // tableLayoutPanelContent
      //
      this.tableLayoutPanelContent.AutoSize = true;
      this.tableLayoutPanelContent.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanelContent.BackColor = Color.White;
      this.tableLayoutPanelContent.BackgroundImageLayout = ImageLayout.None;
      this.tableLayoutPanelContent.ColumnCount = 4;
      this.tableLayoutPanelMain.SetColumnSpan( this.tableLayoutPanelContent, 6 );
      this.tableLayoutPanelContent.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelContent.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 100F ) );
      this.tableLayoutPanelContent.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 200F ) );
      this.tableLayoutPanelContent.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 20F ) );
      this.tableLayoutPanelContent.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 20F ) );
      this.tableLayoutPanelContent.Controls.Add( this.labelChannelNote, 2, 4 );
      this.tableLayoutPanelContent.Controls.Add( this.labelModus, 1, 3 );
      this.tableLayoutPanelContent.Controls.Add( this.textBoxPassword, 2, 2 );
      this.tableLayoutPanelContent.Controls.Add( this.labelPassword, 1, 2 );
      this.tableLayoutPanelContent.Controls.Add( this.labelUsername, 1, 1 );
      this.tableLayoutPanelContent.Controls.Add( this.textBoxUsername, 2, 1 );
      this.tableLayoutPanelContent.Controls.Add( this.comboBoxChannel, 2, 3 );
      this.tableLayoutPanelContent.Controls.Add( this.pictureBoxLogo, 0, 0 );
      this.tableLayoutPanelContent.Dock = DockStyle.Fill;
      this.tableLayoutPanelContent.Location = new Point( 0, 0 );
      this.tableLayoutPanelContent.Margin = new Padding( 0 );
      this.tableLayoutPanelContent.Name = "tableLayoutPanelContent";
      this.tableLayoutPanelContent.RowCount = 6;
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle() );
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle() );
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle() );
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle() );
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle() );
      this.tableLayoutPanelContent.RowStyles.Add( new RowStyle( SizeType.Absolute, 10F ) );
      this.tableLayoutPanelContent.Size = new Size( 330, 309 );
      this.tableLayoutPanelContent.TabIndex = 0;
      //
      // labelChannelNote
      //
      this.labelChannelNote.AutoSize = true;
      this.labelChannelNote.Dock = DockStyle.Fill;
      this.labelChannelNote.Font = new Font( "Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte) ( 0 ) ) );
      this.labelChannelNote.ForeColor = Color.Black;
      this.labelChannelNote.Location = new Point( 113, 151 );
      this.labelChannelNote.Margin = new Padding( 3, 10, 0, 0 );
      this.labelChannelNote.Name = "labelChannelNote";
      this.labelChannelNote.Size = new Size( 197, 26 );
      this.labelChannelNote.TabIndex = 6;
      this.labelChannelNote.Text = "Please select the channel.";
      //
      // labelModus
      //
      this.labelModus.AutoSize = true;
      this.labelModus.Dock = DockStyle.Fill;
      this.labelModus.Location = new Point( 10, 118 );
      this.labelModus.Margin = new Padding( 0, 10, 0, 0 );
      this.labelModus.Name = "labelModus";
      this.labelModus.Size = new Size( 100, 23 );
      this.labelModus.TabIndex = 4;
      this.labelModus.Text = "Channel:";
      this.labelModus.TextAlign = ContentAlignment.MiddleRight;
      //
      // textBoxPassword
      //
      this.textBoxPassword.AutoCompleteSource = AutoCompleteSource.CustomSource;
      this.textBoxPassword.Dock = DockStyle.Fill;
      this.textBoxPassword.Location = new Point( 113, 85 );
      this.textBoxPassword.Margin = new Padding( 3, 10, 0, 0 );
      this.textBoxPassword.Name = "textBoxPassword";
      this.textBoxPassword.PasswordChar = '*';
      this.textBoxPassword.Size = new Size( 197, 23 );
      this.textBoxPassword.TabIndex = 3;
      this.textBoxPassword.UseSystemPasswordChar = true;
      this.textBoxPassword.TextChanged += new EventHandler( this.textBox_TextChanged );
      //
      // labelPassword
      //
      this.labelPassword.AutoSize = true;
      this.labelPassword.Dock = DockStyle.Fill;
      this.labelPassword.Location = new Point( 10, 85 );
      this.labelPassword.Margin = new Padding( 0, 10, 0, 0 );
      this.labelPassword.Name = "labelPassword";
      this.labelPassword.Size = new Size( 100, 23 );
      this.labelPassword.TabIndex = 2;
      this.labelPassword.Text = "Password:";
      this.labelPassword.TextAlign = ContentAlignment.MiddleRight;
      //
      // labelUsername
      //
      this.labelUsername.AutoSize = true;
      this.labelUsername.Dock = DockStyle.Fill;
      this.labelUsername.Location = new Point( 10, 52 );
      this.labelUsername.Margin = new Padding( 0, 10, 0, 0 );
      this.labelUsername.Name = "labelUsername";
      this.labelUsername.Size = new Size( 100, 23 );
      this.labelUsername.TabIndex = 0;
      this.labelUsername.Text = "Username:";
      this.labelUsername.TextAlign = ContentAlignment.MiddleRight;
      //
      // textBoxUsername
      //
      this.textBoxUsername.AutoCompleteSource = AutoCompleteSource.CustomSource;
      this.textBoxUsername.Dock = DockStyle.Fill;
      this.textBoxUsername.Location = new Point( 113, 52 );
      this.textBoxUsername.Margin = new Padding( 3, 10, 0, 0 );
      this.textBoxUsername.Name = "textBoxUsername";
      this.textBoxUsername.Size = new Size( 197, 23 );
      this.textBoxUsername.TabIndex = 1;
      this.textBoxUsername.TextChanged += new EventHandler( this.textBox_TextChanged );
      //
      // comboBoxChannel
      //
      this.comboBoxChannel.Dock = DockStyle.Fill;
      this.comboBoxChannel.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxChannel.FormattingEnabled = true;
      this.comboBoxChannel.Location = new Point( 113, 118 );
      this.comboBoxChannel.Margin = new Padding( 3, 10, 0, 0 );
      this.comboBoxChannel.Name = "comboBoxChannel";
      this.comboBoxChannel.Size = new Size( 197, 23 );
      this.comboBoxChannel.TabIndex = 5;
      //
      // pictureBoxLogo
      //
      this.tableLayoutPanelContent.SetColumnSpan( this.pictureBoxLogo, 4 );
      this.pictureBoxLogo.Dock = DockStyle.Fill;
      this.pictureBoxLogo.Image = global::BaseClasses.Properties.Resources.UstreamLogo;
      this.pictureBoxLogo.Location = new Point( 169, 10 );
      this.pictureBoxLogo.Margin = new Padding( 169, 10, 0, 0 );
      this.pictureBoxLogo.Name = "pictureBoxLogo";
      this.pictureBoxLogo.Size = new Size( 161, 32 );
      this.pictureBoxLogo.SizeMode = PictureBoxSizeMode.AutoSize;
      this.pictureBoxLogo.TabIndex = 15;
      this.pictureBoxLogo.TabStop = false;
      //
      // buttonAdd
      //
      this.buttonAdd.Anchor = AnchorStyles.Right;
      this.buttonAdd.AutoSize = true;
      this.buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.buttonAdd.DialogResult = DialogResult.OK;
      this.buttonAdd.Enabled = false;
      this.buttonAdd.Font = new Font( "Segoe UI", 9F );
      this.buttonAdd.Location = new Point( 155, 319 );
      this.buttonAdd.Margin = new Padding( 0, 0, 5, 0 );
      this.buttonAdd.MaximumSize = new Size( 500, 25 );
      this.buttonAdd.MinimumSize = new Size( 80, 25 );
      this.buttonAdd.Name = "buttonAdd";
      this.buttonAdd.Size = new Size( 80, 25 );
      this.buttonAdd.TabIndex = 0;
      this.buttonAdd.Text = "Add";
      this.buttonAdd.UseMnemonic = false;
      this.buttonAdd.UseVisualStyleBackColor = true;
      this.buttonAdd.Click += new EventHandler( this.buttonAdd_Click );
      //
      // FormUstreamStreaming
      //
      this.AcceptButton = this.buttonAdd;
      this.AutoScaleDimensions = new SizeF( 7F, 15F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new Size( 330, 354 );
      this.Controls.Add( this.tableLayoutPanelMain );
      this.Font = new Font( "Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ( (byte) ( 0 ) ) );
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormUstreamStreaming";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Ustream";
      this.tableLayoutPanelMain.ResumeLayout( false );
      this.tableLayoutPanelMain.PerformLayout();
      ( (ISupportInitialize) this.pictureBoxWait ).EndInit();
      this.tableLayoutPanelContent.ResumeLayout( false );
      this.tableLayoutPanelContent.PerformLayout();
      ( (ISupportInitialize) this.pictureBoxLogo ).EndInit();
      this.ResumeLayout( false );
      this.PerformLayout();
    }
  }
}
