/*
 * Holds three images named left, middle and right as a component. Callers read and replace them
 * through plain properties, which store whatever reference is given. The constructors store copies
 * of their arguments instead.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Obnovik.PCPlugin.Controls
{
	public class ObnovikTextBoxBGImage : System.ComponentModel.Component
	{
		private System.Drawing.Image _Left;

		public System.Drawing.Image Left
		{
			get { return _Left; }
			set { _Left = value; }
		}

		private System.Drawing.Image _Middle;

		public System.Drawing.Image Middle
		{
			get { return _Middle; }
			set { _Middle = value; }
		}

		private System.Drawing.Image _Right;

		public System.Drawing.Image Right
		{
			get { return _Right; }
			set { _Right = value; }
		}

		public ObnovikTextBoxBGImage()
		{
		}

		public ObnovikTextBoxBGImage(Image left)
		{
			_Left = (Image)left.Clone();
		}

		/// <summary>
		/// Each argument is cloned, so passing null throws. The one-image constructor leaves Middle
		/// and Right null.
		/// </summary>
		public ObnovikTextBoxBGImage(Image left, Image middle, Image right)
		{
			_Left = (Image)left.Clone();
			_Middle = (Image)middle.Clone();
			_Right = (Image)right.Clone();
		}
	}
}
