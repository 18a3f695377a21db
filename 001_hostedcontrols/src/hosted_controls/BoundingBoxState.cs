/*
 * Holds a rectangle as X, Y, Width and Height floats, each a plain get and set with no check, so
 * negative or zero sizes are stored as given.
 */
namespace hosted_controls
{
	/// <summary>
	/// Axis-aligned bounds of an item or plane.
	/// </summary>
	public class BoundingBoxState
	{
		float _X;
		float _Y;
		float _Width;
		float _Height;

		public float X
		{
			get
			{
				return this._X;
			}

			set
			{
				this._X = value;
			}
		}

		public float Y
		{
			get
			{
				return this._Y;
			}

			set
			{
				this._Y = value;
			}
		}

		public float Width
		{
			get
			{
				return this._Width;
			}

			set
			{
				this._Width = value;
			}
		}

		public float Height
		{
			get
			{
				return this._Height;
			}

			set
			{
				this._Height = value;
			}
		}

		/// <summary>
		/// A new box is the empty rectangle at the origin.
		/// </summary>
		public BoundingBoxState()
		{
			this._X = 0;
			this._Y = 0;
			this._Width = 0;
			this._Height = 0;
		}
	}
}
