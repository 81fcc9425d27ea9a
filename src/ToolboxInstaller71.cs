/*
 * Targets a different Visual Studio ProgID by overriding Initialize; install, uninstall and
 * disposal are inherited from ToolboxInstaller70.
 */
namespace VSToolBox
{
	/// <summary>
	/// Summary description for ToolboxInstaller71.
	/// </summary>
	internal class ToolboxInstaller71 : ToolboxInstaller70
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.7.1");			
		}

		public ToolboxInstaller71(string controlPath, string tabName, string controlName) : base(controlPath, tabName, controlName)
		{
		}

		~ToolboxInstaller71()
		{
			Dispose(false);
		}
	}
}
