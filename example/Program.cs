using System;

namespace OC_Tool_Sidebar_Gadget
{
	// Does the sidebar gadget's part: reads the tool's sensors once and prints them.
	public class Program
	{
		public static int Main()
		{
			InterOp interOp;
			try
			{
				interOp = new InterOp();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			interOp.Refresh();
			for (int i = 0; i < interOp.GetCount(); i++)
				Console.WriteLine(interOp.GetName(i) + ": " + interOp.GetValue(i));
			return 0;
		}
	}
}
