/*
 * Fixes the shared matrix widget to Matrix44, four rows of four floats, and gives it its own type
 * GUID. The GUID tags this widget's packets and keys the handler that AddHandlers registers, which
 * passes incoming packets to the base RemoteHandler with Matrix44 and that GUID.
 */
using System.Drawing;
using ragCore;

namespace ragWidgets
{
	public class WidgetMatrix44 : WidgetMatrix
	{
		public WidgetMatrix44(BankPipe pipe, uint id, string title, string memo, float[][] matrix, float min, float max, float step, Color fillColor, bool readOnly)
			: base(pipe, id, title, memo, matrix, EnumType.Matrix44, min, max, step, fillColor, readOnly)
		// BaseClass does all the work here
		{
		}
		public override int GetWidgetTypeGUID()
		{
			return GetStaticGUID();
		}
		public static int GetStaticGUID()
		{
			return Widget.ComputeGUID('m', 't', 'x', '6');
		}
		private static bool RemoteHandler(BankRemotePacket packet, out string errorMessage)
		{
			return RemoteHandler(packet, out errorMessage, EnumType.Matrix44, GetStaticGUID());
		}
		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			packetProcessor.AddType(GetStaticGUID(), new BankRemotePacketProcessor.HandlerDel(RemoteHandler));
		}
	}
}
