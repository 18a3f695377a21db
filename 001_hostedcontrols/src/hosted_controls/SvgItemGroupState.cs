/*
 * Named group that holds an ordered list of SvgItemState entries.
 */
using System.Collections.Generic;

namespace hosted_controls
{
	public class SvgItemGroupState
	{
		string _Key;
		string _Name;
		List<SvgItemState> _Items;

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

		public List<SvgItemState> Items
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

		/// <summary>
		/// Only Items is created here; Key and Name stay null until set, unlike the empty strings
		/// the other state classes start with.
		/// </summary>
		public SvgItemGroupState()
		{
			this._Items = new List<SvgItemState>();
		}
	}
}
