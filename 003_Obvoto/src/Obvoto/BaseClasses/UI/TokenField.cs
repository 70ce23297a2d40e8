/*
 * Splits the box's text into tokens and, after the box has painted itself, draws a skin and the
 * token text again over each one. GetTokens cuts Text at the separators and trims white space. It
 * returns ranges into Text, which DrawTokens and TokenText turn back into strings. OnTextChanged
 * compares TokenText with the last value seen, so TokenTextChanged fires only when the token list
 * itself changes. Changes to the selection, the colours or the images invalidate the box, so the
 * token holding the caret is repainted with the selected look.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	/// A text box whose entries, separated by commas, semicolons or line breaks, are tokens: each
	/// is drawn on a skin of left, middle and right images, the one under the caret with the
	/// selected images and colour. TokenText is the list of tokens, trimmed and joined by ", ".
	/// </summary>
	[DefaultProperty("TokenText")]
	[DefaultEvent("TokenTextChanged")]
	public class TokenField : AdvancedRichTextBox
	{
		private const int WM_PAINT = 0x000F;
		/// <summary>
		/// A line break written as "\r\n" counts as two separators, and the empty entry between
		/// them is dropped.
		/// </summary>
		private static readonly char[] Separators = { ',', ';', '\r', '\n' };
		private const string Joint = ", ";

		/// <summary>
		/// Starts empty, which matches an empty Text, so the first real token raises the event.
		/// </summary>
		private string lastTokenText = "";
		private Color tokenForeColor = Color.Black;
		private Color tokenSelectedForeColor = Color.Black;
		private Image imageDefaultLeft, imageDefaultMiddle, imageDefaultRight;
		private Image imageSelectedLeft, imageSelectedMiddle, imageSelectedRight;

		public event EventHandler TokenTextChanged;

		[Category("Token"), DefaultValue("")]
		public string TokenText
		{
			// For " a ,b;;\r\nc " this gives "a, b, c".
			get { return string.Join(Joint, GetTokens(Text).ConvertAll(t => Text.Substring(t.Start, t.Length))); }
			set { Text = value ?? ""; }
		}

		[Category("Token")]
		public Color TokenForeColor
		{
			get { return tokenForeColor; }
			set { tokenForeColor = value; Invalidate(); }
		}

		[Category("Token")]
		public Color TokenSelectedForeColor
		{
			get { return tokenSelectedForeColor; }
			set { tokenSelectedForeColor = value; Invalidate(); }
		}

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageDefaultLeft { get { return imageDefaultLeft; } set { imageDefaultLeft = value; Invalidate(); } }

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageDefaultMiddle { get { return imageDefaultMiddle; } set { imageDefaultMiddle = value; Invalidate(); } }

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageDefaultRight { get { return imageDefaultRight; } set { imageDefaultRight = value; Invalidate(); } }

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageSelectedLeft { get { return imageSelectedLeft; } set { imageSelectedLeft = value; Invalidate(); } }

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageSelectedMiddle { get { return imageSelectedMiddle; } set { imageSelectedMiddle = value; Invalidate(); } }

		[Category("Token Images"), DefaultValue(null)]
		public Image ImageSelectedRight { get { return imageSelectedRight; } set { imageSelectedRight = value; Invalidate(); } }

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			// Text that changes no token (spaces, a trailing separator) raises no event.
			string tokenText = TokenText;
			// Typing "a," after "a" leaves TokenText "a", so nothing is raised.
			if (tokenText == lastTokenText)
				return;
			lastTokenText = tokenText;
			Invalidate();
			TokenTextChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			base.OnSelectionChanged(e);
			Invalidate();
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// The tokens are painted over the text that the box itself has just drawn.
			if (m.Msg == WM_PAINT && IsHandleCreated)
			{
				// Drawn on a fresh Graphics of the window after the base painting, once per
				// WM_PAINT, and disposed each time.
				using (Graphics g = CreateGraphics())
					DrawTokens(g);
			}
		}

		private void DrawTokens(Graphics g)
		{
			string text = Text;
			foreach (Token token in GetTokens(text))
			{
				string word = text.Substring(token.Start, token.Length);
				Point position = GetPositionFromCharIndex(token.Start);
				Size size = TextRenderer.MeasureText(g, word, Font, Size.Empty, TextFormatFlags.NoPadding);
				// The caret counts as inside a token from before its first character through right
				// after its last; an unfocused box shows no selected token.
				bool selected = Focused && SelectionStart >= token.Start && SelectionStart <= token.Start + token.Length;
				Image left = selected ? imageSelectedLeft : imageDefaultLeft;
				Image middle = selected ? imageSelectedMiddle : imageDefaultMiddle;
				Image right = selected ? imageSelectedRight : imageDefaultRight;
				// The left cap is placed before the token's first character, so that the middle
				// starts where the text starts.
				int x = position.X - (left != null ? left.Width : 0);
				if (middle != null)
				{
					x = GraphicsHelper.DrawImageHorizontal(g, left, x, position.Y, left != null ? left.Width : 0);
					// The middle image is tiled over the measured width of the text.
					x = GraphicsHelper.DrawImageHorizontal(g, middle, x, position.Y, size.Width, 0, true);
					GraphicsHelper.DrawImageHorizontal(g, right, x, position.Y, right != null ? right.Width : 0);
				}
				else
				{
					// Without a skin the token gets a rounded frame in its text colour.
					using (Pen pen = new Pen(selected ? tokenSelectedForeColor : tokenForeColor))
					using (var path = GraphicsHelper.CreateRoundedCorners(new Rectangle(position.X - 2, position.Y, size.Width + 5, size.Height + 1), 4))
						g.DrawPath(pen, path);
				}
				// The word is drawn again over the skin, because the skin hides the text the box
				// drew.
				TextRenderer.DrawText(g, word, Font, position, selected ? tokenSelectedForeColor : tokenForeColor, TextFormatFlags.NoPadding);
			}
		}

		private struct Token
		{
			public int Start;
			public int Length;
		}

		/// <summary>The trimmed, non-empty entries between separators, as ranges of the text.</summary>
		private static List<Token> GetTokens(string text)
		{
			List<Token> tokens = new List<Token>();
			int start = 0;
			// The <= test also handles the part after the last separator. For "a,,b" the segments
			// are "a", "" and "b", giving tokens (0,1) and (3,1). After the final part, start
			// becomes Length + 1 and the loop ends.
			while (start <= text.Length)
			{
				int end = text.IndexOfAny(Separators, start);
				if (end < 0)
					end = text.Length;
				int first = start, last = end - 1;
				while (first <= last && char.IsWhiteSpace(text[first]))
					first++;
				while (last >= first && char.IsWhiteSpace(text[last]))
					last--;
				if (last >= first)
					tokens.Add(new Token { Start = first, Length = last - first + 1 });
				start = end + 1;
			}
			return tokens;
		}
	}
}
