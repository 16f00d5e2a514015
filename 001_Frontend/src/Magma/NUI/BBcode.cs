/*
 * Turns BBcode-style markup into a flat list of State objects and can reduce that list back to
 * plain text. Parse splits the input with one regex into bracketed tags and text runs. It maps the
 * tag names f, o, c, link, img and br to begin, end or standalone states. Anything else is kept as
 * a TextState holding its raw characters. Begin and end tags are never paired or checked for
 * nesting, so states come out in input order. GetPlainText then joins only the TextState entries.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Magma.NUI
{
	/// <summary>
	/// Utility class to parse BBcode strings.
	/// </summary>
	public static class BBcode
	{
		/// <summary>
		/// Returns the plain text version of a parsed BBcode state list.
		/// </summary>
		///
		///<param name="_lStates">The parsed BBcode states.</param>
		///<returns>The concatenated text of all text states.</returns>
		public static string GetPlainText(List<State> _lStates)
		{
			string ret = string.Empty;

			// Only TextState entries add to the result, so font, color, link, image and line-break
			// states contribute nothing. Text from "a[br]b" comes out as "ab", and an empty list
			// gives an empty string.
			foreach (State state in _lStates)
			{
				TextState textState = state as TextState;

				if (textState != null)
					ret += textState.Text;
			}

			return ret;
		}

		/// <summary>
		/// Parses a string in BBcode into a sequence
		/// of BBcode state objects.
		/// </summary>
		/// <param name="_sBBcode">A string in BBcode format.</param>
		/// <returns>An enumeration of state objects.</returns>
		public static List<State> Parse(string _sBBcode)
		{
			// When the version flag is set, all parsing is handed to ParseLegacy and the code
			// below is skipped.
			if (Frontend.Version.UseOldVersion) return ParseLegacy(_sBBcode);
			// The alternatives are tried in order: a bracketed tag running lazily to the first
			// ']', a run of text without brackets, a lone '[' and a lone ']'. Because '.' does not
			// match a newline, a tag that spans a line break is not recognized as a tag.
			var regex = new Regex(@"(\[.+?\])|([^\[\]]+)|(\[)|(\])");
			var lStates = new List<State>();

			foreach (Match match in regex.Matches(_sBBcode))
			{
				if (match.Value.Length > 0)
				{
					// Only matches of the first alternative pass this check, and those are at
					// least three characters long. A single '[' or ']' match goes to the final
					// else as text.
					if (match.Value[0] == '[' &&
						match.Value[match.Value.Length - 1] == ']')
					{
						State state;

						bool bEndTag = false;
						// Strips the outer brackets, so "[c=red]" becomes "c=red".
						string strippedEntry = match.Value.Substring(1, match.Value.Length - 2);

						// Check for end tag
						if (strippedEntry.Length >= 1 &&
							strippedEntry[0] == '/')
						{
							bEndTag		 = true;
							// "[/]" leaves an empty entry after the slash is removed, so it falls
							// to the else below and stays literal text.
							strippedEntry = strippedEntry.Substring(1);
						}

						// Parse data
						if (strippedEntry.Length >= 1)
						{
							// "c=red" splits into "c" and "red". Only the part after the first '='
							// is used, so "link=a=b" gives the name "a". The tag name is
							// lowercased, but the argument keeps its case.
							var splitEntries = strippedEntry.Split('=');
							string type = splitEntries[0].ToLower();
							state = null;

							switch (type)
							{
								case "f":
									// End tags ignore any argument. A begin tag without '=' (for
									// example "[f]") is kept verbatim as text.
									state = bEndTag ? (State)(new FontEndState()) : ((splitEntries.Length > 1) ? new FontBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "o":
									state = bEndTag ? (State)new OutlineColorEndState() : ((splitEntries.Length > 1) ? new OutlineColorBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "c":
									state = bEndTag ? (State)new ColorEndState() : ((splitEntries.Length > 1) ? new ColorBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "link":
									state = bEndTag ? (State)new HyperlinkEndState() : ((splitEntries.Length > 1) ? new HyperlinkBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "img":
									// "[img=key]" yields an ImageState. Images have no end tag, so
									// "[/img]" is kept as text.
									state = bEndTag ? (State)new TextState(match.Value) : ((splitEntries.Length > 1) ? new ImageState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "br":
									// Not an end tag!
									state = bEndTag ? (State)new TextState(match.Value) : new LineBreakState();
									break;
								case "[":
									// Gives the escape for brackets: "[[]" matches as a tag whose
									// inner text is "[", so it yields a literal "[". Likewise
									// "[]]" yields "]".
									state = bEndTag ? (State)new TextState(match.Value) : (State)new TextState("[");
									break;
								case "]":
									state = bEndTag ? (State)new TextState(match.Value) : (State)new TextState("]");
									break;
							}

							// If the markup tag doesn't exist, return it as normal text
							if (state == null)
								state = new TextState(match.Value);

							// Append markup tag to list
							lStates.Add(state);
						}
						else
							lStates.Add(new TextState(match.Value));
					}
					else
						lStates.Add(new TextState(match.Value));
				}
			}

			return lStates;
		}

		/// <summary>
		/// Parses a string in BBcode into a sequence
		/// of BBcode state objects, using the earlier parser.
		/// </summary>
		/// <param name="_sBBcode">A string in BBcode format.</param>
		/// <returns>An enumeration of state objects.</returns>
		public static List<State> ParseLegacy(string _sBBcode)
		{
			// Uses the same tokenizing regex, and the same mapping of tags to states, as Parse.
			var regex	= new Regex(@"(\[.+?\])|([^\[\]]+)|(\[)|(\])");
			var lStates	= new List<State>();

			foreach (Match match in regex.Matches(_sBBcode))
			{
				if (match.Value.Length > 0)
				{
					if (match.Value[0] == '[' &&
						match.Value[match.Value.Length - 1] == ']')
					{
						State state;

						bool bEndTag = false;
						string strippedEntry = match.Value.Substring(1, match.Value.Length - 2);

						// Check for end tag
						if (strippedEntry.Length >= 1 &&
							strippedEntry[0] == '/')
						{
							bEndTag			= true;
							strippedEntry	= strippedEntry.Substring(1);
						}

						// Parse data
						if (strippedEntry.Length >= 1)
						{
							var splitEntries	= strippedEntry.Split('=');
							string type			= splitEntries[0].ToLower();
							state				= null;

							switch (type)
							{
								case "f":
									state = bEndTag ? (State)(new FontEndState()) : ((splitEntries.Length > 1) ? new FontBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "o":
									state = bEndTag ? (State)new OutlineColorEndState() : ((splitEntries.Length > 1) ? new OutlineColorBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "c":
									state = bEndTag ? (State)new ColorEndState() : ((splitEntries.Length > 1) ? new ColorBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "link":
									state = bEndTag ? (State)new HyperlinkEndState() : ((splitEntries.Length > 1) ? new HyperlinkBeginState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "img":
									state = bEndTag ? (State)new TextState(match.Value) : ((splitEntries.Length > 1) ? new ImageState(splitEntries[1]) : new TextState(match.Value));
									break;
								case "br":
									// Not an end tag!
									state = bEndTag ? (State)new TextState(match.Value) : new LineBreakState();
									break;
								case "[":
									state = bEndTag ? (State)new TextState(match.Value) : (State)new TextState("[");
									break;
								case "]":
									state = bEndTag ? (State)new TextState(match.Value) : (State)new TextState("]");
									break;
							}

							// If the markup tag doesn't exist, return it as normal text
							if (state == null)
								state = new TextState(match.Value);

							// Append markup tag to list
							lStates.Add(state);
						}
						else
							lStates.Add(new TextState(match.Value));
					}
					else
						lStates.Add(new TextState(match.Value));
				}
			}

			return lStates;
		}

		#region State Objects
		/// <summary>
		/// Common base of all parse results. Consumers tell entries apart by their runtime type.
		/// </summary>
		public abstract class State
		{
			protected State()
			{
			}
		}

		/// <summary>
		/// Produced by "[f=key]", and holds the key exactly as written after '='.
		/// </summary>
		public class FontBeginState : State
		{
			public FontBeginState(string _sFontKey)
			{
				FontKey = _sFontKey;
			}

			public string FontKey
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Produced by "[/f]". No check is made that a matching begin state came earlier.
		/// </summary>
		public class FontEndState : State
		{
			public FontEndState()
			{
			}
		}

		/// <summary>
		/// Holds normal text runs, and also unknown or malformed tags verbatim with their brackets.
		/// </summary>
		public class TextState : State
		{
			public TextState(string _sText)
			{
				Text = _sText;
			}

			public string Text
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Produced by "[c=key]".
		/// </summary>
		public class ColorBeginState : State
		{
			public ColorBeginState(string _sColorKey)
			{
				ColorKey = _sColorKey;
			}

			public string ColorKey
			{
				get;
				set;
			}
		}

		public class ColorEndState : State
		{
			public ColorEndState()
			{
			}
		}

		/// <summary>
		/// Produced by "[o=key]", separate from ColorBeginState so that fill and outline colors can
		/// change on their own.
		/// </summary>
		public class OutlineColorBeginState : State
		{
			public OutlineColorBeginState(string _sColorKey)
			{
				ColorKey = _sColorKey;
			}

			public string ColorKey
			{
				get;
				set;
			}
		}

		public class OutlineColorEndState : State
		{
			public OutlineColorEndState()
			{
			}
		}

		/// <summary>
		/// Produced by "[img=key]". It stands alone, with no end state.
		/// </summary>
		public class ImageState : State
		{
			public ImageState(string _sTextureKey)
			{
				TextureKey = _sTextureKey;
			}

			public string TextureKey
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Produced by "[link=name]", and closed by HyperlinkEndState from "[/link]".
		/// </summary>
		public class HyperlinkBeginState : State
		{
			public HyperlinkBeginState(string _sName)
			{
				Name = _sName;
			}

			public string Name
			{
				get;
				set;
			}
		}

		public class HyperlinkEndState : State
		{
			public HyperlinkEndState()
			{
			}
		}

		/// <summary>
		/// Produced by "[br]". It carries no data and has no end state.
		/// </summary>
		public class LineBreakState : State
		{
			public LineBreakState()
			{
			}
		}
		#endregion
	}
}
