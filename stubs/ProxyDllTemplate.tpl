// Stand-in for the CAD host's proxy template: the subassembly puts in the names and compiles it.
// The host's real proxy runs the subassembly; this one writes one line a call.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Write(string method)
		{
			Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
		}

		public void Draw()
		{
			Write("Draw");
		}

		public void GetLogicalNames()
		{
			Write("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Write("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Write("GetOutputParameters");
		}
	}
}
