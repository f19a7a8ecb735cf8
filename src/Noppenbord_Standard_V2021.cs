/*
 * Forwards four parameterless calls to a class in a separately compiled proxy assembly. The static
 * constructor runs once, before first use, and rebuilds the proxy DLL from a text template when
 * the DLL is missing or older than the template. It then loads the DLL, caches one MethodInfo per
 * forwarded call and creates a single proxy instance, all kept in static fields. Every wrapper
 * instance shares that state, so each forwarded call reaches the same proxy object.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace Subassembly {
internal class Noppenbord_Standard_V2021
{
	/// <summary>
	/// The single proxy instance that every wrapper instance shares; each Invoke targets it.
	/// </summary>
	private static object _subassemblyProxy;
	private static MethodInfo _DrawMethod;
	private static MethodInfo _GetLogicalNamesMethod;
	private static MethodInfo _GetInputParametersMethod;
	private static MethodInfo _GetOutputParametersMethod;

 //-------------------------------------------------------------------------

	//Builds the proxy DLL from the template when it is missing or out of date, then loads it
	static Noppenbord_Standard_V2021()
	{
		_subassemblyProxy = null;
		_DrawMethod = null;
		_GetLogicalNamesMethod = null;
		_GetInputParametersMethod = null;
		_GetOutputParametersMethod = null;

		string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		// The DLL sits beside this assembly, but the template is read from beside the running
		// executable, so the two may be in different directories.
		string proxyDllPath = Path.Combine(assemblyDirectory, "54457795bdec4439a0779ae5997fedb0_Proxy.dll");
		string applicationDirectory = Path.GetDirectoryName(Application.ExecutablePath);
		string templatePath = Path.Combine(applicationDirectory, "ProxyDllTemplate.tpl");

		bool rebuild = false;
		// A missing DLL forces a rebuild; in that case the template must exist, or ReadAllText
		// throws and type initialization fails.
		if (!File.Exists(proxyDllPath))
		{
			rebuild = true;
		}
		else if (File.Exists(templatePath))
		{
			DateTime proxyWriteTime = File.GetLastWriteTime(proxyDllPath);
			DateTime templateWriteTime = File.GetLastWriteTime(templatePath);
			// A DLL written earlier than the template is stale: a DLL from 09:00 and a template
			// from 10:00 trigger a rebuild, while equal times do not.
			if (proxyWriteTime < templateWriteTime)
				rebuild = true;
		}

		if (rebuild)
		{
			string template = File.ReadAllText(templatePath);
			// Each placeholder is replaced wherever it occurs in the template, so the text
			// compiled is the template with these three values filled in.
			string sourceCode = template.Replace("%SubassemblyClassName_Proxy%", "Noppenbord_Standard_V2021");
			sourceCode = sourceCode.Replace("%XamlFileName_Proxy%", "54457795bdec4439a0779ae5997fedb0");
			sourceCode = sourceCode.Replace("%Version_Proxy%", "13.0.1361.0");

			string[] references = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

			// Removes the stale DLL so only a freshly compiled one is loaded afterwards.
			if (File.Exists(proxyDllPath))
				File.Delete(proxyDllPath);
			CompileCodes(sourceCode, references, proxyDllPath);
		}

		InitializeMethods(proxyDllPath);
	}

	private static void InitializeMethods(string dllFile)
	{
		try
		{
			// Any load or lookup failure escapes the static constructor with its cause.
			Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
			// Passing true makes GetType throw instead of returning null when the type is absent.
			Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Noppenbord_Standard_V2021", true);
			_DrawMethod = proxyType.GetMethod("Draw");
			_GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
			_GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
			_GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
			_subassemblyProxy = Activator.CreateInstance(proxyType);
		}
		catch (Exception exception)
		{
			throw new ApplicationException("Failed to load proxy assembly!", exception);
		}
	}

	private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
	{
		// The third argument asks for debug information; the output path names the file that is
		// loaded afterwards.
		CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
		parameters.GenerateExecutable = false;

		using (CSharpCodeProvider provider = new CSharpCodeProvider())
		{
			CompilerResults results = provider.CompileAssemblyFromSource(parameters, new string[] { sourceCodes });
			// Every compiler error is appended to the exception message, one per line, so a single
			// failure report shows them all.
			if (results.Errors.HasErrors)
			{
				StringBuilder errors = new StringBuilder();
				foreach (CompilerError error in results.Errors)
					errors.AppendLine(error.ToString());
				throw new ApplicationException("Failed to compile assembly from source!" + errors.ToString());
			}
		}
	}

 //-------------------------------------------------------------------------

	public void Draw()
	{
		// Passing null supplies no arguments; an exception thrown inside the proxy method reaches
		// the caller wrapped in TargetInvocationException.
		_DrawMethod.Invoke(_subassemblyProxy, null);
	}

	public void GetLogicalNames()
	{
		_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
	}

	public void GetOutputParameters()
	{
		_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
	}

	public void GetInputParameters()
	{
		_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
	}

	/// <summary>
	/// Creating an instance triggers the static constructor on first use, which can fail if the
	/// proxy cannot be built or loaded.
	/// </summary>
	public Noppenbord_Standard_V2021() { }

 //-------------------------------------------------------------------------

} // End class
} // End namespace
