// Stand-in for video playback (Microsoft.Xna.Framework.Media.Video and VideoPlayer), whose DesktopGL versions throw
// NotImplementedException: these shadow MonoGame's types in this project. A video loads from the xnb that MGCB's
// stock VideoProcessor writes, plays nothing and shows a blank (black) frame.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
	public sealed class Video
	{
		readonly GraphicsDevice device;
		readonly int width, height;
		Texture2D frame;

		internal Video(GraphicsDevice device, int width, int height)
		{
			this.device = device;
			this.width = width;
			this.height = height;
		}

		// MGCB 3.8.3 records a size of 0 x 0 (it probes the video with ffmpeg instead of ffprobe): one pixel then.
		internal Texture2D Frame
		{
			get
			{
				if (frame == null)
				{
					frame = new Texture2D(device, Math.Max(1, width), Math.Max(1, height));
					Color[] black = new Color[frame.Width * frame.Height];
					Array.Fill(black, Color.Black);
					frame.SetData(black);
				}
				return frame;
			}
		}
	}

	public sealed class VideoPlayer : IDisposable
	{
		public Video Video { get; private set; }
		public MediaState State { get; private set; } = MediaState.Stopped;
		public bool IsLooped { get; set; }
		public bool IsMuted { get; set; }
		public bool IsDisposed { get; private set; }

		public void Play(Video video)
		{
			Video = video ?? throw new ArgumentNullException(nameof(video));
			State = MediaState.Playing;
		}

		public void Stop()
		{
			State = MediaState.Stopped;
		}

		public Texture2D GetTexture()
		{
			if (Video == null)
			{
				throw new InvalidOperationException("No video was played.");
			}
			return Video.Frame;
		}

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	// Takes the reader name that MGCB's VideoWriter puts in the xnb, so MonoGame's own reader (whose Video throws,
	// and throws again from its finalizer) is never used.
	sealed class VideoReader : ContentTypeReader<Video>
	{
#pragma warning disable CA2255 // registered as soon as this library is used, before any content loads
		[ModuleInitializer]
		internal static void Register()
		{
			ContentTypeReaderManager.AddTypeCreator("Microsoft.Xna.Framework.Content.VideoReader", () => new VideoReader());
		}
#pragma warning restore CA2255

		protected override Video Read(ContentReader input, Video existingInstance)
		{
			input.ReadObject<string>();	// the video file copied beside the xnb: nothing plays it
			input.ReadObject<int>();	// duration in milliseconds
			int width = input.ReadObject<int>();
			int height = input.ReadObject<int>();
			input.ReadObject<float>();	// frames per second
			input.ReadObject<int>();	// soundtrack type
			IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
			return new Video(graphics.GraphicsDevice, width, height);
		}
	}
}
