// Stand-in for Managed DirectX, written for this project because the real renderer is not
// available here. The maths and storage below are real working code; rendering calls are no-ops.
using System;

namespace Microsoft.DirectX {
	/// <summary>
	/// Raised by Direct3D on failure. The stand-in never throws it; it exists for the catch in
	/// ApplicationContext.CreateDevice.
	/// </summary>
	public class DirectXException : ApplicationException {
	}

	/// <summary>
	/// A 3D vector. Value type: TransformCoordinate changes the instance it is called on.
	/// </summary>
	public struct Vector3 {
		// The project never reads the components, so they are not public.
		internal float X;
		internal float Y;
		internal float Z;

		public Vector3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Empty {
			get { return new Vector3(); }
		}

		public float Length() {
			return (float)Math.Sqrt(LengthSq());
		}

		public float LengthSq() {
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>
		/// Multiplies (X, Y, Z, 1) as a row vector by m and divides the result by its W.
		/// </summary>
		public void TransformCoordinate(Matrix m) {
			float x = X * m.M11 + Y * m.M21 + Z * m.M31 + m.M41;
			float y = X * m.M12 + Y * m.M22 + Z * m.M32 + m.M42;
			float z = X * m.M13 + Y * m.M23 + Z * m.M33 + m.M43;
			float w = X * m.M14 + Y * m.M24 + Z * m.M34 + m.M44;
			X = x / w;
			Y = y / w;
			Z = z / w;
		}

		/// <summary>
		/// Returns v scaled to length 1, or the zero vector if v has no length.
		/// </summary>
		public static Vector3 Normalize(Vector3 v) {
			float len = v.Length();
			return len == 0.0f ? new Vector3() : v * (1.0f / len);
		}

		public static Vector3 Subtract(Vector3 a, Vector3 b) {
			return a - b;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 v) {
			return new Vector3(-v.X, -v.Y, -v.Z);
		}

		public static Vector3 operator *(float f, Vector3 v) {
			return new Vector3(f * v.X, f * v.Y, f * v.Z);
		}

		public static Vector3 operator *(Vector3 v, float f) {
			return new Vector3(v.X * f, v.Y * f, v.Z * f);
		}

		internal static float Dot(Vector3 a, Vector3 b) {
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}
	}

	/// <summary>
	/// A 4D vector with public fields, as the label code reads and writes them directly.
	/// </summary>
	public struct Vector4 {
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w) {
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static Vector4 operator +(Vector4 a, Vector4 b) {
			return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}
	}

	/// <summary>
	/// A 4x4 matrix in Direct3D's conventions: points are row vectors multiplied from the left
	/// (v * M), so translations sit in the fourth row and a * b applies a first, then b.
	/// Coordinate systems are left-handed.
	/// </summary>
	public struct Matrix {
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity {
			get {
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1.0f;
				return m;
			}
		}

		public static Matrix Translation(float x, float y, float z) {
			Matrix m = Identity;
			m.M41 = x;
			m.M42 = y;
			m.M43 = z;
			return m;
		}

		public static Matrix Translation(Vector3 v) {
			return Translation(v.X, v.Y, v.Z);
		}

		public static Matrix Scaling(float x, float y, float z) {
			Matrix m = new Matrix();
			m.M11 = x;
			m.M22 = y;
			m.M33 = z;
			m.M44 = 1.0f;
			return m;
		}

		/// <summary>
		/// Rotation by angle (radians) about axis through the origin; the axis need not be of
		/// unit length. Around X this turns +Y toward +Z, as Direct3D's RotationX does.
		/// </summary>
		public static Matrix RotationAxis(Vector3 axis, float angle) {
			Vector3 n = Vector3.Normalize(axis);
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			float t = 1.0f - c;
			Matrix m = Identity;
			m.M11 = t * n.X * n.X + c;
			m.M12 = t * n.X * n.Y + s * n.Z;
			m.M13 = t * n.X * n.Z - s * n.Y;
			m.M21 = t * n.X * n.Y - s * n.Z;
			m.M22 = t * n.Y * n.Y + c;
			m.M23 = t * n.Y * n.Z + s * n.X;
			m.M31 = t * n.X * n.Z + s * n.Y;
			m.M32 = t * n.Y * n.Z - s * n.X;
			m.M33 = t * n.Z * n.Z + c;
			return m;
		}

		/// <summary>
		/// Left-handed view matrix: the camera at eye looks toward target along +Z, with up
		/// giving +Y.
		/// </summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up) {
			Vector3 z = Vector3.Normalize(target - eye);
			Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X;
			m.M21 = x.Y;
			m.M31 = x.Z;
			m.M12 = y.X;
			m.M22 = y.Y;
			m.M32 = y.Z;
			m.M13 = z.X;
			m.M23 = z.Y;
			m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye);
			m.M42 = -Vector3.Dot(y, eye);
			m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		/// <summary>
		/// Left-handed perspective projection: fovY is the vertical field of view in radians,
		/// depth zn..zf maps to 0..1 after the divide by W (which is the view-space Z).
		/// </summary>
		public static Matrix PerspectiveFovLH(float fovY, float aspect, float zn, float zf) {
			float yScale = (float)(1.0 / Math.Tan(fovY / 2.0));
			Matrix m = new Matrix();
			m.M11 = yScale / aspect;
			m.M22 = yScale;
			m.M33 = zf / (zf - zn);
			m.M34 = 1.0f;
			m.M43 = -zn * zf / (zf - zn);
			return m;
		}

		public static Matrix operator *(Matrix a, Matrix b) {
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}
	}
}
