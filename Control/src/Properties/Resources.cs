using System.Drawing;
using System.IO;
using System.Text;

namespace Control.Properties
{
    /// <summary>
    /// 任务行的图片和完成提示音. The art is missing: each image is a blank placeholder the size it
    /// is shown at, and the sound is a short silent WAV.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap v { get { return new Bitmap(60, 60); } }
        internal static Bitmap video { get { return new Bitmap(60, 60); } }
        internal static Bitmap Music { get { return new Bitmap(60, 60); } }
        internal static Bitmap Pic { get { return new Bitmap(60, 60); } }
        internal static Bitmap d { get { return new Bitmap(30, 30); } }
        internal static Bitmap p { get { return new Bitmap(30, 30); } }
        internal static Bitmap Del { get { return new Bitmap(30, 30); } }

        /// <summary>
        /// 0.1 s of silence, 8 kHz 8-bit mono PCM
        /// </summary>
        internal static Stream mp3
        {
            get
            {
                const int samples = 800;
                MemoryStream stream = new MemoryStream();
                BinaryWriter w = new BinaryWriter(stream, Encoding.ASCII);
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write("data".ToCharArray()); w.Write(samples);
                for (int i = 0; i < samples; i++) w.Write((byte)128);
                w.Flush();
                stream.Position = 0;
                return stream;
            }
        }
    }
}
