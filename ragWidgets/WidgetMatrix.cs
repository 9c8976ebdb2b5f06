/*
 * Keeps a 3x3, 4x3 or 4x4 float matrix for a widget whose value is mirrored over a BankPipe
 * connection, and moves that value between the local array, XML, a byte stream, console commands
 * and remote packets. A concrete subclass fixes the shape through EnumType, and NumRows and
 * NumColumns follow from it, so most loops touch only that many cells of the storage. Local
 * changes go through the Value setter, which sends an UPDATE_DATA packet and then raises the
 * value-changed event. Incoming packets reach the static RemoteHandler, which either builds a new
 * subclass widget or overwrites the cells in place. Button handlers and the UpdateRemoteOperation
 * overloads send operation requests as an Operation code plus arguments.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ragCore;
using LitJson;

namespace ragWidgets
{
	public abstract class WidgetMatrix : Widget
	{
		/// <summary>
		/// Row-major storage indexed [row][column]. The constructor replaces it with the caller's
		/// own array. Loops that send, save or print the value touch only the first NumRows rows
		/// and NumColumns columns.
		/// </summary>
		protected float[][] m_matrix = new float[4][];
		/// <summary>
		/// Independent copy of the value given at construction. IsModified compares against it and
		/// ResetToDefault restores it.
		/// </summary>
		protected float[][] m_DefaultMatrix = new float[4][];

		protected EnumType m_enumType = EnumType.Matrix44;

		/// <summary>
		/// These bounds are checked only by ProcessCommand and ReceiveData. The Value setter,
		/// DeSerialize and remote UPDATE_DATA packets store values without checking them.
		/// </summary>
		protected float m_minimum = -float.MaxValue;
		protected float m_maximum = float.MaxValue;
		protected float m_step = 1.0f;

		/// <summary>
		/// RemoteHandler clears this while it raises the value-changed event for an incoming
		/// update. Any UpdateRemote call made during that event therefore sends nothing back.
		/// </summary>
		private bool m_updateRemote = true;

		protected WidgetMatrix(BankPipe pipe, uint id, string title, string memo, float[][] matrix, EnumType enumType, float min, float max, float step, Color fillColor, bool readOnly)
			: base(pipe, id, title, memo, fillColor, readOnly)
		{
			m_matrix = matrix;
			// The default is a deep copy while m_matrix holds the caller's array, so later
			// in-place edits of the live value do not move the default.
			m_DefaultMatrix = CopyMatrix(matrix);
			m_enumType = enumType;

			m_minimum = min;
			m_maximum = max;
			m_step = step;
		}

		public override void Serialize(XmlTextWriter writer, string path)
		{
			// When SerializeStart returns false the widget is skipped and no end element is
			// written, which keeps start and end elements paired.
			if (!SerializeStart(writer, ref path))
			{
				return;
			}

			// Cells are written row by row in the invariant culture, with commas only between
			// values. For example, a 3x3 identity gives "1,0,0,0,1,0,0,0,1".
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					stringBuilder.Append(m_matrix[i][j].ToString(CultureInfo.InvariantCulture));
					if ((i != NumRows - 1) || (j != NumColumns - 1))
					{
						stringBuilder.Append(',');
					}
				}
			}
			writer.WriteAttributeString("matrix", stringBuilder.ToString());

			writer.WriteEndElement();
		}

		public override void DeSerialize(XmlTextReader reader)
		{
			// A missing attribute, or a value count other than NumRows*NumColumns, leaves the
			// matrix unchanged, but DeSerializeShared still runs.
			string matrixString = reader["matrix"];
			if (matrixString != null)
			{
				string[] strFloats = matrixString.Split(new char[1] { ',' });
				if (strFloats.Length == (NumRows * NumColumns))
				{
					for (int i = 0; i < NumRows; i++)
					{
						for (int j = 0; j < NumColumns; j++)
						{
							// Cells are written straight into m_matrix, bypassing the Value
							// setter, so no packet is sent and no change event is raised. A
							// malformed number makes float.Parse throw after earlier cells were
							// already overwritten.
							m_matrix[i][j] = float.Parse(strFloats[NumColumns * i + j], CultureInfo.InvariantCulture);
						}
					}
				}
			}

			DeSerializeShared();
		}

		public override bool AllowPersist
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Sends the whole visible matrix as NumRows*NumColumns floats in row-major order, for
		/// example 12 floats for Matrix34. The UPDATE_DATA branch of RemoteHandler reads the same
		/// layout.
		/// </summary>
		public override void UpdateRemote()
		{
			if (!m_updateRemote)
			{
				return;
			}

			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UPDATE_DATA, GetWidgetTypeGUID(), Id);
			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					packet.Write_float(m_matrix[i][j]);
				}
			}
			packet.Send();
		}

		public override string ProcessCommand(string[] args)
		{
			// The help text lists one argument per cell in row-major order, matching the parse
			// loop below.
			if ((args.Length > 0) && (args[0] == "-help"))
			{
				switch (m_enumType)
				{
					case EnumType.Matrix33:
					return "TYPE: " + GetType().ToString() + "\nARGUMENTS: ax ay az bx by bz cx cy cz \n\n\twhere ax..cz are the new floating point values for the matrix";
					case EnumType.Matrix34:
					return "TYPE: " + GetType().ToString() + "\nARGUMENTS: ax ay az bx by bz cx cy cz dx dy dz\n\n\twhere ax..dz are the new floating point values for the matrix";
					case EnumType.Matrix44:
					return "TYPE: " + GetType().ToString() + "\nARGUMENTS: ax ay az aw bx by bz bw cx cy cz cw dx dy dz dw\n\n\twhere ax..dw are the new floating point values for the matrix";
				}
			}

			// With no arguments the value is printed one row per line in the round-trip "r"
			// format, so the printed floats parse back to the same values.
			if (args.Length == 0)
			{
				string ret = "";
				for (int i = 0; i < NumRows; i++)
				{
					for (int j = 0; j < NumColumns; j++)
					{
						ret += String.Format("{0:r} ", Value[i][j]);
					}
					ret += "\n";
				}
				return ret;
			}

			// Exactly one argument per cell is required, for example 16 for Matrix44. Any other
			// count changes nothing.
			int matrixElements = NumRows * NumColumns;
			if (args.Length != matrixElements)
			{
				return String.Format("Incorrect # of arguments: {0} required", matrixElements);
			}

			// A fresh array is filled so that assigning it to Value is a new reference and passes
			// the setter's reference check. Cells outside the shape stay 0.
			float[][] mtx = new float[4][];
			for (int i = 0; i < 4; i++)
			{
				mtx[i] = new float[4];
			}

			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					// Convert.ToSingle parses with the current culture and throws on text that is
					// not a number. The first out-of-range value aborts the whole command, leaving
					// the old matrix in place.
					float val = Convert.ToSingle(args[(i * NumColumns + j)]);
					if (val < m_minimum || val > m_maximum)
					{
						return String.Format("Value {0} is out of range ({1}, {2})", val, m_minimum, m_maximum);
					}
					mtx[i][j] = val;
				}
			}

			Value = mtx;
			return "";
		}

		/// <summary>
		/// Accepts only a buffer holding exactly NumRows*NumColumns floats in the machine's byte
		/// order. For example, Matrix33 needs 36 bytes; integer division drops up to three trailing
		/// bytes, so 37 bytes also pass.
		/// </summary>
		public override void ReceiveData(byte[] bytes)
		{
			int numFloats = bytes.Length / sizeof(float);
			int expectedFloats = NumRows * NumColumns;

			if (numFloats != expectedFloats)
			{
				return;
			}

			float[][] mtx = new float[4][];
			for (int i = 0; i < 4; i++)
			{
				mtx[i] = new float[4];
			}
			int byteIndex = 0;
			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					float val = BitConverter.ToSingle(bytes, byteIndex); byteIndex += sizeof(float);
					// One value outside Minimum..Maximum discards the whole buffer and leaves the
					// matrix unchanged.
					if (val < m_minimum || val > m_maximum)
					{
						return;
					}
					mtx[i][j] = val;
				}
			}

			Value = mtx;
		}


		/// <summary>
		/// Writes a 4-byte length prefix followed by the cells in the machine's byte order. For
		/// example, a Matrix44 writes the integer 64 and then 16 floats, 68 bytes in all.
		/// </summary>
		public override void SendData(Stream stream)
		{
			int numBytes = NumColumns*NumRows*sizeof(float);
			
			byte[] numBytesBytes = BitConverter.GetBytes(numBytes);
			stream.Write(numBytesBytes, 0, numBytesBytes.Length);
			
			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					byte[] valBytes = BitConverter.GetBytes(Value[i][j]);
					stream.Write(valBytes, 0, valBytes.Length);
				}
			}
		}

		/// <summary>
		/// Compares every cell of every row of the live array with the default using exact float
		/// equality, including cells outside the visible shape. It returns at the first difference.
		/// </summary>
		public override bool IsModified()
		{
			for (int i = 0; i < m_matrix.Length; i++)
			{
				for (int j = 0; j < m_matrix[i].Length; j++)
				{
					if (m_matrix[i][j] != m_DefaultMatrix[i][j])
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void ResetToDefault()
		{
			// A copy is assigned so the stored default is never handed out. Because the copy is a
			// new reference, the setter sends the update and raises the event.
			Value = CopyMatrix(m_DefaultMatrix);
		}

		#region Properties
		[Browsable(false)]
		public float[][] Value
		{
			get
			{
				return m_matrix;
			}
			set
			{
				// Only a different array reference counts as a change. Editing cells of the
				// current array in place and assigning it again sends nothing and raises no event.
				if (m_matrix != value)
				{
					m_matrix = value;
					// UpdateRemote runs before OnValueChanged, so the remote side is told before
					// local listeners react.
					UpdateRemote();
					OnValueChanged();
				}
			}
		}

		[Browsable(false)]
		public int NumRows
		{
			get
			{
				// Matrix34 is stored as four rows of three columns, matching the 12 values in its
				// help text. An unknown type yields 0, and every shape-driven loop then does
				// nothing.
				switch (m_enumType)
				{
					case EnumType.Matrix33:
						return 3;
					case EnumType.Matrix34:
						return 4;
					case EnumType.Matrix44:
						return 4;
					default:
						return 0;
				}
			}
		}

		[Browsable(false)]
		public int NumColumns
		{
			get
			{
				switch (m_enumType)
				{
					case EnumType.Matrix33:
						return 3;
					case EnumType.Matrix34:
						return 3;
					case EnumType.Matrix44:
						return 4;
					default:
						return 0;
				}
			}
		}

		[Category("Appearance"),
		Description("Widget Matrix float min/max"),
		RefreshProperties(RefreshProperties.All)]
		public float Minimum
		{
			get
			{
				return m_minimum;
			}
			set
			{
				m_minimum = value;
			}
		}
				
		[Category("Appearance"),
		Description("Widget Matrix float min/max"),
		RefreshProperties(RefreshProperties.All)]
		public float Maximum
		{
			get
			{
				return m_maximum;
			}
			set
			{
				m_maximum = value;
			}
		}
				
		[Browsable(false)]
		public float Step
		{
			get
			{
				return m_step;
			}
			set
			{
				m_step = value;
			}
		}
		#endregion

		#region UI Event Handlers
		/// <summary>
		/// Each click handler sends a UI_LISTBOX packet whose only payload is an Operation code as
		/// a 32-bit integer. The local matrix is not changed here.
		/// </summary>
		public void ZeroClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Zero);
			packet.Send();
		}
		public void Zero3x3ClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Zero3x3);
			packet.Send();
		}
		public void TransposeClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Transpose);
			packet.Send();
		}
		public void Transpose3x4ClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Transpose3x4);
			packet.Send();
		}
		
		#endregion

		#region Helper Functions
		/// <summary>
		/// All overloads share one payload layout: the Operation code as a 32-bit integer, then the
		/// arguments in parameter order. The caller chooses the packet type.
		/// </summary>
		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float floatValue, int intValue)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(floatValue);
			packet.Write_s32(intValue);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[] value)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteVector(packet, value);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[] vectorValue, float floatValue)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteVector(packet, vectorValue);
			packet.Write_float(floatValue);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float floatValue, float[] vectorValue)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(floatValue);
			WriteVector(packet, vectorValue);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[] vectorValue1, float[] vectorValue2)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteVector(packet, vectorValue1);
			WriteVector(packet, vectorValue2);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[] vectorValue1, float[] vectorValue2, float floatValue)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteVector(packet, vectorValue1);
			WriteVector(packet, vectorValue2);
			packet.Write_float(floatValue);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[][] matrixValue, float floatValue)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteMatrix(packet, matrixValue);
			packet.Write_float(floatValue);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float[][] value)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			WriteMatrix(packet, value);
			packet.Send();
		}

		/// <summary>
		/// Unlike WriteMatrix, this always writes four rows of three floats, 12 in all, whatever
		/// the widget's shape. The value therefore needs at least four rows of three.
		/// </summary>
		public void UpdateRemoteOperationDot3x3(BankRemotePacket.EnumPacketType enumType, Operation op, float[][] value)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					packet.Write_float(value[i][j]);
				}
			}
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float value)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(value);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float value1, float value2, float value3)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(value1);
			packet.Write_float(value2);
			packet.Write_float(value3);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float value1, float value2, float value3, float value4)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(value1);
			packet.Write_float(value2);
			packet.Write_float(value3);
			packet.Write_float(value4);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, float value1, float value2, float value3, float value4, float value5)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_float(value1);
			packet.Write_float(value2);
			packet.Write_float(value3);
			packet.Write_float(value4);
			packet.Write_float(value5);
			packet.Send();
		}

		public void UpdateRemoteOperation(BankRemotePacket.EnumPacketType enumType, Operation op, int value)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(enumType, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)op);
			packet.Write_s32(value);
			packet.Send();
		}
		#endregion
		#region UI Event Handlers
		/// <summary>
		/// Same pattern as the other click handlers: only the Operation code is sent.
		/// </summary>
		public void NormalizeSafeClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.NormalizeSafe);
			packet.Send();
		}
		public void NormalizeClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Normalize);
			packet.Send();
		}
		public void NegateClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Negate);
			packet.Send();
		}
		public void Negate3x3ClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Negate3x3);
			packet.Send();
		}
		public void MakeUprightClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.MakeUpright);
			packet.Send();
		}
		public void InverseClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Inverse);
			packet.Send();
		}
		public void Inverse3x3ClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Inverse3x3);
			packet.Send();
		}
		public void IdentityClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Identity);
			packet.Send();
		}
		public void Identity3x3ClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Identity3x3);
			packet.Send();
		}
		public void FastInverseClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.FastInverse);
			packet.Send();
		}
		public void CoordinateInverseSafeClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.CoordinateInverseSafe);
			packet.Send();
		}
		public void AbsClickEH(Object sender, EventArgs e)
		{
			BankRemotePacket packet = new BankRemotePacket(Pipe);
			packet.Begin(BankRemotePacket.EnumPacketType.UI_LISTBOX, GetWidgetTypeGUID(), Id);
			packet.Write_s32((int)Operation.Abs);
			packet.Send();
		}
		#endregion

		#region Helper Functions

		/// <summary>
		/// Writes NumColumns floats: three for Matrix33 and Matrix34, four for Matrix44. Extra
		/// elements are not sent, and a shorter array throws IndexOutOfRangeException.
		/// </summary>
		private void WriteVector(BankRemotePacket p, float[] vector)
		{
			for (int i = 0; i < NumColumns; i++)
			{
				p.Write_float(vector[i]);
			}
		}

		/// <summary>
		/// Writes the argument in the same row-major shape UpdateRemote uses, NumRows*NumColumns
		/// floats.
		/// </summary>
		private void WriteMatrix(BankRemotePacket p, float[][] matrix)
		{
			for (int i = 0; i < NumRows; i++)
			{
				for (int j = 0; j < NumColumns; j++)
				{
					p.Write_float(matrix[i][j]);
				}
			}
		}

		/// <summary>
		/// Clones each row so the copy shares no row arrays with the source. Null rows stay null
		/// and the outer length is kept.
		/// </summary>
		private static float[][] CopyMatrix(float[][] matrix)
		{
			float[][] copy = new float[matrix.Length][];
			for (int i = 0; i < matrix.Length; i++)
			{
				copy[i] = (matrix[i] == null) ? null : (float[])matrix[i].Clone();
			}
			return copy;
		}
		#endregion

		#region RemoteHandler
		/// <summary>
		/// Shared packet handler for all three subtypes: enumType picks the shape and the class
		/// built on CREATE_WIDGET, and guid is passed on to the base handler for other commands. It
		/// returns true when the packet was consumed.
		/// </summary>
		protected static bool RemoteHandler(BankRemotePacket packet, out string errorMessage, EnumType enumType, int guid)
		{
			bool handled = false;

			if (packet.BankCommand == BankRemotePacket.EnumPacketType.CREATE_WIDGET)
			{
				// Fields are read in a fixed order: parent handle, title, memo, fill color text,
				// read-only flag, the cells row by row, then minimum, maximum and step.
				packet.Begin();
				uint parentHandle = packet.Read_bkWidget();
				string title = packet.Read_const_char();
				string memo = packet.Read_const_char();
				Color fillColor = Widget.DeserializeColor(packet.Read_const_char());
				bool readOnly = packet.Read_bool();

				// Always 4x4 so any shape fits; cells the shape does not read stay 0.
				float[][] matrixValue = new float[4][];
				for (int i = 0; i < 4; i++)
				{
					matrixValue[i] = new float[4];
				}

				int numRows = 0;
				int numColumns = 0;

				// Same shape table as NumRows and NumColumns, repeated here because this method is
				// static and no widget exists yet.
				switch (enumType)
				{
					case EnumType.Matrix33:
						numRows = 3;
						numColumns = 3;
						break;
					case EnumType.Matrix34:
						numRows = 4;
						numColumns = 3;
						break;
					case EnumType.Matrix44:
						numRows = 4;
						numColumns = 4;
						break;
				}

				for (int i = 0; i < numRows; i++)
				{
					for (int j = 0; j < numColumns; j++)
					{
						matrixValue[i][j] = packet.Read_float();
					}
				}
				float min = packet.Read_float();
				float max = packet.Read_float();
				float step = packet.Read_float();
				packet.End();

				Widget parentWidget;
				// If the parent handle does not map to a local widget, nothing is created and
				// false is returned with the lookup's error message.
				if (packet.BankPipe.RemoteToLocal(parentHandle, out parentWidget, out errorMessage))
				{
					WidgetMatrix widget = null;
					switch (enumType)
					{
						case EnumType.Matrix33:
							widget = new WidgetMatrix33(packet.BankPipe, packet.Id, title, memo, matrixValue, min, max, step, fillColor, readOnly);
							break;
						case EnumType.Matrix34:
							widget = new WidgetMatrix34(packet.BankPipe, packet.Id, title, memo, matrixValue, min, max, step, fillColor, readOnly);
							break;
						case EnumType.Matrix44:
							widget = new WidgetMatrix44(packet.BankPipe, packet.Id, title, memo, matrixValue, min, max, step, fillColor, readOnly);
							break;
					}
					// Registering the widget under the packet id lets later UPDATE_DATA packets
					// with that id find it through RemoteToLocal.
					packet.BankPipe.Associate(packet.Id, widget);
					parentWidget.AddChild(widget);

					handled = true;
				}
			}
			else if (packet.BankCommand == BankRemotePacket.EnumPacketType.UPDATE_DATA)
			{
				packet.Begin();
				WidgetMatrix widget;
				if (packet.BankPipe.RemoteToLocal<WidgetMatrix>(packet.Id, out widget, out errorMessage))
				{
					int numRows = widget.NumRows;
					int numColumns = widget.NumColumns;
					for (int i = 0; i < numRows; i++)
					{
						for (int j = 0; j < numColumns; j++)
						{
							// Cells are overwritten in place in the existing array. This bypasses
							// the Value setter and its reference check, so no UPDATE_DATA packet
							// is sent back.
							widget.m_matrix[i][j] = packet.Read_float();
						}
					}
					packet.End();

					// Listeners are told of the change while m_updateRemote is false. A listener
					// that assigns Value or calls UpdateRemote therefore does not echo the update;
					// the flag is restored afterwards.
					widget.m_updateRemote = false;
					widget.OnValueChanged();
					widget.m_updateRemote = true;

					handled = true;
				}
			}
			else if ((packet.BankCommand >= BankRemotePacket.EnumPacketType.GET_DATA) &&
					 (packet.BankCommand <= BankRemotePacket.EnumPacketType.UI_LISTSELECT))
			{
				// Packet types from GET_DATA through UI_LISTSELECT are accepted and ignored. This
				// relies on those members being contiguous in EnumPacketType.
				handled = true;
				errorMessage = null;
			}
			else
			{
				// Try Base Class
				handled = Widget.RemoteHandlerBase(packet, guid, out errorMessage);
			}

			return handled;
		}
		#endregion

		/// <summary>
		/// Registers one packet handler per subtype GUID; each handler forwards to RemoteHandler
		/// with its own shape.
		/// </summary>
		public static void AddHandlers(BankRemotePacketProcessor packetProcessor)
		{
			WidgetMatrix33.AddHandlers(packetProcessor);
			WidgetMatrix34.AddHandlers(packetProcessor);
			WidgetMatrix44.AddHandlers(packetProcessor);
		}

		#region Enumerations
		/// <summary>
		/// Chooses the matrix shape. NumRows, NumColumns and the static RemoteHandler each map it
		/// to row and column counts.
		/// </summary>
		protected enum EnumType
		{
			Matrix33,
			Matrix34,
			Matrix44
		}

		/// <summary>
		/// Sent as (int)op, so each member's position is its wire code: Identity is 0 and Abs is 9.
		/// Inserting or reordering members changes the codes the receiver sees.
		/// </summary>
		public enum Operation
		{
			Identity,
			Identity3x3,
			Zero,
			Zero3x3,
			SetDiagonal,
			Add,
			Add3x3,
			Subtract,
			Subtract3x3,
			Abs,
			Negate,
			Negate3x3,
			Dot,
			Dot3x3,
			DotFromLeft,
			Dot3x3FromLeft,
			DotTranspose,
			Dot3x3Transpose,
			CrossProduct,
			OuterProduct,
			Rotate,
			RotateX,
			RotateY,
			RotateZ,
			RotateUnitAxis,
			RotateLocalX,
			RotateLocalY,
			RotateLocalZ,
			RotateLocalAxis,
			MakeRotate,
			MakeRotateX,
			MakeRotateY,
			MakeRotateZ,
			MakeRotateUnitAxis,
			RotateTo,
			MakeRotateTo,
			MakeUpright,
			Scale,
			MakeScale,
			Inverse,
			Inverse3x3,
			FastInverse,
			Transpose,
			Transpose3x4,
			CoordinateInverseSafe,
			DotCrossProdMtx,
			Dot3x3CrossProdMtx,
			DotCrossProdTranspose,
			Dot3x3CrossProdTranspose,
			MakeDoubleCrossMatrix,
			Normalize,
			NormalizeSafe,
			MirrorOnPlane,
			RotateFull,
			RotateFullX,
			RotateFullY,
			RotateFullZ,
			RotateFullUnitAxis,
			ScaleFull,
			Translate,
			MakeTranslate,
			LookDown,
			LookAt,
			PolarView,
			Interpolate,
			MakeScaleFull,
			MakePos,
			MakePosRotY,
			MakeRotX,
			MakeRotY,
			MakeRotZ,
			MakeReflect
		}
		#endregion
	}
}
