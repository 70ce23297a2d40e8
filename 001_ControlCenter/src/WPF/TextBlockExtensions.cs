using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Documents;

namespace ControlCenter.WPF
{
	public static class TextBlockExtensions
	{
		/// <summary>
		/// Both properties share one change handler, so setting either the text or the link command
		/// rebuilds the inlines, in whichever order they are set.
		/// </summary>
		public static DependencyProperty HtmlLinkCommandProperty { get; } = DependencyProperty.RegisterAttached("HtmlLinkCommand", typeof(ICommand), typeof(TextBlockExtensions), new PropertyMetadata(null, OnHtmlTextChanged));
		public static DependencyProperty HtmlTextProperty { get; } = DependencyProperty.RegisterAttached("HtmlText", typeof(string), typeof(TextBlockExtensions), new PropertyMetadata(null, OnHtmlTextChanged));
		

		public static ICommand? GetHtmlLinkCommand(DependencyObject obj)
		{
			return (ICommand?)obj.GetValue(HtmlLinkCommandProperty);
		}

		public static void SetHtmlLinkCommand(DependencyObject obj, ICommand? value)
		{
			obj.SetValue(HtmlLinkCommandProperty, value);
		}


		public static string GetHtmlText(DependencyObject obj)
		{
			return (string)obj.GetValue(HtmlTextProperty);
		}

		public static void SetHtmlText(DependencyObject obj, string value)
		{
			obj.SetValue(HtmlTextProperty, value);
		}


		private static void OnHtmlTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (obj is not TextBlock txt)
			{
				return;
			}

			var htmlText = GetHtmlText(txt);
			var linkCommand = GetHtmlLinkCommand(txt);
			// The inlines are cleared first so that new text replaces the old content instead of
			// being appended to it.
			txt.Inlines.Clear();
			foreach (var c in HTMLTextParser.Parse(htmlText, linkCommand))
			{
			    txt.Inlines.Add(c);
			}
		}

		private static class HTMLTextParser
		{
			private static IEnumerable<Inline> Parse(IEnumerable<XNode> nodes, ICommand? hyperLinkCommand)
			{
				foreach (var node in nodes)
				{
					if (node is XText txtNode)
					{
						yield return new Run
						{
							Text = txtNode.Value
						};
						continue;
					}

					if (node is XElement el)
					{
						// Only "a" elements, in any case, become hyperlinks. Every link gets the
						// same command with no parameter. Other elements are dropped, and only
						// their inner text is kept.
						if (el.Name.LocalName.ToLower() == "a")
						{
							var link = new Hyperlink
							{
								Command = hyperLinkCommand
							};
							foreach (var c in Parse(el.Nodes(), hyperLinkCommand))
							{
								link.Inlines.Add(c);
							}

							yield return link;
						}
						else
						{
							foreach (var c in Parse(el.Nodes(), hyperLinkCommand))
							{
								yield return c;
							}
						}
					}
				}
			}

			public static IEnumerable<Inline> Parse(string source, ICommand? hyperLinkCommand)
			{
				// A null or empty source yields no inlines, which leaves the TextBlock empty.
				if (!string.IsNullOrEmpty(source))
				{
					XDocument? doc = null;
					try
					{
						// Wrapping the source in one root element lets plain text, or several
						// sibling tags, parse as XML. Whitespace is kept so spaces between tags
						// survive.
						doc = XDocument.Parse($"<str>{source}</str>", LoadOptions.PreserveWhitespace);
					}
					catch
					{

					}

					// When parsing fails, the whole source is shown as a single plain run, with
					// any tags as literal text.
					if (doc == null)
					{
						yield return new Run
						{
							Text = source
						};
					}
					else
					{
						foreach (var c in Parse(((XElement)doc.FirstNode).Nodes(), hyperLinkCommand))
						{
							yield return c;
						}
					}
				}
			}
		}
	}
}
