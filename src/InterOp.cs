/*
 * Reads sensor records that another process publishes in a named, read-only shared-memory mapping
 * and serves them to COM callers as names, a count and formatted values. The constructor maps the
 * view, and Refresh copies the whole block into a managed snapshot. The getters read only that
 * snapshot, so Refresh must run before them, and again to pick up new readings.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace OC_Tool_Sidebar_Gadget
{
	[ClassInterface(ClassInterfaceType.None)]
    [ProgId("OC_Tool_Sidebar_Gadget.InterOp")]
    [Guid("59570445-6263-4d75-8b1d-64faffa65b3e")]
    public class InterOp
    {
		public const int PROCESS_ALL_ACCESS = 0x1F0FFF;
		public const int FILE_MAP_READ = 0x0004;

		private IntPtr m_handle;
		private IntPtr m_mem;
		
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		internal static extern IntPtr OpenFileMapping(int dwDesiredAccess, bool bInheritHandle, StringBuilder lpName);
		[DllImport("Kernel32.dll")]
		internal static extern IntPtr MapViewOfFile(IntPtr hFileMapping, int dwDesiredAccess, int dwFileOffsetHigh, int dwFileOffsetLow, int dwNumberOfBytesToMap);
		[DllImport("Kernel32.dll")]
		internal static extern bool UnmapViewOfFile(IntPtr map);
		[DllImport("kernel32.dll")]
		internal static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// With Pack=1 and two-byte characters, each record is 512 + 16 + 4 + 8 = 540 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Unicode)]
		private struct OCToolSensorRecord
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string unit;
			public uint digits;
			public double value;

		}

		/// <summary>
		/// Marshal.SizeOf of this struct sets how many bytes are mapped.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Unicode)]
		private struct OCToolSharedMem
        {
			public uint version;
			public volatile uint busy;
			public uint lastUpdate;
			public uint count;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
			public OCToolSensorRecord[] sensors;
        }
		private OCToolSharedMem m_shMem;

        public	InterOp()
        {
			m_handle = IntPtr.Zero;
			ConnectShMem();
        }

		~InterOp()
		{
			UnmapViewOfFile(m_mem);
			CloseHandle(m_handle);
		}
        public void ConnectShMem()
		{
			// Releases the previous view and handle first, so connecting again does not leak them.
			UnmapViewOfFile(m_mem);
			CloseHandle(m_handle);
			m_handle = OpenFileMapping(FILE_MAP_READ, false, new StringBuilder("OCToolShMem"));
			// Maps exactly the managed layout's size from offset zero; a failed open leaves the
			// view zero and triggers the exception below.
			m_mem = MapViewOfFile(m_handle, FILE_MAP_READ, 0, 0, Marshal.SizeOf(typeof(OCToolSharedMem)));
			if (m_mem == IntPtr.Zero)
			{
				throw new System.Exception("Unable to read shared memory.");
			}
        }
		
		public void Refresh()
		{
			// Copies the entire block at once, replacing the previous snapshot.
			m_shMem = (OCToolSharedMem)Marshal.PtrToStructure(m_mem, typeof(OCToolSharedMem));
		}

        public String GetName(int index)
        {
			// Indexes above 127 fall outside the array.
			return m_shMem.sensors[index].name;
        }

		public uint GetCount()
        {
			return m_shMem.count;
        }

        public String GetValue (int index)
        {
			if (Double.IsNaN(m_shMem.sensors[index].value))
				return "-";
			// Builds a custom format with one zero per digit: digits 2 gives "{0:0.00} {1}", so
			// 3.14159 with unit "V" becomes "3.14 V".
			string szFormat = "{0:0.";
			for (int i = 0; i < m_shMem.sensors[index].digits; i++)
				szFormat += "0";
			szFormat += "} {1}";
			string szValue = string.Format(szFormat, m_shMem.sensors[index].value, m_shMem.sensors[index].unit);
			// A unit stored as "%%" is shown as a single percent sign.
			if (m_shMem.sensors[index].unit == "%%")
				szValue = szValue.Replace("%%", "%");
			return szValue;
        }

    }
}
