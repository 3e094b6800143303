/*
 * Edits the radio and file settings kept in the INI file named by GetMainNameFile. The constructor
 * reads each value, with a default, into its control, and OK writes all of them back; Cancel
 * writes nothing. The static helpers give other classes the INI path, the customer folder and the
 * temp folder without opening the form. dlgAction chooses between normwakeup and longwakeup by the
 * WakeUp setting.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using main_units;
using OBNEFEN;

namespace TORBEREN_Moznosti
{
    /// <summary>
    /// The environment options kept in the INI file: the radio's port, timeout, retries, power and
    /// wake-up, the files and the customer folder.
    /// </summary>
    public class Moznosti : Form
    {
        public static uint normwakeup = 500;
        public static uint longwakeup = 3000;

        private const string impl_ini = "OBNEFEN.ini";

        /// <summary>
        /// The field initializer runs before the constructor, and GetMainNameFile also creates the
        /// product folder under CommonApplicationData.
        /// </summary>
        private IniFile ini = new IniFile(GetMainNameFile());
        private ComboBox cmbCom = new ComboBox();
        private ComboBox cmbTimeout = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private NumericUpDown numOpak = new NumericUpDown { Maximum = 99 };
        private ComboBox cmbVykon = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private CheckBox chkWakeUp = new CheckBox();
        private TextBox txtFileVc = new TextBox();
        private TextBox txtFileLog = new TextBox();
        private TextBox txtFileLogData = new TextBox();
        private TextBox txtCustDir = new TextBox();
        private CheckBox chkConfig = new CheckBox();

        /// <summary>
        /// The INI file, in the same folder as the password file.
        /// </summary>
        public static string GetMainNameFile()
        {
            return Knihovna.EnvironmentGetMainNameFile(Environment.SpecialFolder.CommonApplicationData, Application.ProductName, impl_ini);
        }

        /// <summary>
        /// The customer folder that holds SERVIS\ and HEXFILE\.
        /// </summary>
        public static string GetMainCustDir()
        {
            // A missing CUST_DIR falls back to a folder named after the product under My
            // Documents, which is not created here.
            return new IniFile(GetMainNameFile()).IniReadValue("APP", "CUST_DIR",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.ProductName));
        }

        public static string GetTempDir()
        {
            return Path.GetTempPath();
        }

        public Moznosti(CLanguage cLanguage)
        {
            int y = 12;
            Text = cLanguage.getCultureString("Prostredi");
            // Only ports present right now are listed. The stored COM_RF is set as text, so it
            // still shows in the editable combo when that port is absent.
            cmbCom.Items.AddRange(SerialPort.GetPortNames());
            Knihovna.PridejRadek(this, "COM RF", cmbCom, ref y).Text = ini.IniReadValue("COM", "COM_RF", "COM1");
            cmbTimeout.Items.AddRange(new object[] { "1 s", "2 s", "3 s" });
            // The stored value is the list index, not seconds, so "0" selects "1 s". int.Parse
            // throws on non-numeric text, and an index above 2 is out of range.
            Knihovna.PridejRadek(this, "Time-out", cmbTimeout, ref y).SelectedIndex = int.Parse(ini.IniReadValue("COM", "COM_TIMEOUT", "1"));
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Opakovani"), numOpak, ref y).Value = int.Parse(ini.IniReadValue("APP", "OpakKom", "3"));
            foreach (uint mW in dlgAction.vykon_mW) cmbVykon.Items.Add(mW + " mW");
            // The index follows dlgAction.vykon_mW, the same table RetParamVykon uses, so index 2
            // shows "10 mW".
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Vykon"), cmbVykon, ref y).SelectedIndex = int.Parse(ini.IniReadValue("COM", "COM_mW", "0"));
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Dlouhe_probuzeni"), chkWakeUp, ref y).Checked = ini.IniReadValue("COM", "WakeUp", "0") != "0";
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Soubor_VC"), txtFileVc, ref y).Text = ini.IniReadValue("APP", "FILE_VC", "");
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Soubor_log"), txtFileLog, ref y).Text = ini.IniReadValue("APP", "FILE_LOG", "");
            // The default is log_data.txt in the product folder under CommonApplicationData.
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Soubor_log_data"), txtFileLogData, ref y).Text = ini.IniReadValue("APP", "FILE_LOG_DATA",
                Knihovna.EnvironmentGetMainNameFile(Environment.SpecialFolder.CommonApplicationData, Application.ProductName, Knihovna.strFileLog));
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Adresar_zakaznika"), txtCustDir, ref y).Text = GetMainCustDir();
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Nahravat_konfiguraci"), chkConfig, ref y).Checked = ini.IniReadValue("APP", "WRITTING_CONFIG", "0") != "0";
            // The handler saves before the OK button's DialogResult closes the form.
            Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zrusit"), y).Click += new EventHandler(btnOk_Click);
        }

        /// <summary>
        /// Only the administrator may change the files, the customer folder and the upload of
        /// the configuration.
        /// </summary>
        public void SetSpravce(bool spravce)
        {
            // The COM settings and retries stay editable for every user.
            txtFileVc.ReadOnly = !spravce;
            txtFileLog.ReadOnly = !spravce;
            txtFileLogData.ReadOnly = !spravce;
            txtCustDir.ReadOnly = !spravce;
            chkConfig.Enabled = spravce;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            ini.IniWriteValue("COM", "COM_RF", cmbCom.Text);
            ini.IniWriteValue("COM", "COM_TIMEOUT", cmbTimeout.SelectedIndex.ToString());
            ini.IniWriteValue("APP", "OpakKom", numOpak.Value.ToString());
            ini.IniWriteValue("COM", "COM_mW", cmbVykon.SelectedIndex.ToString());
            ini.IniWriteValue("COM", "WakeUp", chkWakeUp.Checked ? "1" : "0");
            ini.IniWriteValue("APP", "FILE_VC", txtFileVc.Text);
            ini.IniWriteValue("APP", "FILE_LOG", txtFileLog.Text);
            ini.IniWriteValue("APP", "FILE_LOG_DATA", txtFileLogData.Text);
            ini.IniWriteValue("APP", "CUST_DIR", txtCustDir.Text);
            ini.IniWriteValue("APP", "WRITTING_CONFIG", chkConfig.Checked ? "1" : "0");
        }
    }
}
