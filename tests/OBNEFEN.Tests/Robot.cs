using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using main_units;
using TORBEREN_Moznosti;
using Xunit;

namespace OBNEFEN.Tests
{
    /// <summary>
    /// The tests run the program on this machine's own installation: its folder and the default
    /// log and result files are put aside for the tests and brought back after them.
    /// </summary>
    [CollectionDefinition("OBNEFEN")]
    public class Instalace : ICollectionFixture<Instalace>, IDisposable
    {
        private static readonly string[] cesty = { Path.GetDirectoryName(Robot.Ini), Moznosti.GetTempDir() + "log.xml", Moznosti.GetTempDir() + "result_vc.csv" };

        public Instalace()
        {
            foreach (string cesta in cesty) Presun(cesta, cesta + ".pred-testy");
        }

        public void Dispose()
        {
            foreach (string cesta in cesty) Presun(cesta + ".pred-testy", cesta);
        }

        private static void Presun(string odkud, string kam)
        {
            if (Directory.Exists(kam)) Directory.Delete(kam, true);
            if (File.Exists(kam)) File.Delete(kam);
            if (Directory.Exists(odkud)) Directory.Move(odkud, kam);
            if (File.Exists(odkud)) File.Move(odkud, kam);
        }
    }

    /// <summary>
    /// Starts OBNEFEN at Program.Main on a thread of its own and answers its windows in turn, as a
    /// user would: each step waits until the newest open window is the one it expects, then acts
    /// on it. The last step closes the program through Povely > Konec.
    /// </summary>
    public class Robot
    {
        public static readonly string Ini = Moznosti.GetMainNameFile();
        public static readonly string Pasw = Path.Combine(Path.GetDirectoryName(Ini), Knihovna.strFilePasw);
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "obnefen-test");
        public static readonly string Log = Path.Combine(Temp, "log.xml");
        public static readonly string LogData = Path.Combine(Temp, "log_data.txt");
        public static readonly string FileVc = Path.Combine(Temp, "result_vc.csv");
        public static readonly string Servis = Path.Combine(Temp, "SERVIS");

        private class Krok
        {
            public string popis;
            public Func<Form, bool> pripraven;
            public Action<Form> akce;
        }

        private Queue<Krok> kroky = new Queue<Krok>();
        private Exception chyba;

        /// <summary>
        /// The texts of the message boxes that the program showed, in order.
        /// </summary>
        public List<string> Zpravy = new List<string>();

        /// <summary>
        /// A new installation with its files in a folder of the test; with admin, an administrator
        /// admin/tajne and no notices at the start.
        /// </summary>
        public static IniFile Priprav(bool admin = true)
        {
            if (Directory.Exists(Path.GetDirectoryName(Ini))) Directory.Delete(Path.GetDirectoryName(Ini), true);
            if (Directory.Exists(Temp)) Directory.Delete(Temp, true);
            Directory.CreateDirectory(Temp);
            IniFile ini = new IniFile(Moznosti.GetMainNameFile());
            ini.IniWriteValue("APP", "CUST_DIR", Temp);
            ini.IniWriteValue("APP", "FILE_LOG_DATA", LogData);
            ini.IniWriteValue("COM", "COM_TIMEOUT", "0");
            ini.IniWriteValue("APP", "OpakKom", "1");
            if (!admin) return ini;
            ini.IniWriteValue("APP", "FILE_VC", FileVc);
            ini.IniWriteValue("APP", "FILE_LOG", Log);
            ini.IniWriteValue("App", "NEW_FORMAT1", "1");
            new TPasw(Pasw);
            TPasw.WriteAdd("admin", "tajne", (byte)TPasw.MASKA_REZIM.MASKA_REZIM_SERVIS);
            return ini;
        }

        public Robot Okno<T>(Action<T> akce, Func<T, bool> podminka = null) where T : Form
        {
            kroky.Enqueue(new Krok { popis = typeof(T).Name, pripraven = f => f is T && (podminka == null || podminka((T)f)), akce = f => akce((T)f) });
            return this;
        }

