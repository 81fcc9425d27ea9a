/*
 * Drives a Visual Studio instance over COM automation to add a .NET component to a named toolbox
 * tab or to remove it. Initialize must run first: it creates the instance from a ProgID and caches
 * its DTE and toolbox, which the other methods use. Dispose quits and releases that instance, and
 * subclasses override Initialize to pick another ProgID.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE;

namespace VSToolBox
{
	/// <summary>
	/// Summary description for ToolboxInstaller70.
	/// </summary>
	internal class ToolboxInstaller70 : IDisposable
	{
		protected string ControlPath;
		protected string TabName;
		protected string ControlName;
		protected DTE Dte;
		protected ToolBox Toolbox;

		protected virtual void Initialize(string typeName)
		{
			// An unregistered ProgID yields null here, which is reported as the exception below.
			Type type = Type.GetTypeFromProgID(typeName);
			if (type == null)
			{
				throw new Exception(typeName + " not installed.");
			}
			Dte = (EnvDTE.DTE)Activator.CreateInstance(type, true);
			EnvDTE.Window wndToolBox = Dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);  

			Toolbox = (EnvDTE.ToolBox) wndToolBox.Object;
		}

		public virtual void Initialize()
		{
			Initialize("VisualStudio.DTE.7");			
		}

		public virtual void InstallControl()
		{
			EnvDTE.ToolBoxTab ctlTab = CreateTab(TabName);
			ctlTab.Activate();
			// ToolBoxItems is indexed from 1, so this selects the tab's first item.
			ctlTab.ToolBoxItems.Item(1).Select();
			EnvDTE.Window wndProperties = Dte.Windows.Item(EnvDTE.Constants.vsWindowKindProperties);
			wndProperties.Visible = true;
			ctlTab.ToolBoxItems.Add(ControlName, ControlPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);						
		}

		protected EnvDTE.ToolBoxTab FindTab(string tabName)
		{
			foreach(EnvDTE.ToolBoxTab tabCur in Toolbox.ToolBoxTabs)
			{
				if (tabCur.Name == tabName)
				{
					return tabCur;
				}
			}
			return  null;
		}

		/// <summary>
		/// Returns the tab found by name, or adds a new one when none matches.
		/// </summary>
		protected EnvDTE.ToolBoxTab CreateTab(string tabName)
		{
			EnvDTE.ToolBoxTab ctlTab = FindTab(tabName);
			if (ctlTab == null)
			{
				ctlTab = Toolbox.ToolBoxTabs.Add(TabName);
			}
			return ctlTab;
		}

		public void UninstallControl()
		{
			EnvDTE.ToolBoxTab tab = FindTab(TabName);
			if (tab == null)
			{
				return;
			}

			foreach(EnvDTE.ToolBoxItem item in tab.ToolBoxItems)
			{
				if (item.Name == ControlName)
				{
					item.Delete();
				}
			}
			// A tab left with exactly one item after the removals is activated and deleted.
			if (tab.ToolBoxItems.Count == 1)
			{
				tab.Activate();
				tab.Delete();
			}
		}
						
		public ToolboxInstaller70(string controlPath, string tabName, string controlName)
		{			
			ControlPath = controlPath;
			TabName = tabName;
			ControlName = controlName;			
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);			
		}

		#endregion

		protected virtual void Dispose(bool disposing)
		{
			// Quits the Visual Studio instance and frees the COM reference; nulling it makes later
			// calls, including the finalizer's, do nothing.
			if (Dte != null)
			{
				Dte.Quit();
				Marshal.ReleaseComObject(Dte);			
				Dte = null;
			}
		}

		~ToolboxInstaller70()
		{
			Dispose(false);
		}
		
	}
}
