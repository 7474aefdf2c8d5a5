/*
 * Turns a text file into one SourceLine per line that still has words once text from '#' on is
 * removed. Each SourceLine keeps its words and a content identity whose fragment is the 1-based
 * line number. Importers switch on Words[0] and call Expect, Float and the vector readers, whose
 * errors carry that identity.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace Melradex.ContentPipeline
{
	/// <summary>
	/// Reads the plain source files: one statement per line, words split on blanks, '#' starts a
	/// comment. Errors name the file and line.
	/// </summary>
	public class SourceLine
	{
		public readonly string[] Words;
		readonly ContentIdentity identity;

		SourceLine(string[] words, ContentIdentity identity)
		{
			Words = words;
			this.identity = identity;
		}

		public static IEnumerable<SourceLine> Read(string filename)
		{
			// Being an iterator, Read opens the file at the first MoveNext, not when it is called.
			string[] lines = File.ReadAllLines(filename);
			for (int i = 0; i < lines.Length; i++)
			{
				string text = lines[i];
				int comment = text.IndexOf('#');
				if (comment >= 0)
					text = text.Substring(0, comment);
				// A null separator splits on any whitespace; blank and comment-only lines yield
				// nothing.
				string[] words = text.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 0)
					yield return new SourceLine(words, new ContentIdentity(filename, null, (i + 1).ToString()));
			}
		}

		public InvalidContentException Error(string message)
		{
			return new InvalidContentException(message + ": \"" + string.Join(" ", Words) + "\"", identity);
		}

		/// <summary>Checks the word count, the keyword included.</summary>
		public void Expect(int count)
		{
			// Expect(4) accepts a keyword plus three values.
			if (Words.Length != count)
				throw Error("expected " + (count - 1) + " values after " + Words[0]);
		}

		public float Float(int index)
		{
			float value;
			// A missing word and a bad number give the same error; invariant culture makes '1.5'
			// parse whatever the machine's locale.
			if (index >= Words.Length || !float.TryParse(Words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				throw Error("number expected at word " + (index + 1));
			return value;
		}

		public Vector2 Vector2(int index)
		{
			return new Vector2(Float(index), Float(index + 1));
		}

		public Vector3 Vector3(int index)
		{
			return new Vector3(Float(index), Float(index + 1), Float(index + 2));
		}
	}
}
