using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml;
using main_units;
using Xunit;

namespace OBNEFEN.Tests
{
    public class StartTests
    {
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
                // The timer writes the title a second after the window opens.
                .Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("COM RF"));
            robot.Spust();

            Assert.Contains("The result file (CSV) was set to", robot.Zpravy[0]);
            Assert.Contains("The XML log was set to", robot.Zpravy[1]);
            Assert.Contains("User:admin[administrator] / COM RF:COM1", titul);
            new TPasw(Robot.Pasw);
            ArrayList users = new ArrayList(), pasw = new ArrayList(), uroven = new ArrayList();
            Assert.Equal(TPasw.typ_dlg.TYP_SPRAVCE, TPasw.GetListUsers(ref users, ref pasw, ref uroven));
            Assert.True(TPasw.IsPaswSpravce("tajne", "admin"));
            IniFile ini = new IniFile(Robot.Ini);
            Assert.Equal("1", ini.IniReadValue("APP", "NEW_FORMAT1", ""));
            Assert.Equal("admin", Xml(ini.IniReadValue("APP", "FILE_LOG", "")).SelectSingleNode("MODUL_LOG/LOGIN/user/@name").Value);
        }
    }
}
