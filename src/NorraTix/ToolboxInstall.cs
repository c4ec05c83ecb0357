/*
 * Adds or removes configured controls in the toolbox tabs of three development environment
 * versions through the EnvDTE automation model. Main loads a ProductConfiguration and runs one
 * ToolBoxInstaller per version in turn. Execute registers the instance as the thread's COM message
 * filter, and Init starts an automation instance with a throwaway project. Install or Uninstall
 * then wait until no other instance is running and work through the products, grouped by tab, via
 * ToolBoxVS2005. Failures are logged to a file in the target directory, and the filter is revoked
 * and a collection forced after each version.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using Toolbox.Properties;


namespace NorraTix
{
    /// <summary>
    /// Managed declaration of the COM IMessageFilter interface, so this class can be passed to
    /// CoRegisterMessageFilter; PreserveSig keeps the raw int return codes the COM protocol
    /// expects.
    /// </summary>
    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IMessageFilter
    {

        [PreserveSig]
        int HandleInComingCall(
                int dwCallType, IntPtr hTaskCaller,
                int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(
                IntPtr hTaskCallee, int dwTickCount,
                int dwRejectType);

        [PreserveSig]
        int MessagePending(
            IntPtr hTaskCallee, int dwTickCount,
            int dwPendingType);
    }


    enum EnvVersion
    {
        VS2005, VS2008, VS2010
    }


    /// <summary>
    /// Each instance targets one environment version and acts as its own message filter, so
    /// rejected calls into the busy automation server are retried rather than failing at once.
    /// </summary>
    class ToolBoxInstaller : IMessageFilter
    {
        ProductConfiguration config;
        /// <summary>
        /// Set by Init only after the throwaway project is created; VStudioRunning compares against
        /// it to tell this installer's own instance apart from others.
        /// </summary>
        public DTE Dte;
        private string progId;
        private Progress _frm;
        private string _versionName;

        // platform invoke to register our message filter

        [DllImport("ole32.DLL", EntryPoint = "CoRegisterMessageFilter")]
        private static extern int CoRegisterMessageFilter(IMessageFilter
                                                            newFilter,
                                                          out IMessageFilter
                                                              oldFilter);

        /// <summary>
        /// Maps the version to the ProgID used by Init and to the label shown in progress and log
        /// messages; e.g. VS2008 gives VisualStudio.DTE.9.0 and "VS Orcas".
        /// </summary>
        private ToolBoxInstaller(Progress frm, ProductConfiguration config, EnvVersion version)
        {
            _frm = frm;
            this.config = config;
            switch (version)
            {
                case EnvVersion.VS2005:
                    progId = "VisualStudio.DTE.8.0";
                    _versionName = "VS 2005";
                    break;
                case EnvVersion.VS2008:
                    progId = "VisualStudio.DTE.9.0";
                    _versionName = "VS Orcas";
                    break;
                case EnvVersion.VS2010:
                    progId = "VisualStudio.DTE.10.0";
                    _versionName = "VS 2010";
                    break;
            }
        }

        /// <summary>
        /// For each product, removes its old toolbox entries by control name and then adds its
        /// assembly, so a repeated install does not leave duplicates. An exception on one product
        /// is logged and stops the remaining products for this version.
        /// </summary>
        void AddToToolBox()
        {
            ToolBoxVS2005 toolBox = null;

            // Holds one ToolBoxVS2005 per distinct tab name, so each tab is found or created once;
            // e.g. three products on tab A and one on tab B give two entries.
            Dictionary<string, ToolBoxVS2005> toolboxs = new Dictionary<string, ToolBoxVS2005>();

            try
            {
                for (int i = 0; i < config.Products.Count; i++)
                {
                    ProductInfo product = (ProductInfo)config.Products[i];

                    if (toolboxs.ContainsKey(product.TabName))
                    {
                        toolBox = toolboxs[product.TabName];
                    }
                    else
                    {
                        toolBox = new ToolBoxVS2005(Dte, product.TabName);
                        toolboxs.Add(product.TabName, toolBox);
                    }

                    _frm.SetStatus(string.Format("Removing {0} from the {1} toolbox...", product.Assembly, _versionName));
                    Application.DoEvents();

                    toolBox.purgeControls(product.Controls);

                    // AssemblyPath is resolved against the target directory from the command line,
                    // which Main has already stripped of a trailing backslash.
                    string path = Path.Combine(config.TargetDir, product.AssemblyPath);
                    _frm.SetStatus(string.Format("Installing {0} to the {1} toolbox...", product.Assembly, _versionName));
                    Application.DoEvents();

                    toolBox.addControl(product.Assembly, path);
                }
            }
            catch (Exception error)
            {
                Log(string.Format("AddToToolBox({0})", _versionName), error);
            }
            finally
            {
                // Runs even after a failure; each entry's cleanUp closes the automation solution
                // without saving, discarding the throwaway project from Init.
                foreach (ToolBoxVS2005 toolbox in toolboxs.Values)
                {
                    CleanUp(toolbox);
                }
            }
        }

        private static void CleanUp(ToolBoxVS2005 toolBox)
        {
            if (toolBox != null)
                toolBox.cleanUp();
        }

        /// <summary>
        /// The command is matched case-insensitively, so "/INSTALL" also installs, and any other
        /// value shows the usage box. When Init returns false because the ProgID is not registered,
        /// nothing is done for this version.
        /// </summary>
        public void Execute(string command)
        {
            Application.DoEvents();

            IMessageFilter oldFilter;
            // While this thread waits on calls to the automation server, COM calls
            // RetryRejectedCall and MessagePending on this instance.
            CoRegisterMessageFilter(this, out oldFilter);

            try
            {
                if (Init())
                {
                    if (string.Compare(command, "/install", true) == 0)
                    {
                        Install();
                    }
                    else if (string.Compare(command, "/uninstall", true) == 0)
                    {
                        Uninstall();
                    }
                    else
                    {
                        ShowUsage();
                    }
                }
            }
            catch (Exception error)
            {
                Log(string.Format("INSTALL({0})", _versionName), error);
            }
            finally
            {
                // Registers no filter at all rather than restoring oldFilter.
                Revoke();
                // Collecting and waiting for finalizers releases the runtime callable wrappers for
                // the automation objects before the next version starts.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public int HandleInComingCall(
            int dwCallType, System.IntPtr hTaskCaller, int
            dwTickCount, System.IntPtr lpInterfaceInfo)
        {
            return (0); //SERVERCALL_ISHANDLED
        }

        /// <summary>
        /// Returns false only when the ProgID is unknown; a failure to start the instance or create
        /// the project throws to Execute, which logs it.
        /// </summary>
        public bool Init()
        {
            Type dteType = Type.GetTypeFromProgID(progId);
            if (dteType == null)
                return false;
            DTE dteObject = (DTE)Activator.CreateInstance(dteType, true);
            // GetTempFileName creates an empty temp file; only its base name is reused, appended
            // to the temp path to form the project location.
            string temp = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
            string fullName = String.Format("{0}{1}", Path.GetTempPath(), temp);
            var sln = dteObject.Solution as Solution2;

            string templatePath;
            // If the C# template lookup throws, the Visual Basic template is tried instead, and an
            // exception there propagates to Execute.
            try
            {
                templatePath = sln.GetProjectTemplate("WindowsApplication.zip", "CSharp");
            }
            catch
            {
                templatePath = sln.GetProjectTemplate("WindowsApplication.zip", "VisualBasic");
            }


            sln.AddFromTemplate(templatePath, fullName, "dummyproj", false);


            Dte = dteObject;
            return true;
        }

        public void Install()
        {
            try
            {
                // VStudioRunning is checked again after each Retry; Cancel returns without
                // touching the toolbox for this version.
                while (VStudioRunning())
                {
                    if (MessageBox.Show(
                        "Toolbox Installer has detected that the MS Visual Studio .NET is running.  \n\nPlease close all running instances and click Retry.  \nClick Cancel if you do not want the control installed to the toolbox.",
                        "Running Visual Studio.NET detected",
                        MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                        return;
                    Application.DoEvents();
                }
                AddToToolBox();
            }
            catch (Exception error)
            {
                Log(string.Format("INSTALL({0})", _versionName), error);
            }
        }

        void Log(string sender, Exception error)
        {
            Log(sender,error,config.TargetDir);
        }

        /// <summary>
        /// Appends to ToolboxVS8.log in the target directory, creating the file if it is absent.
        /// The message and the stack trace each go on a line prefixed by sender, and a write
        /// failure throws to the caller.
        /// </summary>
        internal static void Log(string sender, Exception error, string targetDir)
        {
            string fileName = Path.Combine(targetDir, "ToolboxVS8.log");

            using (StreamWriter writer = new StreamWriter(fileName, true))
            {
                writer.WriteLine(sender + " - " + error.Message);
                writer.WriteLine(sender + " - " + error.StackTrace);
            }
        }

        internal static void Log(string sender, string error, string targetDir)
        {
            string fileName = Path.Combine(targetDir, "ToolboxVS8.log");

            using (StreamWriter writer = new StreamWriter(fileName, true))
            {
                writer.WriteLine(sender + " - " + error);
            }
        }

        [STAThread]
        public static void Main(string[] arguments)
        {
            // Expects exactly three arguments in this order: the command, the target directory and
            // the config file path.
            if (arguments.Length != 3)
            {
                ShowUsage();
                return;
            }

            Progress progressFrm = new Progress();

            progressFrm.Show();

            string targetDir = arguments[1];

            string configFile = arguments[2];

            // Drops one trailing backslash, e.g. C:\App\ becomes C:\App, before the directory is
            // used as the log and assembly base.
            if (targetDir[targetDir.Length - 1] == '\\')
                targetDir = targetDir.Substring(0, targetDir.Length - 1);


            ProductConfiguration config = ProductConfiguration.FromFile(targetDir, configFile);

            if (config != null)
            {
                // The versions run in sequence on the same progress form; a version whose ProgID
                // is not registered is skipped inside Init.
                new ToolBoxInstaller(progressFrm, config, EnvVersion.VS2005).Execute(arguments[0]);
                new ToolBoxInstaller(progressFrm, config, EnvVersion.VS2008).Execute(arguments[0]);
                new ToolBoxInstaller(progressFrm, config, EnvVersion.VS2010).Execute(arguments[0]);
            }
            else
                MessageBox.Show("ToolBox Configuration error", "Error");

            progressFrm.Close();
        }

        public int MessagePending(IntPtr hTaskCallee,
                                 int dwTickCount,
                                 int dwPendingType)
        {
            // Returning 2 keeps waiting and leaves pending messages to the default processing
            // during an outgoing call.
            return 2; //PENDINGMSG_WAITDEFPROCESS
        }

        /// <summary>
        /// Like AddToToolBox but only purges, then deletes any tab left with exactly one item; an
        /// exception skips the remaining products and the tab deletion.
        /// </summary>
        void RemoveFromToolBox()
        {
            ToolBoxVS2005 toolBox = null;

            Dictionary<string, ToolBoxVS2005> toolboxs = new Dictionary<string, ToolBoxVS2005>();

            try
            {
                for (int i = 0; i < config.Products.Count; i++)
                {
                    ProductInfo product = (ProductInfo)config.Products[i];

                    if (toolboxs.ContainsKey(product.TabName))
                    {
                        toolBox = toolboxs[product.TabName];
                    }
                    else
                    {
                        toolBox = new ToolBoxVS2005(Dte, product.TabName);
                        toolboxs.Add(product.TabName, toolBox);
                    }

                    _frm.SetStatus(string.Format("Removing {0} from the {1} toolbox...", product.Assembly, _versionName));
                    Application.DoEvents();

                    toolBox.purgeControls(product.Controls);
                }

                foreach (ToolBoxVS2005 toolbox in toolboxs.Values)
                    toolbox.clearTab();
            }
            catch (Exception error)
            {
                Log(string.Format("RemoveFromToolBox({0})", _versionName), error);
            }
            finally
            {
                foreach (ToolBoxVS2005 toolbox in toolboxs.Values)
                {
                    CleanUp(toolbox);
                }
            }
        }

        /// <summary>
        /// Reject type 2 (SERVERCALL_RETRYLATER) returns 200, which tells COM to retry after 200
        /// ms; any other rejection returns -1, which cancels the call.
        /// </summary>
        public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            if (dwRejectType == 2)
            {
                return (200);
            }
            return (-1);
        }

        /// <summary>
        /// Passing null removes any message filter from the calling thread.
        /// </summary>
        public static void Revoke()
        {
            IMessageFilter oldFilter;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        public static void ShowUsage()
        {
            MessageBox.Show("Syntax invalid!", "Toolbox Installer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void Uninstall()
        {
            try
            {
                while (VStudioRunning())
                {
                    if (MessageBox.Show(
                        "Toolbox Installer has detected that the MS Visual Studio .NET is running.  \n\nPlease close all running instances and click Retry.  \nClick Cancel if you do not want the control uninstalled to the toolbox.",
                        "Running Visual Studio.NET detected",
                        MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                        return;
                    Application.DoEvents();
                }
                RemoveFromToolBox();
            }
            catch (Exception error)
            {
                Log(string.Format("UNINSTALL({0})", _versionName), error);
            }
        }

        private bool VStudioRunning()
        {
            bool retVal = false;

            // Attempt to get an active object for progId --
            // if an exception occurs, we know that the application
            // is not running (if it is, we SHOULD be able to
            // detect it).
            try
            {
                // GetActiveObject returns the instance registered as running for this ProgID; if
                // it is not the one Init created, another instance counts as running.
                if (Marshal.GetActiveObject(progId) != this.Dte)
                    retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }
    }

}
