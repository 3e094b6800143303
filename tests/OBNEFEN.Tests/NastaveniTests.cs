/*
 * Tests user management and the environment options through Robot. Each test rebuilds the
 * installation with Robot.Priprav, queues window steps and runs them with Spust. It then checks
 * the captured messages, the window title and the ini values.
 */
using System.Linq;
using System.Windows.Forms;
using main_units;
using TORBEREN_Moznosti;
using Xunit;

namespace OBNEFEN.Tests
{
    [Collection("OBNEFEN")]
    public class NastaveniTests
    {
        /// <summary>
        /// Types a name and a password into the first two text boxes of the user dialog, sets the
        /// level, then clicks the button whose caption matches.
        /// </summary>
        private static void Uzivatel(Form f, string user, string pasw, int uroven, string tlacitko)
        {
            TextBox[] pole = f.Controls.OfType<TextBox>().ToArray();
            pole[0].Text = user;
            pole[1].Text = pasw;
            f.Controls.OfType<NumericUpDown>().First().Value = uroven;
            f.Controls.OfType<Button>().First(b => b.Text == tlacitko).PerformClick();
        }

        [Fact]
        public void AdministratorAddsChangesAndDeletesUsers()
        {
            Robot.Priprav();
            string[] seznam = null;
            string titul = null;
            // The login is done by hand here because the user dialog that follows it must be used,
            // not closed as Login would close it.
            Robot robot = new Robot().Okno<DlgHeslaProsta>(f => Robot.Vypln(f, "admin", "tajne")).Okno<DlgPasw>(f =>
            {
                Uzivatel(f, "Jiří", "p1", 2, "Add");
                Uzivatel(f, "eva", "e1", 3, "Add");
                Uzivatel(f, "Jiří", "Příliš žluťoučký kůň!", 5, "Change");
                // A Change with an empty password keeps Jiří's password and only moves the level
                // from 5 to 6: the later login with the long password still succeeds.
                Uzivatel(f, "Jiří", "", 6, "Change");
                Uzivatel(f, "eva", "", 3, "Delete");
                // This delete is refused, which produces the first message box.
                Uzivatel(f, "admin", "", 4, "Delete");
                seznam = Robot.Seznam(f);
                f.Close();
            }).Zprava()
              .Menu("heselToolStripMenuItem").Login("Jiří", "p1").Zprava().Login("Jiří", "Příliš žluťoučký kůň!")
              .Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("User:Jiří"));
            robot.Spust();

            // Each entry is a name, a tab and a level; eva is gone.
            Assert.Equal(new[] { "admin\t4", "Jiří\t6" }, seznam);
            // Deleting the administrator's first record fails.
            Assert.Equal(new[] { "The operation failed", "Wrong user name or password" }, robot.Zpravy);
            // The title is checked only up to COM RF, since Priprav sets no port.
            Assert.Contains("User:Jiří / COM RF", titul);
        }

        [Fact]
        public void EnvironmentOptionsAreWrittenToTheIniAndShownInTheTitle()
        {
            IniFile ini = Robot.Priprav();
            string titul = null;
            new Robot().Login("admin", "tajne", true).Menu("prostředíToolStripMenuItem").Okno<Moznosti>(f =>
            {
                f.Controls.OfType<ComboBox>().First().Text = "COM7";
                // The first NumericUpDown is saved as OpakKom, as the assert below shows.
                f.Controls.OfType<NumericUpDown>().First().Value = 5;
                ((Button)f.AcceptButton).PerformClick();
            }).Okno<OBNEFEN>(f => titul = f.Text, f => f.Text.Contains("COM RF:COM7")).Spust();

            Assert.Contains("User:admin[administrator] / COM RF:COM7", titul);
            Assert.Equal("COM7", ini.IniReadValue("COM", "COM_RF", ""));
            Assert.Equal("5", ini.IniReadValue("APP", "OpakKom", ""));
        }

        [Fact]
        public void AUserCannotChangeTheFilesAndCancelWritesNothing()
        {
            IniFile ini = Robot.Priprav();
            // This is a level 2 user, so Login expects no user dialog after logging in.
            TPasw.WriteAdd("jan", "heslo", 2);
            bool[] jenCteni = null;
            new Robot().Login("jan", "heslo").Menu("prostředíToolStripMenuItem").Okno<Moznosti>(f =>
            {
                jenCteni = f.Controls.OfType<TextBox>().Select(t => t.ReadOnly).ToArray();
                f.Controls.OfType<ComboBox>().First().Text = "COM9";
                // The form is closed without OK, so COM_RF must stay unwritten.
                f.Close();
            }).Spust();

            // The options form has four text boxes, and every one of them is read-only for this
            // user.
            Assert.Equal(new[] { true, true, true, true }, jenCteni);
            Assert.Equal("", ini.IniReadValue("COM", "COM_RF", ""));
        }
    }
}
