/*
 * Shared base for slider widgets: it records which numeric type a subclass edits and raises
 * SliderInfoChanged when a subclass calls OnSliderInfoChanged, for example after its range or step
 * changes.
 */
using System;
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	public abstract class WidgetSlider : Widget
	{
		protected enum EnumType { FLOAT = 0, U8 = 1, S8 = 2, U16 = 3, S16 = 4, U32 = 5, S32 = 6 };

		protected EnumType m_Type;

		public abstract void UpdateEdit();

		public event EventHandler SliderInfoChanged;

		public WidgetSlider(BankPipe pipe, UInt32 id, String title, String memo, Color fillColor, Boolean readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
		}

		protected void OnSliderInfoChanged()
		{
			if (SliderInfoChanged != null)
			{
				SliderInfoChanged(this, EventArgs.Empty);
			}
		}
	}
}
