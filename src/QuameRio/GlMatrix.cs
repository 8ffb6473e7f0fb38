/*
 * Builds and composes 4x4 transforms. The factories start from Identity and set translate, scale,
 * rotate or skew entries, and operator * multiplies two matrices or takes a row vector through
 * one. glUniformMatrix uploads the sixteen floats from m11 onward, relying on the default
 * sequential struct layout. Equality compares every float exactly, while CompareTo orders matrices
 * lexicographically over the same row-major sequence.
 */
using System;

namespace QuameRio
{
	/// <summary>
	/// A 4x4 transform in the row-vector form OpenGL's fixed pipeline takes (translation in m41..m43,
	/// perspective in m14, m24, m44). <c>a * b</c> applies a first, then b; <c>m * v</c> takes the
	/// point v through m.
	/// </summary>
	public struct GlMatrix : IEquatable<GlMatrix>, IComparable<GlMatrix>
	{
		/// <summary>
		/// Each field is m followed by its row and then its column.
		/// </summary>
		public float m11, m12, m13, m14;
		public float m21, m22, m23, m24;
		public float m31, m32, m33, m34;
		public float m41, m42, m43, m44;

		public GlMatrix(
			float m11, float m12, float m13, float m14,
			float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34,
			float m41, float m42, float m43, float m44)
		{
			this.m11 = m11; this.m12 = m12; this.m13 = m13; this.m14 = m14;
			this.m21 = m21; this.m22 = m22; this.m23 = m23; this.m24 = m24;
			this.m31 = m31; this.m32 = m32; this.m33 = m33; this.m34 = m34;
			this.m41 = m41; this.m42 = m42; this.m43 = m43; this.m44 = m44;
		}

		public static readonly GlMatrix Identity = new GlMatrix(
			1, 0, 0, 0,
			0, 1, 0, 0,
			0, 0, 1, 0,
			0, 0, 0, 1);

		/// <summary>
		/// NewTranslate(5,0,0) takes (1,2,3,1) to (6,2,3,1), since the vector's fourth component
		/// multiplies row 4.
		/// </summary>
		public static GlMatrix NewTranslate(float x, float y, float z)
		{
			var m = Identity;
			m.m41 = x; m.m42 = y; m.m43 = z;
			return m;
		}

		public static GlMatrix NewScale(float x, float y, float z)
		{
			var m = Identity;
			m.m11 = x; m.m22 = y; m.m33 = z;
			return m;
		}

		/// <summary>
		/// The point (0,1,0) goes to (0,c,s), so a positive angle turns +y toward +z.
		/// </summary>
		public static GlMatrix NewRotateX(float radians)
		{
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			var m = Identity;
			m.m22 = c; m.m23 = s;
			m.m32 = -s; m.m33 = c;
			return m;
		}

		/// <summary>
		/// The point (1,0,0) goes to (c,0,−s).
		/// </summary>
		public static GlMatrix NewRotateY(float radians)
		{
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			var m = Identity;
			m.m11 = c; m.m13 = -s;
			m.m31 = s; m.m33 = c;
			return m;
		}

		/// <summary>
		/// The point (1,0,0) goes to (c,s,0), so a positive angle turns +x toward +y.
		/// </summary>
		public static GlMatrix NewRotateZ(float radians)
		{
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			var m = Identity;
			m.m11 = c; m.m12 = s;
			m.m21 = -s; m.m22 = c;
			return m;
		}

		/// <summary>x' = x + tan(ax)·y, y' = y + tan(ay)·x.</summary>
		public static GlMatrix NewSkew(float ax, float ay)
		{
			var m = Identity;
			// Math.Tan is unbounded near ±π/2, so angles there give a very large shear.
			m.m21 = (float)Math.Tan(ax);
			m.m12 = (float)Math.Tan(ay);
			return m;
		}