        /// <summary>
        /// Closes the next message box and keeps its text.
        /// </summary>
        public Robot Zprava()
        {
            kroky.Enqueue(new Krok
            {
                popis = "MessageBox",
                pripraven = f => f.GetType().Name == "MessageBoxForm",
                akce = f =>
                {
                    Zpravy.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            });
            return this;
        }

        /// <summary>
        /// Logs in through the login dialog; an administrator then closes the user management.
        /// </summary>
        public Robot Login(string user, string pasw, bool spravce = false)
        {
            Okno<DlgHeslaProsta>(f => Vypln(f, user, pasw));
            return spravce ? Okno<DlgPasw>(f => f.Close()) : this;
        }

        /// <summary>
        /// Acts on the main window once no command runs and no other window is open.
        /// </summary>
        public Robot Hlavni(Action<global::OBNEFEN.OBNEFEN> akce)
        {
            return Okno(akce, f => !f.probiha_komunikace);
        }

        /// <summary>
        /// Clicks the menu item of the main window with that name.
        /// </summary>
        public Robot Menu(string name)
        {
            return Hlavni(f => Polozka(f, name).PerformClick());
        }

        /// <summary>
        /// A command of the Povely menu on the meter with that address.
        /// </summary>
        public Robot Povel(string name, string adresa)
        {
            return Menu(name).Okno<EditBox>(f => Vypln(f, adresa));
        }

        public static ToolStripMenuItem Polozka(Form f, string name)
        {
            return Polozky(f.Controls.OfType<MenuStrip>().First().Items).First(i => i.Name == name);
        }

        private static IEnumerable<ToolStripMenuItem> Polozky(ToolStripItemCollection items)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem child in Polozky(item.DropDownItems)) yield return child;
            }
        }

        /// <summary>
        /// Types the texts into the text boxes of the window in order and presses its OK.
        /// </summary>
        public static void Vypln(Form f, params string[] texty)
        {
            TextBox[] pole = f.Controls.OfType<TextBox>().ToArray();
            for (int i = 0; i < texty.Length; i++) pole[i].Text = texty[i];
            ((Button)f.AcceptButton).PerformClick();
        }

        public static string[] Seznam(Form f)
        {
            return f.Controls.OfType<ListBox>().First().Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        private void Tick(object sender, EventArgs e)
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(o => o.Visible);
            if (kroky.Count == 0 || f == null || !kroky.Peek().pripraven(f)) return;
            Krok krok = kroky.Dequeue();
            // Mono holds a timer back while its Tick runs, so the step runs after the Tick: a
            // window that it opens is answered by the ticks that follow.
            f.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    krok.akce(f);
                }
                catch (Exception ex)
                {
                    chyba = ex;
                    kroky.Clear();
                    Application.ExitThread();
                }
            }));
        }

        /// <summary>
        /// Runs the program through the steps and closes it.
        /// </summary>
        public void Spust(int sekundy = 60)
        {
            Menu("exitToolStripMenuItem");
            Thread vlakno = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                try
                {
                    timer.Tick += new EventHandler(Tick);
                    timer.Start();
                    typeof(global::OBNEFEN.OBNEFEN).Assembly.EntryPoint.Invoke(null, null);
                }
                catch (Exception ex)
                {
                    chyba = ex;
                }
                timer.Dispose();
            });
            vlakno.SetApartmentState(ApartmentState.STA);
            vlakno.IsBackground = true;
            vlakno.Start();
            Assert.True(vlakno.Join(sekundy * 1000), "still waiting for " + (kroky.Count > 0 ? kroky.Peek().popis : "the end") +
                        " after the messages " + string.Join(" | ", Zpravy));
            Assert.Null(chyba);
            Assert.Empty(kroky);
        }
    }
}
