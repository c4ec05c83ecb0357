/*
 * Drives the installer's Main entry point end to end: each test writes a config file into a fresh
 * temporary directory and calls Main with command-line arguments. It then checks the message boxes
 * Main showed and the ToolboxVS8.log file written into that directory. A WinForms timer catches
 * each message box, records its caption and text, and closes it, so Main returns instead of
 * waiting for a click.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NorraTix;
using Xunit;

namespace Toolbox.Tests
{
    public class MainTests
    {
        // A fresh target directory, with a config file holding the given components.
        internal static string TargetDir(string components, out string configFile)
        {
            // A random name under the temp path gives each call its own directory, so one test
            // never reads a log written by another.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            configFile = Path.Combine(dir, "config.xml");
            // The text is written exactly as given, so tests can also pass something that is not
            // XML.
            File.WriteAllText(configFile, components);
            return dir;
        }

        // Runs Main as a user would, closing each message box it shows; gives back their captions and texts.
        static List<string> RunMain(params string[] arguments)
        {
            List<string> boxes = new List<string>();
            // A Forms timer ticks through the thread's message loop, which a modal message box
            // keeps pumping, so this handler runs while Main is blocked inside the box.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // The forms are copied first because closing one changes Application.OpenForms
                // while it is being walked.
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    // Only forms carrying a private msgbox_text field are taken as message boxes;
                    // any other form is skipped.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text == null)
                        continue;
                    boxes.Add(form.Text + ": " + text.GetValue(form));
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                ToolBoxInstaller.Main(arguments);
            }
            finally
            {
                // Disposing stops the ticks, so the timer cannot close forms that a later test
                // opens.
                timer.Dispose();
            }
            return boxes;
        }

        [Fact]
        public void WrongArgumentsShowTheUsageWarning()
        {
            // The directory alone, without a config file, gives exactly one box, the usage
            // warning.
            Assert.Equal(new[] { "Toolbox Installer: Syntax invalid!" }, RunMain("/install", "dir"));
        }

        [Fact]
        public void ComponentWithoutAssemblyIsAConfigurationError()
        {
            string configFile;
            string dir = TargetDir("<components><component controls=\"Grid\" assemblypath=\"Grid.dll\" tabname=\"Tab\" /></components>", out configFile);

            // The component lacks the assembly attribute, so Main shows one error box, and the log
            // holds exactly one line naming that attribute.
            Assert.Equal(new[] { "Error: ToolBox Configuration error" }, RunMain("/install", dir + "\\", configFile));
            Assert.Equal(new[] { "CONFIGURATION - 'assembly' attribute is not specified in the config file." },
                File.ReadAllLines(Path.Combine(dir, "ToolboxVS8.log")));
        }
    }
}
