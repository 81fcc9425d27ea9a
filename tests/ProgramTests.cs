using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VSToolBox.Tests
{
	/// <summary>
	/// The command line as a user runs it: the built VSToolBox.exe started as a process.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// Valid input runs the action, which under Mono stops at its first version check and is
		/// printed; the program still returns 0. Bad input returns -1, 255 as an exit code.
		/// </summary>
		[Theory]
		[InlineData("install /tmp/Barcode.dll Barcode BarcodeControl vs19", 0, "Unmanaged activation is not supported")]
		[InlineData("uninstall /tmp/Barcode.dll Barcode BarcodeControl \"VS80|vs90\"", 0, "Unmanaged activation is not supported")]
		[InlineData("", 0, "Unmanaged activation is not supported")]
		[InlineData("a b c", 255, "VSToolBox.exe action pathToDll tabName controlName vsVersion")]
		[InlineData("install /tmp/Barcode.dll Barcode BarcodeControl vs99", 255, "")]
		public void RunsTheActionOnlyForValidInput(string arguments, int exitCode, string printed)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VSToolBox.exe");
			bool mono = Type.GetType("Mono.Runtime") != null;
			var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (var process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(exitCode, process.ExitCode);
				Assert.Contains(printed, output);
			}
		}

		/// <summary>
		/// A call that a busy IDE rejects with "retry later" is retried after 200 ms; any other
		/// rejection cancels it.
		/// </summary>
		[Fact]
		public void RetriesOnlyCallsRejectedWithRetryLater()
		{
			var filter = new Program();
			Assert.Equal(200, filter.RetryRejectedCall(IntPtr.Zero, 0, 2));
			Assert.Equal(-1, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
		}
	}
}
