// Stand-in for Managed DirectX, written for this project because the real renderer is not
// available here: the enums and members that the project's code names.
using System;

namespace Microsoft.DirectX.Direct3D {
	public enum DeviceType {
		Hardware
	}

	[Flags]
	public enum CreateFlags {
		SoftwareVertexProcessing
	}

	public enum SwapEffect {
		Discard,
		Copy
	}

	public enum DepthFormat {
		D16
	}

	public enum FillMode {
		WireFrame,
		Solid
	}

	public enum Cull {
		None,
		CounterClockwise
	}

	[Flags]
	public enum ClearFlags {
		Target = 1,
		ZBuffer = 2
	}

	[Flags]
	public enum LockFlags {
		None,
		Discard
	}

	[Flags]
	public enum MeshFlags {
		WriteOnly = 1,
		SystemMemory = 2,
		Managed = 4
	}

	[Flags]
	public enum VertexFormats {
		/// <summary>
		/// Position is 1 and Diffuse is 2 in this stub, unlike Direct3D, where Position is 2 and
		/// Diffuse is 64.
		/// </summary>
		Position = 1,
		Diffuse = 2
	}

	public enum Pool {
		Managed
	}

	[Flags]
	public enum Usage {
		None
	}

	public enum PrimitiveType {
		LineList
	}

	[Flags]
	public enum SpriteFlags {
		Billboard = 1,
		AlphaBlend = 2,
		SortTexture = 4,
		SortDepthFrontToBack = 8
	}

	[Flags]
	public enum DrawTextFormat {
		Center = 1,
		NoClip = 2
	}

	public enum ImageFileFormat {
		Bmp,
		Jpg,
		Png
	}

	public enum BackBufferType {
		Mono
	}

	public enum FontWeight {
		SemiBold
	}

	public enum CharacterSet {
		Default
	}

	public enum Precision {
		Default
	}

	public enum FontQuality {
		Default
	}

	[Flags]
	public enum PitchAndFamily {
		DefaultPitch
	}
}
