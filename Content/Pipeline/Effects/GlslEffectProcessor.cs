/*
 * Turns a .glfx source into MonoGame's MGFX effect bytes in two passes. The first pass reads the
 * lines once and collects parameters, shaders with their GLSL, and techniques with their passes;
 * every directive ends the shader before it. The second pass gives each shader a uniform header
 * for the parameters it names. It then writes the shader's blob and keeps a writer for its uniform
 * buffer. The body is assembled as buffers, shaders, parameters and techniques, and is hashed into
 * the key that the header puts before it. Shader and parameter indices in the output are list
 * positions, so declaration order in the source is the order in the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.ContentPipeline
{
	/// <summary>
	/// Writes MonoGame's effect binary (MGFX version 10, OpenGL profile) from a .glfx source, whose lines
	/// starting with '@' are directives and whose other lines are the GLSL (1.10) of the last @vertex/@pixel:
	///   @param float|float2|float3|float4|float4x4|bool|texture Name [= initial values]
	///   @vertex Name, @pixel Name      a shader with its own main(); parameters are used by their names,
	///                                  vertex inputs are attributes named usage + index (Position0, BlendWeight1)
	///   @technique Name
	///   @pass Name VertexShader PixelShader   ('-' for no vertex shader: the one already set is kept)
	/// Vertex shaders write gl_Position as XNA would (row vectors, pos * World, depth 0..1): MonoGame's
	/// posFixup step is added here.
	/// </summary>
	[ContentProcessor(DisplayName = "GLSL Effect - Melradex")]
	public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
	{
		const int Signature = 0x5846474D; // "MGFX"

		/// <summary>Parameter class, type, rows and columns of each source type.</summary>
		static readonly Dictionary<string, byte[]> Types = new Dictionary<string, byte[]>
		{
			{ "float", new byte[] { 0, 3, 1, 1 } }, { "float2", new byte[] { 1, 3, 1, 2 } },
			{ "float3", new byte[] { 1, 3, 1, 3 } }, { "float4", new byte[] { 1, 3, 1, 4 } },
			{ "float4x4", new byte[] { 2, 3, 4, 4 } }, { "bool", new byte[] { 0, 1, 1, 1 } },
			{ "texture", new byte[] { 3, 7, 0, 0 } },
		};

		/// <summary>
		/// Rows times columns is the count of initial floats written, and rows is the count of vec4
		/// slots taken. So float4x4 takes 4 slots and 16 floats, and texture takes none; Value may
		/// be shorter than that.
		/// </summary>
		class Param { public string Name; public byte[] Type; public float[] Value; }
		/// <summary>
		/// Code gathers only the raw lines after the directive; the uniform header and, for vertex
		/// shaders, the fix-up wrapper are added when writing.
		/// </summary>
		class Shader { public string Name; public bool Vertex; public StringBuilder Code = new StringBuilder(); }

		public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
		{
			var parameters = new List<Param>();
			var shaders = new List<Shader>();
			var techniques = new List<KeyValuePair<string, List<string[]>>>();
			Shader current = null;
			// Carriage returns are dropped so CRLF sources split into the same lines as LF ones.
			foreach (string line in input.EffectCode.Replace("\r", "").Split('\n'))
			{
				string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0 || !w[0].StartsWith("@"))
				{
					// Text outside a shader is allowed only when blank or when its first word
					// starts with //, so GLSL after @param or @technique stops the build instead
					// of being dropped.
					if (current != null)
						current.Code.AppendLine(line);
					else if (w.Length > 0 && !w[0].StartsWith("//"))
						throw new InvalidContentException("GLSL outside @vertex/@pixel: " + line, input.Identity);
					continue;
				}
				// Every directive closes the current shader; only @vertex and @pixel open a new
				// one.
				current = null;
				// An unknown type, too few words or a @pass before any @technique falls through to
				// the error. Initial values are read from the fifth word on, past the word after
				// the name, with invariant culture: '@param float4 Tint = 1 0.5' gives {1, 0.5},
				// and the rest is padded later.
				if (w[0] == "@param" && w.Length >= 3 && Types.ContainsKey(w[1]))
					parameters.Add(new Param { Type = Types[w[1]], Name = w[2], Value = w.Skip(4).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() });
				else if ((w[0] == "@vertex" || w[0] == "@pixel") && w.Length == 2)
					shaders.Add(current = new Shader { Name = w[1], Vertex = w[0] == "@vertex" });
				else if (w[0] == "@technique" && w.Length == 2)
					techniques.Add(new KeyValuePair<string, List<string[]>>(w[1], new List<string[]>()));
				else if (w[0] == "@pass" && w.Length == 4 && techniques.Count > 0)
					techniques[techniques.Count - 1].Value.Add(w);
				else
					throw new InvalidContentException("Bad directive: " + line, input.Identity);
			}

			// body holds everything after the key. Shader blobs are built separately because the
			// buffer list must come first in body but is complete only after every shader is seen.
			var body = new BinaryWriter(new MemoryStream());
			var shaderBlobs = new BinaryWriter(new MemoryStream());
			// Buffers are kept as delegates and written later in the order shaders were processed,
			// which is also the index each shader records for its buffer.
			var buffers = new List<Action<BinaryWriter>>();
			foreach (Shader shader in shaders)
			{
				string code = shader.Code.ToString();
				string prefix = shader.Vertex ? "vs" : "ps";
				var header = new StringBuilder();
				var bufferParams = new List<int>();
				var samplers = new List<int>();
				// Each shader numbers its vec4 slots from 0, independently of the others.
				int slots = 0;
				for (int i = 0; i < parameters.Count; i++)
				{
					Param p = parameters[i];
					// Only parameters named as a whole word in this shader's code get a uniform,
					// so each shader's buffer holds just what it uses.
					if (!Regex.IsMatch(code, @"\b" + p.Name + @"\b"))
						continue;
					// Class 3, the texture entry, becomes a sampler uniform named after the
					// parameter and takes no vec4 slot.
					if (p.Type[0] == 3)
					{
						header.AppendLine("uniform sampler2D " + p.Name + ";");
						samplers.Add(i);
						continue;
					}
					// Other parameters become a #define over the vec4 array: a matrix joins four
					// consecutive slots, a bool tests .x against zero, and narrower vectors take a
					// swizzle. World (float4x4) then Color (float3) in a vertex shader give mat4
					// of slots 0 to 3 and vs_uniforms_vec4[4].xyz.
					string u = prefix + "_uniforms_vec4[" + slots + "]";
					string access = p.Type[0] == 2 ? string.Format("mat4({0}_uniforms_vec4[{1}], {0}_uniforms_vec4[{2}], {0}_uniforms_vec4[{3}], {0}_uniforms_vec4[{4}])", prefix, slots, slots + 1, slots + 2, slots + 3)
						: p.Type[1] == 1 ? "(" + u + ".x != 0.0)"
						: p.Type[3] == 4 ? u : u + "." + "xyzw".Substring(0, p.Type[3]);
					header.AppendLine("#define " + p.Name + " " + access);
					// bufferParams holds pairs of parameter index and byte offset; slots are 16
					// bytes, so Color in that example gets offset 64.
					bufferParams.Add(i);
					bufferParams.Add(slots * 16);
					// Rows set the slot count, so a float4x4 advances by 4 and every vector or
					// scalar by 1.
					slots += p.Type[2];
				}
				if (slots > 0)
				{
					// The array declaration goes before the #defines that use it; the example
					// gives 5 slots and an 80-byte buffer.
					header.Insert(0, "uniform vec4 " + prefix + "_uniforms_vec4[" + slots + "];\n");
					int size = slots * 16;
					// The delegate captures this shader's prefix, size and pairs, and writes the
					// name, the byte size and the pair count, then each index with its offset.
					buffers.Add(b =>
					{
						b.Write(prefix + "_uniforms_vec4");
						b.Write((short)size);
						b.Write(bufferParams.Count / 2);
						for (int i = 0; i < bufferParams.Count; i += 2)
						{
							b.Write(bufferParams[i]);
							b.Write((ushort)bufferParams[i + 1]);
						}
					});
				}
				// The user's main is renamed effect_main by #define, and a new main calls it. It
				// then scales y by posFixup.y, shifts xy by posFixup.zw times w, and maps z from
				// 0..w to -w..w: z = 0 gives -w, z = w gives w.
				if (shader.Vertex)
					code = "uniform vec4 posFixup;\n#define main effect_main\n" + code + "#undef main\nvoid main()\n{\n\teffect_main();\n" +
						"\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
						"\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n";

				// The header comes first so the uniforms and #defines are in scope for every line
				// of shader code.
				byte[] glsl = Encoding.ASCII.GetBytes(header + code);
				shaderBlobs.Write(shader.Vertex);
				shaderBlobs.Write(glsl.Length);
				shaderBlobs.Write(glsl);
				shaderBlobs.Write((byte)samplers.Count);
				// Samplers take texture and sampler slots 0, 1, ... in parameter order within this
				// shader, and each records the parameter index it binds.
				for (int s = 0; s < samplers.Count; s++)
				{
					shaderBlobs.Write((byte)0); // 2D
					shaderBlobs.Write((byte)s); // texture slot
					shaderBlobs.Write((byte)s); // sampler slot
					shaderBlobs.Write(false); // no sampler state: the device's stays
					shaderBlobs.Write(parameters[samplers[s]].Name);
					shaderBlobs.Write((byte)samplers[s]);
				}
				// A shader has at most one buffer, and its index is the last one added, which is
				// this shader's.
				shaderBlobs.Write((byte)(slots > 0 ? 1 : 0));
				if (slots > 0)
					shaderBlobs.Write((byte)(buffers.Count - 1));
				// Inputs come from attribute names made of letters then digits. 'attribute vec4
				// BlendWeight1;' gives name BlendWeight1, usage BlendWeight (parsed ignoring case)
				// and index 1. A letter part that is no VertexElementUsage name makes Enum.Parse
				// throw.
				var attributes = Regex.Matches(code, @"attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;");
				shaderBlobs.Write((byte)attributes.Count);
				foreach (Match a in attributes)
				{
					shaderBlobs.Write(a.Groups[1].Value + a.Groups[2].Value);
					shaderBlobs.Write((byte)Enum.Parse<VertexElementUsage>(a.Groups[1].Value, true));
					shaderBlobs.Write(byte.Parse(a.Groups[2].Value));
					shaderBlobs.Write((short)0);
				}
			}

			// Body order is buffers, shader count and blobs, parameters, techniques, then the
			// signature once more.
			body.Write(buffers.Count);
			foreach (var write in buffers)
				write(body);
			body.Write(shaders.Count);
			body.Write(((MemoryStream)shaderBlobs.BaseStream).ToArray());
			body.Write(parameters.Count);
			foreach (Param p in parameters)
			{
				body.Write(p.Type[0]);
				body.Write(p.Type[1]);
				body.Write(p.Name);
				body.Write(""); // semantic
				body.Write(0); // annotations
				body.Write(p.Type[2]);
				body.Write(p.Type[3]);
				body.Write(0); // elements
				body.Write(0); // struct members
				// Rows times columns floats are written: missing initial values become 0 and extra
				// ones are ignored, and a texture writes none.
				for (int i = 0; i < p.Type[2] * p.Type[3]; i++)
					body.Write(i < p.Value.Length ? p.Value[i] : 0f);
			}
			body.Write(techniques.Count);
			foreach (var technique in techniques)
			{
				body.Write(technique.Key);
				body.Write(0);
				body.Write(technique.Value.Count);
				foreach (string[] pass in technique.Value)
				{
					body.Write(pass[1]);
					body.Write(0);
					// A vertex '-' is written as -1; any other unknown name stops the build.
					body.Write(ShaderIndex(shaders, pass[2], true, input));
					body.Write(ShaderIndex(shaders, pass[3], false, input));
					body.Write(false); // no blend, depth-stencil or rasterizer state
					body.Write(false);
					body.Write(false);
				}
			}
			body.Write(Signature);

			byte[] bodyBytes = ((MemoryStream)body.BaseStream).ToArray();
			// The key starts from a fixed seed, and each body byte is xored in and multiplied with
			// wrap-around, so the key follows the body's content.
			int key = unchecked((int)2166136261);
			foreach (byte b in bodyBytes)
				key = unchecked((key ^ b) * 16777619);
			var effect = new BinaryWriter(new MemoryStream());
			effect.Write(Signature);
			effect.Write((byte)10); // version
			effect.Write((byte)0); // OpenGL
			effect.Write(key);
			effect.Write(bodyBytes);
			return new CompiledEffectContent(((MemoryStream)effect.BaseStream).ToArray());
		}

		/// <summary>
		/// Takes the first shader matching both name and stage, so a pixel shader never fills a
		/// vertex slot even with the same name. '-' passes only for the vertex stage and returns
		/// -1.
		/// </summary>
		static int ShaderIndex(List<Shader> shaders, string name, bool vertex, EffectContent input)
		{
			int index = shaders.FindIndex(s => s.Name == name && s.Vertex == vertex);
			if (index < 0 && !(vertex && name == "-"))
				throw new InvalidContentException("No " + (vertex ? "@vertex " : "@pixel ") + name, input.Identity);
			return index;
		}
	}
}
