// Stand-in for Managed DirectX, written for this project because the real renderer is not
// available here. The maths and storage are real working code (vertex storage, transforms read
// back, screenshot files); every rendering call is a no-op that never throws. Constructors accept
// any device, null included. Device is used from a worker thread and the UI thread at once, so
// its little state is guarded.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D {
	public class Device {
		private readonly Control renderWindow;
		private readonly Transforms transform = new Transforms();
		private readonly RenderStates renderState = new RenderStates();
		// Colour of the last Clear as ARGB; an int, so it is read and written atomically.
		private int clearArgb = Color.Black.ToArgb();

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
				params PresentParameters[] presentationParameters) {
			this.renderWindow = renderWindow;
		}

		/// <summary>
		/// Never raised: the stand-in's device is never lost or reset.
		/// </summary>
		public event EventHandler DeviceReset;

		public Transforms Transform {
			get { return transform; }
		}

		public RenderStates RenderState {
			get { return renderState; }
		}

		public VertexFormats VertexFormat {
			set { }
		}

		public IndexBuffer Indices {
			set { }
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) {
			clearArgb = color.ToArgb();
		}

		public void BeginScene() {
		}

		public void EndScene() {
		}

		public void Present() {
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) {
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) {
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
				int numVertices, int startIndex, int primCount) {
		}

		/// <summary>
		/// Returns a surface the size of the presentation window's client area, filled with the
		/// last clear colour (nothing else is drawn here).
		/// </summary>
		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType backBufferType) {
			Size size = Size.Empty;
			try {
				if(renderWindow != null) {
					size = renderWindow.ClientSize;
				}
			} catch(Exception) {
			}
			return new Surface(Math.Max(1, size.Width), Math.Max(1, size.Height), Color.FromArgb(clearArgb));
		}

		public void Dispose() {
		}
	}

	/// <summary>
	/// The device's transforms. World and View return what was last set (identity at first).
	/// </summary>
	public class Transforms {
		private readonly object sync = new object();
		private Matrix world = Matrix.Identity;
		private Matrix view = Matrix.Identity;

		internal Transforms() {
		}

		public Matrix World {
			get { lock(sync) { return world; } }
			set { lock(sync) { world = value; } }
		}

		public Matrix View {
			get { lock(sync) { return view; } }
			set { lock(sync) { view = value; } }
		}

		public Matrix Projection {
			set { }
		}
	}

	public class RenderStates {
		internal RenderStates() {
		}

		public FillMode FillMode {
			set { }
		}

		public Cull CullMode {
			set { }
		}

		public bool Lighting {
			set { }
		}

		public bool ZBufferEnable {
			set { }
		}
	}

	public class PresentParameters {
		public bool Windowed {
			set { }
		}

		public SwapEffect SwapEffect {
			set { }
		}

		public bool EnableAutoDepthStencil {
			set { }
		}

		public DepthFormat AutoDepthStencilFormat {
			set { }
		}
	}

	public static class Manager {
		private static readonly AdapterListCollection adapters = new AdapterListCollection();

		public static AdapterListCollection Adapters {
			get { return adapters; }
		}
	}

	public class AdapterListCollection {
		private readonly AdapterInformation defaultAdapter = new AdapterInformation();

		internal AdapterListCollection() {
		}

		public AdapterInformation Default {
			get { return defaultAdapter; }
		}
	}

	public class AdapterInformation {
		internal AdapterInformation() {
		}

		/// <summary>
		/// The default adapter's ordinal, 0.
		/// </summary>
		public int Adapter {
			get { return 0; }
		}
	}

	public static class CustomVertex {
		/// <summary>
		/// A vertex with a position and a packed ARGB colour.
		/// </summary>
		public struct PositionColored {
			public float X;
			public float Y;
			public float Z;
			public int Color;

			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;

			public Vector3 Position {
				set {
					X = value.X;
					Y = value.Y;
					Z = value.Z;
				}
			}

			/// <summary>
			/// Bytes per vertex: three floats and an int.
			/// </summary>
			public static int StrideSize {
				get { return 16; }
			}
		}
	}

	public class Mesh {
		public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device) {
		}

		public void SetVertexBufferData(object data, LockFlags flags) {
		}

		public void SetIndexBufferData(object data, LockFlags flags) {
		}

		public void DrawSubset(int attributeID) {
		}

		public void Dispose() {
		}
	}

	/// <summary>
	/// Holds a real array of numVerts vertices of vertexType, which Lock returns.
	/// </summary>
	public class VertexBuffer {
		private readonly Array vertices;
		private readonly int sizeInBytes;

		public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage,
				VertexFormats vertexFormat, Pool pool) {
			int count = Math.Max(0, numVerts);
			vertices = Array.CreateInstance(vertexType, count);
			sizeInBytes = count * Marshal.SizeOf(vertexType);
		}

		public int SizeInBytes {
			get { return sizeInBytes; }
		}

		public Array Lock(int offsetToLock, LockFlags flags) {
			return vertices;
		}

		public void Unlock() {
		}

		public void SetData(object data, int lockAtOffset, LockFlags flags) {
		}

		public void Dispose() {
		}
	}

	public class IndexBuffer {
		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool) {
		}

		public void SetData(object data, int lockAtOffset, LockFlags flags) {
		}

		public void Dispose() {
		}
	}

	public class Texture {
		public Texture(Device device, Bitmap image, Usage usage, Pool pool) {
		}

		public void Dispose() {
		}
	}

	public class Surface {
		internal readonly int Width;
		internal readonly int Height;
		internal readonly Color Fill;

		internal Surface(int width, int height, Color fill) {
			Width = width;
			Height = height;
			Fill = fill;
		}

		public void Dispose() {
		}
	}

	public static class SurfaceLoader {
		/// <summary>
		/// Writes the surface as an image file in the given format (the file name's extension
		/// is not looked at). Errors such as a bad path are thrown, as in Direct3D.
		/// </summary>
		public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface) {
			ImageFormat format;
			switch(destFormat) {
				case ImageFileFormat.Png: format = ImageFormat.Png; break;
				case ImageFileFormat.Bmp: format = ImageFormat.Bmp; break;
				default: format = ImageFormat.Jpeg; break;
			}
			using(Bitmap bitmap = new Bitmap(srcSurface.Width, srcSurface.Height, PixelFormat.Format24bppRgb)) {
				using(Graphics g = Graphics.FromImage(bitmap)) {
					g.Clear(Color.FromArgb(255, srcSurface.Fill));
				}
				bitmap.Save(destFile, format);
			}
		}
	}

	public class Sprite {
		public Sprite(Device device) {
		}

		public Matrix Transform {
			set { }
		}

		public void Begin(SpriteFlags flags) {
		}

		public void End() {
		}

		public void Draw2D(Texture srcTexture, PointF rotationCenter, float rotationAngle, PointF position,
				Color color) {
		}

		public void Draw(Texture srcTexture, Vector3 center, Vector3 position, int color) {
		}

		public void SetWorldViewLH(Matrix world, Matrix view) {
		}

		public void Dispose() {
		}
	}

	public class Font {
		private readonly int height;

		public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic,
				CharacterSet charSet, Precision outputPrecision, FontQuality quality,
				PitchAndFamily pitchFamily, string faceName) {
			this.height = Math.Abs(height);
		}

		/// <summary>
		/// Estimates the text's rectangle at (0, 0): a line of the font's height, with about half
		/// the height per character (nothing is rasterised here).
		/// </summary>
		public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, Color color) {
			int length = text == null ? 0 : text.Length;
			return new Rectangle(0, 0, (length * height + 1) / 2, height);
		}

		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color) {
			return 0;
		}

		public void Dispose() {
		}
	}

	public static class Geometry {
		public const float PI = (float)Math.PI;
	}
}
