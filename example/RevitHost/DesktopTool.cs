// The desktop tool's side of the connection: it writes a command into the shared buffer, signals
// the add-in and reads the reply that the add-in writes behind the request.
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace RevitHost
{
	public unsafe class DesktopTool : IDisposable
	{
		public const string MAP_NAME = "TGADesktopParBuff";
		public const long MAP_SIZE = 16 * 1024 * 1024;

		public const uint BEGIN = 0, DELETE = 193, CALLWRAPPER = 241, CHECKWRAPPER = 242, KNOWNENTITY = 243, GETDOCNAME = 246, REVITVER = 247;

		/// <summary>What the buffer holds where no reply was written.</summary>
		public const uint NO_REPLY = 0xFFFFFFFF;

		private readonly MemoryMappedFile map;
		private readonly MemoryMappedViewAccessor view;
		private readonly byte* buffer;
		private readonly EventWaitHandle start, done;
		private readonly Func<bool> idle;
		private byte* cursor;

		/// <param name="idle">Revit's idle time, run while the tool waits for the reply.</param>
		public DesktopTool(Func<bool> idle)
		{
			this.idle = idle;
			map = MemoryMappedFile.CreateOrOpen(MAP_NAME, MAP_SIZE);
			view = map.CreateViewAccessor();
			byte* p = null;
			view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
			buffer = p;
			start = new EventWaitHandle(false, EventResetMode.AutoReset, "AcadStartEvent");
			done = new EventWaitHandle(false, EventResetMode.AutoReset, "AcadDoneEvent");
		}

		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

		/// <summary>Writes the command and its parameters (uint or string), signals and waits for the reply.</summary>
		public bool Send(uint code, params object[] parameters)
		{
			cursor = buffer;
			WriteUInt(code);
			foreach (object p in parameters)
			{
				if (p is string)
					WriteString((string)p);
				else
					WriteUInt(Convert.ToUInt32(p));
			}
			*(uint*)cursor = NO_REPLY;
			done.Reset();
			start.Set();
			DateTime end = DateTime.Now + Timeout;
			while (!done.WaitOne(0))
			{
				if (!idle() && done.WaitOne(5))
					break;
				if (DateTime.Now > end)
					return false;
			}
			return true;
		}

		public bool HasReply => *(uint*)cursor != NO_REPLY;

		/// <summary>A ProNode reply starts with '['; a null result is the uint 0.</summary>
		public bool ReplyIsNode => *(char*)cursor == '[';

		public uint ReadUInt()
		{
			uint value = *(uint*)cursor;
			cursor += 4;
			return value;
		}

		public string ReadString()
		{
			string s = new string((char*)cursor);
			cursor += (s.Length + 1) * 2;
			return s;
		}

		private void WriteUInt(uint value)
		{
			*(uint*)cursor = value;
			cursor += 4;
		}

		private void WriteString(string s)
		{
			char* p = (char*)cursor;
			foreach (char c in s)
				*p++ = c;
			*p++ = '\0';
			cursor = (byte*)p;
		}

		public uint Begin() => Send(BEGIN) ? ReadUInt() : NO_REPLY;

		public uint RevitVersion() => Send(REVITVER) ? ReadUInt() : NO_REPLY;

		public string[] DocName() => Send(GETDOCNAME) ? new[] { ReadString(), ReadString() } : null;

		public uint CheckWrapper(string token) => Send(CHECKWRAPPER, token) ? ReadUInt() : NO_REPLY;

		public uint KnownEntity(string id) => Send(KNOWNENTITY, id) ? ReadUInt() : NO_REPLY;

		public bool Delete(string id) => Send(DELETE, id);

		/// <summary>The reply node as text, "0" for a null result, null for no reply.</summary>
		public string Call(string token, string proNodeText)
		{
			if (!Send(CALLWRAPPER, token, proNodeText ?? "") || !HasReply)
				return null;
			return ReplyIsNode ? ReadString() : ReadUInt().ToString();
		}

		public void Dispose()
		{
			start.Close();
			done.Close();
			view.SafeMemoryMappedViewHandle.ReleasePointer();
			view.Dispose();
			map.Dispose();
		}
	}
}
