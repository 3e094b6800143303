/*
 * Drives the programming and configuration dialogs through Robot, then checks what reached the
 * meters, the XML log, the CSV result file and the ini. Each test first calls Robot.Priprav for a
 * fresh installation and sets ini switches. It then queues window steps, and Spust starts the
 * program and runs those steps. The asserts read the files only after the program has closed.
 * Readout does no parsing: it returns the text of a saved readout, so the asserts look for whole
 * KEY=value lines in it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using main_units;
using Xunit;

namespace OBNEFEN.Tests
{
    [Collection("OBNEFEN")]
    public class NahravaniTests
    {
        /// <summary>
        /// Returns the last file that Directory.GetFiles lists for address_*.txt in the SERVIS
        /// folder. Priprav empties that folder, so the only files there are those written by the
        /// current test.
        /// </summary>
        private static string Readout(string adresa)
        {
            return File.ReadAllText(Directory.GetFiles(Robot.Servis, adresa + "_*.txt").Last());
        }

        [Fact]
        public void ProgrammingWritesTheMetersTheXmlRecordsAndTheCsvLines()
        {
            IniFile ini = Robot.Priprav();
            // Both switches are written before Spust starts the program. With them on, the
            // readouts below expect SPOTREBA and CFG lines in the meter memory.
            ini.IniWriteValue("APP", "WRITTING_SPOTREBA", "1");
            ini.IniWriteValue("APP", "WRITTING_CONFIG", "1");
            // The fields are address, serial number and consumption. There are four rounds: the
            // two answering meters succeed, the silent meter 1 fails, and meter 26 with no serial
            // number is refused. The dialog is then closed and both answering meters are read out.
            Robot robot = new Robot().Login("admin", "tajne", true).Menu("nahráváníToolStripMenuItem")
                .Okno<dlgAction>(f => Robot.Vypln(f, "26", "1001", "12.5")).Zprava()
                .Okno<dlgAction>(f => Robot.Vypln(f, "305419896", "1002", "7")).Zprava()
                .Okno<dlgAction>(f => Robot.Vypln(f, "1", "1003", "1")).Zprava()
                .Okno<dlgAction>(f => Robot.Vypln(f, "26", "", "1")).Zprava()
                .Okno<dlgAction>(f => f.Close())
                .Povel("mnReadout", "26").Zprava().Povel("mnReadout", "305419896").Zprava();
            robot.Spust();

            // Only the first four message boxes are programming results; the two readout messages
            // come after them.
            Assert.Equal(new[] { "Programming finished: OK", "Programming finished: OK", "Programming finished: ERROR", "Enter the serial number" },
                         robot.Zpravy.Take(4));
            Assert.Contains("VC=1001\r\n", Readout("26"));
            Assert.Contains("SPOTREBA=12.5\r\n", Readout("26"));
            Assert.Contains("CFG=" + Knihovna.IMPL_CFG_DATA + "\r\n", Readout("26"));
            Assert.Contains("VC=1002\r\n", Readout("305419896"));
            Assert.Contains("SPOTREBA=7\r\n", Readout("305419896"));
            XmlDocument doc = new XmlDocument();
            doc.Load(Robot.Log);
            // SelectSingleNode returns the first record logged for meter 26, which is the round
            // with serial 1001.
            XmlNode record = doc.SelectSingleNode("//RF_adress[@rf='26']/record/user");
            Assert.Equal("PROGRAMING", record.SelectSingleNode("action").InnerText);
            Assert.Equal("1001", record.SelectSingleNode("Parameters/Serial_number").InnerText);
            Assert.Equal("OK", record.SelectSingleNode("Results/Recorded_data").InnerText);
            Assert.Equal("OK", record.SelectSingleNode("status").InnerText);
            Assert.Equal("ERROR", doc.SelectSingleNode("//RF_adress[@rf='1']/record/user/Results/Recorded_SN").InnerText);
            string[] csv = File.ReadAllLines(Robot.FileVc);
            // The round without a serial number writes no line, so only three lines exist, with
            // meter 1's failure last.
            Assert.Equal(3, csv.Length);
            Assert.EndsWith(";26;1001;12.5;OK", csv[0]);
            Assert.EndsWith(";1;1003;1;ERROR", csv[2]);
        }

        [Fact]
        public void ConfigurationChosenByTheAdministratorIsSentAndChecked()
        {
            IniFile ini = Robot.Priprav();
            string aes = "00112233445566778899AABBCCDDEEFF";
            string[] seznam = null;
            Robot robot = new Robot().Login("admin", "tajne", true).Menu("konfiguraceToolStripMenuItem").Okno<Configuration>(f =>
            {
                // The configuration is hex text in the form's first text box. 01FF01, 0807 and the
                // 32-digit key make 42 characters, which replace the first 42 of the default data,
                // so the total length stays the same.
                f.Controls.OfType<TextBox>().First().Text = "01FF01" + "0807" + aes + Knihovna.IMPL_CFG_DATA.Substring(42);
                CheckBox[] prepinace = f.Controls.OfType<CheckBox>().ToArray();
                // Checkbox indexes follow the form's control order. The asserts expect the AES
                // switch on and the TYPWTR switch off once the form is accepted.
                prepinace[0].Checked = true;
                prepinace[3].Checked = true;
                ((Button)f.AcceptButton).PerformClick();
            }).Menu("nahráváníToolStripMenuItem").Okno<dlgAction>(f => Robot.Vypln(f, "305419896", "2001", "")).Zprava()
              .Okno<dlgAction>(f => { seznam = Robot.Seznam(f); f.Close(); })
              .Povel("mnReadout", "305419896").Zprava()
              .Menu("konfiguraceToolStripMenuItem").Okno<Configuration>(f =>
              {
                  // Only the first ten characters change. The period field 8303 is refused, and
                  // Zpravy[2] checks that refusal, since Zpravy[0] and Zpravy[1] are the
                  // programming and readout messages.
                  f.Controls.OfType<TextBox>().First().Text = "01FF01" + "8303" + Knihovna.IMPL_CFG_DATA.Substring(10);
                  ((Button)f.AcceptButton).PerformClick();
              });
            // The chained calls above only queue steps, so this value still reaches the program,
            // which starts in Spust.
            ini.IniWriteValue("APP", "WRITTING_CONFIG", "1");
            robot.Zprava().Spust();

            // seznam is the dlgAction list that was captured just before the dialog closed.
            Assert.Contains("WRITE AESKEY", seznam);
            Assert.Contains("WRITE WMBPER", seznam);
            Assert.DoesNotContain("WRITE TYPWTR", seznam);
            Assert.Contains("AESKEY=" + aes + "\r\n", Readout("305419896"));
            Assert.Contains("WMBPER=1800\r\n", Readout("305419896"));
            Assert.Equal("The wM-Bus period must be 900 to 65535", robot.Zpravy[2]);
            Assert.Equal("1", ini.IniReadValue("APP", "WRITTING_AES", ""));
            Assert.Equal("0", ini.IniReadValue("APP", "WRITTING_TYPWTR", ""));
            Assert.StartsWith("01FF018303", ini.IniReadValue("APP", "FILE_DATA_CFG", ""));
        }
    
        [Fact]
        public void ConfigurationDataThatIsNotHexOrOutOfRangeIsRefused()
        {
            IniFile ini = Robot.Priprav();
            ini.IniWriteValue("APP", "WRITTING_CONFIG", "1");
            bool otevreno = false;
            // Both accepts run inside one step. Each refusal opens a message box, and the two
            // queued Zprava steps close those boxes in turn.
            Robot robot = new Robot().Login("admin", "tajne", true).Menu("konfiguraceToolStripMenuItem").Okno<Configuration>(f =>
            {
                f.Controls.OfType<TextBox>().First().Text = "XY" + Knihovna.IMPL_CFG_DATA.Substring(2);
                ((Button)f.AcceptButton).PerformClick();
                // A refused accept leaves the form open; this flag is checked after Spust.
                otevreno = f.Visible;
                // Hod_od 24 switches the RF window neither on nor off.
                f.Controls.OfType<TextBox>().First().Text = Knihovna.IMPL_CFG_DATA.Substring(0, 44) + "18" + Knihovna.IMPL_CFG_DATA.Substring(46);
                ((Button)f.AcceptButton).PerformClick();
            }).Zprava().Zprava();
            robot.Spust();

            Assert.True(otevreno);
            // Exactly two boxes appear, so nothing else was reported before the program closed.
            Assert.Equal(new[] { "Invalid configuration data", "The RF communication window is out of range" }, robot.Zpravy);
        }
    }
}
