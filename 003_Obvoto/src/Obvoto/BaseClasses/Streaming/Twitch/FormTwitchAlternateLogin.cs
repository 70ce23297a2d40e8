/*
 * Shows a modal sign-in dialog that exchanges a user name and password, optionally with a
 * second-factor code appended, for an access token through a form-encoded POST to the Twitch OAuth
 * token endpoint. The caller passes the client credentials and a pattern for spotting
 * second-factor errors to the constructor, then calls the ref overload of ShowDialog. That
 * overload returns the user name, the token and a second-factor flag once the dialog closes. Sign
 * In runs RequestToken on a background worker and posts busy-indicator, button and close updates
 * back through BeginInvoke. Sign In stays disabled until both the user name and password boxes
 * hold text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.UI;

namespace Obvoto.BaseClasses.Streaming.Twitch
{
  public partial class FormTwitchAlternateLogin : Form
  {
    /// <summary>
    /// Built as a field initializer so the constructor can read its right-to-left setting before
    /// InitializeComponent lays out the controls.
    /// </summary>
    private readonly LocalizationManager _loc = new LocalizationManager(true);
    private String _twitchClientID = String.Empty;
    private String _twitchClientSecret = String.Empty;
    /// <summary>
    /// Written by the worker through RequestToken's out parameter and handed to the caller only
    /// when the dialog ends with OK.
    /// </summary>
    private String _enteredAccessToken = String.Empty;
    /// <summary>
    /// Set only on the worker when the server's error matches the second-factor pattern; nothing
    /// resets it, so it stays true for the rest of this form's life.
    /// </summary>
    private bool _errorWith2FA;
    /// <summary>
    /// Compiled case-insensitively in RequestToken and tested against the server's error message.
    /// </summary>
    private string _twoFactorAuthenticationRegEx = "";

    /// <summary>
    /// The dialog's only response to the help button is to raise this event.
    /// </summary>
    public event VoidDelegate OnMoreInfoClicked;

    public FormTwitchAlternateLogin(Icon icon, string title, string clientID, string clientSecret, string twitchTFARegEx, bool useTwoFactorAuthentication = false)
    {
      if (_loc.IsRightToLeftText)
      {
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
      }

      InitializeComponent();

      Icon = icon;
      Text = title;

      _twitchClientID = clientID;
      _twitchClientSecret = clientSecret;

      // Without second-factor entry, the token row is hidden and the form shrinks by the taller of
      // its label or box plus vertical margins; with the designer's height of 23 and top margin of
      // 10 on both, that is 33 pixels.
      if (!useTwoFactorAuthentication)
      {
        labelTwoFactorAuthenticationToken.Visible = false;
        twoFactorAuthenticationToken.Visible = false;
        Height -= Math.Max(labelTwoFactorAuthenticationToken.Height + labelTwoFactorAuthenticationToken.Margin.Top + labelTwoFactorAuthenticationToken.Margin.Bottom,
                           twoFactorAuthenticationToken.Height + twoFactorAuthenticationToken.Margin.Top + twoFactorAuthenticationToken.Margin.Bottom);
      }

      _twoFactorAuthenticationRegEx = twitchTFARegEx;
    }

    #region Form Base

    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      _loc.LocalizeControls(this);

      // ShowDialog fills in the user name before the form is shown, so a prefilled name makes the
      // button read OK instead of Sign In.
      if (string.IsNullOrEmpty(userNameBox.Text))
        buttonLogin.Text = _loc.GetString("SignIn");                // Sign In
      else
        buttonLogin.Text = _loc.GetString("OK");                    // OK

      buttonCancel.Text = _loc.GetString("Cancel");                 // Cancel
      buttonMoreInfo.Text = _loc.GetString("Help");                 // Help
    }

    /// <summary>
    /// The user name is prefilled only when the caller passes a non-empty value. The user name and
    /// token are written back only on OK, while failedBy2fa is always overwritten.
    /// </summary>
    public DialogResult ShowDialog(ref String outUserName, ref String outAccessToken, ref bool failedBy2fa)
    {
      if (!string.IsNullOrEmpty(outUserName))
        userNameBox.Text = outUserName;

      // Kept disabled even with a prefilled name, because the password box is still empty and the
      // TextChanged handler has not yet enabled it.
      buttonLogin.Enabled = false;

      if (userNameBox.Text.Length > 0)
        passwordBox.Select();

      DialogResult result = ShowDialog();
      if (result == DialogResult.OK)
      {
        outUserName = userNameBox.Text;
        outAccessToken = _enteredAccessToken;
      }

      failedBy2fa = _errorWith2FA;

      return result;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Sign In carries DialogResult OK in the designer, so this handler sets None after starting
    /// the worker to keep the form open while the request runs.
    /// </summary>
    private void buttonAdd_Click(object sender, EventArgs e)
    {
      BackgroundWorker worker = new BackgroundWorker();

      worker.DoWork += (s, a) =>
        {
          BeginInvoke(new MethodInvoker(() => { pictureBoxBusy.Visible = true; buttonLogin.Enabled = false; }));

          string errorMessage = "";
          bool twoFactorFailed;
          // The text boxes are read on the worker thread, and the token lands straight in the
          // field that ShowDialog returns.
          bool success = RequestToken(_twitchClientID, _twitchClientSecret, userNameBox.Text, passwordBox.Text, out _enteredAccessToken, out errorMessage, out twoFactorFailed, _twoFactorAuthenticationRegEx, twoFactorAuthenticationToken.Text);

          // A second-factor failure closes the dialog without OK, so the caller gets a non-OK
          // result with failedBy2fa set to true.
          if (twoFactorFailed)
          {
            _errorWith2FA = true;
            DialogResult = DialogResult.None;

            BeginInvoke(new MethodInvoker(Close));
            return;
          }

          // For an ordinary success or failure, the busy icon is hidden and the button is
          // re-enabled so the user can try again.
          BeginInvoke(new MethodInvoker(() => { pictureBoxBusy.Visible = false; buttonLogin.Enabled = true; }));

          if (success)
          {
            DialogResult = DialogResult.OK;
            BeginInvoke(new MethodInvoker(Close));
          }
          else
          {
            // The error box is shown on the UI thread, with the server's message placed into the
            // localized text; if the server sent no message, that part is empty.
            BeginInvoke(new MethodInvoker(() => {

                                            string message = String.Format(_loc.GetString("ErrorConnectingTwitchText"), errorMessage); // Login error for user: {0}
                                            string title = _loc.GetString("ErrorConnectingTitle");                                    // An error occurred connecting your account.
                                            string ok = _loc.GetString("OK");                                                         // OK

                                            AdvancedMessageBox.Show("", message, title, ok, MessageBoxIcon.Error);
                                          }));
          }
        };

      worker.RunWorkerAsync();
      this.DialogResult = DialogResult.None;
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    /// <summary>
    /// Enables the button only when both boxes are non-empty; for example, a name of "a" with an
    /// empty password leaves it disabled. It assigns only when the state changes.
    /// </summary>
    private void textBox_TextChanged(object sender, EventArgs e)
    {
      Button saveButton = this.buttonLogin;
      TextBox keyBox = this.userNameBox;
      TextBox tokenBox = this.passwordBox;

      bool enabled = true;
      enabled = !String.IsNullOrEmpty(keyBox.Text);
      enabled = String.IsNullOrEmpty(tokenBox.Text) ? false : enabled;

      if (saveButton.Enabled != enabled)
        saveButton.Enabled = enabled;
    }

    private void buttonMoreInfo_Click(object sender, EventArgs e)
    {
      if (OnMoreInfoClicked != null)
        OnMoreInfoClicked();
    }

    #endregion

    #region Get Token

    /// <summary>
    /// Sends the password grant and returns true only when the response carries a non-empty
    /// access_token. All failures are logged and folded into the out values, so the method does not
    /// throw from the request stage onward.
    /// </summary>
    private static bool RequestToken(string clientID, string clientSecret, string userName, string password, out string accessToken, out string errorMessage, out bool failedBecauseOfTwoFactorAuthentication, string tfaRegEx, string twoFAToken)
    {
      Log.Instance.TraceInit();
      Log.Instance.TraceIn("FormTwitchAlternateLogin", "RequestToken");

      accessToken = "";
      errorMessage = "";

      // contact the server.
      Log.Instance.TraceLine(TraceLevel.Info, "FormTwitchAlternateLogin.RequestToken: Preparing GET request...");

      WebRequest request = WebRequest.Create(TwitchManager.TWITCH_OAUTH + "token");
      request.Method = "POST";
      request.ContentType = "application/x-www-form-urlencoded";

      Log.Instance.TraceLine(TraceLevel.Info, "FormTwitchAlternateLogin.RequestToken: Setting the request data...");

      string responseData = "";
      responseData += @"client_id=" + clientID;
      responseData += @"&client_secret=" + clientSecret;
      responseData += @"&username=" + HttpUtility.UrlEncode(userName);
      // The second-factor code is appended with no separator, so a password "pw" and code "123456"
      // are sent as "pw123456"; only the user name and this combined value are URL-encoded here.
      responseData += @"&password=" + HttpUtility.UrlEncode(String.IsNullOrEmpty(twoFAToken) ? password : password + twoFAToken);
      responseData += @"&scope=" + TwitchManager.TWITCH_SCOPE;
      responseData += @"&grant_type=password";

      Log.Instance.TraceLine(TraceLevel.Info, "FormTwitchAlternateLogin.RequestToken: Writing the request...");

      byte[] byteArray = Encoding.UTF8.GetBytes(responseData);
      // ContentLength counts UTF-8 bytes, not characters, so non-ASCII input still gets the right
      // length.
      request.ContentLength = byteArray.Length;

      // An exception while writing is ignored; the call goes on to GetResponse, whose failure is
      // caught below.
      try
      {
        using (Stream dataStream = request.GetRequestStream())
        {
          dataStream.Write(byteArray, 0, byteArray.Length);
          dataStream.Close();
        }
      }
      catch
      {
      }

      Log.Instance.TraceLine(TraceLevel.Info, "FormTwitchAlternateLogin.RequestToken: Reading the response...");

      failedBecauseOfTwoFactorAuthentication = false;

      try
      {
        using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
        {
          if (stream != null)
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              if (sr != null)
              {
                string response = sr.ReadToEnd();
                if (!String.IsNullOrEmpty(response))
                {
                  Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
                  // A successful reply without access_token leaves the token empty, so the method
                  // returns false with no error message.
                  if (values.ContainsKey("access_token"))
                    accessToken = values["access_token"].ToString();
                }
              }
            }
          }
        }
      }
      catch (WebException wex)
      {
        // Only an HTTP error carrying a body can yield a message and a second-factor verdict; a
        // network failure with no response leaves both unset.
        if (wex.Response != null)
        {
          Log.Instance.TraceLine(TraceLevel.Error, "FormTwitchAlternateLogin.RequestToken: GET token returned error '" + wex.Message + "'.");
          using (Stream stream = ((HttpWebResponse)wex.Response).GetResponseStream())
          {
            if (stream != null)
            {
              using (StreamReader sr = new StreamReader(stream, Encoding.ASCII))
              {
                if (sr != null)
                {
                  string strResponse = sr.ReadToEnd();
                  Dictionary<string, object> values = null;
                  try
                  {
                    values = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResponse);
                  }
                  catch (System.Exception ex)
                  {
                    Log.Instance.TraceLine(TraceLevel.Error, "FormTwitchAlternateLogin.RequestToken: error response could not be parsed '" + ex.Message + "'.");
                  }
                  if (values != null && values.ContainsKey("message"))
                  {
                    errorMessage = values["message"].ToString();
                    Log.Instance.TraceLine(TraceLevel.Error, "FormTwitchAlternateLogin.RequestToken: GET token returned error '" + errorMessage + "'.");

                    try
                    {
                      // An invalid or empty pattern makes this throw, which is caught so the flag
                      // stays false.
                      Regex regEx = new Regex(tfaRegEx, RegexOptions.IgnoreCase);
                      failedBecauseOfTwoFactorAuthentication = regEx.IsMatch(errorMessage);
                    }
                    catch (System.Exception)
                    {
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        // Any other failure, such as unreadable JSON in a success body, is only logged, leaving
        // the token and message empty.
        Log.Instance.TraceLine(TraceLevel.Error, "FormTwitchAlternateLogin.RequestToken: GET token returned error '" + ex.Message + "'.");
      }

      Log.Instance.TraceTerminate();
      Log.Instance.TraceOut("FormTwitchAlternateLogin", "failed because of two-factor authentication requirement=" + failedBecauseOfTwoFactorAuthentication.ToString());

      return (!String.IsNullOrEmpty(accessToken));
    }
    #endregion

    #region Form Stuff

    public void SetRightToLeft(RightToLeft rtl)
    {
      RightToLeft = rtl;
      // Layout mirroring is turned on only for Yes; both No and Inherit turn it off.
      RightToLeftLayout = RightToLeft == System.Windows.Forms.RightToLeft.Yes ? true : false;
    }
    #endregion
  }
}
