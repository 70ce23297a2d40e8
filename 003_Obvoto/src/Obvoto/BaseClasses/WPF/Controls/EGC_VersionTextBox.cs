using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace Obvoto.BaseClasses.WPF.Controls
{
	/// <inheritdoc />
	public class EGC_VersionTextBox : EGC_ValidatableTextBox
{
	/// <summary>
	/// Shared by the dependency property default and the initial text, so both agree.
	/// </summary>
	private static readonly Version DefaultVersion = new Version(0, 0, 0, 0);

	/// <summary> Defines the Value property. </summary>
	public static readonly DependencyProperty VersionProperty = DependencyProperty.Register(nameof(Value),
		typeof(Version), typeof(EGC_VersionTextBox),
		new PropertyMetadata(DefaultVersion, ValueChangedCallback));

	/// <summary> Initializes a new instance of the EGC_VersionTextBox class. </summary>
	public EGC_VersionTextBox()
	{
		// Shows the default value as text until a value is set or typed.
		Text = Print(DefaultVersion);
	}

	/// <summary>
	/// Gets or sets the value.
	/// </summary>
	/// <value>
	/// The value.
	/// </value>
	public Version Value
	{
		get => (Version) GetValue(VersionProperty);
		set => SetValue(VersionProperty, value);
	}


	/// <summary> Occurs when the Value property changes. </summary>
	public event Action ValueChanged;

	private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var versionTextBox = (EGC_VersionTextBox) d;

		// While the user is typing, the text is left as typed, so a parsed value does not reformat
		// the field under the caret.
		if (!versionTextBox.IsFocused)
		{
			versionTextBox.Text = Print(versionTextBox.Value);
		}

		// Raised for every change, whether set from code or parsed from typed text.
		versionTextBox.ValueChanged?.Invoke();
	}


	/// <inheritdoc />
	protected override void OnLostFocus(RoutedEventArgs e)
	{
		base.OnLostFocus(e);
		// Normalises the typed text to the printed form of the current value once editing ends.
		Text = Print(Value);
	}

	/// <inheritdoc />
	protected override bool IsTextValid(string text)
	{
		var regex = new Regex(@"^\d*(\.\d*){0,3}$");
		var matches = regex.Match(text).Success;
		if (!matches)
		{
			return false;
		}

		// Text that passes the pattern but does not parse still counts as valid and leaves Value
		// unchanged.
		if (Version.TryParse(text, out var result))
		{
			Value = result;
		}

		return true;
	}

	private static string Print(Version version) => version.ToString();
}
}
