using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WeltaZo.Setup.Database.Import {
	public class CsvReader {
		private char[] buffer = new char[4096];
		private int pos = 0, length = 0;
		private bool EOS = false, EOL = false, afterComma = false;

		private TextReader stream;

		/// <summary>
		/// Skips the first beginAtLine lines with ReadLine before any buffered reading starts, so
		/// header rows never reach the parser.
		/// </summary>
		public CsvReader(TextReader s, int beginAtLine) {
			this.stream = s;
			for(int i = 0; i < beginAtLine; i++) {
				stream.ReadLine();
			}
		}

		public bool EndOfStream {
			get { return EOS; }
		}

		public string[] GetNextRow() {
			var results = new List<string>();
			while(true) {
				var s = GetNextItem();
				if(s == null)
					return results.ToArray();
				results.Add(s);
			}
		}

		/// <summary>
		/// Returns null to end a row, either after the line break was seen on the previous call or
		/// at end of stream with nothing gathered. An empty field after a comma at the end of the
		/// stream is still a field.
		/// </summary>
		private string GetNextItem() {
			// do nothing if last call got the EOL
			if(EOL) {
				EOL = false;
				return null;
			}

			// state variables
			bool quoted = false;
			bool firstChar = true;
			bool closeQuote = false;
			var item = new StringBuilder();
			while(true) {
				char c = GetNextChar(true);

				// termination conditions
				if(EOS) {
					if(item.Length > 0 || afterComma) {
						afterComma = false;
						return item.ToString();
					}
					return null;
				}

				// , ends unquoted item
				if((!quoted || closeQuote) && c == ',') {
					afterComma = true;
					return item.ToString();
				}

				// end of line ends item
				if((!quoted || closeQuote) && (c == '\n' || c == '\r')) {
					EOL = true;
					afterComma = false;
					// A \r\n pair is consumed as one line break so the \n does not produce an
					// extra empty row.
					if(c == '\r' && GetNextChar(false) == '\n')
						GetNextChar(true);
					return item.ToString();
				}

				// parse item
				if(firstChar && c == ' ') {
					continue;
				}
				if(firstChar && c == '"') {
					quoted = true;
					firstChar = false;
				} else if(firstChar) {
					firstChar = false;
					item.Append(c);
				} else if(c == '"' && quoted) {
					// Inside quotes a doubled quote becomes one literal quote; a single quote
					// marks the close, after which only a comma or line break ends the item.
					if(GetNextChar(false) == '"')
						item.Append(GetNextChar(true));
					else
						closeQuote = true;
				} else
					item.Append(c);
			}
		}

		/// <summary>
		/// Peeks without advancing when eat is false; refills the 4096-char buffer when it is used
		/// up and returns '\0' with EOS set once the reader is empty.
		/// </summary>
		private char GetNextChar(bool eat) {
			if(pos >= length) {
				length = stream.ReadBlock(buffer, 0, buffer.Length);
				if(length == 0) {
					EOS = true;
					return '\0';
				}
				pos = 0;
			}
			return buffer[(eat ? pos++ : pos)];
		}
	}
}
