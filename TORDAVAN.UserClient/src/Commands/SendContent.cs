/*
 * Sends a configured byte string to an external device through the goniometer laboratory and reads
 * one reply. Content is decoded as text with backslash escapes: a doubled backslash gives one
 * backslash byte, and a backslash followed by two hex digits gives that byte. The device is
 * VMSdevice, or VMSDevice.defaultDevice when that ID is null. Both settings live in properties
 * that are created on first access.
 */
using System;
using VELNENEX.Core;
using Tools.General;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Logicals;

namespace TORDAVAN.UserClient.Commands
{
	public class SendContent : Command
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
		public const string _ClassIDString = "ff0eeeb7-139a-42a9-89f4-c4bbcdebd541";
		/// <summary>
		/// Field IDs that _CreateProperty uses to create the VMSdevice and Content properties.
		/// </summary>
		public static readonly System.Guid _fieldID_VMSdevice = new System.Guid("26abc722-a407-436e-b65d-94b2203bd6ad");
		public static readonly System.Guid _fieldID_Content = new System.Guid("8c9e315b-0b54-48a8-8643-a65d7f4186d7");

		VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_VMSdevice;
		VELNENEX.Core.IValueProperty<string> _m_prop_Content;




		public SendContent(VELNENEX.Core.IComplexProperty parent) : base(parent)
		{
		}

		public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
		{
			ILaborGoniometer lab = labor as ILaborGoniometer;
			if (StartExecuting(lab))
			{
				VELNENEX.Core.ObjectID pVMSdev = VMSdevice;
				if (pVMSdev.IsNull())
				{
					pVMSdev = VMSDevice.defaultDevice;
				}
				// Only a positive index counts as an opened device. Otherwise nothing is sent or
				// closed, and the command still ends as done.
				int p_Index = lab._OpenExternalDevice(pVMSdev);
				if (0 < p_Index)
				{
					// With empty Content the device is opened and closed without sending anything.
					if (!String.IsNullOrEmpty(Content))
					{
						Byte[] data;
						int rlen;
						int timeout = 2000;// ms
						// The decoded command never holds more bytes than Content has characters.
						byte[] data2 = new byte[Content.Length];
						int count = 0;
						DecodeStateType state = DecodeStateType.normal;
						int pos = 0;
						// Example: A\0D decodes to the bytes 0x41 and 0x0D, which is two bytes
						// from four characters.
						for (int i = 0; i < Content.Length; ++i)
						{
							char c = Content[i];
							switch (state)
							{
							case DecodeStateType.normal:
								if (c == '\\')
								{
									state = DecodeStateType.backslash;
								}
								else
								{
									// The cast keeps only the low 8 bits of the character.
									data2[count++] = (byte)c;
								}
								break;
							case DecodeStateType.backslash:
								// pos marks the first hex digit, and the next character triggers
								// parsing of both digits.
								pos = i;
								if (c == '\\')
								{
									data2[count++] = (byte)c;
									state = DecodeStateType.normal;
								}
								else
								{
									state = DecodeStateType.hexnumber;
								}
								break;
							case DecodeStateType.hexnumber:
							{
								int v = 0;
								// If the two characters are not valid hex, both are dropped and no
								// byte is written.
								if (Int32.TryParse(Content.Substring(pos, 2).ToUpper(), System.Globalization.NumberStyles.HexNumber, Util.nfi_us, out v))
								{
									data2[count++] = (byte)v;
								}
								state = DecodeStateType.normal;
							}
							break;
							}
						}
						// Only the first count decoded bytes are sent, not the whole buffer.
						lab._SendExternalDevice(p_Index, data2, count);
						// Waits up to the timeout for the reply, and only the sent and read
						// lengths are logged.
						rlen = lab._ReadExternelDevice(p_Index, out data, timeout);
						Log.DebugFormat("send({0}) -> read({1})", count, rlen);
					}

					lab._CloseExternalDevice(p_Index);
				}
				m_ExecuteState = CommandState.csDone;
			}
			return StopExecuting(labor);
		}

		/// <summary>
		/// The property is created on first read, and assigning to it replaces the property object
		/// itself.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_VMSdevice
		{
			get
			{
				if (_m_prop_VMSdevice == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_VMSdevice, ref _m_prop_VMSdevice);
				}
				return _m_prop_VMSdevice;
			}

			set
			{
				_m_prop_VMSdevice = value;
			}
		}
		public VELNENEX.Core.ObjectID VMSdevice
		{
			get
			{
				return _prop_VMSdevice.Value;
			}
			set
			{
				_prop_VMSdevice.Value = value;
			}
		}

		public virtual VELNENEX.Core.IValueProperty<string> _prop_Content
		{
			get
			{
				if (_m_prop_Content == null)
				{
					_CreateProperty<VELNENEX.Core.IValueProperty<string>>(_fieldID_Content, ref _m_prop_Content);
				}
				return _m_prop_Content;
			}

			set
			{
				_m_prop_Content = value;
			}
		}
		public string Content
		{
			get
			{
				return _prop_Content.Value;
			}
			set
			{
				_prop_Content.Value = value;
			}
		}

		private enum DecodeStateType
		{
			normal,
			backslash,
			hexnumber,
		}
	}
}
