/*
 * Holds the frames of a 2D animation as an array of layers, one layer per frame, with a time per
 * frame and a loop flag. All values are set once in the constructor, and the frame count and size
 * are read from the layers array.
 */
using MelradexDataTypes;

namespace Melradex
{
    public class Animation2D
    {
        public Animation2D(Layer[] layers, float frameTime, bool isLooping)
        {
            this.layers = layers;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
        }

        private Layer[] layers;
        public Layer[] Layers { get { return layers; } }

        private float frameTime;
        public float FrameTime { get { return frameTime; } }

        private bool isLooping;
        public bool IsLooping { get { return isLooping; } }

        public int FrameCount { get { return Layers.Length; } }
        /// <summary>
        /// The frame size comes from the first layer's texture, so an empty layers array throws
        /// here. The sizes of the other layers are not checked.
        /// </summary>
        public int FrameWidth { get { return Layers[0].Tex.Width; } }
        public int FrameHeight { get { return Layers[0].Tex.Height; } }
    }
}
