/*
 * Three-component float vector with plain get/set properties and three ways to construct it.
 */
namespace hosted_controls
{
	public class Vec3State
	{
		float _X;
		float _Y;
		float _Z;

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

		public float Z
		{
			get
			{
				return this._Z;
			}

			set
			{
				this._Z = value;
			}
		}

		public Vec3State(float x, float y, float z)
		{
			this._X = x;
			this._Y = y;
			this._Z = z;
		}

		/// <summary>
		/// Gives all three components the same value, e.g. new Vec3State(1) yields (1, 1, 1).
		/// </summary>
		public Vec3State(float all)
		{
			this._X = all;
			this._Y = all;
			this._Z = all;
		}

		public Vec3State()
		{
			this._X = 0;
			this._Y = 0;
			this._Z = 0;
		}
	}
}
