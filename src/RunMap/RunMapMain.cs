/*
 * Command-line runner that executes each map file given as an argument, in order. A second STA
 * thread hosts the forms message loop while the main thread waits until Globals.FormsHost exists.
 * Each map is then loaded into one shared Runtime and run once per program line, or once if it has
 * none. Afterwards it writes the experiment log and saves the running-time setting. It then asks
 * the host to close if no forms remain and waits for the forms thread to end.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.Windows.Forms;
using System.Threading;

namespace Jaldefen.Fennonia.RunMap
{
    class RunMapMain
    {
		[STAThread]
		static void Main(string[] args)
		{
            if (args.Length < 1)
            {
                Console.WriteLine("Modular Visualization Environment - RunMap");
                Console.WriteLine("RunMap is used to execute maps from command line.");
                Console.WriteLine("");
                Console.WriteLine("Invalid number of arguments.");
                Console.WriteLine("Usage example: \"RunMap.exe mymap.xml [myothermap.xml ...]\"");
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("(c) 2004 - 2010 Sample Institute");
                return;
            }

            // Windows Forms needs an STA thread; running the message loop here leaves the main
            // thread free to execute maps.
            ThreadStart ts = delegate()
            {
                Globals.FormsHost = new FormsHost();
                Globals.FormsHost.CloseWithLastForm = true;
                Application.Run(Globals.FormsHost);
            };
            Thread thr = new Thread(ts);
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
            // Polls in 10 ms steps until the forms thread has assigned the host, since later code
            // dereferences it.
            while (Globals.FormsHost == null)
                Thread.Sleep(10);

            Runtime runtime = new Runtime();

            RMConfig RunMapCfg = new RMConfig();

            runtime.DisplayModuleRunningTime = RunMapCfg.GetAppSettingsBoolValue("ShowRunningTime", false);

            // One ModuleMap instance is reused for every argument, with each file loaded into it
            // before it is handed to the runtime.
            ModuleMap map = new ModuleMap();

            try
            {

                foreach(String arg in args)
                {
                    Console.WriteLine("-------------------------------------------------------------------------------");
                    Console.WriteLine("Starting map: " + arg);

                    // Load & execute XML
                    map.LoadFromXML(arg);
                    runtime.Map = map;

                    // Each program line is selected with gotoLine before executing with NRuns; for
                    // three lines the counter prints 1 / 3, 2 / 3, 3 / 3.
                    if (map.Program.Count > 0)
                    {
                        for (int i = 0; i < map.Program.Count; i++)
                        {
                            Console.WriteLine("-------------------------------------------------------------------------------");
                            Console.WriteLine("Program line: " + (i + 1).ToString() + " / " + map.Program.Count);
                            map.gotoLine(i);
                            runtime.Execute(map.NRuns);
                        }
                    }
                    else
                    {
                        runtime.Execute(map.NRuns);
                    }


                    Console.WriteLine("-------------------------------------------------------------------------------");
                }

            }
            catch (Exception e)
            {
                // An exception skips any remaining maps and is only printed to standard error.
                Console.Error.WriteLine(e);
            }
            finally
            {
                // Runs even after a failure; the file is named from the current local time in
                // yyyyMMddHHmmss form followed by _log.xml.
                Globals.experimentLog.ExportXML(DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.xml");

                RunMapCfg.SetAppSettingsEntry("ShowRunningTime", runtime.DisplayModuleRunningTime);

                // Pokud aplikace neobsahuje zadne aktivni formulare, tak ji ukoncime
                if (Globals.FormsHost.IsHandleCreated)
                    Globals.FormsHost.BeginInvoke(new MethodInvoker(delegate
                    {
                        // BeginInvoke runs this check on the forms thread; forms still open keep
                        // the loop alive, and thr.Join waits for them.
                        if (Globals.FormsHost.ActiveFormsCount == 0)
                            Globals.FormsHost.Close();
                    }));

                Console.WriteLine("Waiting for forms...");
                thr.Join();
            }

		}
	}
	/// <summary>
	/// When the main form closes, adopts the active form as the new main form and ends the loop
	/// only if none is active.
	/// </summary>
	class RMApplicationContext : System.Windows.Forms.ApplicationContext
	{
		public RMApplicationContext(Form form)
		{
			this.MainForm = form;
		}
		protected override void OnMainFormClosed(object sender, EventArgs e)
		{
			// vrati aktivni Form
			if(Form.ActiveForm != null)
				this.MainForm = Form.ActiveForm;
			else
				base.OnMainFormClosed (sender, e);

		}
	}
}
