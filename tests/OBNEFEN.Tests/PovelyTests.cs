/*
 * Runs the Povely menu commands on the meters through Robot, then checks the message boxes, the
 * saved readout files and the device log. The asserts rely on meters 26 and 305419896 answering
 * and meter 1 staying silent.
 */
using System.IO;
using System.Linq;
using main_units;
using Xunit;

namespace OBNEFEN.Tests
{
    [Collection("OBNEFEN")]
    public class PovelyTests
    {
        [Fact]
        public void SetTimeThenReadoutSavesTheTimeAndLogsTheDeviceMessages()
        {
            Robot.Priprav();
            string[] seznam = null;
            // Hlavni waits until no command is running, so the list is read only after the readout
            // has logged its messages.
            Robot robot = new Robot().Login("admin", "tajne", true)
                .Povel("mnSetTime", "26").Okno<ItemTime>(f => Robot.Vypln(f, "2026-01-02 03:04:05")).Zprava()
                .Povel("mnReadout", "26").Zprava()
                .Hlavni(f => seznam = Robot.Seznam(f));
            robot.Spust();

            Assert.Equal("The time was set", robot.Zpravy[0]);
            Assert.StartsWith("Readout done\nFile \n", robot.Zpravy[1]);
            // Priprav cleared SERVIS, so there is exactly one readout of meter 26.
            string[] soubory = Directory.GetFiles(Robot.Servis, "26_*.txt");
            Assert.Single(soubory);
            // The time written by SET_TIME stays in the meter's memory and comes back in the
            // readout.
            Assert.Contains("TIME=2026-01-02 03:04:05", File.ReadAllText(soubory[0]));
            Assert.Contains(seznam, s => s.EndsWith(" - COM1: READ OK"));
            string log = File.ReadAllText(Robot.LogData);
            // The log shows the address as eight hex digits: 26 appears as 0000001A.
            Assert.Contains("COM1: SET_TIME 0000001A 2026-01-02 03:04:05", log);
            Assert.Contains("COM1: READ OK", log);
        }

        [Fact]
        public void MeasurementShowsTheLevelOfTheMeter()
        {
            Robot.Priprav();
            Robot robot = new Robot().Login("admin", "tajne", true).Povel("mnMeasure", "305419896").Zprava();
            robot.Spust();
            Assert.Equal(new[] { "Power:-72dB" }, robot.Zpravy);
        }

        [Fact]
        public void ReinitializationReportsSuccess()
        {
            Robot.Priprav();
            Robot robot = new Robot().Login("admin", "tajne", true).Povel("mnReInicializacion", "26").Zprava();
            robot.Spust();
            Assert.Equal(new[] { "Re-initialization done" }, robot.Zpravy);
        }

        [Fact]
        public void SilentMeterIsRetriedAndBadInputIsRefused()
        {
            Robot.Priprav();
            // There are four commands: a silent meter, an empty address, an address one above
            // 4294967295, and 30 February.
            Robot robot = new Robot().Login("admin", "tajne", true)
                .Povel("mnReadout", "1").Zprava()
                .Povel("mnReadout", "").Zprava()
                .Povel("mnReInicializacion", "4294967296").Zprava()
                .Povel("mnSetTime", "26").Okno<ItemTime>(f => Robot.Vypln(f, "2026-02-30 10:00:00")).Zprava();
            robot.Spust();

            // Zpravy[1], the answer to the empty address, is left unchecked.
            Assert.Equal("The command failed after all retries[READ]", robot.Zpravy[0]);
            Assert.Equal("The address must be a number from 0 to 4294967295", robot.Zpravy[2]);
            Assert.Equal("Invalid date and time", robot.Zpravy[3]);
            // OpakKom is 1: the first try and one retry.
            Assert.Equal(2, File.ReadAllLines(Robot.LogData).Count(l => l == "COM1: 00000001 does not answer"));
        }
    }
}
