using System.IO;
using EnvDTE80;

namespace VSToolBox
{
	/// <summary>
	/// Summary description for ToolboxInstaller80.
	/// </summary>
	internal class ToolboxInstaller80 : ToolboxInstaller70
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.8.0");			
		}

		public override void InstallControl()
		{
			// Only the base name of the created .tmp file is used, as the throwaway project's
			// folder. Both are deleted once the solution is closed.
			string tempFile = Path.GetTempFileName();
			string fileName = Path.GetFileNameWithoutExtension(tempFile);			
			string fullPath = $"{Path.GetTempPath()}{fileName}";
			var solution = Dte.Solution as Solution2;
			// A project must be open for the toolbox to be available; C# is tried before Visual
			// Basic.
			string path = GetProjectTemplate(solution, "WindowsApplication.zip");
			solution.AddFromTemplate(path, fullPath, "dummyproj", false);

			EnvDTE.ToolBoxTab ctlTab = CreateTab(TabName);
			ctlTab.Activate();			
			ctlTab.ToolBoxItems.Add(ControlName, ControlPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			// Closes without saving, then deletes the throwaway project and the temp file.
			Dte.Solution.Close(false);
			Directory.Delete(fullPath, true);
			File.Delete(tempFile);
		}

		private string GetProjectTemplate(Solution2 solution, string templateName)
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

		public ToolboxInstaller80(string controlPath, string tabName, string controlName) : base(controlPath, tabName, controlName)
		{
		}

		~ToolboxInstaller80()
		{
			Dispose(false);
		}
	}
}
