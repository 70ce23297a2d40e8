/*
 * Dialog where the user picks a stored account and a provider, writes a message and confirms an
 * upload, with the outcome reported through DialogResult. The caller sets the public properties
 * before the form is shown. OnCreateControl then fills both lists, authenticates the selected
 * account through the TwitterManager and, if there are no tokens, opens the add-account panel.
 * That panel holds a TwitterAccountUserControl, which reports back through PinEntered; PinEntered
 * turns a PIN into a stored access token. m_strCurrentCredentials stays null until setup ends, so
 * selection changes made while the account list is being filled do not trigger authentication.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.Twitter
{
    public partial class TwitterUploadForm : Form
    {
        #region Propertys

        /// <summary>
        /// Reads and writes the message box directly. Its MaxLength still limits what the user
        /// types, but it does not limit a string assigned here.
        /// </summary>
        public string Message
        {
            get { return textBoxMessage.Text; }
            set
            {
                if (value == textBoxMessage.Text)
                    return;
                textBoxMessage.Text = value;
            }
        }

        public string PinSearchPattern
        {
            get { return m_strPinSearchPattern; }
            set
            {
                if (value == m_strPinSearchPattern)
                    return;
                m_strPinSearchPattern = value;
            }
        }

        public string AuthenticatePath
        {
            get { return m_strAuthenticatePath; }
            set
            {
                if (value == m_strAuthenticatePath)
                    return;
                m_strAuthenticatePath = value;
            }
        }

        /// <summary>
        /// Hands back the same list object the form changes in place: PinEntered adds to it and
        /// RemoveAccount removes from it. After the dialog closes, the caller's list shows those
        /// changes unless it was null, in which case PinEntered puts a new list here.
        /// </summary>
        public List<Common.AccessToken> AccessTokens
        {
            get { return m_pAccessTokens; }
            set
            {
                m_pAccessTokens = value;
            }
        }

        /// <summary>
        /// Must be non-null, even if empty, before the form is created. When it is null,
        /// UpdateAccounts returns without filling the account combo box.
        /// </summary>
        public string SelectedScreenName
        {
            get { return m_strSelectedScreenName; }
            set
            {
                if (value == m_strSelectedScreenName)
                    return;
                m_strSelectedScreenName = value;
            }
        }

        /// <summary>
        /// Read only by UpdateProviderList, which OnCreateControl calls, so it must be set before
        /// the form is shown to have any effect.
        /// </summary>
        public List<Common.ProviderInfo> ProviderInfos
        {
            get { return m_ProviderInfos; }
            set
            {
                m_ProviderInfos = value;
            }
        }

        public string ProviderUrl
        {
            get
            {
                return m_strProviderUrl;
            }
            set
            {
                if (value == m_strProviderUrl)
                    return;
                m_strProviderUrl = value;
            }
        }

        /// <summary>
        /// Stays -1 until set. When no provider has a matching id, UpdateProviderList falls back to
        /// the first entry.
        /// </summary>
        public int SelectedProviderId
        {
            get { return m_nSelectedProviderId; }
            set
            {
                if (value == m_nSelectedProviderId)
                    return;
                m_nSelectedProviderId = value;
            }
        }

        public String ProductNameString
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value;
            }
        }

        /// <summary>
        /// Always false when the form is created. It is also cleared whenever the selected provider
        /// lacks the re-upload flag.
        /// </summary>
        public bool ReUpload
        {
            get
            {
                return (checkBoxReUpload.Checked);
            }
        }
        #endregion

        #region Private Property

        private Localization.LocalizationManager m_oLocalization = new Localization.LocalizationManager(true);

        private TwitterManager m_TwitterManager;
        private TwitterAccountUserControl m_TwitterUserControl;

        private List<Common.AccessToken> m_pAccessTokens;

        private string m_strSelectedScreenName = null;

        /// <summary>
        /// Set by Authenticate and cleared by RemoveAccount. buttonUpload_Click retries
        /// authentication while this is false.
        /// </summary>
        private bool m_bAuthenticatedSuccessfully = false;

        private string m_strAuthenticatePath = "twitter/account/verify_credentials.json";

        /// <summary>
        /// Null means setup is still running, and the account-selection handler ignores changes.
        /// OnCreateControl sets it to empty after its first Authenticate call.
        /// </summary>
        private string m_strCurrentCredentials = null;

        private string m_strPinSearchPattern;

        private List<Common.ProviderInfo> m_ProviderInfos;

        private string m_strProviderUrl;

        private int m_nSelectedProviderId = -1;

        /// <summary>
        /// Form size for the normal upload layout. PinEntered restores it.
        /// </summary>
        private Size originalSize;
        /// <summary>
        /// Form size for the add-account layout. AddAccount switches to it.
        /// </summary>
        private Size originalSizePanel;

        #endregion

        #region Constructor

        public TwitterUploadForm(TwitterManager twitterManager)
        {
            Signature.SignatureCheck signatureCheck = new Signature.SignatureCheck();
            if (m_oLocalization.IsRightToLeftText)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            m_TwitterManager = twitterManager;
            m_TwitterUserControl = new TwitterAccountUserControl( twitterManager );
            m_TwitterUserControl.ParentUploadForm = this;

            InitializeComponent();
            labelProvider.Visible = false;
            checkBoxReUpload.Visible = false;
            comboBoxProvider.Visible = false;
            // With the provider row hidden, the message label and box move up two rows, from row 6
            // to row 4. The box's span grows from 2 rows to 4, so it now covers rows 4 to 7. Using
            // the designer's row heights, that is 23+6+23+157 = 209 pixels instead of 180.
            int nRow = obvotoButton1.GetRow(labelMessage);
            obvotoButton1.SetRow(labelMessage, nRow - 2);
            nRow = obvotoButton1.GetRow(textBoxMessage);
            obvotoButton1.SetRow(textBoxMessage, nRow - 2);
            int span = obvotoButton1.GetRowSpan(textBoxMessage);
            obvotoButton1.SetRowSpan(textBoxMessage, span + 2);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            CenterToScreen();
            BringToFront();

            #region calc sizes

            // save original size
            originalSize = Size;

            // Adds 5 pixels of height and turns scrolling off so the hosted control shows its full
            // content in the panel.
            m_TwitterUserControl.Size = new Size(m_TwitterUserControl.Size.Width, m_TwitterUserControl.Size.Height + 5);
            m_TwitterUserControl.EnableScrollBars(false);

            originalSizePanel = m_TwitterUserControl.Size;

            // Adds the difference between the form's outer size and the table panel, which is the
            // border and title bar. Switching Size to this value then gives the user control its
            // full area. For example, an outer size of 571x369 with a 555x330 table adds 16x39.
            originalSizePanel.Width += (this.Width - obvotoButton1.Width);
            originalSizePanel.Height += (this.Height - obvotoButton1.Height);

            #endregion

            panelAddAccount.Visible = false;

            // dock twitter user control to the fill panel
            panelAddAccount.Controls.Add(m_TwitterUserControl);

            // Accounts are filled first and providers second. Each sets buttonUpload.Enabled, so
            // when ProviderInfos is set, the provider count decides it.
            UpdateAccounts();
            UpdateProviderList();

            m_bAuthenticatedSuccessfully = Authenticate();
            // From here on, changing the account selection authenticates the new account.
            m_strCurrentCredentials = string.Empty;

            Common.ProviderInfo info = (Common.ProviderInfo)comboBoxProvider.SelectedItem;
            if( info != null  )
                m_strProviderUrl = info.providerUrl;
            else
                m_strProviderUrl = null;
            // Leaves room in the limit for the provider's URL. For example, a limit of 140 with a
            // UrlLength of 23 gives a MaxLength of 117.
            if( info != null )
                textBoxMessage.MaxLength = TwitterManager.TWITTER_MAX_CHAR - info.UrlLength;
            checkBoxReUpload.Checked = false;
            m_oLocalization.LocalizeControls(this);

            // add twitter account
            if (m_pAccessTokens == null || m_pAccessTokens.Count <= 0)
                AddAccount( true );
        }

        #endregion

        #region Event Handlers

        private void comboBoxAccessToken_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Null only during OnCreateControl, while UpdateAccounts sets the first selection.
            if( m_strCurrentCredentials == null )
                return;

            if( comboBoxAccessToken.SelectedItem == null )
                return;

            Common.AccessToken newCredentials = ( Common.AccessToken )comboBoxAccessToken.SelectedItem;
            m_strCurrentCredentials = newCredentials.name;

            m_bAuthenticatedSuccessfully = Authenticate();
        }

        private void comboBoxProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxProvider.SelectedItem == null)
                return;

            Common.ProviderInfo info = (Common.ProviderInfo)comboBoxProvider.SelectedItem;
            if (info != null)
            {
                m_nSelectedProviderId = info.providerId;
                m_strProviderUrl = info.providerUrl;
                // Bitwise test of the re-upload flag. The checkbox is shown only when that bit is
                // set. Otherwise it is cleared, so ReUpload cannot stay true for a provider that
                // does not allow it.
                bool bReUploadAllowed = ((info.providerFlags & Common.ProviderInfo.ProviderFlags.PoviderFlag_ReUpload) == Common.ProviderInfo.ProviderFlags.PoviderFlag_ReUpload);
                checkBoxReUpload.Visible = bReUploadAllowed;
                if (bReUploadAllowed == false)
                    checkBoxReUpload.Checked = false;
            }
            
            textBoxMessage.MaxLength = TwitterManager.TWITTER_MAX_CHAR - info.UrlLength;
            UpdateRemainingChars();
        }

        private void buttonAccountAdd_Click(object sender, EventArgs e)
        {
            AddAccount(true);
        }

        private void buttonAccountRemove_Click(object sender, EventArgs e)
        {
            RemoveAccount();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonUpload_Click(object sender, EventArgs e)
        {
            if (m_TwitterManager == null)
                return;

            // A failed earlier check, or a removed account, forces one more attempt. If that
            // attempt fails, the dialog stays open.
            if (m_bAuthenticatedSuccessfully == false)
                if (Authenticate() == false)
                    return;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void textBoxMessage_TextChanged(object sender, EventArgs e)
        {
            UpdateRemainingChars();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Called back from the add-account flow. A non-null pin is exchanged for an access token
        /// and added to the list, unless an account with the same name already exists. A null pin
        /// means the flow ended without a PIN; in that case, if no account has authenticated, the
        /// whole dialog closes with Cancel.
        /// </summary>
        public void PinEntered(string pin)
        {
            // resize TwitterAccountForm controll to initial size
            Size = originalSize;

            CenterToScreen();

            if (m_TwitterManager == null)
                return;

            // check if a pin was entered
            if (pin != null)
            {
                // get permit token (oauth_verify)
                TweetSharp.OAuthAccessToken accToken = m_TwitterManager.GetAccessTokenByPin(pin);

                if (accToken != null)
                {
                    #region get access token including username
                    // The new token is stored encrypted with the same key that Authenticate later
                    // uses to decrypt it.
                    Common.AccessToken finalAccessToken = new Common.AccessToken(accToken.Token, accToken.TokenSecret, accToken.ScreenName, null, TwitterManager.TWITTER_ENCRYPTION_KEY);

                    bool bUserNameFound = false;
                    List<Common.AccessToken> lstTokens = m_pAccessTokens;

                    if (lstTokens == null)
                        lstTokens = new List<Common.AccessToken>();

                    // Accounts are matched by name only. A second PIN for a screen name already in
                    // the list leaves the existing token unchanged.
                    foreach (Common.AccessToken accessToken in lstTokens)
                        if (accessToken.name == finalAccessToken.name)
                            bUserNameFound = true;

                    if (bUserNameFound == false)
                    {
                        lstTokens.Add(finalAccessToken);
                        m_pAccessTokens = lstTokens;
                        UpdateAccounts();
                    }

                    m_pAccessTokens = lstTokens;
                    #endregion
                }
                else
                {
                    string strTitle = m_oLocalization.GetString("MsgBoxErrorCaption");
                    string strText = m_oLocalization.GetString("MsgBoxParsePinError");
                    UI.AdvancedMessageBox.Show("", strTitle, strText, m_oLocalization.GetString("MsgBoxErrorButton"), MessageBoxIcon.Error);
                }
            }
            else if (m_bAuthenticatedSuccessfully == false)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        #region Updates

        /// <summary>
        /// Rebuilds the account combo box from m_pAccessTokens. It selects the entry whose text
        /// exactly matches m_strSelectedScreenName and falls back to index 0 when there is no match
        /// or the name is empty. Setting SelectedIndex can raise SelectedIndexChanged, and once
        /// setup is done that authenticates the chosen account.
        /// </summary>
        public void UpdateAccounts()
        {
            if (m_pAccessTokens == null)
                return;

            if (m_strSelectedScreenName == null )
                return;

            comboBoxAccessToken.Items.Clear();
            foreach (Common.AccessToken accessToken in m_pAccessTokens)
                comboBoxAccessToken.Items.Add(accessToken);

            int count = comboBoxAccessToken.Items.Count;
            if (count > 0)
            {
                int selection = 0;
                if (m_strSelectedScreenName.Length > 0)
                {
                    int found = comboBoxAccessToken.FindStringExact(m_strSelectedScreenName);
                    if (found >= 0)
                        selection = found;
                }
                comboBoxAccessToken.SelectedIndex = selection;
            }

            buttonAccountRemove.Enabled = comboBoxAccessToken.Items.Count > 0;

            buttonUpload.Enabled = comboBoxAccessToken.Items.Count > 0;
        }

        /// <summary>
        /// Refills the provider combo box and selects the entry whose providerId equals
        /// m_nSelectedProviderId. When several entries match, the last one wins; when none match,
        /// index 0 is used. The re-upload checkbox visibility is changed only when a match is
        /// found.
        /// </summary>
        public void UpdateProviderList()
        {
            if (m_ProviderInfos == null)
                return;

            comboBoxProvider.Items.Clear();
            int index = 0;
            int selection = 0;
            Common.ProviderInfo selectedProvider = null;
            foreach (Common.ProviderInfo providerInfo in m_ProviderInfos)
            {
                comboBoxProvider.Items.Add(providerInfo);
                if (m_nSelectedProviderId == providerInfo.providerId)
                {
                    selection = index;
                    selectedProvider = providerInfo;
                }

                ++index;
            }

            if (selectedProvider != null)
                checkBoxReUpload.Visible = ((selectedProvider.providerFlags & Common.ProviderInfo.ProviderFlags.PoviderFlag_ReUpload)
                    == Common.ProviderInfo.ProviderFlags.PoviderFlag_ReUpload);

            comboBoxProvider.SelectedIndex = selection;

            buttonUpload.Enabled = comboBoxProvider.Items.Count > 0;
        }

        private void UpdateRemainingChars()
        {
            // Shows MaxLength minus the current length, followed by a localized suffix. For
            // example, a MaxLength of 117 and 17 typed characters show 100.
            labelRemainingChars.Text = (textBoxMessage.MaxLength - textBoxMessage.Text.Length) + m_oLocalization.GetString("CharsLeft");
        }
        #endregion

        #region Add / Remove

        /// <summary>
        /// Enlarges the form to fit the account control. The panel shares the form's fill area with
        /// the upload layout, so it is brought to the front of the z-order to cover it.
        /// </summary>
        private void AddAccount(bool async)
        {
            m_TwitterUserControl.NavigateAsync = async;

            // resize | set panel size
            Size = originalSizePanel;

            CenterToScreen();

            panelAddAccount.BringToFront();
            panelAddAccount.Visible = true;
        }

        private void RemoveAccount()
        {
            if (m_pAccessTokens == null)
                return;

            if (comboBoxAccessToken.SelectedItem == null)
                return;

            // Clears the flag first, so an upload after removing an account must authenticate
            // again.
            m_bAuthenticatedSuccessfully = false;

            #region Remove from Settings
            Common.AccessToken accessToken = (Common.AccessToken)comboBoxAccessToken.SelectedItem;

            // Removes the first token with the same name. The break ends the loop right after
            // Remove, because continuing a foreach over a changed list would throw.
            foreach (Common.AccessToken accToken in m_pAccessTokens)
                if (accToken.name == accessToken.name)
                {
                    m_pAccessTokens.Remove(accToken);
                    break;
                }
            #endregion

            #region Remove from settings dialog
            comboBoxAccessToken.Items.Remove(accessToken);
            // Selecting index 0 moves to the first remaining account. When no accounts remain,
            // both buttons below are disabled.
            if (comboBoxAccessToken.Items.Count > 0)
                comboBoxAccessToken.SelectedIndex = 0;
            #endregion

            buttonAccountRemove.Enabled = comboBoxAccessToken.Items.Count > 0;

            buttonUpload.Enabled = comboBoxAccessToken.Items.Count > 0;
        }
        #endregion

        #region Verify Functions

        /// <summary>
        /// A failed check offers to delete the account. Accepting it calls RemoveAccount, which
        /// leaves the first remaining account selected; once setup is done, that selection change
        /// authenticates it.
        /// </summary>
        private bool Authenticate()
        {
            // Returns false without calling the manager when no account is selected.
            bool bRet = false;

            Common.AccessToken accessToken = (Common.AccessToken)comboBoxAccessToken.SelectedItem;

            if (accessToken != null)
            {
                // Key and secret are decrypted with the same key used when PinEntered stored them.
                bRet = m_TwitterManager.Authenticate(accessToken.DecryptKey(TwitterManager.TWITTER_ENCRYPTION_KEY), accessToken.DecryptSecrect(TwitterManager.TWITTER_ENCRYPTION_KEY));

                if (bRet == false)
                {
                    String strText = String.Format(m_oLocalization.GetString("MsgBoxTwitterTokenError"), accessToken.name);
                    DialogResult dlgAnswer = UI.AdvancedMessageBox.Show( ProductNameString,
                        m_oLocalization.GetString("MsgBoxTwitterTokenErrorCaption"),
                        strText,
                        m_oLocalization.GetString("MsgBoxTwitterTokenErrorDelete"),
                        m_oLocalization.GetString("cancel"),
                        MessageBoxIcon.Question, false );

                    // Deleting is offered only when the manager rejects the token, and the result
                    // is still false for this call.
                    if (DialogResult.OK == dlgAnswer)
                        RemoveAccount();
                }
            }

            return bRet;
        }

        #endregion
        #endregion

    }
}
