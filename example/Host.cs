// Stands in for the CAD host program, which is not rebuilt: like the host, it creates the
// subassembly by its class name and calls it.
using System;

internal static class Host
{
	private static void Main()
	{
		Type type = Type.GetType("Subassembly.Noppenbord_Standard_V2021, Noppenbord_Standard_V2021", true);
		object subassembly = Activator.CreateInstance(type);
		foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			type.GetMethod(method).Invoke(subassembly, null);
	}
}
