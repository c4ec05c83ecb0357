using System;
using EnvDTE;
using EnvDTE80;
using System.IO;

namespace NorraTix
{
    class ToolBoxVS2005
    {
        EnvDTE.DTE dte;
        ToolBoxTab targetTab;
        string componentforgeTabName;
        ToolBox toolBox;

        public ToolBoxVS2005(DTE dte, string tabName)
        {
            this.dte = dte;
            // Null or empty tab names fall back to the default tab so every component lands in
            // some tab.
            if (tabName != null && tabName.Length > 0)
                componentforgeTabName = tabName;
            else
                componentforgeTabName = "NorraTix";
            // The cast relies on the toolbox window's Object being the EnvDTE ToolBox automation
            // object.
            this.toolBox = (ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;
            // The tab is looked up or created once per instance, so each tab name needs its own
            // ToolBoxVS2005.
            this.targetTab = getTargetTab();

        }

        public void addControl(string name, string location)
        {
            targetTab.Activate();
            // Items are added from the full path of the assembly.
            targetTab.ToolBoxItems.Add(name, Path.GetFullPath(location), vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
        }

        public void cleanUp()
        {
            // Once all components are done, the dummy solution from Init is closed without saving.
            dte.Solution.Close(false);
        }

        public void clearTab()
        {
            // A count of one is treated as an empty tab, so the tab is deleted only when a single
            // item remains after purging.
            if (targetTab.ToolBoxItems.Count == 1)
                targetTab.Delete();
        }

        // this function goes through the toolbox tabs collections and finds the tab with the configured name
        private ToolBoxTab findTargetTab()
        {
            foreach (ToolBoxTab toolBoxTab in toolBox.ToolBoxTabs)
            {
                // Tab names match case-insensitively.
                if (String.Compare(toolBoxTab.Name, this.componentforgeTabName, true) == 0)
                {
                    return toolBoxTab;
                }
            }

            return null;
        }

        // this function finds the target tab where components will be added to or removed from
        private ToolBoxTab getTargetTab()
        {
            ToolBoxTab targetTab = findTargetTab();
            if (targetTab == null)
                // if we don't find the tab, we create one
                targetTab = toolBox.ToolBoxTabs.Add(componentforgeTabName);
            return targetTab;
        }

        public void purgeControl(string controlName)
        {

            targetTab.Activate();

            // Item(1) throws if the tab has no items; callers catch and log that.
            targetTab.ToolBoxItems.Item(1).Select();

            // EnvDTE collections are 1-based; after a Delete the next item shifts into index i, so
            // i steps back to check it too.
            for (int i = 1; i <= targetTab.ToolBoxItems.Count; i++)
            {
                ToolBoxItem item = targetTab.ToolBoxItems.Item(i);

                if (String.Compare(item.Name, controlName, true) == 0)
                {
                    item.Select();
                    item.Delete();
                    i--;
                }
            }
        }

        // Remove all toolbox item controls that are included
        public void purgeControls(string[] controlNames)
        {

            for (int i = 0; i < controlNames.Length; i++)
            {
                purgeControl(controlNames[i]);
            }

        }

    }
}
