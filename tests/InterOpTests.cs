/*
 * Tests InterOp against a Python stub that publishes sensor snapshots: each test publishes,
 * constructs InterOp, calls Refresh, then checks counts, names or formatted values. Each sensor is
 * passed as name, unit, decimal places and value.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace OC_Tool_Sidebar_Gadget.Tests
{
	// One class: every test shares the one name "OCToolShMem", so they run one at a time.
	public class InterOpTests
	{
		private static void Publish(params string[] sensors)
		{
			string root = AppContext.BaseDirectory;
			// Walks up from the test output folder until a parent holds stubs/octool.py.
			while (!File.Exists(Path.Combine(root, "stubs", "octool.py")))
				root = Path.GetDirectoryName(root);
			ProcessStartInfo info = new ProcessStartInfo("python3", sensors);
			// The script path goes first so the sensor groups follow as its arguments.
			info.ArgumentList.Insert(0, Path.Combine(root, "stubs", "octool.py"));
			// Waiting for exit ensures the snapshot exists before InterOp reads it.
			Process.Start(info).WaitForExit();
		}

		[Fact]
		public void ConnectFailsWithNoTool()
		{
			// Without the shared-memory file, construction throws.
			File.Delete("/dev/shm/OCToolShMem");
			Exception e = Assert.Throws<Exception>(() => new InterOp());
			Assert.Equal("Unable to read shared memory.", e.Message);
		}

		[Fact]
		public void ListsSensorsInOrder()
		{
			Publish("CPU Temp", "°C", "1", "45.27", "Vcore", "V", "3", "1.2345");
			InterOp interOp = new InterOp();
			interOp.Refresh();
			Assert.Equal(2u, interOp.GetCount());
			Assert.Equal("CPU Temp", interOp.GetName(0));
			Assert.Equal("Vcore", interOp.GetName(1));
		}

		[Fact]
		public void FormatsValues()
		{
			// Invariant culture keeps the dot decimal separator the expected strings use.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Publish("Vcore", "V", "2", "3.14159", "Fan", "rpm", "0", "nan", "Load", "%%", "0", "57.6");
			InterOp interOp = new InterOp();
			interOp.Refresh();
			Assert.Equal("3.14 V", interOp.GetValue(0));
			Assert.Equal("-", interOp.GetValue(1));
			Assert.Equal("58 %", interOp.GetValue(2));
		}

		[Fact]
		public void ReadsOnlyTheLastSnapshot()
		{
			Publish("Vcore", "V", "3", "1.2345");
			InterOp interOp = new InterOp();
			interOp.Refresh();
			Publish("Vcore", "V", "3", "1.2345", "Fan", "rpm", "0", "900");
			// The instance keeps its last snapshot until the next Refresh.
			Assert.Equal(1u, interOp.GetCount());
			interOp.Refresh();
			Assert.Equal(2u, interOp.GetCount());
		}
	}
}
