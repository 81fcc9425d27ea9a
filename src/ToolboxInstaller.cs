/*
 * Adds a .NET component to a Visual Studio toolbox tab, or removes it, by driving the IDE through
 * its DTE automation object. The caller builds an installer from the component path, tab name and
 * item name, calls Initialize to start the IDE for one ProgID, then InstallControl or
 * UninstallControl, then Dispose to quit and release it. Subclasses mostly swap the ProgID. The
 * 2005 and 2008 variants add the item while a throwaway Windows application project is open, and
 * later versions inherit that from the 2008 class.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;

using System.IO;

namespace VSToolBox
{
	public class ToolboxInstaller_2002 :IDisposable
	{
		/// <summary>
		/// Passed to the toolbox as the component's data when the item is added.
		/// </summary>
		protected string ControlPath;
		protected string TabName;
		protected string ControlName;
		/// <summary>
		/// Set by Initialize and null until then, so the install and uninstall methods need
		/// Initialize first; Dispose resets it to null.
		/// </summary>
		protected DTE Dte;
		/// <summary>
		/// Set by Initialize from the toolbox window's automation object.
		/// </summary>
		protected ToolBox Toolbox;
		
		protected virtual void Initialize(string typeName) 
		{
			// An unknown ProgID yields null rather than throwing, so it becomes an exception
			// naming the missing version.
			Type type = Type.GetTypeFromProgID(typeName);
			if( type == null )
				throw new Exception(typeName + " not installed.");

			Dte = (DTE)Activator.CreateInstance(type, true);
			// The toolbox window's Object is cast to ToolBox to reach its tabs.
			Window win = Dte.Windows.Item(Constants.vsWindowKindToolbox);
			Toolbox = (ToolBox) win.Object;
		}

		public virtual void Initialize() 
		{
			Initialize("VisualStudio.DTE.7");
		}

		public virtual void InstallControl()
		{
			
			ToolBoxTab tab = CreateTab(TabName);
	
			tab.Activate();
			// Selecting the first existing item and showing the Properties window come before the
			// Add, which needs the designer context noted below.
			tab.ToolBoxItems.Item(1).Select();
			
			Dte.Windows.Item(Constants.vsWindowKindProperties).Visible = true;
			

			//At this point, if the Windows Form designer is not open,
			//the add fails silently.
			tab.ToolBoxItems.Add(ControlName,ControlPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
		}

		/// <summary>
		/// Linear, case-sensitive search by exact name; returns the first match, or null when none
		/// matches.
		/// </summary>
		protected ToolBoxTab FindTab(string tabName) 
		{
			foreach( ToolBoxTab tab in Toolbox.ToolBoxTabs ) 
			{
				if( tab.Name == tabName ) 
					return tab;
			}

			return null;
		}

		/// <summary>
		/// Reuses an existing tab, so repeated installs don't create duplicate tabs.
		/// </summary>
		protected ToolBoxTab CreateTab(string tabName)
		{
			ToolBoxTab tab = FindTab(tabName);
			if( tab == null ) 
				tab = Toolbox.ToolBoxTabs.Add(TabName );

			return tab;
		}

		public void UninstallControl()
		{
			ToolBoxTab tab = FindTab(TabName);
			if( tab == null ) 
				return;

			// Removes every item with the matching name, not just the first.
			foreach( ToolBoxItem item  in tab.ToolBoxItems ) 
			{
				if( item.Name == ControlName ) 
					item.Delete();
			}
			
			// Delete tab only if there are no controls installed.
			// A single toolbox item would indicate that there are no custom controls.
			if( tab.ToolBoxItems.Count == 1 ) 
			{
				tab.Activate();		// Recent Microsoft change forces selection of tab in order to delete.
				tab.Delete();
			}
		}

		public ToolboxInstaller_2002(string controlPath, string tabName, string controlName)
		{
			ControlPath = controlPath;
			TabName = tabName;
			ControlName = controlName;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The null check makes repeated calls harmless: the IDE is quit and its COM reference
		/// released once. The finalizer runs the same cleanup with disposing false.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if( Dte != null ) 
			{
				Dte.Quit();
				Marshal.ReleaseComObject(Dte);
				Dte = null;
			}
		}

		~ToolboxInstaller_2002()
		{
			Dispose(false);
		}
	}

	/// <summary>
	/// Only the ProgID changes; the install relies on the base method and its designer requirement.
	/// </summary>
	internal class ToolboxInstaller_2003 : ToolboxInstaller_2002
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.7.1");
		}

		public ToolboxInstaller_2003(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	internal class ToolboxInstaller_2005 : ToolboxInstaller_2002
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.8.0");
		}

		public override void InstallControl()
		{
			// GetTempFileName creates an empty file and only its name is reused, extension
			// stripped, as the folder for the throwaway project. For example "tmp1A2B.tmp" becomes
			// "tmp1A2B", appended to the temp path, which already ends with a separator. Both are
			// deleted once the solution is closed.
			string tempFile = Path.GetTempFileName();
			string fileName = Path.GetFileNameWithoutExtension(tempFile);
			string fullPath = string.Format("{0}{1}", Path.GetTempPath(), fileName);

			Solution2 solution = Dte.Solution as Solution2;

			string win32ApplicationProjectTemplate = GetProjectTemplate(solution);
			// Opening a Windows application project gives the toolbox a designer-capable context
			// before the item is added.
			solution.AddFromTemplate(win32ApplicationProjectTemplate, fullPath, "dummyproj", false);
			ToolBoxTab tab = CreateTab(TabName);
			tab.Activate();

			tab.ToolBoxItems.Add(ControlName, ControlPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);

			// Closes without saving the throwaway project, then deletes it and the temp file.
			solution.Close(false);
			Directory.Delete(fullPath, true);
			File.Delete(tempFile);
		}

		/// <summary>
		/// Tries the C# Windows application template first and, if that lookup throws, the Visual
		/// Basic one; a second failure propagates to the caller.
		/// </summary>
		private static string GetProjectTemplate(Solution2 solution)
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

		public ToolboxInstaller_2005(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	internal class ToolboxInstaller_2008 : ToolboxInstaller_2002
	{
		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.9.0");
		}

		public override void InstallControl()
		{
			// Same sequence as the 2005 variant: a folder named after the temp file, a throwaway
			// project, the add, then closing without saving and deleting both.
			string tempFile = Path.GetTempFileName();
			string fileName = Path.GetFileNameWithoutExtension(tempFile);
			string fullPath = string.Format("{0}{1}", Path.GetTempPath(), fileName);

			Solution2 solution = Dte.Solution as Solution2;

			string win32ApplicationProjectTemplate = GetProjectTemplate(solution);
			solution.AddFromTemplate(win32ApplicationProjectTemplate, fullPath, "dummyproj", false);
			ToolBoxTab tab = CreateTab(TabName);
			tab.Activate();

			tab.ToolBoxItems.Add(ControlName, ControlPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);

			solution.Close(false);
			Directory.Delete(fullPath, true);
			File.Delete(tempFile);
		}
		
		private static string GetProjectTemplate(Solution2 solution)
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

		public ToolboxInstaller_2008(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	/// <summary>
	/// Inherits the project-based install from the 2008 class and changes only the ProgID, as do
	/// the 2015, 2017 and 2019 classes below.
	/// </summary>
	internal class ToolboxInstaller_2010 : ToolboxInstaller_2008
	{

		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.10.0");
		}

		public ToolboxInstaller_2010(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	internal class ToolboxInstaller_2015 : ToolboxInstaller_2008
	{

		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.14.0");
		}

		public ToolboxInstaller_2015(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	internal class ToolboxInstaller_2017 : ToolboxInstaller_2008
	{

		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.15.0");
		}

		public ToolboxInstaller_2017(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}

	internal class ToolboxInstaller_2019 : ToolboxInstaller_2008
	{

		public override void Initialize()
		{
			Initialize("VisualStudio.DTE.16.0");
		}

		public ToolboxInstaller_2019(string controlPath, string tabName, string controlName) :
			base(controlPath, tabName, controlName)
		{
		}
	}
}
