/*
 * Exposes four settings of an SVCaptureImage as properties that read and write straight through to
 * the wrapped control, with no copy or validation. Dispose drops the reference before the base
 * class disposes, so later property access on this object throws instead of reaching the control.
 */
using System.Windows;
using System.Windows.Controls;
using static PriroNex.GenericFunctions;
using System.Windows.Controls.Primitives;

namespace PriroNex
{
	public class SVCaptureImageProperty : SVProperty
	{
		private SVCaptureImage _SVCaptureImage;

		/// <summary>
		/// The same control goes to the base constructor and is also kept here with its concrete
		/// type.
		/// </summary>
		public SVCaptureImageProperty(SVCaptureImage SVCaptureImage)
			: base(SVCaptureImage)
		{
			_SVCaptureImage = SVCaptureImage;
		}

		public string WindowName
		{
			get
			{
				return _SVCaptureImage.WindowName;
			}
			set
			{
				_SVCaptureImage.WindowName = value;
			}
		}
		public string CropRect
		{
			get
			{
				return _SVCaptureImage.CropRect;
			}
			set
			{
				_SVCaptureImage.CropRect = value;
			}
		}
		public string RemoveColor
		{
			get
			{
				return _SVCaptureImage.RemoveColor;
			}
			set
			{
				_SVCaptureImage.RemoveColor = value;
			}
		}
		public int RefreshTime
		{
			get
			{
				return _SVCaptureImage.RefreshTime;
			}
			set
			{
				_SVCaptureImage.RefreshTime = value;
			}
		}

		public override void Dispose()
		{
			_SVCaptureImage = null;
			base.Dispose();
		}
	}
}
