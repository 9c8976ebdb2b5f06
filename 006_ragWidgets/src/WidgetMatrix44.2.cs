using System;
using ragCore;
using System.Drawing;

namespace ragWidgets
{
	public class WidgetMatrix44 : WidgetMatrix
	{
		public WidgetMatrix44(BankPipe pipe, UInt32 id, String title, String memo, Single[][] matrix, Single min, Single max, Single step, Color fillColor, Boolean readOnly) :
			base(pipe, id, title, memo, matrix, EnumType.Matrix44, min, max, step, fillColor, readOnly)
		// BaseClass does all the work here
		{
		}

		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}

		public static new int GetStaticGUID()
		{
			return Widget.ComputeGUID('m', 't', 'x', '6');
		}

		private static bool RemoteHandler(BankRemotePacket packet, out String errorMessage)
		{
			return RemoteHandler(packet, out errorMessage, EnumType.Matrix44, GetStaticGUID());
		}

		public new static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), RemoteHandler);
		}
	}
}
