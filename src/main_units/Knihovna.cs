using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace main_units
{
    /// <summary>
    /// Shared structures, the default configuration data and small helpers of the program.
    /// </summary>
    public class Knihovna
    {
        public enum typ_dlg
        {
            LOGIN,
            PROGRAMING,
            READ_RF_READ,
            REKONFIGURACE,
            READ_CONFIG,
            RECOVERY,
            ONLY_REKONFIGURACE_WRITE,
            SERVIS,
            // The device types sent to the radio share the values of the actions. In this order
            // ToString gives PROGRAMING, which the XML log records.
            CALLAVIO112 = SERVIS,
            CALLAVIO112_SERVIS = PROGRAMING
        }

        public enum enum_kody
        {
            OK,
            ERROR
        }

        public const string strFilePasw = "pasw.dat";
        public const string strFileLog = "log_data.txt";

        /// <summary>
        /// Default configuration data as hex text: bytes 0 to 2 (0 to 3, FF, the day 1 to 28),
        /// CFG_WMBPER (2 bytes, low byte first), CFG_AESKEY (16 bytes), CFG_TYPWTR and the eight
        /// bytes of the RF communication window.
        /// </summary>
        public const string IMPL_CFG_DATA = "01FF01" + "8403" + "000102030405060708090A0B0C0D0E0F" + "16" + "0811000401" + "0CFFFF";

        public struct STR_PASW
        {
            public string user;
            public string pasw;
        }

        public struct STR_PASW_UROVEN
        {
            public STR_PASW str_pasw;
            public byte uroven;
            public TPasw.typ_dlg typ;
        }

        public struct STR_ZAKAZKA
        {
            public string adress_data;
            public string jmeno_zakazky;
            public string log_hash_data;
            public string log_data;
        }

        public struct STR_VYROBA
        {
            public int pocet_pruchodu_cteni;
            public STR_PASW_UROVEN str_pasw_uroven;
            public STR_ZAKAZKA str_zakazka;
        }

        public struct STR_APP_NAHRAVAT
        {
            public bool nahravat_cfg;
            public bool nahravat_aes;
            public bool nahravat_den;
            public bool nahravat_spotrebu;
            public bool nahravat_wmbus;
            public bool naharavat_typwtr;
            public bool nahravat_rfcomwindow;
        }

        public struct STR_APP_ALL
        {
            public string file_ini;
            public string file_pasw;
            public string file_vc;
            public string file_log;
            public string cust_dir;
            public string dir_servis;
            public string dir_hex;
            public string com_rf;
            public uint com_timeout;
            public uint com_vykon_param;
            public uint com_wakeup;
            public UInt16 max_pocet_pruchodu;
            public bool logovani;
            public ulong rf_adresa;
            public byte[] maindata;
            public STR_APP_NAHRAVAT str_app_nahravat;
            public STR_PASW_UROVEN str_pasw_uroven;
            public STR_VYROBA str_vyroba;
        }

        public struct STR_KOMORY
        {
        }

        public struct STR_XML_RESULT
        {
            public enum_kody rewn;
            public enum_kody setcon;
            public enum_kody cfg;
            public enum_kody reinicializace;
        }

        public struct STR_XML_RECORD
        {
            public typ_dlg akce;
            public string RF_adresa;
            public string VC;
            public string spotreba;
            public bool nahrat_cfg;
            public string data_cfg;
            public bool reinicializace;
            public byte[] data_reconfig;
            public ArrayList list_dat_read;
            public ArrayList list_dat_write;
            public STR_XML_RESULT result;
            public enum_kody status;
            public STR_PASW_UROVEN pasw;
            public DateTime cas_datum_vyvolani_akce;
        }

        public struct STR_RFCOMWINDOW
        {
            public byte Hod_od;
            public byte Hod_do;
            public byte Dny_od;
            public byte Dny_do;
            public byte Mesic_1_od;
            public byte Mesic_1_do;
            public byte Mesic_2_od;
            public byte Mesic_2_do;
        }

        public struct MainData
        {
            public byte CFG_DEN;
            public UInt32 CFG_WMBPER;
            public string CFG_AESKEY;
            public byte CFG_TYPWTR;
            public STR_RFCOMWINDOW str_rfcomwindow;
        }

        /// <summary>
        /// Decodes the configuration bytes laid out as IMPL_CFG_DATA describes.
        /// </summary>
        public static void GetDataByte(byte[] data, ref MainData mainData)
        {
            mainData.CFG_DEN = data[2];
            mainData.CFG_WMBPER = (UInt32)(data[3] | (data[4] << 8));
            mainData.CFG_AESKEY = BitConverter.ToString(data, 5, 16).Replace("-", "");
            mainData.CFG_TYPWTR = data[21];
            mainData.str_rfcomwindow.Hod_od = data[22];
            mainData.str_rfcomwindow.Hod_do = data[23];
            mainData.str_rfcomwindow.Dny_od = data[24];
            mainData.str_rfcomwindow.Dny_do = data[25];
            mainData.str_rfcomwindow.Mesic_1_od = data[26];
            mainData.str_rfcomwindow.Mesic_1_do = data[27];
            mainData.str_rfcomwindow.Mesic_2_od = data[28];
            mainData.str_rfcomwindow.Mesic_2_do = data[29];
        }

        /// <summary>
        /// Turns delka bytes of hex text into bytes. Throws on text that is too short or not hex.
        /// </summary>
        public static byte[] getByteFromCfg(string cfg, int delka)
        {
            byte[] data = new byte[delka];
            for (int i = 0; i < delka; i++)
                data[i] = Convert.ToByte(cfg.Substring(i * 2, 2), 16);
            return data;
        }

        /// <summary>
        /// The file in a folder named after the product under the special folder. The folder is
        /// created.
        /// </summary>
        public static string EnvironmentGetMainNameFile(Environment.SpecialFolder folder, string product, string file)
        {
            string dir = Path.Combine(Environment.GetFolderPath(folder), product);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, file);
        }

        public static string GetVerApp(string product)
        {
            return Application.ProductVersion;
        }

        public static DialogResult About(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, Application.ProductName, buttons, icon);
        }

        /// <summary>
        /// The value of the NAME=VALUE line called name in a device's answer, "" where there is
        /// none.
        /// </summary>
        public static string getStatusItem(string name, string data)
        {
            if (data == null) return "";
            foreach (string radek in data.Split('\r', '\n'))
            {
                int x = radek.IndexOf('=');
                if (x > 0 && radek.Substring(0, x).Trim() == name) return radek.Substring(x + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// Adds a control with its label as the next row of a dialog built in code.
        /// </summary>
        public static T PridejRadek<T>(Form form, string popis, T control, ref int y) where T : Control
        {
            form.Controls.Add(new Label { Text = popis, Location = new Point(10, y + 3), Size = new Size(180, 20) });
            control.Location = new Point(195, y);
            control.Width = 230;
            form.Controls.Add(control);
            y += 28;
            return control;
        }

        /// <summary>
        /// Adds OK and Cancel under the rows and sizes the dialog. Returns the OK button.
        /// </summary>
        public static Button PridejTlacitka(Form form, string ok, string cancel, int y)
        {
            Button btnOk = new Button { Text = ok, DialogResult = DialogResult.OK, Location = new Point(250, y + 8) };
            Button btnCancel = new Button { Text = cancel, DialogResult = DialogResult.Cancel, Location = new Point(350, y + 8) };
            form.Controls.Add(btnOk);
            form.Controls.Add(btnCancel);
            form.AcceptButton = btnOk;
            form.CancelButton = btnCancel;
            form.ClientSize = new Size(440, y + 42);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            return btnOk;
        }

        public static bool SaveFile(string file, string text)
        {
            try
            {
                File.WriteAllText(file, text);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
