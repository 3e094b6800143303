/*
 * Programs one meter over the RF radio by queuing commands and sending them one at a time.
 * btnStart_Click checks the input, builds povely through PridejPovel from the upload flags,
 * prepares str_xml_record and calls Posli for step 0. RedasMeter reports through MessageEvent and
 * ResultEvent, and the handlers use Invoke to run their work on the form's thread. There
 * ZobrazResult advances krok, repeats the step or ends in Konec. SetFC must supply str_app_all and
 * xml before Start, and GetFC returns them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Redas.All.ClassLibrary.Comunication;
using main_units;
using Ralrefen;
using TORBEREN_Moznosti;

namespace OBNEFEN
{
    /// <summary>
    /// Programming a meter: its serial number, consumption, configuration data and items, and
    /// re-initialization, one command after another. Each run ends in an XML record and a line
    /// of FILE_VC.
    /// </summary>
    public class dlgAction : Form
    {
        /// <summary>
        /// The transmit power in mW for each COM_mW index.
        /// </summary>
        public static readonly uint[] vykon_mW = { 1, 5, 10, 25 };

        private CLanguage cLanguage;
        private Knihovna.STR_KOMORY str_komory;
        private vyrobaXml xml;
        private Knihovna.STR_APP_ALL str_app_all;
        private Knihovna.STR_XML_RECORD str_xml_record;

        private RedasMeter Redas = new RedasMeter();
        /// <summary>
        /// str_result and str_message carry the event data to the methods run by Invoke, because
        /// the EventHandler passed to Invoke takes no payload.
        /// </summary>
        private RedasMeter.STR_RESULT str_result;
        /// <summary>
        /// Rebuilt on each Start. krok indexes the command being sent, and pocet_pruchodu counts
        /// repeats of that command and is reset after each success.
        /// </summary>
        private List<RedasMeter.STR_PARAM> povely = new List<RedasMeter.STR_PARAM>();
        private int krok = 0;
        private int pocet_pruchodu = 0;
        private string str_message = "";

        private TextBox txtAdresa = new TextBox();
        private TextBox txtVC = new TextBox();
        private TextBox txtSpotreba = new TextBox();
        private CheckBox chkReinicializace = new CheckBox();
        private Button btnStart = new Button();
        private ListBox listBox1 = new ListBox();

        public dlgAction(CLanguage cLanguage)
        {
            this.cLanguage = cLanguage;
            int y = 12;
            Text = cLanguage.getCultureString("Nahravani");
            Knihovna.PridejRadek(this, cLanguage.getCultureString("RF_adresa_dec"), txtAdresa, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("VC"), txtVC, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Spotreba"), txtSpotreba, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Reinicializace"), chkReinicializace, ref y);
            Knihovna.PridejRadek(this, "", btnStart, ref y).Text = "Start";
            btnStart.Click += new EventHandler(btnStart_Click);
            listBox1.SetBounds(10, y, 415, 160);
            Controls.Add(listBox1);
            Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zavrit"), y + 160);
            AcceptButton = btnStart;
            Redas.MessageEvent += new RedasMeter.StringDelegat(String_Message);
            Redas.ResultEvent += new RedasMeter.ResultDelegat(Result);
            // Stops the radio whenever the dialog closes, also in the middle of a run.
            FormClosing += delegate { Redas.StopApp(); };
        }

        public static uint RetParamVykon(uint com_vykon_param, CLanguage cLanguage)
        {
            // For example, index 2 gives 10 mW. Any index from 4 upward shows a message and falls
            // back to 1 mW.
            if (com_vykon_param < vykon_mW.Length) return vykon_mW[com_vykon_param];
            MessageBox.Show(cLanguage.getCultureString("Chybny_vykon"));
            return vykon_mW[0];
        }

        /// <summary>
        /// com_timeout in tenths of a second to the timeout in ms that the radio waits for a meter.
        /// </summary>
        public static uint RetParamTimeout(uint com_timeout)
        {
            // For example, 30 gives 3000.
            return com_timeout * 100;
        }

        /// <summary>
        /// The fields hold copies of the structs, so rf_adresa and the run's str_xml_record reach
        /// the caller only through GetFC.
        /// </summary>
        public void SetFC(ref Knihovna.STR_KOMORY str_komory, ref vyrobaXml xml, ref Knihovna.STR_APP_ALL str_app_all, ref Knihovna.STR_XML_RECORD str_xml_record)
        {
            this.str_komory = str_komory;
            this.xml = xml;
            this.str_app_all = str_app_all;
            this.str_xml_record = str_xml_record;
        }

        public void GetFC(ref Knihovna.STR_KOMORY str_komory, ref vyrobaXml xml, ref Knihovna.STR_APP_ALL str_app_all, ref Knihovna.STR_XML_RECORD str_xml_record)
        {
            str_komory = this.str_komory;
            xml = this.xml;
            str_app_all = this.str_app_all;
            str_xml_record = this.str_xml_record;
        }

        private void PridejPovel(RedasMeter.eCommand command, string param1, string param2)
        {
            RedasMeter.STR_PARAM str_param = new RedasMeter.STR_PARAM();
            // The address becomes eight upper-case hex digits, for example 305419896 becomes
            // "12345678"; btnStart_Click keeps rf_adresa within UInt32, so it always fits.
            str_param.adresa = string.Format("{0:X8}", str_app_all.rf_adresa);
            str_param.command = command;
            // MOD commands carry the literal in heslo, and every other command sends "*".
            str_param.heslo = command == RedasMeter.eCommand.MOD ? "PASWORDTTY" : "*";
            str_param.param1 = param1;
            str_param.param2 = param2;
            str_param.str_device.typ = (int)Knihovna.typ_dlg.PROGRAMING;
            // Power, timeout and wake-up are read from str_app_all when the command is queued.
            // com_wakeup 0 picks normwakeup (500), and any other value picks longwakeup (3000).
            str_param.str_wkpcfg.proved = true;
            str_param.str_wkpcfg.param = RetParamVykon(str_app_all.com_vykon_param, cLanguage);
            str_param.str_timeout.proved = true;
            str_param.str_timeout.param = RetParamTimeout(str_app_all.com_timeout);
            str_param.str_wakeup.proved = true;
            str_param.str_wakeup.param = (str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);
            povely.Add(str_param);
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // VC is required, but the consumption may be empty.
            if (txtVC.Text.Trim().Length == 0)
            {
                MessageBox.Show(cLanguage.getCultureString("Chybi_VC"));
                return;
            }
            // Negative or non-numeric text fails TryParse, and the limit then rejects "4294967296"
            // while "4294967295" passes.
            if (!UInt64.TryParse(txtAdresa.Text, out str_app_all.rf_adresa) || str_app_all.rf_adresa > UInt32.MaxValue)
            {
                MessageBox.Show(cLanguage.getCultureString("Interval_adres"));
                return;
            }
            Knihovna.STR_APP_NAHRAVAT nahravat = str_app_all.str_app_nahravat;
            Knihovna.MainData mainData = new Knihovna.MainData();
            // GetDataByte reads indexes up to 29, so maindata must hold at least 30 bytes.
            Knihovna.GetDataByte(str_app_all.maindata, ref mainData);
            // The bytes return to hex text without dashes, for example {0x01, 0xFF} gives "01FF".
            string data_cfg = BitConverter.ToString(str_app_all.maindata).Replace("-", "");

            povely.Clear();
            // VC is always queued first, so the list is never empty and Posli can rely on step 0.
            PridejPovel(RedasMeter.eCommand.WRITE, "VC", txtVC.Text.Trim());
            if (nahravat.nahravat_spotrebu) PridejPovel(RedasMeter.eCommand.WRITE, "SPOTREBA", txtSpotreba.Text.Trim());
            if (nahravat.nahravat_cfg) PridejPovel(RedasMeter.eCommand.WRITE, "CFG", data_cfg);
            if (nahravat.nahravat_aes) PridejPovel(RedasMeter.eCommand.WRITE, "AESKEY", mainData.CFG_AESKEY);
            if (nahravat.nahravat_den) PridejPovel(RedasMeter.eCommand.WRITE, "DEN", mainData.CFG_DEN.ToString());
            if (nahravat.nahravat_wmbus) PridejPovel(RedasMeter.eCommand.WRITE, "WMBPER", mainData.CFG_WMBPER.ToString());
            if (nahravat.naharavat_typwtr) PridejPovel(RedasMeter.eCommand.WRITE, "TYPWTR", mainData.CFG_TYPWTR.ToString());
            // Each of the eight window bytes becomes two hex digits, 16 characters in all; for
            // example, 8 and 17 give "0811".
            if (nahravat.nahravat_rfcomwindow) PridejPovel(RedasMeter.eCommand.WRITE, "RFCOMWINDOW", string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}",
                mainData.str_rfcomwindow.Hod_od, mainData.str_rfcomwindow.Hod_do, mainData.str_rfcomwindow.Dny_od, mainData.str_rfcomwindow.Dny_do,
                mainData.str_rfcomwindow.Mesic_1_od, mainData.str_rfcomwindow.Mesic_1_do, mainData.str_rfcomwindow.Mesic_2_od, mainData.str_rfcomwindow.Mesic_2_do));
            // Queued last, so every write is sent before it.
            if (chkReinicializace.Checked) PridejPovel(RedasMeter.eCommand.MOD, "01", "");

            // A new record each run keeps results from the previous run from carrying over.
            str_xml_record = new Knihovna.STR_XML_RECORD();
            str_xml_record.akce = Knihovna.typ_dlg.PROGRAMING;
            str_xml_record.RF_adresa = str_app_all.rf_adresa.ToString();
            str_xml_record.VC = txtVC.Text.Trim();
            str_xml_record.spotreba = txtSpotreba.Text.Trim();
            str_xml_record.nahrat_cfg = nahravat.nahravat_cfg;
            str_xml_record.data_cfg = data_cfg;
            str_xml_record.reinicializace = chkReinicializace.Checked;
            // A part that is not sent counts as done (OK); a part that is sent is OK once it succeeds.
            for (krok = 0; krok < povely.Count; krok++) NastavVysledek(Knihovna.enum_kody.ERROR);
            str_xml_record.pasw = str_app_all.str_pasw_uroven;
            str_xml_record.cas_datum_vyvolani_akce = DateTime.Now;

            listBox1.Items.Clear();
            // Konec enables the button again.
            btnStart.Enabled = false;
            // The preset loop above used krok as its counter, so it is reset before the first
            // send.
            krok = 0;
            pocet_pruchodu = 0;
            Posli();
        }

        private void Posli()
        {
            AddText(povely[krok].command + " " + povely[krok].param1);
            // A false return ends the run at once, and the current step keeps the ERROR set at
            // Start.
            if (!Redas.StartRF(str_app_all.com_rf, povely[krok]))
            {
                MessageBox.Show("Error:RedasDll open");
                Konec();
            }
        }

        /// <summary>
        /// Sets the outcome of the part of the record that the command of this step belongs to.
        /// </summary>
        private void NastavVysledek(Knihovna.enum_kody kod)
        {
            // Every command other than MOD, VC and SPOTREBA shares result.cfg, so the last outcome
            // written for any of them is the one kept.
            RedasMeter.STR_PARAM povel = povely[krok];
            if (povel.command == RedasMeter.eCommand.MOD) str_xml_record.result.reinicializace = kod;
            else if (povel.param1 == "VC") str_xml_record.result.rewn = kod;
            else if (povel.param1 == "SPOTREBA") str_xml_record.result.setcon = kod;
            else str_xml_record.result.cfg = kod;
        }

        private void String_Message(string data)
        {
            try
            {
                str_message = data;
                // Any exception, such as Invoke failing after the form has closed, drops the
                // message.
                Invoke(new EventHandler(AddData));
            }
            catch (Exception)
            {
            }
        }

        private void AddData(object s, EventArgs e)
        {
            AddText(DateTime.Now.ToString("HH:mm:ss") + " - " + str_message);
        }

        private void Result(RedasMeter.STR_RESULT data)
        {
            try
            {
                str_result = data;
                Invoke(new EventHandler(ZobrazResult));
            }
            catch (Exception)
            {
            }
        }

        private void ZobrazResult(object s, EventArgs e)
        {
            // On success the step is marked OK, the repeat count resets, and the next command is
            // sent or the run ends.
            if (str_result.result)
            {
                NastavVysledek(Knihovna.enum_kody.OK);
                pocet_pruchodu = 0;
                if (++krok < povely.Count) Posli();
                else Konec();
                return;
            }
            // A failed command is sent again up to max_pocet_pruchodu times.
            if (++pocet_pruchodu > str_app_all.max_pocet_pruchodu)
            {
                // This runs on the failure that takes pocet_pruchodu past the limit; with
                // max_pocet_pruchodu 3, the command has been sent four times.
                NastavVysledek(Knihovna.enum_kody.ERROR);
                AddText(cLanguage.getCultureString("Chyba_opakovani_povelu") + "[" + str_result.command + "]");
                Konec();
                return;
            }
            Posli();
        }

        /// <summary>
        /// Writes the XML record and the line of FILE_VC, and reports the outcome.
        /// </summary>
        private void Konec()
        {
            Knihovna.STR_XML_RESULT result = str_xml_record.result;
            // Parts that were never queued stay at the default OK, so only sent parts can turn the
            // status to ERROR.
            bool ok = result.rewn == Knihovna.enum_kody.OK && result.setcon == Knihovna.enum_kody.OK &&
                      result.cfg == Knihovna.enum_kody.OK && result.reinicializace == Knihovna.enum_kody.OK;
            str_xml_record.status = ok ? Knihovna.enum_kody.OK : Knihovna.enum_kody.ERROR;
            // The XML record is written before the file append, and a failing append only shows a
            // message, so Start is still re-enabled.
            xml.WriteRecords(str_xml_record, str_app_all.logovani, Knihovna.typ_dlg.PROGRAMING);
            try
            {
                // Each line holds the time, the decimal RF address, VC, consumption and the status
                // name OK or ERROR, separated by semicolons.
                File.AppendAllText(str_app_all.file_vc, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ";" + str_xml_record.RF_adresa + ";" +
                                   str_xml_record.VC + ";" + str_xml_record.spotreba + ";" + str_xml_record.status + Environment.NewLine);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            btnStart.Enabled = true;
            AddText(cLanguage.getCultureString("Nahravani_dokonceno") + ": " + str_xml_record.status);
            MessageBox.Show(cLanguage.getCultureString("Nahravani_dokonceno") + ": " + str_xml_record.status);
        }

        private void AddText(string text)
        {
            listBox1.Items.Add(text);
            // Selecting the last item scrolls the list to the newest line.
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
        }
    }
}
