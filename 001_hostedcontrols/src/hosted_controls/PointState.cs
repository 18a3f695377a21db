namespace hosted_controls
{
	/// <summary>
	/// One point of a path on a plane.
	/// </summary>
	public class PointState
	{
		float _X;
		float _Y;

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

		public PointState()
		{
			this._X = 0;
			this._Y = 0;
		}
	}
}
