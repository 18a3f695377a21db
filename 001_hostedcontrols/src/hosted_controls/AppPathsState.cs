/*
 * Holds nine folder paths as plain string properties, each a direct get and set over its own
 * backing field with no validation, trimming or existence check. A caller fills in the paths it
 * needs and passes the object on. Nothing here derives one path from another, so setting RootPath
 * leaves the others unchanged.
 */
namespace hosted_controls
{
	/// <summary>
	/// The program's folders handed to the engine at setup.
	/// </summary>
	public class AppPathsState
	{
		string _ContentPath;
		string _GeneratorsPath;
		string _ModelsPath;
		string _RootPath;
		string _ScriptsPath;
		string _SvgPath;
		string _TempPath;
		string _ThumbnailsPath;
		string _WorkingPath;

		public string ContentPath
		{
			get
			{
				return this._ContentPath;
			}

			set
			{
				this._ContentPath = value;
			}
		}

		public string GeneratorsPath
		{
			get
			{
				return this._GeneratorsPath;
			}

			set
			{
				this._GeneratorsPath = value;
			}
		}

		public string ModelsPath
		{
			get
			{
				return this._ModelsPath;
			}

			set
			{
				this._ModelsPath = value;
			}
		}

		public string RootPath
		{
			get
			{
				return this._RootPath;
			}

			set
			{
				this._RootPath = value;
			}
		}

		public string ScriptsPath
		{
			get
			{
				return this._ScriptsPath;
			}

			set
			{
				this._ScriptsPath = value;
			}
		}

		public string SvgPath
		{
			get
			{
				return this._SvgPath;
			}

			set
			{
				this._SvgPath = value;
			}
		}

		public string TempPath
		{
			get
			{
				return this._TempPath;
			}

			set
			{
				this._TempPath = value;
			}
		}

		public string ThumbnailsPath
		{
			get
			{
				return this._ThumbnailsPath;
			}

			set
			{
				this._ThumbnailsPath = value;
			}
		}

		public string WorkingPath
		{
			get
			{
				return this._WorkingPath;
			}

			set
			{
				this._WorkingPath = value;
			}
		}

		/// <summary>
		/// Every path starts as "" rather than null, so an unset path reads as empty text. A setter
		/// can still store null, since none of them checks its value.
		/// </summary>
		public AppPathsState()
		{
			this._ContentPath = "";
			this._GeneratorsPath = "";
			this._ModelsPath = "";
			this._RootPath = "";
			this._ScriptsPath = "";
			this._SvgPath = "";
			this._TempPath = "";
			this._ThumbnailsPath = "";
			this._WorkingPath = "";
		}
	}
}
