/*
 * Reads a .glfx effect file whole, as text, into an EffectContent whose identity is that file,
 * leaving all parsing to the default processor named in the attribute.
 */
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace Melradex.ContentPipeline
{
	/// <summary>
	/// Reads a .glfx effect source (format in GlslEffectProcessor) as text.
	/// </summary>
	[ContentImporter(".glfx", DisplayName = "GLSL Effect Importer - Melradex", DefaultProcessor = "GlslEffectProcessor")]
	public class GlslEffectImporter : ContentImporter<EffectContent>
	{
		public override EffectContent Import(string filename, ContentImporterContext context)
		{
			// The ContentIdentity ties later build errors to this file, and File.ReadAllText
			// throws if the file cannot be read.
			return new EffectContent { Identity = new ContentIdentity(filename), EffectCode = File.ReadAllText(filename) };
		}
	}
}
