namespace hosted_controls
{
	/// <summary>
	/// Options for exporting a view as an image.
	/// </summary>
	public class ImageExportOptionsState
	{
		bool _CropToSquare;

		public bool CropToSquare
		{
			get
			{
				return this._CropToSquare;
			}

			set
			{
				this._CropToSquare = value;
			}
		}

		public ImageExportOptionsState()
		{
			this._CropToSquare = false;
		}
	}
}
