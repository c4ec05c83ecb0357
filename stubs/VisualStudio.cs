// Stand-in for Visual Studio's automation objects (EnvDTE), for the tests only: Visual Studio
// is a host program and is not rebuilt. It keeps a toolbox in memory and answers only the
// members the installer calls: each EnvDTE interface is a RealProxy that forwards a call by
// its name to one of the plain classes below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;

namespace Stubs
{
    class Automation : RealProxy
    {
        readonly object target;

        Automation(Type type, object target) : base(type)
        {
            this.target = target;
        }

        public static T Of<T>(object target)
        {
            return (T)new Automation(typeof(T), target).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            try
            {
                object result = target.GetType().GetMethod(call.MethodName).Invoke(target, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException error)
            {
                return new ReturnMessage(error.InnerException, call);
            }
        }
    }

    /// <summary>
    /// The IDE as DTE, its Windows, the toolbox Window, the ToolBox, its ToolBoxTabs and the
    /// Solution at once: the members called on these share no name.
    /// </summary>
    class VisualStudio
    {
        public readonly List<Tab> Tabs = new List<Tab>();
        // Init leaves a throwaway project open; the toolbox accepts items only while it is.
        public bool SolutionOpen = true;

        public DTE Dte { get { return Automation.Of<DTE>(this); } }
        public Windows Windows { get { return Automation.Of<Windows>(this); } }
        public Window Item(object kind) { return Automation.Of<Window>(this); }
        public object Object { get { return Automation.Of<ToolBox>(this); } }
        public ToolBoxTabs ToolBoxTabs { get { return Automation.Of<ToolBoxTabs>(this); } }
        public Solution Solution { get { return Automation.Of<Solution>(this); } }

        public IEnumerator GetEnumerator()
        {
            return Tabs.ConvertAll(tab => Automation.Of<ToolBoxTab>(tab)).GetEnumerator();
        }

        // As in Visual Studio, a new tab holds its Pointer item first.
        public ToolBoxTab Add(string name)
        {
            Tab tab = new Tab(this, name);
            tab.Items.Add(new TabItem(tab, "Pointer"));
            Tabs.Add(tab);
            return Automation.Of<ToolBoxTab>(tab);
        }

        public void Close(bool saveFirst)
        {
            SolutionOpen = false;
        }
    }

    /// <summary>
    /// A ToolBoxTab and its ToolBoxItems.
    /// </summary>
    class Tab
    {
        readonly VisualStudio visualStudio;
        public readonly List<TabItem> Items = new List<TabItem>();

        public Tab(VisualStudio visualStudio, string name)
        {
            this.visualStudio = visualStudio;
            Name = name;
        }

        public string Name { get; private set; }
        public ToolBoxItems ToolBoxItems { get { return Automation.Of<ToolBoxItems>(this); } }
        public int Count { get { return Items.Count; } }

        public void Activate()
        {
        }

        public void Delete()
        {
            visualStudio.Tabs.Remove(this);
        }

        public ToolBoxItem Add(string name, object data, vsToolBoxItemFormat format)
        {
            if (!visualStudio.SolutionOpen)
                return null;
            TabItem item = new TabItem(this, name);
            item.Data = data;
            Items.Add(item);
            return Automation.Of<ToolBoxItem>(item);
        }

        // Counted from 1; an index past the items throws.
        public ToolBoxItem Item(object index)
        {
            return Automation.Of<ToolBoxItem>(Items[(int)index - 1]);
        }
    }

    /// <summary>
    /// A ToolBoxItem.
    /// </summary>
    class TabItem
    {
        readonly Tab tab;
        public object Data;

        public TabItem(Tab tab, string name)
        {
            this.tab = tab;
            Name = name;
        }

        public string Name { get; private set; }

        public void Select()
        {
        }

        public void Delete()
        {
            tab.Items.Remove(this);
        }
    }
}
