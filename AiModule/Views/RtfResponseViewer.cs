using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Text.RegularExpressions;



namespace AiModule.Views
{
    /// <summary>
    /// Read-only box that shows its text as plain lines, not parsed as RTF. Markdown-style links in
    /// the text become clickable hyperlinks.
    /// </summary>
    public class RtfResponseViewer : RichTextBox
	{
		private const string _UrlPattern = @"\[(https?:\/\/[^\s]+)\]\((https?:\/\/[^\s]+)\)";



		public RtfResponseViewer()
		{

			IsReadOnly = true;
			IsReadOnlyCaretVisible = false;

			IsDocumentEnabled = true; // Enables interactive content such as hyperlinks

		}


		public string RtfText
		{
			get => (string)GetValue(RtfTextProperty);
			set => SetValue(RtfTextProperty, value);
		}

		public static readonly DependencyProperty RtfTextProperty =
			DependencyProperty.Register(nameof(RtfText), typeof(string), typeof(RtfResponseViewer), new PropertyMetadata(null, OnRtfTextChanged));


		private static void OnRtfTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RtfResponseViewer richTextBox)
			{

				string rtfText = e.NewValue as string;
				// A null value leaves the current document in place. An empty or whitespace string
				// shows an empty document.
				if (null != rtfText )
				{
					richTextBox.UpdateDocument(rtfText);
				}
				
			}
		}

		private void UpdateDocument(string text)
		{
			
			try
			{
				FlowDocument document = new FlowDocument();
				if (!string.IsNullOrWhiteSpace(text))
				{
					Paragraph paragraph = new Paragraph();

					// Split text by newline characters and create line breaks
					string[] lines = text.Split(new[] { '\n' });
					for (int i = 0; i < lines.Length; i++)
					{
						if (i > 0)
						{
							paragraph.Inlines.Add(new LineBreak());
						}
						paragraph.Inlines.Add(new Run(lines[i].Replace("\r", "")));
					}

					document.Blocks.Add(paragraph);


					// Only try to parse if it has a valid Url, otherwise bypass this to prevent an unexpected error. Better to return the text(if it exists) and no url, than return nothing 
					if (ContainsUrl(text))
					{
						try
						{
							// Parse the document to find and format URLs
							Document = FixUrls(document);
						}
						catch
						{
							// If this fails for any reason, just return the full document without the urls, we already have the text
							// This should fail gracefully when we get an invalid string that appeared to be a Url but wasn't
							Document = document;
						}

					}
					else
					{
						Document = document;
					}

				}
				else
				{
					Document = document;
				}
			
		
			}
			catch (Exception)
			{
				
				// Any failure while building the plain document shows an empty document, not the
				// previous one.
				Document = new FlowDocument();

			}


		}


		
		private bool ContainsUrl(string s)
		{
			if (!string.IsNullOrEmpty(s))
			{
				try
				{
					return Regex.IsMatch(s, _UrlPattern);
				}
				catch
				{
					return false;
				}

			}
			else return false;

		}


		private FlowDocument FixUrls(FlowDocument document)
		{
			FlowDocument newDocument = new FlowDocument();
			Regex urlRegex = new Regex(_UrlPattern);


			foreach (var block in document.Blocks)
			{
				if (block is Paragraph paragraph)
				{
					Paragraph newParagraph = new Paragraph();
					// Matching runs on the whole paragraph text, so the separate Runs made per
					// line do not split a match.
					string text = new TextRange(paragraph.ContentStart, paragraph.ContentEnd).Text;

					// Find matches with url pattern
					MatchCollection matches = urlRegex.Matches(text);
					int lastPos = 0;

					// Create new paragraphs with hyperlinks
					foreach (Match match in matches)
					{
						if (match.Index > lastPos)
						{
							newParagraph.Inlines.Add(new Run(text.Substring(lastPos, match.Index - lastPos)));
						}

						string urlText = match.Groups[2].Value;
						Hyperlink hyperlink = new Hyperlink(new Run(urlText))
						{
							NavigateUri = new System.Uri(urlText)
						};
						hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
						newParagraph.Inlines.Add(hyperlink);

						lastPos = match.Index + match.Length;
					}


					if (lastPos < text.Length)
					{
						newParagraph.Inlines.Add(new Run(text.Substring(lastPos)));
					}


					newDocument.Blocks.Add(newParagraph);

				}
				else
				{
					newDocument.Blocks.Add(block);
				}

			}

			return newDocument;

		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Shell execute opens the link with the system's default handler. Handled stops
			// further navigation handling.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			e.Handled = true;
		}
	}


}
