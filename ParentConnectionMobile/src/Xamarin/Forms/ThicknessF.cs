/*
 * Float version of a four-sided thickness, with horizontal and vertical sums, value equality, and
 * implicit conversion from a Size or a single float.
 */
using System;

namespace Xamarin.Forms
{
	public struct ThicknessF
	{
		public float Left
		{
			get;
			set;
		}

		public float Top
		{
			get;
			set;
		}

		public float Right
		{
			get;
			set;
		}

		public float Bottom
		{
			get;
			set;
		}

		public float HorizontalThickness
		{
			get
			{
				return Left + Right;
			}
		}

		public float VerticalThickness
		{
			get
			{
				return Top + Bottom;
			}
		}

		public ThicknessF(float uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
		{
		}

		/// <summary>
		/// The horizontal size sets Left and Right, and the vertical size sets Top and Bottom.
		/// </summary>
		public ThicknessF(float horizontalSize, float verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
		{
		}

		/// <summary>
		/// Chaining to this() zeroes the struct first, so its auto-properties may be assigned in
		/// the constructor.
		/// </summary>
		public ThicknessF(float left, float top, float right, float bottom) : this()
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}

		/// <summary>
		/// Width goes to Left and Right and Height to Top and Bottom, each narrowed from double to
		/// float.
		/// </summary>
		public static implicit operator ThicknessF(Size size)
		{
			return new ThicknessF((float)size.Width, (float)size.Height, (float)size.Width, (float)size.Height);
		}

		public static implicit operator ThicknessF(float uniformSize)
		{
			return new ThicknessF(uniformSize);
		}

		/// <summary>
		/// Compares each side with float.Equals, so two NaN sides count as equal, unlike float ==.
		/// </summary>
		private bool Equals(ThicknessF other)
		{
			return this.Left.Equals(other.Left) && (this.Top.Equals(other.Top) && (this.Right.Equals(other.Right) && this.Bottom.Equals(other.Bottom)));
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is ThicknessF && this.Equals((ThicknessF)obj);
		}

		public override int GetHashCode()
		{
			return (((this.Left.GetHashCode() * 397 ^ this.Top.GetHashCode()) * 397 ^ this.Right.GetHashCode()) * 397 ^ this.Bottom.GetHashCode());
		}

		public static bool operator ==(ThicknessF left, ThicknessF right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(ThicknessF left, ThicknessF right)
		{
			return !left.Equals(right);
		}
	}
}
