// Stand-in for Visual Studio's automation model (EnvDTE), for the tests: there is no Visual Studio
// and no COM here. It holds only the members that the installers call, over plain state, and
// Shape shows each of its objects under whichever EnvDTE interface the installers cast it to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
	/// <summary>
	/// Shows a stand-in object under any interface, sending each call to the object's public member
	/// of the same name. A stand-in object that a call returns is shown the same way.
	/// </summary>
	public class Shape : RealProxy, IRemotingTypeInfo
	{
		private readonly object _target;

		private Shape(object target) : base(typeof(MarshalByRefObject))
		{
			_target = target;
		}

		/// <summary>
		/// The object as the installers see it; objects that are not the stand-in's pass unchanged.
		/// </summary>
		public static object Show(object target)
		{
			if (target == null || target.GetType().Namespace != typeof(Shape).Namespace)
				return target;
			return new Shape(target).GetTransparentProxy();
		}

		public string TypeName { get; set; }

		public bool CanCastTo(Type fromType, object o)
		{
			return true;
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			MethodInfo method = _target.GetType().GetMethod(call.MethodName);
			if (method == null)
				throw new NotImplementedException("The stand-in has no " + call.MethodName);
			try
			{
				object result = method.Invoke(_target, call.Args);
				return new ReturnMessage(Show(result), null, 0, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException exc)
			{
				return new ReturnMessage(exc.InnerException, call);
			}
		}
	}

	/// <summary>
	/// The automation object of one Visual Studio instance (DTE).
	/// </summary>
	public class Dte
	{
		public Windows Windows { get; } = new Windows();
		public Solution Solution { get; } = new Solution();
		public bool HasQuit { get; private set; }

		/// <summary>The instance as the installers see it: an EnvDTE.DTE.</summary>
		public EnvDTE.DTE Shown => (EnvDTE.DTE)Shape.Show(this);

		public ToolBox ToolBox => (ToolBox)Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;

		public void Quit()
		{
			HasQuit = true;
		}
	}

	/// <summary>
	/// The IDE's windows by kind; the toolbox window's Object is the ToolBox. A window that was
	/// never shown starts hidden.
	/// </summary>
	public class Windows
	{
		private readonly Dictionary<string, Window> _byKind = new Dictionary<string, Window>
		{
			{ EnvDTE.Constants.vsWindowKindToolbox, new Window { Object = new ToolBox() } }
		};

		public Window Item(object index)
		{
			string kind = (string)index;
			if (!_byKind.ContainsKey(kind))
				_byKind[kind] = new Window();
			return _byKind[kind];
		}
	}

	public class Window
	{
		public object Object { get; set; }
		public bool Visible { get; set; }
	}

	/// <summary>
	/// The toolbox: its tabs in order, the active tab and the selected item.
	/// </summary>
	public class ToolBox
	{
		public List<ToolBoxTab> Tabs { get; } = new List<ToolBoxTab>();
		public ToolBoxTab ActiveTab { get; set; }
		public ToolBoxItem SelectedItem { get; set; }

		public ToolBox ToolBoxTabs => this;

		/// <summary>A new tab is appended and, as in Visual Studio, holds only the Pointer.</summary>
		public ToolBoxTab Add(string name)
		{
			var tab = new ToolBoxTab(this, name);
			tab.Add("Pointer", null, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatText);
			Tabs.Add(tab);
			return tab;
		}

		/// <summary>Walks a copy, so that a tab may be deleted while the caller enumerates.</summary>
		public IEnumerator GetEnumerator()
		{
			return Tabs.Select(Shape.Show).ToList().GetEnumerator();
		}
	}

	/// <summary>
	/// A toolbox tab, which is also its own collection of items.
	/// </summary>
	public class ToolBoxTab
	{
		public ToolBoxTab(ToolBox owner, string name)
		{
			Owner = owner;
			Name = name;
		}

		public ToolBox Owner { get; }
		public string Name { get; }
		public List<ToolBoxItem> Items { get; } = new List<ToolBoxItem>();
		public ToolBoxTab ToolBoxItems => this;
		public int Count => Items.Count;

		public void Activate()
		{
			Owner.ActiveTab = this;
		}

		/// <summary>Only the active tab can be deleted.</summary>
		public void Delete()
		{
			if (Owner.ActiveTab != this)
				throw new InvalidOperationException("Tab " + Name + " is not active.");
			Owner.Tabs.Remove(this);
			Owner.ActiveTab = null;
		}

		/// <summary>Items are counted from 1.</summary>
		public ToolBoxItem Item(object index)
		{
			return Items[(int)index - 1];
		}

		public ToolBoxItem Add(string name, object data, EnvDTE.vsToolBoxItemFormat format)
		{
			var item = new ToolBoxItem(this, name, data, format);
			Items.Add(item);
			return item;
		}

		/// <summary>Walks a copy, so that an item may be deleted while the caller enumerates.</summary>
		public IEnumerator GetEnumerator()
		{
			return Items.Select(Shape.Show).ToList().GetEnumerator();
		}
	}

	public class ToolBoxItem
	{
		private readonly ToolBoxTab _tab;

		public ToolBoxItem(ToolBoxTab tab, string name, object data, EnvDTE.vsToolBoxItemFormat format)
		{
			_tab = tab;
			Name = name;
			Data = data;
			Format = format;
		}

		public string Name { get; }
		public object Data { get; }
		public EnvDTE.vsToolBoxItemFormat Format { get; }

		public void Select()
		{
			_tab.Owner.SelectedItem = this;
		}

		public void Delete()
		{
			_tab.Items.Remove(this);
		}
	}

	/// <summary>
	/// The solution (EnvDTE80.Solution2): the project templates per language, the project opened
	/// from one, and how the solution was closed.
	/// </summary>
	public class Solution
	{
		/// <summary>A template's path by language, e.g. "CSharp".</summary>
		public Dictionary<string, string> Templates { get; } = new Dictionary<string, string>();
		public string OpenedTemplate { get; private set; }
		public string ProjectFolder { get; private set; }
		public string ProjectName { get; private set; }
		public bool Closed { get; private set; }
		public bool Saved { get; private set; }

		/// <summary>Throws when the language has no template of that name.</summary>
		public string GetProjectTemplate(string templateName, string language)
		{
			string path;
			if (!Templates.TryGetValue(language, out path) || Path.GetFileName(path) != templateName)
				throw new ArgumentException("No template " + templateName + " for " + language);
			return path;
		}

		/// <summary>As in Visual Studio, the project's folder is created on disk.</summary>
		public void AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
		{
			Directory.CreateDirectory(destination);
			OpenedTemplate = fileName;
			ProjectFolder = destination;
			ProjectName = projectName;
			Closed = false;
		}

		public void Close(bool saveFirst)
		{
			Closed = true;
			Saved = saveFirst;
		}
	}
}
