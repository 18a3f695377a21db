/*
 * Carries one plane item's identity, shape data and placement: text fields for key, name, SVG
 * text, shape type and JSON text, and floats for position, size and rotation. Every property is a
 * plain get and set with no validation. No property is computed from another, so this class does
 * not keep SvgText and JsonText in step.
 */
namespace hosted_controls
{
	/// <summary>
	/// One shape item on a plane, stored by key in PlaneState.Items.
	/// </summary>
	public class PlaneItemState
	{
		string _Key;
		string _Name;
		string _SvgText;
		string _ShapeType;
		string _JsonText;
		float _X;
		float _Y;
		float _Width;
		float _Height;
		float _Rotation;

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

		public string ShapeType
		{
			get
			{
				return this._ShapeType;
			}

			set
			{
				this._ShapeType = value;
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

		/// <summary>
		/// Text fields start as "" rather than null and numbers start at 0, so an item never filled
		/// in has an empty Key and zero size.
		/// </summary>
		public PlaneItemState()
		{
			this._Key = "";
			this._Name = "";
			this._SvgText = "";
			this._ShapeType = "";
			this._JsonText = "";
			this._X = 0;
			this._Y = 0;
			this._Width = 0;
			this._Height = 0;
			this._Rotation = 0;
		}
	}
}
