using System;
using System.IO;
using System.Linq;
using EnvDTE;
using Xunit;

namespace VSToolBox.Tests
{
	/// <summary>
	/// Install and uninstall through the installers' own public calls, on the stand-in of Visual
	/// Studio in stubs/.
	/// </summary>
	public class InstallerTests
	{
		private const string CSharpTemplate = "/vs/CSharp/WindowsApplication.zip";
		private const string BasicTemplate = "/vs/VisualBasic/WindowsApplication.zip";

		[Fact]
		public void InstallFrom2005OnAddsTheControlInAThrowawayProject()
		{
			var vs = new VisualStudio.Dte();
			// This tab differs from the installer's tab only in case; the assertion below expects
			// a separate Barcode tab after it, so tab names are matched with case.
			vs.ToolBox.Add("barcode");
			vs.Solution.Templates["CSharp"] = CSharpTemplate;
			vs.Solution.Templates["VisualBasic"] = BasicTemplate;
			var installer = new Installer2019(vs, "BarcodeControl");

			installer.Initialize();
			installer.InstallControl();

			Assert.Equal("VisualStudio.DTE.16.0", installer.ProgId);
			Assert.Equal(new[] { "barcode", "Barcode" }, vs.ToolBox.Tabs.Select(t => t.Name));
			VisualStudio.ToolBoxTab tab = vs.ToolBox.Tabs[1];
			Assert.Same(tab, vs.ToolBox.ActiveTab);
			Assert.Equal(new[] { "Pointer", "BarcodeControl" }, Names(tab));
			Assert.Equal("/tmp/Barcode.dll", tab.Items[1].Data);
			Assert.Equal(vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent, tab.Items[1].Format);
			Assert.Equal(CSharpTemplate, vs.Solution.OpenedTemplate);
			// AddFromTemplate creates this folder on disk. The test expects it to be gone
			// afterwards and the solution closed without saving.
			string folder = vs.Solution.ProjectFolder;
			Assert.Equal(Path.GetTempPath().TrimEnd('/', '\\'), Path.GetDirectoryName(folder));
			Assert.False(Directory.Exists(folder));
			Assert.True(vs.Solution.Closed);
			Assert.False(vs.Solution.Saved);

			// A second install appends a duplicate item to the existing tab and adds no new tab.
			installer.InstallControl();
			Assert.Equal(2, vs.ToolBox.Tabs.Count);
			Assert.Equal(new[] { "Pointer", "BarcodeControl", "BarcodeControl" }, Names(tab));
		}

		[Fact]
		public void InstallFrom2005OnTakesTheVisualBasicTemplateWithoutACSharpOne()
		{
			var vs = new VisualStudio.Dte();
			// With no CSharp entry, GetProjectTemplate throws for that language, so the installer
			// must fall back to the Visual Basic template.
			vs.Solution.Templates["VisualBasic"] = BasicTemplate;
			var installer = new Installer2019(vs, "BarcodeControl");

			installer.Initialize();
			installer.InstallControl();

			Assert.Equal(BasicTemplate, vs.Solution.OpenedTemplate);
		}

		[Fact]
		public void Install2002SelectsTheFirstItemAndShowsTheWindowBeforeAdding()
		{
			var vs = new VisualStudio.Dte();
			var installer = new Installer2002(vs, "BarcodeControl");

			installer.Initialize();
			installer.InstallControl();

			Assert.Equal("VisualStudio.DTE.7", installer.ProgId);
			VisualStudio.ToolBoxTab tab = Assert.Single(vs.ToolBox.Tabs);
			Assert.Equal("Barcode", tab.Name);
			Assert.Same(tab, vs.ToolBox.ActiveTab);
			// Items[0] is the Pointer that ToolBox.Add puts first in each new tab.
			Assert.Same(tab.Items[0], vs.ToolBox.SelectedItem);
			Assert.True(vs.Windows.Item("{EEFA5220-E298-11D0-8F78-00A0C9110057}").Visible);
			Assert.Equal(new[] { "Pointer", "BarcodeControl" }, Names(tab));
			Assert.Equal("/tmp/Barcode.dll", tab.Items[1].Data);
		}

		[Fact]
		public void UninstallDeletesTheControlAndTheTabOnceOnlyThePointerIsLeft()
		{
			var vs = new VisualStudio.Dte();
			var barcode = new Installer2019(vs, "BarcodeControl");
			barcode.Initialize();

			// With no Barcode tab present, uninstall creates nothing.
			barcode.UninstallControl();
			Assert.Empty(vs.ToolBox.Tabs);

			VisualStudio.ToolBoxTab tab = vs.ToolBox.Add("Barcode");
			tab.Add("BarcodeControl", "/tmp/Barcode.dll", vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			tab.Add("Other", "/tmp/Other.dll", vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			tab.Add("BarcodeControl", "/tmp/Barcode.dll", vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			// Both BarcodeControl items go; the tab stays because Other is still in it.
			barcode.UninstallControl();
			Assert.Same(tab, Assert.Single(vs.ToolBox.Tabs));
			Assert.Equal(new[] { "Pointer", "Other" }, Names(tab));

			var other = new Installer2019(vs, "Other");
			other.Initialize();
			other.UninstallControl();
			Assert.Empty(vs.ToolBox.Tabs);
		}

		private static string[] Names(VisualStudio.ToolBoxTab tab)
		{
			return tab.Items.Select(i => i.Name).ToArray();
		}

		/// <summary>
		/// Hands in the stand-in where the installer would start Visual Studio. The stand-in is not
		/// a COM object, which Dispose would refuse, so these installers are not finalized.
		/// </summary>
		private class Installer2002 : ToolboxInstaller_2002
		{
			private readonly VisualStudio.Dte _vs;
			public string ProgId;

			public Installer2002(VisualStudio.Dte vs, string controlName) :
				base("/tmp/Barcode.dll", "Barcode", controlName)
			{
				_vs = vs;
				GC.SuppressFinalize(this);
			}

			protected override void Initialize(string typeName)
			{
				ProgId = typeName;
				Dte = _vs.Shown;
				Toolbox = (ToolBox)Dte.Windows.Item(Constants.vsWindowKindToolbox).Object;
			}
		}

		private class Installer2019 : ToolboxInstaller_2019
		{
			private readonly VisualStudio.Dte _vs;
			public string ProgId;

			public Installer2019(VisualStudio.Dte vs, string controlName) :
				base("/tmp/Barcode.dll", "Barcode", controlName)
			{
				_vs = vs;
				GC.SuppressFinalize(this);
			}

			protected override void Initialize(string typeName)
			{
				ProgId = typeName;
				Dte = _vs.Shown;
				Toolbox = (ToolBox)Dte.Windows.Item(Constants.vsWindowKindToolbox).Object;
			}
		}
	}
}
