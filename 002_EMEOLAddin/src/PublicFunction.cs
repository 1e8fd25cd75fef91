using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;

namespace EMEOLAddin
{
	/// Các hàm dùng chung
	internal class PublicFunction
	{
		public static string GetVersion()
		{
			Assembly asm;
			AssemblyName asmName;
			Version asmVersion;
			string vVersion;
			try
			{
				asm = Assembly.GetExecutingAssembly();
				asmName = asm.GetName();
				asmVersion = asmName.Version;
				vVersion = asmVersion.Major.ToString() + "." + asmVersion.Minor.ToString();

				return vVersion;
			}
			catch
			{
				throw;
			}
		}	
    
		/// <summary>
		/// The lookup uses the thread's CurrentCulture, not CurrentUICulture, so callers switch
		/// language by setting the thread culture first. A new ResourceManager is built on every
		/// call, and an unknown key yields null.
		/// </summary>
		public static string GetMessage(string messageID)
		{
		  ResourceManager resManager = new ResourceManager("EMEOLAddin.Resources.Resource", Assembly.GetExecutingAssembly());	
		  CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
      return resManager.GetString(messageID, cultureInfo);
		}	

		/// <summary>
		/// Hàm chuyển icon sang kiểu dữ liệu IPictureDisp
		/// <param name="icon">Icon hiện hành của form dialog</param>
		/// <returns>Chuỗi mảng icon</returns>
		/// </summary>
		public static stdole.IPictureDisp GetImage(Icon icon)
		{
			try
			{		
				stdole.IPictureDisp pic = null;
				// The icon is passed through an ImageList so it comes back as an Image that AxHost
				// can convert. The ImageList is released once the picture is made.
				using (ImageList imageList = new ImageList())
				{
					imageList.Images.Add(icon);
					pic = ConvertImage.Convert(imageList.Images[0]);
				}
				return pic;
			}
			catch
			{
				throw;
			}
		}    
	}
}
