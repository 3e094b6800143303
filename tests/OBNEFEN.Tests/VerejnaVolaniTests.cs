/*
 * Calls the public members of vyrobaXml and the console output of CLanguage directly, without
 * opening the main window. One test writes a record for each of several action types into a temp
 * XML file and reads fields back by XPath. Another builds TreeViews shaped like result lists and
 * checks that each item lands under OK or ERROR according to its last "Status:" child. The third
 * redirects Console.Out and the current culture, restoring both in finally so that other tests are
 * not affected.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using main_units;
using Ralrefen;
using Xunit;

namespace OBNEFEN.Tests
{
    /// <summary>
    /// The public calls of vyrobaXml and the console calls of CLanguage.
    /// </summary>
    [Collection("OBNEFEN")]
    public class VerejnaVolaniTests
    {
        /// <summary>
        /// Shared by both vyrobaXml tests; the first deletes it so that a file left by an earlier
        /// run cannot be read back.
        /// </summary>
        private static readonly string Soubor = Path.Combine(Path.GetTempPath(), "obnefen-vyroba.xml");

        [Fact]
        public void WriteRecordsWritesEachActionWithItsData()
        {
            File.Delete(Soubor);
            vyrobaXml xml = new vyrobaXml("");
            xml.SetSouborXml(Soubor, null, "1.0", "admin", true);
            Knihovna.typ_dlg[] akce = { Knihovna.typ_dlg.LOGIN, Knihovna.typ_dlg.PROGRAMING, Knihovna.typ_dlg.READ_RF_READ, Knihovna.typ_dlg.REKONFIGURACE,
                                        Knihovna.typ_dlg.READ_CONFIG, Knihovna.typ_dlg.RECOVERY, Knihovna.typ_dlg.ONLY_REKONFIGURACE_WRITE };
            foreach (Knihovna.typ_dlg typ in akce)
            {
                // Every record carries the same data. Only the action changes, and RF_adresa is
                // set to the action's name so that each record can be found by its rf attribute.
                Knihovna.STR_XML_RECORD record = new Knihovna.STR_XML_RECORD
                {
                    akce = typ, RF_adresa = typ.ToString(), VC = "7", spotreba = "1", nahrat_cfg = true, data_cfg = "01FF",
                    list_dat_read = new ArrayList { "R1" }, list_dat_write = new ArrayList { "W1" }, data_reconfig = new byte[] { 0xAB, 1 },
                    status = Knihovna.enum_kody.ERROR
                };
                record.pasw.str_pasw.user = "admin";
                Assert.True(xml.WriteRecords(record, true, typ));
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(Soubor);
            Func<Knihovna.typ_dlg, string, string> uzel = (typ, cesta) =>
                doc.SelectSingleNode("//RF_adress[@rf='" + typ + "']/record/user/" + cesta)?.InnerText;
            Assert.Equal("7", uzel(Knihovna.typ_dlg.PROGRAMING, "Parameters/Serial_number"));
            // The stored consumption "1" comes back with "m3" appended.
            Assert.Equal("1m3", uzel(Knihovna.typ_dlg.LOGIN, "Parameters/Consumption"));
            // Each list item is written followed by CRLF.
            Assert.Equal("R1\r\n", uzel(Knihovna.typ_dlg.READ_RF_READ, "read_data"));
            Assert.Equal("W1\r\n", uzel(Knihovna.typ_dlg.REKONFIGURACE, "write_data"));
            Assert.Equal("Reading configuration", uzel(Knihovna.typ_dlg.READ_CONFIG, "note"));
            Assert.Equal("W1\r\n", uzel(Knihovna.typ_dlg.RECOVERY, "write_data"));
            // The reconfiguration bytes 0xAB, 0x01 are written as hex "AB01" after a line break,
            // and this action writes no Parameters node.
            Assert.Equal("\r\nAB01", uzel(Knihovna.typ_dlg.ONLY_REKONFIGURACE_WRITE, "write_data"));
            Assert.Null(uzel(Knihovna.typ_dlg.ONLY_REKONFIGURACE_WRITE, "Parameters"));
            Assert.Equal("ERROR", uzel(Knihovna.typ_dlg.RECOVERY, "status"));
        }

        /// <summary>
        /// Builds an item with the id as its text, pozice placeholder children and a final
        /// "Status:" child; with pozice 2 it has three children.
        /// </summary>
        private static TreeNode Kus(string id, int pozice, string status)
        {
            TreeNode kus = new TreeNode(id);
            for (int i = 0; i < pozice; i++) kus.Nodes.Add("x:y");
            kus.Nodes.Add("Status:" + status);
            return kus;
        }

        [Fact]
        public void SaveFileResultsSplitTheTreeIntoOkAndError()
        {
            TreeView adresy = new TreeView();
            // The first node is a header line; the two items are expected under OK and ERROR
            // inside a Result element tagged with the module.
            adresy.Nodes.AddRange(new[] { new TreeNode("hlava"), Kus("A1", 2, "OK"), Kus("A2", 2, "ERROR") });
            Assert.True(vyrobaXml.SaveFileResultAdresa(adresy, Soubor, "M1"));
            XmlDocument doc = new XmlDocument();
            doc.Load(Soubor);
            Assert.Equal("A1", doc.SelectSingleNode("Result[@modul='M1']/OK/VC/@id").Value);
            Assert.Equal("A2", doc.SelectSingleNode("Result/ERROR/VC/@id").Value);

            TreeView kusy = new TreeView();
            // Here the first item after the header, "ref", is written with its own status under
            // Ref_kus. The rest are split as before, with four placeholder children each.
            kusy.Nodes.AddRange(new[] { new TreeNode("hlava"), Kus("ref", 2, "OK"), Kus("V1", 4, "ERROR"), Kus("V2", 4, "OK") });
            Assert.True(vyrobaXml.SaveFileResult(kusy, Soubor, "M2"));
            doc.Load(Soubor);
            Assert.Equal("OK", doc.SelectSingleNode("Result/Ref_kus/Status").InnerText);
            Assert.Equal("V2", doc.SelectSingleNode("Result/OK/VC/@id").Value);
            Assert.Equal("V1", doc.SelectSingleNode("Result/ERROR/VC/@id").Value);
        }

        [Fact]
        public void CLanguagePrintsTheCulturesAndTheMessages()
        {
            StringWriter vystup = new StringWriter();
            TextWriter puvodni = Console.Out;
            CultureInfo kultura = Thread.CurrentThread.CurrentCulture;
            Console.SetOut(vystup);
            try
            {
                // With en-GB set, the current culture is printed as "English (United Kingdom)".
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                CLanguage.DisplayAllCultures();
                CLanguage.DisplayCurrent();
                CLanguage.DisplayCzech();
                CLanguage.DisplayMessage();
                CLanguage.DisplayDefaultMessage();
                CLanguage.ShowCzechRegion();
            }
            finally
            {
                Console.SetOut(puvodni);
                Thread.CurrentThread.CurrentCulture = kultura;
            }
            string text = vystup.ToString();
            Assert.Contains("cs - Czech (Czech Republic)", text);
            Assert.Contains("English (United Kingdom)", text);
            Assert.Contains("čeština (Česká republika)", text);
            // Split returns one more piece than there are matches, so 4 means the resource text
            // was printed exactly three times.
            Assert.Equal(4, text.Split(new[] { "This text comes from the resources" }, StringSplitOptions.None).Length);
            Assert.Contains("Nazev oblasti : Česká republika", text);
        }
    }
}
