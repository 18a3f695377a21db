/*
 * Plain get/set record for one SVG item: its position and size as doubles, a key, a name and its
 * XML text, with no validation or link between the fields.
 */
namespace hosted_controls
{
	/// <summary>
	/// Has no explicit constructor, so X, Y, Width and Height start at 0, and Key, Name and Xml
	/// start as null.
	/// </summary>
	public class SvgItemState
	{
		double _X;
		double _Y;
		double _Width;
		double _Height;
		string _Key;
		string _Name;
		string _Xml;

		public double X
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

		public double Y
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

		public double Width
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

		public double Height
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

		public string Xml
		{
			get
			{
				return this._Xml;
			}

			set
			{
				this._Xml = value;
			}
		}
	}
}
