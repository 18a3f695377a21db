/*
 * Mutable state for one plane: an order index, a length, a key, SVG text, and two dictionaries
 * holding PlaneItemState and PlanePathState entries by string key, all through plain get/set
 * properties.
 */
using System.Collections.Generic;

namespace hosted_controls
{
	public class PlaneState
	{
		int _OrderIndex;
		float _Length;
		string _Key;
		string _SvgText;
		Dictionary<string, PlaneItemState> _Items;
		Dictionary<string, PlanePathState> _Paths;

		public int OrderIndex
		{
			get
			{
				return this._OrderIndex;
			}

			set
			{
				this._OrderIndex = value;
			}
		}

		public float Length
		{
			get
			{
				return this._Length;
			}

			set
			{
				this._Length = value;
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

		public string SvgText
		{
			get
			{
				return this._SvgText;
			}

			set
			{
				this._SvgText = value;
			}
		}

		public Dictionary<string, PlaneItemState> Items
		{
			get
			{
				return this._Items;
			}

			set
			{
				this._Items = value;
			}
		}

		public Dictionary<string, PlanePathState> Paths
		{
			get
			{
				return this._Paths;
			}

			set
			{
				this._Paths = value;
			}
		}

		/// <summary>
		/// OrderIndex starts at -1, outside any zero-based index range; strings start empty and
		/// both dictionaries empty, so adds and lookups work on a new instance.
		/// </summary>
		public PlaneState()
		{
			this._Key = "";
			this._OrderIndex = -1;
			this._Length = 0;
			this._SvgText = "";
			this._Items = new Dictionary<string, PlaneItemState>();
			this._Paths = new Dictionary<string, PlanePathState>();
		}
	}
}
