/*
 * Mutable state for one path: a float rotation, several string fields (key, name, type, source
 * key, JSON text) and an ordered list of PointState points, each exposed through a plain get/set
 * property that does no validation.
 */
using System.Collections.Generic;

namespace hosted_controls
{
	public class PlanePathState
	{
		float _Rotation;
		string _JsonText;
		string _Key;
		string _Name;
		string _PathType;
		string _SourceKey;
		List<PointState> _Points;

		public float Rotation
		{
			get
			{
				return this._Rotation;
			}

			set
			{
				this._Rotation = value;
			}
		}

		public string JsonText
		{
			get
			{
				return this._JsonText;
			}

			set
			{
				this._JsonText = value;
			}
		}

		public string Key
		{
			get
			{
				return this._Key;
			}

			set
			{
				this._Key = value;
			}
		}

		public string Name
		{
			get
			{
				return this._Name;
			}

			set
			{
				this._Name = value;
			}
		}

		public string PathType
		{
			get
			{
				return this._PathType;
			}

			set
			{
				this._PathType = value;
			}
		}

		public string SourceKey
		{
			get
			{
				return this._SourceKey;
			}

			set
			{
				this._SourceKey = value;
			}
		}

		public List<PointState> Points
		{
			get
			{
				return this._Points;
			}

			set
			{
				this._Points = value;
			}
		}

		/// <summary>
		/// Sets every string to empty rather than null and Points to an empty list, so a fresh
		/// instance can be read or appended to without null checks, though the setters still accept
		/// null.
		/// </summary>
		public PlanePathState()
		{
			this._Rotation = 0;

			this._JsonText = "";
			this._Key = "";
			this._Name = "";
			this._PathType = "";
			this._SourceKey = "";
			this._Points = new List<PointState>();
		}
	}
}
