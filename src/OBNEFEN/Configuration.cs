/*
 * Lets the administrator view and edit the configuration hex text and six upload switches, all
 * kept in the APP section of the INI file. SetFC must run before the dialog is used: it stores the
 * caller's structures and loads the INI values into the controls. OK checks the hex text and
 * decodes it into str_app_all.maindata, then writes the text and switches back to the INI and into
 * str_app_all.str_app_nahravat. GetFC hands the updated structures back to the caller.
 */
using System;
using System.Windows.Forms;
using main_units;
using Ralrefen;

namespace OBNEFEN
{
    /// <summary>
    /// The administrator edits the configuration data (hex text, APP\FILE_DATA_CFG) and the
    /// switches of what Nahrávání uploads.
    /// </summary>
    public class Configuration : Form
    {
        /// <summary>
        /// Index i names both the INI key and chkNahravat[i], and btnOk_Click maps indexes 0 to 5
        /// onto the str_app_nahravat flags in this same order, so reordering breaks that mapping.
        /// </summary>
        private static readonly string[] klice = { "WRITTING_AES", "WRITTING_DAY", "WRITTING_SPOTREBA", "WRITTING_WMBUS", "WRITTING_TYPWTR", "WRITTING_RFCOMWINDOW" };

        private CLanguage cLanguage;
        private Knihovna.STR_KOMORY str_komory;
        private vyrobaXml xml;
        private Knihovna.STR_APP_ALL str_app_all;
        private Knihovna.STR_XML_RECORD str_xml_record;

        private TextBox txtData = new TextBox();
        private CheckBox[] chkNahravat = new CheckBox[klice.Length];
        private Button btnOk;

        public Configuration(CLanguage cLanguage)
        {
            this.cLanguage = cLanguage;
            int y = 12;
            Text = cLanguage.getCultureString("Konfigurace");
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Konfiguracni_data"), txtData, ref y);
            for (int i = 0; i < klice.Length; i++)
                chkNahravat[i] = Knihovna.PridejRadek(this, cLanguage.getCultureString(klice[i]), new CheckBox(), ref y);
            btnOk = Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zrusit"), y);
            btnOk.Click += new EventHandler(btnOk_Click);
            // The dialog starts read-only, so a caller that never calls SetSpravce(true) gets a
            // view-only form.
            SetSpravce(false);
        }

        /// <summary>
        /// Only the administrator can change anything here.
        /// </summary>
        public void SetSpravce(bool spravce)
        {
            txtData.ReadOnly = !spravce;
            foreach (CheckBox chk in chkNahravat) chk.Enabled = spravce;
            btnOk.Enabled = spravce;
        }

        /// <summary>
        /// The parameters are structs, so the fields hold copies, and edits reach the caller only
        /// through GetFC; str_app_all.file_ini must already name the INI file.
        /// </summary>
        public void SetFC(ref Knihovna.STR_KOMORY str_komory, ref vyrobaXml xml, ref Knihovna.STR_APP_ALL str_app_all, ref Knihovna.STR_XML_RECORD str_xml_record)
        {
            this.str_komory = str_komory;
            this.xml = xml;
            this.str_app_all = str_app_all;
            this.str_xml_record = str_xml_record;
            IniFile ini = new IniFile(str_app_all.file_ini);
            // A missing key shows IMPL_CFG_DATA.
            txtData.Text = ini.IniReadValue("APP", "FILE_DATA_CFG", Knihovna.IMPL_CFG_DATA);
            // Any stored value other than "0" turns a switch on, and a missing key leaves it off.
            for (int i = 0; i < klice.Length; i++)
                chkNahravat[i].Checked = ini.IniReadValue("APP", klice[i], "0") != "0";
        }

        public void GetFC(ref Knihovna.STR_KOMORY str_komory, ref vyrobaXml xml, ref Knihovna.STR_APP_ALL str_app_all, ref Knihovna.STR_XML_RECORD str_xml_record)
        {
            str_komory = this.str_komory;
            xml = this.xml;
            str_app_all = this.str_app_all;
            str_xml_record = this.str_xml_record;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Trim and ToUpper let lower-case hex and stray spaces pass, and the upper-case text
            // is what gets stored.
            string data = txtData.Text.Trim().ToUpper();
            try
            {
                // Only the length is checked here, and getByteFromCfg throws on a pair such as
                // "0G", so both cases reach the catch; the default's 60 characters decode to 30
                // bytes.
                if (data.Length != Knihovna.IMPL_CFG_DATA.Length) throw new FormatException();
                str_app_all.maindata = Knihovna.getByteFromCfg(data, Knihovna.IMPL_CFG_DATA.Length / 2);
            }
            catch (Exception)
            {
                MessageBox.Show(cLanguage.getCultureString("Chybna_konfiguracni_data"));
                // None keeps the form open, which the OK button's DialogResult.OK would otherwise
                // close, and nothing is written to the INI.
                DialogResult = DialogResult.None;
                return;
            }
            // The INI is written only after the text has decoded.
            IniFile ini = new IniFile(str_app_all.file_ini);
            ini.IniWriteValue("APP", "FILE_DATA_CFG", data);
            for (int i = 0; i < klice.Length; i++)
                ini.IniWriteValue("APP", klice[i], chkNahravat[i].Checked ? "1" : "0");
            str_app_all.str_app_nahravat.nahravat_aes = chkNahravat[0].Checked;
            str_app_all.str_app_nahravat.nahravat_den = chkNahravat[1].Checked;
            str_app_all.str_app_nahravat.nahravat_spotrebu = chkNahravat[2].Checked;
            str_app_all.str_app_nahravat.nahravat_wmbus = chkNahravat[3].Checked;
            str_app_all.str_app_nahravat.naharavat_typwtr = chkNahravat[4].Checked;
            str_app_all.str_app_nahravat.nahravat_rfcomwindow = chkNahravat[5].Checked;
        }
    }
}