		public static GlMatrix operator *(GlMatrix a, GlMatrix b)
		{
			// Row-by-column product, so order matters: Translate(1,0,0)*Scale(2,1,1) takes the
			// origin to (2,0,0), while Scale*Translate takes it to (1,0,0).
			return new GlMatrix(
				a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31 + a.m14 * b.m41,
				a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32 + a.m14 * b.m42,
				a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33 + a.m14 * b.m43,
				a.m11 * b.m14 + a.m12 * b.m24 + a.m13 * b.m34 + a.m14 * b.m44,

				a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31 + a.m24 * b.m41,
				a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32 + a.m24 * b.m42,
				a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33 + a.m24 * b.m43,
				a.m21 * b.m14 + a.m22 * b.m24 + a.m23 * b.m34 + a.m24 * b.m44,

				a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31 + a.m34 * b.m41,
				a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32 + a.m34 * b.m42,
				a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33 + a.m34 * b.m43,
				a.m31 * b.m14 + a.m32 * b.m24 + a.m33 * b.m34 + a.m34 * b.m44,

				a.m41 * b.m11 + a.m42 * b.m21 + a.m43 * b.m31 + a.m44 * b.m41,
				a.m41 * b.m12 + a.m42 * b.m22 + a.m43 * b.m32 + a.m44 * b.m42,
				a.m41 * b.m13 + a.m42 * b.m23 + a.m43 * b.m33 + a.m44 * b.m43,
				a.m41 * b.m14 + a.m42 * b.m24 + a.m43 * b.m34 + a.m44 * b.m44);
		}

		/// <summary>The point v (a row vector) taken through m.</summary>
		public static GlVector operator *(GlMatrix m, GlVector v)
		{
			// No division by the fourth component is done; for a perspective matrix, that
			// component is the w still to divide by.
			return new GlVector(
				v.m1 * m.m11 + v.m2 * m.m21 + v.m3 * m.m31 + v.m4 * m.m41,
				v.m1 * m.m12 + v.m2 * m.m22 + v.m3 * m.m32 + v.m4 * m.m42,
				v.m1 * m.m13 + v.m2 * m.m23 + v.m3 * m.m33 + v.m4 * m.m43,
				v.m1 * m.m14 + v.m2 * m.m24 + v.m3 * m.m34 + v.m4 * m.m44);
		}

		/// <summary>
		/// The comparison is exact, so a product that carries rounding error does not count as
		/// identity.
		/// </summary>
		public bool IsIdentity => this == Identity;

		/// <summary>
		/// With float ==, a NaN entry makes a matrix unequal to itself, and 0 equals −0.
		/// </summary>
		public bool Equals(GlMatrix o) =>
			m11 == o.m11 && m12 == o.m12 && m13 == o.m13 && m14 == o.m14 &&
			m21 == o.m21 && m22 == o.m22 && m23 == o.m23 && m24 == o.m24 &&
			m31 == o.m31 && m32 == o.m32 && m33 == o.m33 && m34 == o.m34 &&
			m41 == o.m41 && m42 == o.m42 && m43 == o.m43 && m44 == o.m44;

		public override bool Equals(object o) => o is GlMatrix m && Equals(m);

		/// <summary>
		/// HashCode.Combine takes at most eight values, so each group of eight is combined first
		/// and the two results are combined again.
		/// </summary>
		public override int GetHashCode() =>
			HashCode.Combine(
				HashCode.Combine(m11, m12, m13, m14, m21, m22, m23, m24),
				HashCode.Combine(m31, m32, m33, m34, m41, m42, m43, m44));

		public static bool operator ==(GlMatrix a, GlMatrix b) => a.Equals(b);

		public static bool operator !=(GlMatrix a, GlMatrix b) => !a.Equals(b);

		/// <summary>
		/// A total order, element by element in row order, so draw items sort stably by transform.
		/// </summary>
		public int CompareTo(GlMatrix o)
		{
			ReadOnlySpan<float> a = [m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44];
			ReadOnlySpan<float> b = [o.m11, o.m12, o.m13, o.m14, o.m21, o.m22, o.m23, o.m24, o.m31, o.m32, o.m33, o.m34, o.m41, o.m42, o.m43, o.m44];
			for (int i = 0; i < 16; i++)
			{
				// float.CompareTo treats NaN as equal to itself and below every number, so 0 here
				// does not imply Equals.
				int c = a[i].CompareTo(b[i]);
				if (c != 0) return c;
			}
			return 0;
		}

		/// <summary>
		/// Sends the matrix to a mat4 uniform of the bound program; rows here are OpenGL's columns.
		/// </summary>
		public unsafe void glUniformMatrix(int location)
		{
			// fixed pins this struct and yields the address of its first field, which is the start
			// of the sixteen floats.
			fixed (float* p = &m11)
			{
				QuameRio.OpenGL.Gl.glUniformMatrix4fv(location, 1, false, p);
			}
		}
	}
}
