using System;
using System.Windows.Forms;

namespace EMEOLAddin
{
	/// <summary>
	/// Chuyen doi kieu dữ liệu image
	/// </summary>
	internal class ConvertImage : AxHost
	{
		public ConvertImage() : 
			base("59EE46BA-677D-4d20-BF10-8D8067CB8B32")
		{
		}

		/// <summary>
		/// The class derives from AxHost only to reach its protected static
		/// GetIPictureDispFromPicture, which Office command bars need for button pictures.
		/// </summary>
		public static stdole.IPictureDisp Convert(System.Drawing.Image Image)
		{
			return AxHost.GetIPictureDispFromPicture (Image) as stdole.IPictureDisp;
		}

	}
}
