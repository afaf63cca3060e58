// Stand-in for Managed DirectX, written for this project because the real renderer is not
// available here. The maths and storage are real working code; rendering calls are no-ops.
// Only the enum values the project uses are declared; their numbers follow Direct3D's.
using System;

namespace Microsoft.DirectX.Direct3D {
	public enum DeviceType {
		Hardware = 1
	}

	[Flags]
	public enum CreateFlags {
		SoftwareVertexProcessing = 0x20
	}

	public enum SwapEffect {
		Discard = 1,
		Copy = 3
	}

	public enum DepthFormat {
		D16 = 80
	}

	public enum FillMode {
		WireFrame = 2,
		Solid = 3
	}

	public enum Cull {
		None = 1,
		CounterClockwise = 3
	}

	[Flags]
	public enum ClearFlags {
		Target = 1,
		ZBuffer = 2
	}

	[Flags]
	public enum LockFlags {
		None = 0,
		Discard = 0x2000
	}

	[Flags]
	public enum MeshFlags {
		WriteOnly = 0x88,
		SystemMemory = 0x110,
		Managed = 0x220
	}

	[Flags]
	public enum VertexFormats {
		Position = 0x2,
		Diffuse = 0x40
	}

	public enum Pool {
		Managed = 1
	}

	[Flags]
	public enum Usage {
		None = 0
	}

	public enum PrimitiveType {
		LineList = 2
	}

	[Flags]
	public enum SpriteFlags {
		Billboard = 0x8,
		AlphaBlend = 0x10,
		SortTexture = 0x40,
		SortDepthFrontToBack = 0x80
	}

	[Flags]
	public enum DrawTextFormat {
		Center = 0x1,
		NoClip = 0x100
	}

	public enum ImageFileFormat {
		Bmp = 0,
		Jpg = 1,
		Png = 3
	}

	public enum BackBufferType {
		Mono = 0
	}

	public enum FontWeight {
		SemiBold = 600
	}

	public enum CharacterSet {
		Default = 1
	}

	public enum Precision {
		Default = 0
	}

	public enum FontQuality {
		Default = 0
	}

	[Flags]
	public enum PitchAndFamily {
		DefaultPitch = 0
	}
}
