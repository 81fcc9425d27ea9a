using System.IO;
using EnvDTE80;

namespace VSToolBox
{
	/// <summary>
	/// Summary description for ToolboxInstaller90.
	/// </summary>
	internal class ToolboxInstaller90 : ToolboxInstaller70
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.9.0");			
		}

		public override void InstallControl()
		{
			// Only the base name of the created .tmp file is used, as the throwaway project's
			// folder. Both are deleted once the solution is closed.
			string tmp = Path.GetTempFileName();
			string zz = Path.GetFileNameWithoutExtension(tmp);
			string dummy1 = $"{Path.GetTempPath()}{zz}";
			var dte280 = Dte.Solution as Solution2;
			// A project must be open for the toolbox to be available; C# is tried before Visual
			// Basic.
			string path = GetProjectTemplate(dte280, "WindowsApplication.zip");
			dte280.AddFromTemplate(path, dummy1, "dummyproj", false);

			EnvDTE.ToolBoxTab ctlTab = CreateTab(TabName);
			ctlTab.Activate();
			ctlTab.ToolBoxItems.Add(ControlName, ControlPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			// Closes without saving, then deletes the throwaway project and the temp file.
			Dte.Solution.Close(false);
			Directory.Delete(dummy1, true);
			File.Delete(tmp);
		}

		private string GetProjectTemplate(Solution2 solution, string p)
		{
			try
			{
				return solution.GetProjectTemplate("WindowsApplication.zip", "CSharp");
			}
			catch
			{
				return solution.GetProjectTemplate("WindowsApplication.zip", "VisualBasic");
			}			
		}

		public ToolboxInstaller90(string controlPath, string tabName, string controlName) : base(controlPath, tabName, controlName)
		{
		}

		~ToolboxInstaller90()
		{
			Dispose(false);
		}
	}
}
