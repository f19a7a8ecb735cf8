/*
 * Checks how the example host, run as its own process, builds a proxy assembly from the template,
 * reuses it, rebuilds it only when the template is newer, and reports a failed build. The
 * constructor copies the host, subassembly and template into a temporary folder; each test runs
 * the host through RunHost one or more times and checks the exit code, output and proxy file, and
 * Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
	// Each case runs the example host under Mono in a fresh folder, since the static constructor runs once a process
	public class ProxyTests : IDisposable
	{
		private const string Names = " Noppenbord_Standard_V2021 54457795bdec4439a0779ae5997fedb0.xaml 13.0.1361.0\n";
		/// <summary>
		/// The expected output is one line per call, in the order Host invokes them.
		/// </summary>
		private const string FourLines = "GetLogicalNames" + Names + "GetInputParameters" + Names + "GetOutputParameters" + Names + "Draw" + Names;

		private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

		private string Proxy => Path.Combine(_folder, "54457795bdec4439a0779ae5997fedb0_Proxy.dll");
		private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

		public ProxyTests()
		{
			// Climbs from the test's build output to the example's net48 build, which must already
			// exist.
			string output = Path.Combine(AppContext.BaseDirectory, "../../../../example/bin/Debug/net48");
			foreach (string file in new[] { "Host.exe", "Noppenbord_Standard_V2021.dll", "ProxyDllTemplate.tpl" })
				File.Copy(Path.Combine(output, file), Path.Combine(_folder, file));
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		private (int ExitCode, string Output, string Error) RunHost()
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(_folder, "Host.exe"))
			{
				WorkingDirectory = _folder,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using Process process = Process.Start(start);
			string output = process.StandardOutput.ReadToEnd();
			string error = process.StandardError.ReadToEnd();
			// Both streams are read to their end first, so waiting here only collects the exit
			// code.
			process.WaitForExit();
			return (process.ExitCode, output, error);
		}

		[Fact]
		public void FirstRunBuildsProxyAndForwardsTheFourCalls()
		{
			Assert.False(File.Exists(Proxy));
			var run = RunHost();
			Assert.Equal(0, run.ExitCode);
			Assert.Equal(FourLines, run.Output);
			Assert.True(File.Exists(Proxy));
		}

		[Fact]
		public void OnlyTemplateNewerThanProxyIsCompiledAgain()
		{
			RunHost();
			File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "changed"));
			// The edited template is dated older than the proxy, so the output must still show the
			// old value.
			File.SetLastWriteTime(Template, File.GetLastWriteTime(Proxy).AddHours(-1));
			Assert.Equal(FourLines, RunHost().Output);

			// Once the template is newer, the proxy is rebuilt and the replaced placeholder
			// reaches the output.
			File.SetLastWriteTime(Template, File.GetLastWriteTime(Proxy).AddHours(1));
			Assert.Equal(FourLines.Replace("13.0.1361.0", "changed"), RunHost().Output);
		}

		[Fact]
		public void BuiltProxyIsLoadedWithoutTemplate()
		{
			RunHost();
			File.Delete(Template);
			Assert.Equal(FourLines, RunHost().Output);
		}

		[Fact]
		public void TemplateThatDoesNotCompileFailsAndRemovesOldProxy()
		{
			RunHost();
			File.WriteAllText(Template, "not C#");
			File.SetLastWriteTime(Template, File.GetLastWriteTime(Proxy).AddHours(1));
			var run = RunHost();
			Assert.NotEqual(0, run.ExitCode);
			Assert.Contains("Failed to compile assembly from source!", run.Error);
			Assert.Contains("error CS", run.Error);
			Assert.False(File.Exists(Proxy));
		}
	}
}
