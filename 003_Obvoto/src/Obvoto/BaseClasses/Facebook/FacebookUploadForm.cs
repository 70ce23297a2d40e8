/*
 * Collects the account, privacy level, provider, title and description for an upload, then checks
 * the chosen account's access token before closing with OK or Cancel. Callers fill the public
 * properties before showing the form, and OnCreateControl copies them into the controls. After the
 * form closes, callers read the decrypted token, the privacy code, the provider id, the re-upload
 * flag and the edited texts. The shared FacebookAccessTokens list is changed by adding, removing
 * or re-logging accounts, and each change is passed to fbManager.UpdateTokensInSettings. Login and
 * validation results arrive through callbacks and are marshalled onto the UI thread with
 * BeginInvoke or Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Net;

using Common;
using Obvoto.BaseClasses.Facebook;
using Obvoto.BaseClasses.Streaming;
using Obvoto.BaseClasses.UI;


namespace Obvoto.BaseClasses.Facebook
{
	/// <summary>
	/// Summary description for FacebookUploadForm.
	/// </summary>
	public class FacebookUploadForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Supplies the privacy entry texts, the right-to-left layout flag and control
		/// localization.
		/// </summary>
		private Obvoto.BaseClasses.Localization.LocalizationManager LocalizationManager = new Obvoto.BaseClasses.Localization.LocalizationManager(true);

		/// <summary>
		/// May be null. Each handler checks it before use, except the privacy preselection in
		/// OnCreateControl.
		/// </summary>
		FacebookManager fbManager;

		/// <summary>
		/// Title and description are kept here until the form is created. OnFormClosing then
		/// overwrites them with the text box contents.
		/// </summary>
		private string _title;
		private string _description;
		private string _outputFilePath;
		/// <summary>
		/// Holds the decrypted key that callers read after Upload. A re-login during validation
		/// replaces it.
		/// </summary>
		private string _accessToken;
		private string _privacyLevel;
		private List<ProviderInfo> _providerInfos;
		/// <summary>
		/// -1 matches no provider, so UpdateProviderList falls back to the first entry.
		/// </summary>
		private int _selectedProviderId = -1;
		/// <summary>
		/// An empty string means no preference, and UpdateAccounts then selects the first account.
		/// A null value makes UpdateAccounts return without filling the list.
		/// </summary>
		private string _selectedAccount = "";

		private bool _forceMediaUpload;
		private List<AccessToken> _accessTokens;
		private bool _closingStreamAccessWindow;

		public string Title
		{
			get { return _title; }
			set
			{
				// Before the handle exists only the field is stored, and OnCreateControl pushes it
				// into the text box later.
				if (value == _title)
					return;

				_title = value;

				if (Created)
				{
					this.textBoxTitle.Text = _title;
				}
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (value == _description)
					return;

				_description = value;

				if (Created)
				{
					this.textBoxDescription.Text = _description;
				}
			}
		}

		public string ProductNameString
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		public string OutputFilePath
		{
			get { return _outputFilePath; }
			set
			{
				if (value == _outputFilePath)
					return;

				_outputFilePath = value;
			}
		}

		/// <summary>
		/// Write-only. It hides the provider picker and its label. The re-upload checkbox is only
		/// hidden here, and OnCreateControl hides it again after provider selection may have shown
		/// it.
		/// </summary>
		public bool ForceMediaUpload
		{
			set
			{
				_forceMediaUpload = value;
				comboBoxProvider.Visible = !value;
				staticLabelProvider.Visible = !value;

				if (_forceMediaUpload)
				{
					checkBoxChanel.Visible = false;
				}
			}
		}

		/// <summary>
		/// Read straight from the checkbox, which OnCreateControl resets to unchecked.
		/// </summary>
		public bool ReUpload
		{
			get
			{
				return checkBoxChanel.Checked;
			}
		}

		public string AccessToken
		{
			get
			{
				return _accessToken;
			}
		}

		public string PrivacyLevel
		{
			get
			{
				return _privacyLevel;
			}
		}

		public List<ProviderInfo> ProviderInfos
		{
			get { return _providerInfos; }
			set { _providerInfos = value; }
		}

		public int SelectedProviderId
		{
			get { return _selectedProviderId; }
			set { _selectedProviderId = value; }
		}

		public string SelectedAccount
		{
			get { return _selectedAccount; }
			set
			{
				if (value == _selectedAccount)
					return;

				_selectedAccount = value;
			}
		}

		public List<AccessToken> FacebookAccessTokens
		{
			get { return _accessTokens; }
			set { _accessTokens = value; }
		}

		/// <summary>
		/// Right-to-left settings are applied before InitializeComponent builds the controls.
		/// </summary>
		public FacebookUploadForm(FacebookManager facebookManager)
		{
			if (LocalizationManager.IsRightToLeftText)
			{
				this.RightToLeft = RightToLeft.Yes;
				this.RightToLeftLayout = true;
			}

			new Obvoto.BaseClasses.Signature.SignatureCheck();
			InitializeComponent();

			fbManager = facebookManager;
		}

		/// <summary>
		/// Raises the form's System.Windows.Forms.Control.CreateControl event.
		/// </summary>
		protected override void OnCreateControl()
		{
			// Order matters: privacy items, then providers, then localization and accounts, then
			// texts. The login prompt opens last and only when no account exists.
			base.OnCreateControl();

			CenterToScreen();

			this.BringToFront();

			AdvancedComboBoxItem selectedComboBoxItem = null;

			Dictionary<FacebookPrivacy, string> privacyTable = new Dictionary<FacebookPrivacy, string>
			{
				{FacebookPrivacy.Everyone, LocalizationManager.GetString("Facebook.Privacy.Everyone")},
				{FacebookPrivacy.AllFriends, LocalizationManager.GetString("Facebook.Privacy.AllFriends")},
				{FacebookPrivacy.FriendsOfFriends, LocalizationManager.GetString("Facebook.Privacy.FriendsofFriends")},
				{FacebookPrivacy.Self, LocalizationManager.GetString("Facebook.Privacy.Self")}
			};


			// Each privacy level becomes an item carrying the enum in ItemData. If the manager's
			// level matches none of them, for example None, nothing is preselected.
			foreach (KeyValuePair<FacebookPrivacy, string> pair in privacyTable)
			{
				AdvancedComboBoxItem comboBoxItem = new AdvancedComboBoxItem(pair.Value, pair.Key, null);

				if (pair.Key == fbManager.FacebookPrivacyLevel)
				{
					selectedComboBoxItem = comboBoxItem;
				}
				
				comboBoxPrivacy.Items.Add(comboBoxItem);
			}

			if (selectedComboBoxItem != null)
			{
				comboBoxPrivacy.SelectedItem = selectedComboBoxItem;
			}

			// Returns early when ProviderInfos is null, which leaves the provider list empty so
			// Upload does nothing.
			UpdateProviderList();

			LocalizationManager.LocalizeControls(this);
			UpdateAccounts();

			textBoxTitle.MaxLength = FacebookManager.MaxTitleLength;
			textBoxTitle.Text = _title;

			textBoxDescription.MaxLength = FacebookManager.MaxDescriptionLength;
			textBoxDescription.Text = _description;

			// Selecting a provider above can show the checkbox, so forced media upload must hide
			// it again here.
			checkBoxChanel.Checked = false;
			if (_forceMediaUpload)
			{
				checkBoxChanel.Visible = false;
			}

			if (FacebookAccessTokens == null)
			{
				FacebookAccessTokens = new List<AccessToken>();
			}

			// With no stored accounts the login flow starts at once. If the user cancels it, the
			// form closes.
			if (FacebookAccessTokens.Count <= 0)
			{
				if (fbManager != null)
				{
					AddStreamingAccount(fbManager.StreamingManager);
				}
			}
		}

		/// <summary>
		/// Copies the edits back on every close, including Cancel, so Title and Description reflect
		/// what was typed.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			_title = this.textBoxTitle.Text;
			_description = this.textBoxDescription.Text;
		}

		/// <summary>
		/// Remembers the account by name so UpdateAccounts can reselect it after rebuilding the
		/// list.
		/// </summary>
		private void comboBoxAccount_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxAccount.SelectedItem == null)
				return;
			AccessToken token = (AccessToken)comboBoxAccount.SelectedItem;
			_selectedAccount = token.name;
		}

		private void buttonAccountAdd_Click(object sender, EventArgs e)
		{
			if (fbManager != null)
			{
				AddStreamingAccount(fbManager.StreamingManager);
			}
		}

		/// <summary>
		/// Matches the stored token by name rather than by reference, then removes the same object
		/// from the combo box. Removing the last account reopens the login flow.
		/// </summary>
		private void buttonAccountRemove_Click(object sender, EventArgs e)
		{
			if (FacebookAccessTokens == null)
				return;

			if (comboBoxAccount.SelectedItem == null)
				return;

			AccessToken selectedToken = (AccessToken)comboBoxAccount.SelectedItem;

			// Find token in list
			foreach (var token in FacebookAccessTokens)
			{
				if (token.name == selectedToken.name)
				{
					FacebookAccessTokens.Remove(token);
					// update settings 
					if (fbManager != null)
					{
						if (fbManager.UpdateTokensInSettings != null)
						{
							fbManager.UpdateTokensInSettings(FacebookAccessTokens);
						}
					}

					// Leaving the loop right after List.Remove keeps foreach from throwing
					// InvalidOperationException on the changed list.
					break;
				}
			}

			comboBoxAccount.Items.Remove(selectedToken);

			if (comboBoxAccount.Items.Count > 0)
			{
				this.comboBoxAccount.SelectedIndex = 0;
			}

			this.staticButtonAccountRemove.Enabled = comboBoxAccount.Items.Count > 0;
			this.buttonUpload.Enabled = comboBoxAccount.Items.Count > 0;

			if (FacebookAccessTokens.Count <= 0)
			{
				if (fbManager != null)
				{
					AddStreamingAccount(fbManager.StreamingManager);
				}
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Needs a manager, a provider and an account. Otherwise it returns and the form stays
		/// open.
		/// </summary>
		private void buttonUpload_Click(object sender, EventArgs e)
		{
			if (fbManager == null)
				return;

			if (comboBoxProvider.SelectedItem == null)
				return;

			if (comboBoxAccount.SelectedItem == null)
				return;

			ProviderInfo providerInfo = (ProviderInfo)comboBoxProvider.SelectedItem;
			_selectedProviderId = providerInfo.providerId;

			// No privacy selection becomes None, which the switch below maps to SELF.
			fbManager.FacebookPrivacyLevel = comboBoxPrivacy.SelectedItem == null ? FacebookPrivacy.None : (FacebookPrivacy)((AdvancedComboBoxItem)comboBoxPrivacy.SelectedItem).ItemData;
			AccessToken accessToken = comboBoxAccount.SelectedItem as AccessToken;
			_accessToken = accessToken.DecryptKey(Obvoto.BaseClasses.Streaming.StreamingManager.STREAMING_ENCRYPTION_KEY);
			// Default for enum values the switch does not list. For example, AllFriends gives
			// ALL_FRIENDS, and None gives SELF.
			_privacyLevel = "SELF";

			switch (fbManager.FacebookPrivacyLevel)
			{
				case FacebookPrivacy.Self:
					_privacyLevel = "SELF";
					break;
				case FacebookPrivacy.AllFriends:
					_privacyLevel = "ALL_FRIENDS";
					break;
				case FacebookPrivacy.FriendsOfFriends:
					_privacyLevel = "FRIENDS_OF_FRIENDS";
					break;
				case FacebookPrivacy.Everyone:
					_privacyLevel = "EVERYONE";
					break;

				case FacebookPrivacy.None:
					_privacyLevel = "SELF";
					break;
			}

			// The validation callback may run off the UI thread. BeginInvoke sets DialogResult and
			// closes on the form's thread: OK when the token is valid or renewed, Cancel when
			// re-login is abandoned.
			ValidateAccessToken(_accessToken, (bool succeeded) => BeginInvoke(new MethodInvoker(() => { DialogResult = succeeded ? DialogResult.OK : DialogResult.Cancel; Close(); })));
		}

		private void comboBoxProvider_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxProvider.SelectedItem == null)
				return;

			ProviderInfo providerInfo = (ProviderInfo)comboBoxProvider.SelectedItem;
			_selectedProviderId = providerInfo.providerId;

			// Shown only when the ReUpload bit is set. For example, flags holding that bit plus
			// others still mask to the bit, so the checkbox becomes visible.
			checkBoxChanel.Visible = (providerInfo.providerFlags & ProviderInfo.ProviderFlags.PoviderFlag_ReUpload) == ProviderInfo.ProviderFlags.PoviderFlag_ReUpload;
		}

		/// <summary>
		/// Rebuilds the providers and selects the one whose id equals _selectedProviderId,
		/// otherwise index 0. For ids [3, 7] with 7 selected, index 1 is chosen; with -1, index 0.
		/// Setting SelectedIndex raises comboBoxProvider_SelectedIndexChanged, which stores the id.
		/// </summary>
		public void UpdateProviderList()
		{
			if (_providerInfos == null)
				return;

			this.comboBoxProvider.Items.Clear();
			int selectedIndex = 0;
			ProviderInfo selectedProviderInfo = null;

			int i = 0;
			foreach (ProviderInfo providerInfo in _providerInfos)
			{
				this.comboBoxProvider.Items.Add(providerInfo);

				if (_selectedProviderId == providerInfo.providerId)
				{
					selectedIndex = i;
					selectedProviderInfo = providerInfo;
				}
				
				i++;
			}

			if (selectedProviderInfo != null)
			{
				checkBoxChanel.Visible = (selectedProviderInfo.providerFlags & ProviderInfo.ProviderFlags.PoviderFlag_ReUpload) == ProviderInfo.ProviderFlags.PoviderFlag_ReUpload;
			}

			comboBoxProvider.SelectedIndex = selectedIndex;

			buttonUpload.Enabled = this.comboBoxProvider.Items.Count > 0;
		}

		/// <summary>
		/// Rebuilds the list from FacebookAccessTokens and selects the first entry named
		/// _selectedAccount, otherwise index 0. For names [a, b, c] and "b", index 1 is chosen; for
		/// "" or "z", index 0. It runs after UpdateProviderList in OnCreateControl, so its Upload
		/// enabling wins.
		/// </summary>
		public void UpdateAccounts()
		{
			if (FacebookAccessTokens == null)
				return;

			if (_selectedAccount == null)
				return;

			this.comboBoxAccount.Items.Clear();
			foreach (var token in this.FacebookAccessTokens)
			{
				this.comboBoxAccount.Items.Add(token);
			}

			int numTokens = this.comboBoxAccount.Items.Count;
			if (numTokens > 0)
			{
				int comboboxIndex = 0;
				if (_selectedAccount.Length > 0)
				{
					for (int accountIndex = 0; accountIndex < this.comboBoxAccount.Items.Count; accountIndex++)
					{
						if ((comboBoxAccount.Items[accountIndex] as AccessToken).name == _selectedAccount)
						{
							comboboxIndex = accountIndex;
							break;
						}
					}
				}

				this.comboBoxAccount.SelectedIndex = comboboxIndex;
			}

			this.staticButtonAccountRemove.Enabled = this.comboBoxAccount.Items.Count > 0;
			this.buttonUpload.Enabled = this.comboBoxAccount.Items.Count > 0;
		}

		/// <summary>
		/// Starts a login. The status callback proceeds only on HTTP OK: on the UI thread it
		/// installs a token handler and then shows the modal login. A non-OK status does nothing.
		/// </summary>
		private void AddStreamingAccount(StreamingManager manager)
		{
			string clientAppString = "";

			HttpStatusDelegate resultValidation = (HttpStatusCode statusCode) =>
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(() =>
					{
						if (statusCode == HttpStatusCode.OK)
						{
							// Installed before ShowLoginForm so the token returned by that login
							// reaches it. Tokens without a display name are ignored. The inner
							// BeginInvoke adds the token, selects it and persists the list on the
							// UI thread.
							manager.AccessTokenCompleted = (Common.AccessToken accessToken) =>
							{
								if (accessToken != null)
								{
									if (String.IsNullOrEmpty(accessToken.displayName))
									{
										return;
									}
									accessToken.DecryptKey(accessToken.encryptedkey);
									BeginInvoke(new MethodInvoker(() => 
								{
									FacebookAccessTokens.Add(accessToken);
									UpdateAccounts();
									this.comboBoxAccount.SelectedItem = accessToken;
									if (fbManager != null)
									{
											if (fbManager.UpdateTokensInSettings != null)
										{
											fbManager.UpdateTokensInSettings(FacebookAccessTokens);
										}
									}
								}));
								}
							};

							// Show the login form
							DialogResult result = manager.ShowLoginForm(PRODUCT_NAME_LONG, clientAppString, null, null);
							// If the user cancels while accounts remain, the form stays open. With
							// none left, or no list at all, the form closes.
							if (result != DialogResult.OK)
							{
								if (FacebookAccessTokens != null)
								{
									if (FacebookAccessTokens.Count <= 0)
									{
										BeginInvoke(new MethodInvoker(this.Close));
										return;
									}
								}
								else
								{
									BeginInvoke(new MethodInvoker(this.Close));
									return;
								}
							}
						}
					}));
				}
				catch (Exception)
				{
				}
			};

			if (!String.IsNullOrEmpty(manager.AuthorisationUrl))
			{
				Common common = new Common();
				// Checks connectivity to the authorisation address and reports the status through
				// resultValidation.
				common.ConnectionAvailableAsync(manager.AuthorisationUrl, s_streamAccessSleepMS, resultValidation, null);
			}
			else
			{
				// Simulate an ok result and proceed to access token request.
				BackgroundWorker bgw = new BackgroundWorker();
				bgw.DoWork += delegate (object sender, DoWorkEventArgs e)
				{
					resultValidation(HttpStatusCode.OK);
				};
				bgw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Each guard returns without calling validationCompleted, so an Upload stopped here leaves
		/// the form open. A valid token reports true at once. An invalid token triggers a login
		/// whose new token replaces the stored key for the same account name, or is added as a
		/// copy.
		/// </summary>
		public void ValidateAccessToken(string accessToken, BoolDelegate validationCompleted)
		{
			if (_closingStreamAccessWindow)
				return;

			if (validationCompleted == null)
				return;

			if (fbManager == null)
				return;

			if (fbManager.StreamingManager == null)
				return;

			if (comboBoxAccount == null)
				return;

			// Validate the token against streaming service
			fbManager.StreamingManager.ValidateAccessToken(
				accessToken,
				(bool accessGranted) =>
				{
					if (accessGranted)
					{
						// if the token was valid
						validationCompleted(true);
					}
					else
					{
						// if the token was invalid, request a new access token
						fbManager.StreamingManager.AccessTokenCompleted = (Common.AccessToken accessTokenObj) =>
						{
							if (accessTokenObj != null)
							{
								// Decrypt key so that we can use it.
								_accessToken = accessTokenObj.DecryptKey(Obvoto.BaseClasses.Streaming.StreamingManager.STREAMING_ENCRYPTION_KEY);

								// Find token in list
								bool newTokenAccount = true;
								foreach (var token in FacebookAccessTokens)
								{
									if (token != null)
									{
										if (token.name == accessTokenObj.name)
										{
											newTokenAccount = false;
											token.encryptedkey = accessTokenObj.encryptedkey;
											break;
										}
									}
								}
								if (newTokenAccount)
								{
									FacebookAccessTokens.Add(new AccessToken(accessTokenObj));
								}

								_selectedAccount = accessTokenObj.name;
								if (fbManager.UpdateTokensInSettings != null)
								{
								fbManager.UpdateTokensInSettings(FacebookAccessTokens);
								}
								// Invoke, not BeginInvoke, so the account list is rebuilt before
								// validationCompleted(true) queues the close.
								Invoke(new MethodInvoker(() => 
								{ 
									UpdateAccounts();
								}));

								validationCompleted(true);
							}
						};

						Invoke(new MethodInvoker(() =>
						{
							// The third argument reports false, so abandoning this login makes
							// Upload close with Cancel.
							fbManager.StreamingManager.ShowLoginForm(PRODUCT_NAME_LONG, "",
							   () => validationCompleted(false),
							   null);
						}));
					}
				});
		}

		/// <summary>
		/// Passed as the product name to ShowLoginForm in both login paths.
		/// </summary>
		public static string PRODUCT_NAME_LONG = "Stream Deck";

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region UI

		#region Windows Form Designer generated code

		#region FacebookUploadForm

		/// <summary>
		/// Shared by all instances and passed as the second argument of ConnectionAvailableAsync.
		/// </summary>
		private static int s_streamAccessSleepMS = 5000;

		void SetAccessToken_Callback(AccessToken accessToken)
		{
			if (accessToken != null)
			{
				if (String.IsNullOrEmpty(accessToken.displayName))
				{
					return;
				}
				accessToken.DecryptKey(accessToken.encryptedkey);
				BeginInvoke(new MethodInvoker(() =>
				{
					FacebookAccessTokens.Add(accessToken);
					UpdateAccounts();
					this.comboBoxAccount.SelectedItem = accessToken;
					if (fbManager != null)
					{
						if (fbManager.UpdateTokensInSettings != null)
						{
							fbManager.UpdateTokensInSettings(FacebookAccessTokens);
						}
					}
				}));
			}
		}

		void UpdateAccounts_Handler()
		{
			UpdateAccounts();
		}

		#endregion

		private System.Windows.Forms.Panel panelBackground;
		/// <summary>
		/// Its Checked state is ReUpload. Provider flags and ForceMediaUpload control its
		/// visibility.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBoxChanel;
		private System.Windows.Forms.ComboBox comboBoxProvider;
		private System.Windows.Forms.Label staticLabelProvider;
		private System.Windows.Forms.Label staticLabelPrivacy;
		private System.Windows.Forms.Button buttonUpload;
		private System.Windows.Forms.TextBox textBoxTitle;
		private Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel tableLayoutPanelMain;
		private System.Windows.Forms.ComboBox comboBoxPrivacy;
		private System.Windows.Forms.Label staticLabelTitle;
		private System.Windows.Forms.Panel panelHeader;
		private System.Windows.Forms.PictureBox pictureBoxHeader;
		private System.Windows.Forms.Label staticLabelHeader;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TextBox textBoxDescription;
		private System.Windows.Forms.Label staticLabelDescription;
		private System.Windows.Forms.Label staticLabelDescription2;
		/// <summary>
		/// Items are the AccessToken objects themselves, so SelectedItem casts straight back to a
		/// token.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxAccount;
		private System.Windows.Forms.Button buttonAccountAdd;
		/// <summary>
		/// Wired to buttonAccountRemove_Click and enabled only while at least one account is
		/// listed.
		/// </summary>
		private System.Windows.Forms.Button staticButtonAccountRemove;


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelBackground = new System.Windows.Forms.Panel();
			this.tableLayoutPanelMain = new Obvoto.BaseClasses.UI.AdvancedTableLayoutPanel();
			this.comboBoxProvider = new System.Windows.Forms.ComboBox();
			this.staticLabelProvider = new System.Windows.Forms.Label();
			this.panelHeader = new System.Windows.Forms.Panel();
			this.pictureBoxHeader = new System.Windows.Forms.PictureBox();
			this.staticLabelHeader = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.textBoxTitle = new System.Windows.Forms.TextBox();
			this.buttonUpload = new System.Windows.Forms.Button();
			this.staticLabelDescription = new System.Windows.Forms.Label();
			this.staticLabelTitle = new System.Windows.Forms.Label();
			this.staticLabelPrivacy = new System.Windows.Forms.Label();
			this.comboBoxPrivacy = new System.Windows.Forms.ComboBox();
			this.checkBoxChanel = new System.Windows.Forms.CheckBox();
			this.staticLabelDescription2 = new System.Windows.Forms.Label();
			this.comboBoxAccount = new System.Windows.Forms.ComboBox();
			this.buttonAccountAdd = new System.Windows.Forms.Button();
			this.staticButtonAccountRemove = new System.Windows.Forms.Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.panelHeader.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).BeginInit();
			this.pictureBoxHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelBackground
			// 
			this.panelBackground.BackColor = System.Drawing.SystemColors.Control;
			this.panelBackground.Location = new System.Drawing.Point(0, 70);
			this.panelBackground.Name = "panelBackground";
			this.panelBackground.Size = new System.Drawing.Size(555, 313);
			this.panelBackground.TabIndex = 0;
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.BackColor = System.Drawing.Color.Transparent;
			this.tableLayoutPanelMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.tableLayoutPanelMain.ColumnCount = 9;
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 106F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 211F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxProvider, 3, 6);
			this.tableLayoutPanelMain.Controls.Add(this.staticLabelProvider, 1, 6);
			this.tableLayoutPanelMain.Controls.Add(this.panelHeader, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.buttonCancel, 7, 13);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxDescription, 3, 10);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxTitle, 3, 8);
			this.tableLayoutPanelMain.Controls.Add(this.buttonUpload, 5, 13);
			this.tableLayoutPanelMain.Controls.Add(this.staticLabelDescription, 1, 10);
			this.tableLayoutPanelMain.Controls.Add(this.staticLabelTitle, 1, 8);
			this.tableLayoutPanelMain.Controls.Add(this.staticLabelPrivacy, 1, 4);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxPrivacy, 3, 4);
			this.tableLayoutPanelMain.Controls.Add(this.checkBoxChanel, 5, 6);
			this.tableLayoutPanelMain.Controls.Add(this.staticLabelDescription2, 1, 2);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxAccount, 3, 2);
			this.tableLayoutPanelMain.Controls.Add(this.buttonAccountAdd, 5, 2);
			this.tableLayoutPanelMain.Controls.Add(this.staticButtonAccountRemove, 7, 2);
			this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 15;
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 153F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7F));
			this.tableLayoutPanelMain.Size = new System.Drawing.Size(555, 384);
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// comboBoxProvider
			// 
			this.comboBoxProvider.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.comboBoxProvider.FormattingEnabled = true;
			this.comboBoxProvider.Location = new System.Drawing.Point(122, 113);
			this.comboBoxProvider.Margin = new System.Windows.Forms.Padding(0);
			this.comboBoxProvider.Name = "comboBoxProvider";
			this.comboBoxProvider.Size = new System.Drawing.Size(211, 23);
			this.comboBoxProvider.TabIndex = 8;
			this.comboBoxProvider.SelectedIndexChanged += new System.EventHandler(this.comboBoxProvider_SelectedIndexChanged);
			// 
			// staticLabelProvider
			// 
			this.staticLabelProvider.AutoSize = true;
			this.staticLabelProvider.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticLabelProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.staticLabelProvider.Location = new System.Drawing.Point(13, 113);
			this.staticLabelProvider.Name = "staticLabelProvider";
			this.staticLabelProvider.Size = new System.Drawing.Size(100, 23);
			this.staticLabelProvider.TabIndex = 7;
			this.staticLabelProvider.Text = "staticLabelProvider";
			this.staticLabelProvider.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panelHeader
			// 
			this.panelHeader.BackColor = System.Drawing.Color.White;
			this.tableLayoutPanelMain.SetColumnSpan(this.panelHeader, 9);
			this.panelHeader.Controls.Add(this.pictureBoxHeader);
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelHeader.Location = new System.Drawing.Point(0, 0);
			this.panelHeader.Margin = new System.Windows.Forms.Padding(0);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(555, 45);
			this.panelHeader.TabIndex = 0;
			// 
			// pictureBoxHeader
			// 
			this.pictureBoxHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.pictureBoxHeader.Controls.Add(this.staticLabelHeader);
			this.pictureBoxHeader.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxHeader.Image = global::BaseClasses.Properties.Resources.header_obvoto;
			this.pictureBoxHeader.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxHeader.Name = "pictureBoxHeader";
			this.pictureBoxHeader.Size = new System.Drawing.Size(555, 45);
			this.pictureBoxHeader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxHeader.TabIndex = 0;
			this.pictureBoxHeader.TabStop = false;
			// 
			// staticLabelHeader
			// 
			this.staticLabelHeader.AutoSize = true;
			this.staticLabelHeader.BackColor = System.Drawing.Color.Transparent;
			this.staticLabelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.staticLabelHeader.ForeColor = System.Drawing.Color.White;
			this.staticLabelHeader.Location = new System.Drawing.Point(119, 14);
			this.staticLabelHeader.Name = "staticLabelHeader";
			this.staticLabelHeader.Size = new System.Drawing.Size(227, 20);
			this.staticLabelHeader.TabIndex = 0;
			this.staticLabelHeader.Text = "staticLabelHeader";
			// 
			// buttonCancel
			// 
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(445, 354);
			this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 23);
			this.buttonCancel.TabIndex = 15;
			this.buttonCancel.Text = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// textBoxDescription
			// 
			this.tableLayoutPanelMain.SetColumnSpan(this.textBoxDescription, 5);
			this.textBoxDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxDescription.Location = new System.Drawing.Point(122, 171);
			this.textBoxDescription.Margin = new System.Windows.Forms.Padding(0);
			this.textBoxDescription.Multiline = true;
			this.textBoxDescription.Name = "textBoxDescription";
			this.tableLayoutPanelMain.SetRowSpan(this.textBoxDescription, 2);
			this.textBoxDescription.Size = new System.Drawing.Size(423, 176);
			this.textBoxDescription.TabIndex = 13;
			// 
			// textBoxTitle
			// 
			this.tableLayoutPanelMain.SetColumnSpan(this.textBoxTitle, 5);
			this.textBoxTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxTitle.Location = new System.Drawing.Point(122, 142);
			this.textBoxTitle.Margin = new System.Windows.Forms.Padding(0);
			this.textBoxTitle.Name = "textBoxTitle";
			this.textBoxTitle.Size = new System.Drawing.Size(423, 23);
			this.textBoxTitle.TabIndex = 11;
			// 
			// buttonUpload
			// 
			this.buttonUpload.AutoSize = true;
			this.buttonUpload.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonUpload.Location = new System.Drawing.Point(339, 354);
			this.buttonUpload.Margin = new System.Windows.Forms.Padding(0);
			this.buttonUpload.Name = "buttonUpload";
			this.buttonUpload.Size = new System.Drawing.Size(100, 23);
			this.buttonUpload.TabIndex = 14;
			this.buttonUpload.Text = "buttonUpload";
			this.buttonUpload.UseVisualStyleBackColor = true;
			this.buttonUpload.Click += new System.EventHandler(this.buttonUpload_Click);
			// 
			// staticLabelDescription
			// 
			this.staticLabelDescription.AutoSize = true;
			this.staticLabelDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticLabelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.staticLabelDescription.Location = new System.Drawing.Point(10, 171);
			this.staticLabelDescription.Margin = new System.Windows.Forms.Padding(0);
			this.staticLabelDescription.Name = "staticLabelDescription";
			this.staticLabelDescription.Size = new System.Drawing.Size(106, 23);
			this.staticLabelDescription.TabIndex = 12;
			this.staticLabelDescription.Text = "staticLabelDescription";
			this.staticLabelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// staticLabelTitle
			// 
			this.staticLabelTitle.AutoSize = true;
			this.staticLabelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticLabelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.staticLabelTitle.Location = new System.Drawing.Point(10, 142);
			this.staticLabelTitle.Margin = new System.Windows.Forms.Padding(0);
			this.staticLabelTitle.Name = "staticLabelTitle";
			this.staticLabelTitle.Size = new System.Drawing.Size(106, 23);
			this.staticLabelTitle.TabIndex = 10;
			this.staticLabelTitle.Text = "staticLabelTitle";
			this.staticLabelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// staticLabelPrivacy
			// 
			this.staticLabelPrivacy.AutoSize = true;
			this.staticLabelPrivacy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticLabelPrivacy.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.staticLabelPrivacy.Location = new System.Drawing.Point(13, 84);
			this.staticLabelPrivacy.Name = "staticLabelPrivacy";
			this.staticLabelPrivacy.Size = new System.Drawing.Size(100, 23);
			this.staticLabelPrivacy.TabIndex = 5;
			this.staticLabelPrivacy.Text = "staticLabelPrivacy";
			this.staticLabelPrivacy.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboBoxPrivacy
			// 
			this.comboBoxPrivacy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxPrivacy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPrivacy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.comboBoxPrivacy.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.comboBoxPrivacy.FormattingEnabled = true;
			this.comboBoxPrivacy.Location = new System.Drawing.Point(122, 84);
			this.comboBoxPrivacy.Margin = new System.Windows.Forms.Padding(0);
			this.comboBoxPrivacy.Name = "comboBoxPrivacy";
			this.comboBoxPrivacy.Size = new System.Drawing.Size(211, 23);
			this.comboBoxPrivacy.TabIndex = 6;
			// 
			// checkBoxChanel
			// 
			this.checkBoxChanel.AutoSize = true;
			this.checkBoxChanel.Location = new System.Drawing.Point(342, 116);
			this.checkBoxChanel.Name = "checkBoxChanel";
			this.checkBoxChanel.Size = new System.Drawing.Size(86, 17);
			this.checkBoxChanel.TabIndex = 9;
			this.checkBoxChanel.Text = "checkBoxUserChanel";
			this.checkBoxChanel.UseVisualStyleBackColor = true;
			this.checkBoxChanel.Visible = false;
			// 
			// staticLabelDescription2
			// 
			this.staticLabelDescription2.AutoSize = true;
			this.staticLabelDescription2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticLabelDescription2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.staticLabelDescription2.Location = new System.Drawing.Point(10, 55);
			this.staticLabelDescription2.Margin = new System.Windows.Forms.Padding(0);
			this.staticLabelDescription2.Name = "staticLabelDescription2";
			this.staticLabelDescription2.Size = new System.Drawing.Size(106, 23);
			this.staticLabelDescription2.TabIndex = 1;
			this.staticLabelDescription2.Text = "staticLabelDescription2";
			this.staticLabelDescription2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboBoxAccount
			// 
			this.comboBoxAccount.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxAccount.DropDownHeight = 200;
			this.comboBoxAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.comboBoxAccount.FormattingEnabled = true;
			this.comboBoxAccount.IntegralHeight = false;
			this.comboBoxAccount.Location = new System.Drawing.Point(122, 55);
			this.comboBoxAccount.Margin = new System.Windows.Forms.Padding(0);
			this.comboBoxAccount.Name = "comboBoxAccount";
			this.comboBoxAccount.Size = new System.Drawing.Size(211, 23);
			this.comboBoxAccount.TabIndex = 2;
			this.comboBoxAccount.SelectedIndexChanged += new System.EventHandler(this.comboBoxAccount_SelectedIndexChanged);
			// 
			// buttonAccountAdd
			// 
			this.buttonAccountAdd.AutoSize = true;
			this.buttonAccountAdd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonAccountAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonAccountAdd.Location = new System.Drawing.Point(339, 55);
			this.buttonAccountAdd.Margin = new System.Windows.Forms.Padding(0);
			this.buttonAccountAdd.Name = "buttonAccountAdd";
			this.buttonAccountAdd.Size = new System.Drawing.Size(100, 23);
			this.buttonAccountAdd.TabIndex = 3;
			this.buttonAccountAdd.Text = "buttonAccountAdd";
			this.buttonAccountAdd.UseVisualStyleBackColor = true;
			this.buttonAccountAdd.Click += new System.EventHandler(this.buttonAccountAdd_Click);
			// 
			// staticButtonAccountRemove
			// 
			this.staticButtonAccountRemove.AutoSize = true;
			this.staticButtonAccountRemove.Dock = System.Windows.Forms.DockStyle.Fill;
			this.staticButtonAccountRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.staticButtonAccountRemove.Location = new System.Drawing.Point(445, 55);
			this.staticButtonAccountRemove.Margin = new System.Windows.Forms.Padding(0);
			this.staticButtonAccountRemove.Name = "staticButtonAccountRemove";
			this.staticButtonAccountRemove.Size = new System.Drawing.Size(100, 23);
			this.staticButtonAccountRemove.TabIndex = 4;
			this.staticButtonAccountRemove.Text = "staticButtonAccountRemove";
			this.staticButtonAccountRemove.UseVisualStyleBackColor = true;
			this.staticButtonAccountRemove.Click += new System.EventHandler(this.buttonAccountRemove_Click);
			// 
			// FacebookUploadForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(555, 384);
			this.Controls.Add(this.tableLayoutPanelMain);
			this.Controls.Add(this.panelBackground);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FacebookUploadForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FacebookUploadForm";
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.panelHeader.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).EndInit();
			this.pictureBoxHeader.ResumeLayout(false);
			this.pictureBoxHeader.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#endregion
	}
}
