/*
 * Drives the application's start-up through scripted steps and checks what it leaves behind: the
 * main window title, the messages shown, the password file, the ini settings and the XML login
 * log. Each test first prepares its files with Robot.Priprav and chains the dialogs and windows it
 * expects on a Robot. It then runs the script with Spust, and only afterwards asserts on the
 * values captured in the callbacks. Tests in the "OBNEFEN" collection, including
 * VerejnaVolaniTests, are not run in parallel with one another by xUnit.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using main_units;
using Xunit;

namespace OBNEFEN.Tests
{
    [Collection("OBNEFEN")]
    public class StartTests
    {
        /// <summary>
        /// Load throws on a missing or malformed file, so a log that was never written fails the
        /// test here.
        /// </summary>
        private static XmlDocument Xml(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        [Fact]
        public void FirstStartCreatesTheAdministratorAndOpensTheMainWindow()
        {
            Robot.Priprav(false);
            string titul = null;
            Robot robot = new Robot().Zprava().Zprava()
                .Login("admin", "tajne", true)
                .Zprava()
                // The timer writes the title every second; wait for one written after the login.
                .Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("User:admin"));
            robot.Spust();

            Assert.Contains("The result file (CSV) was set to", robot.Zpravy[0]);
            Assert.Contains("The XML log was set to", robot.Zpravy[1]);
            Assert.Contains("User:admin[administrator] / COM RF:COM1", titul);
            // An instance is built over the test's password file before GetListUsers is called on
            // the type.
            new TPasw(Robot.Pasw);
            ArrayList users = new ArrayList(), pasw = new ArrayList(), uroven = new ArrayList();
            Assert.Equal(TPasw.typ_dlg.TYP_SPRAVCE, TPasw.GetListUsers(ref users, ref pasw, ref uroven));
            // The typed password must not appear as plain text anywhere in the stored file.
            Assert.DoesNotContain("tajne", File.ReadAllText(Robot.Pasw));
            IniFile ini = new IniFile(Robot.Ini);
            Assert.Equal("1", ini.IniReadValue("APP", "NEW_FORMAT1", ""));
            // The log path comes from the ini file, and its first login record must name the new
            // administrator.
            Assert.Equal("admin", Xml(ini.IniReadValue("APP", "FILE_LOG", "")).SelectSingleNode("MODUL_LOG/LOGIN/user/@name").Value);
        }
    
        [Fact]
        public void HeselRefusesAWrongPasswordAndLogsTheUserIn()
        {
            IniFile ini = Robot.Priprav();
            // A second user at level 2 is added before the robot runs, so the password menu can
            // switch to it.
            TPasw.WriteAdd("jan", "heslo", 2);
            string titul = null;
            // Starts true, so Assert.False can only pass if the callback really read the item as
            // disabled.
            bool konfigurace = true;
            // The script logs in as admin, opens the password menu, types a wrong password,
            // accepts the one error message and then logs in correctly.
            Robot robot = new Robot().Login("admin", "tajne", true)
                .Menu("heselToolStripMenuItem").Login("jan", "spatne").Zprava().Login("jan", "heslo")
                .Okno<OBNEFEN>(f => { titul = f.Text; konfigurace = Robot.Polozka(f, "konfiguraceToolStripMenuItem").Enabled; },
                               f => f.Text.Contains("User:jan"));
            robot.Spust();

            Assert.Equal(new[] { "Wrong user name or password" }, robot.Zpravy);
            Assert.Contains("User:jan / COM RF", titul);
            Assert.False(konfigurace);
            XmlNodeList login = Xml(Robot.Log).SelectNodes("MODUL_LOG/LOGIN/user/@name");
            // Both successful logins are logged in order; the refused attempt adds no name.
            Assert.Equal(new[] { "admin", "jan" }, login.Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void AUserOfAnOlderPasswordFileLogsIn()
        {
            Robot.Priprav();
            // The name a byte a character and the password as it was typed.
            byte[] zaznam = new byte[51];
            // Name at offset 0, password at offset 30 and the mode byte at 50; unwritten bytes
            // stay zero. A single-byte code page is used so that "á" takes one byte.
            Encoding.GetEncoding(28591).GetBytes("Václav").CopyTo(zaznam, 0);
            Encoding.ASCII.GetBytes("tajne").CopyTo(zaznam, 30);
            zaznam[50] = (byte)TPasw.MASKA_REZIM.MASKA_REZIM_SERVIS;
            File.WriteAllBytes(Robot.Pasw, zaznam);
            string titul = null;
            new Robot().Login("Václav", "tajne", true)
                .Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("User:Václav")).Spust();

            Assert.Contains("User:Václav[administrator] / COM RF", titul);
        }

        [Fact]
        public void ATimeOutThatIsNoNumberIsShownAndTheWindowStillOpens()
        {
            // A timeout that is not a number must produce exactly one message, after which the
            // window opens with no user logged in.
            Robot.Priprav().IniWriteValue("COM", "COM_TIMEOUT", "abc");
            string titul = null;
            Robot robot = new Robot().Zprava().Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("COM RF"));
            robot.Spust();

            Assert.Single(robot.Zpravy);
            Assert.Contains("User: / COM RF", titul);
        }

        [Fact]
        public void CancelAtTheStartOpensTheWindowWithNoUser()
        {
            Robot.Priprav();
            string titul = null;
            bool konfigurace = true;
            // Closing the login dialog cancels it. The window still opens with no user,
            // configuration stays disabled and the log records "ERROR" as the user name.
            new Robot().Okno<DlgHeslaProsta>(f => f.Close())
                .Okno<OBNEFEN>(f => { titul = f.Text; konfigurace = Robot.Polozka(f, "konfiguraceToolStripMenuItem").Enabled; },
                               f => f.Text.Contains("COM RF")).Spust();

            Assert.Contains("User: / COM RF", titul);
            Assert.False(konfigurace);
            Assert.Equal("ERROR", Xml(Robot.Log).SelectSingleNode("MODUL_LOG/LOGIN/user/@name").Value);
        }

        [Fact]
        public void LanguageChosenInTheMenuRelabelsTheMenusAndIsBackAfterARestart()
        {
            IniFile ini = Robot.Priprav();
            string jazyk = null, povely = null;
            new Robot().Login("admin", "tajne", true).Hlavni(f =>
            {
                // The last language in the menu is chosen. Clearing the Commands text first proves
                // that the click relabelled it.
                ToolStripMenuItem polozka = Robot.Polozka(f, "toolStripMenuItemLanguage").DropDownItems.OfType<ToolStripMenuItem>().Last();
                Robot.Polozka(f, "PovelyMenuItem").Text = "";
                polozka.PerformClick();
                jazyk = polozka.Text;
                povely = Robot.Polozka(f, "PovelyMenuItem").Text;
            }).Spust();
            Assert.Equal("&Commands", povely);
            // The item's caption must equal the display name of the culture written to the ini
            // file.
            Assert.Equal(jazyk, CultureInfo.GetCultureInfo(ini.IniReadValue("Language", "actlanguage", "")).DisplayName);

            bool zaskrtnuto = false;
            // A second start reads the saved language back, so the same last item must be checked.
            new Robot().Login("admin", "tajne", true).Hlavni(f =>
                zaskrtnuto = Robot.Polozka(f, "toolStripMenuItemLanguage").DropDownItems.OfType<ToolStripMenuItem>().Last().Checked).Spust();
            Assert.True(zaskrtnuto);
            // The Czech resource must still hold its own text for the same key.
            ResourceManager rm = new ResourceManager("OBNEFEN.language", typeof(OBNEFEN).Assembly);
            Assert.Equal("&Povely", rm.GetString("Povely", new CultureInfo("cs-CZ")));
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            Robot.Priprav();
            // The About menu shows a message whose text includes the version.
            Robot robot = new Robot().Login("admin", "tajne", true).Menu("radaToolStripMenuItem").Zprava();
            robot.Spust();
            Assert.Contains(" ver:1.0.0", robot.Zpravy[0]);
        }
    }
}
