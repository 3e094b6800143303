/*
 * Runs the main window: it logs a user in, loads settings and a configuration byte block from the
 * INI file, and sends single RF commands through a RedasMeter object. Each command menu asks for
 * an address, fills the shared str_param and calls StartRF. RedasMeter answers through
 * MessageEvent and ResultEvent, whose handlers pass the data to AddData and ZobrazResult on the
 * form's thread. ZobrazResult ends the command, starts the next step of a chain (RESET, READ,
 * STATUS) or resends after a wait until too many failures have occurred, and Stop shuts the link
 * down. str_app_all holds the paths, settings, login and retry counter that all of these read, so
 * the constructor must fill it before the login dialog and log writer use it.
 */
using System;
using System.Windows.Forms;
using Redas.All.ClassLibrary.Comunication;
using main_units;
using TORBEREN_Moznosti;
using System.IO;
using Ralrefen;

namespace OBNEFEN
{
    public partial class OBNEFEN : Form
    {
        #region Define

        /// <summary>
        /// Trial flag. When set, OBNEFEN_Shown closes the window once max_doba has passed and
        /// otherwise opens the About box at start. The title and the About text then also carry a
        /// trial note.
        /// </summary>
        public static bool zkusebni_verze = false;

        /// <summary>
        /// Default file name for the XML action log. When FILE_LOG is empty in the INI,
        /// UpdateStrApp puts this name after Moznosti.GetTempDir() and writes the result back to
        /// the INI.
        /// </summary>
        private static string impl_log = "log.xml";

        /// <summary>
        /// Default name for FILE_VC, used the same way as impl_log. IsValidateAction refuses
        /// actions while file_vc is still empty.
        /// </summary>
        private static string impl_resultVC = "result_vc.csv";

        /// <summary>
        /// Value RetTimeout returns when its calculation throws. It equals what a COM_TIMEOUT index
        /// of 1 gives: (1 * 10) + 10 = 20.
        /// </summary>
        public static UInt32 hodnota_timeout = 20;

        #endregion Define

        #region PrivateVariables

        /// <summary>
        /// One parameter block shared by every Spust* method before StartRF. Each method sets only
        /// some of its fields, so the fields it leaves alone keep the previous command's values.
        /// For example, SpustSetTime does not touch str_adr or no_close, and a SET_TIME retry reads
        /// the time back from param1.
        /// </summary>
        private RedasMeter.STR_PARAM str_param;

        /// <summary>
        /// Trial limit, compared with DateTime.Now in OBNEFEN_Shown and printed in the About box.
        /// </summary>
        private DateTime max_doba;

        /// <summary>
        /// Latest result passed in by ResultEvent. It is stored by Result and read by ZobrazResult
        /// after Invoke.
        /// </summary>
        private RedasMeter.STR_RESULT str_result;

        /// <summary>
        /// True while a command is running; EnabledComunication keeps it equal to the menus being
        /// locked. FormClosing calls Stop when it is set, so the link is shut down before the
        /// window goes.
        /// </summary>
        public bool probiha_komunikace = false;

        /// <summary>
        /// ZobrazResult checks this on entry and after each retry wait. Stop raises it while it
        /// shuts the link down and lowers it at the end. The command menus clear it before they
        /// start a command.
        /// </summary>
        private bool Abort = false;

        /// <summary>
        /// Cursor captured right after InitializeComponent. EnabledComunication(true) puts it back
        /// after the wait cursor.
        /// </summary>
        private System.Windows.Forms.Cursor cursor_bak = null;

        /// <summary>
        /// Hand-off buffer between String_Message, which RedasMeter calls, and AddData, which runs
        /// on the form's thread.
        /// </summary>
        private string str_message = String.Empty;

        /// <summary>
        /// Link object. StartRF begins a command, its two events report progress text and the final
        /// result, and StopApp ends the command.
        /// </summary>
        private RedasMeter Redas;

        /// <summary>
        /// Localiser for menu captions and messages. Its MessageEvent tells the form to reload the
        /// captions.
        /// </summary>
        private CLanguage cLanguage;

        /// <summary>
        /// Shared state: INI and password file paths, COM settings, login and level, configuration
        /// bytes and the failure counter. The dialogs receive it by ref, and their changes come
        /// back through GetFC.
        /// </summary>
        private Knihovna.STR_APP_ALL str_app_all = new Knihovna.STR_APP_ALL();

        /// <summary>
        /// Record reused for the LOGIN entry written by WriteXmlStrLogin, and passed by ref to the
        /// action and configuration dialogs.
        /// </summary>
        private Knihovna.STR_XML_RECORD str_xml_record = new Knihovna.STR_XML_RECORD();

        private System.Collections.ArrayList sekupeni_povelu;
        /// <summary>
        /// XML log writer. SetSouborXml is called again whenever the log file, the configuration
        /// data or the user changes: in the constructor, in UpdateStrApp and in the password menu.
        /// </summary>
        private vyrobaXml xml;

        /// <summary>
        /// Passed by ref to dlgAction and Configuration and copied back from them after each dialog
        /// closes.
        /// </summary>
        private Knihovna.STR_KOMORY str_komory = new Knihovna.STR_KOMORY();

        public byte[] bData;

        #endregion PrivateVariables

        #region Constuctor + Destructor

        /// <summary>
        /// Setup runs in this order: components, cursor backup, Redas events, language, settings,
        /// configuration data, login loop, log writer. Each step reads what an earlier step put
        /// into str_app_all.
        /// </summary>
        public OBNEFEN()
        {
            try
            {
                InitializeComponent();

                cursor_bak = this.Cursor;
                // Same INI path that InitStrAppAll later stores as file_ini, so this object and
                // ReadCfgDATA read one file.
                IniFile iniFile = new IniFile(Moznosti.GetMainNameFile());
                sekupeni_povelu = new System.Collections.ArrayList();

                // xml and cLanguage must exist before InitStrAppAll below, because UpdateStrApp
                // calls xml.SetSouborXml and shows localized messages, and before COM_TIMEOUT is
                // read, because finally and the window need them when that is no number.
                xml = new vyrobaXml("");
                this.Redas = new RedasMeter();
                // log_data is filled only by UpdateStrApp during InitStrAppAll further down, so at
                // this point the communication log is not touched.
                SaveFile("", true);
                this.Redas.MessageEvent += new RedasMeter.StringDelegat(String_Message);
                this.Redas.ResultEvent += new RedasMeter.ResultDelegat(Result);
                // Falls back to en-GB when the INI has no language entry. FormClosing writes the
                // current language back.
                String actlanguage = iniFile.IniReadValue("Language", "actlanguage", "en-GB");
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager("OBNEFEN.language", System.Reflection.Assembly.GetExecutingAssembly());
                cLanguage = new CLanguage(rm, actlanguage, toolStripMenuItemLanguage);
                cLanguage.MessageEvent += new CLanguage.StringDelegat(MessageLanguage_action);
                // Puts the localized captions on every menu item before the window is first shown.
                setLanguge();

                // COM_TIMEOUT holds an index, not a time. RetTimeout maps 0 to 10, 1 to 20 and 2
                // to 30. A value that is not a number makes int.Parse throw, which lands in the
                // catch below. UpdateStrApp computes the same value again during InitStrAppAll.
                this.str_app_all.com_timeout = RetTimeout(int.Parse(iniFile.IniReadValue("COM", "COM_TIMEOUT", "1")));
                max_doba = new DateTime(2017, 9, 11);
                // WakeUp is reset to 0 on every start, before InitStrAppAll reads it. As a result
                // com_wakeup starts at 0, and the commands use Moznosti.normwakeup.
                iniFile.IniWriteValue("COM", "WakeUp", "0");
                // Passing true also clears the production user, password and level. They are later
                // checked by EnableTestApp.
                InitStrAppAll(ref this.str_app_all, true);

                // Only the length of the stored configuration string is compared with the default.
                // A stored string of the same length is kept whatever its content; a different
                // length is replaced by the default, and the user is told.
                String impl_cfg = iniFile.IniReadValue("APP", "FILE_DATA_CFG", Knihovna.IMPL_CFG_DATA);
                if (impl_cfg.Length != Knihovna.IMPL_CFG_DATA.Length)
                {
                    iniFile.IniWriteValue("APP", "FILE_DATA_CFG", Knihovna.IMPL_CFG_DATA);
                    MessageBox.Show(cLanguage.getCultureString("Nalezena_stara_data_konfig_dat"));
                }

                // The byte count asked for is half the character count of the default string.
                // ValidaceCfgData checks data.Length against the same number.
                str_app_all.maindata = ReadCfgDATA(Knihovna.IMPL_CFG_DATA.Length / 2);

                // A return inside try still runs the finally block. EnableTestApp and the login
                // record are therefore written on this path too, with the login still empty.
                if (str_app_all.maindata == null) { MessageBox.Show("Unexpected error:str_app_all.maindata==null"); DisableApp(false,str_app_all.str_pasw_uroven.uroven); return; }

                // The result is ignored here. Its messages can appear before the login dialog, and
                // with configuration upload off the check passes without reading the data.
                ValidaceCfgData(str_app_all.maindata, str_app_all.str_app_nahravat.nahravat_cfg, false, iniFile);
                InitEnable();
                
                // SpustDlgHesel returns 0 after a wrong login, so the dialog reopens. Cancel (-1)
                // or an accepted user (1) ends the loop. A Cancel here leaves the login empty with
                // level 0.
                do
                {
                } while (SpustDlgHesel(ref str_app_all, true, zkusebni_verze) == 0);

                // Only now does the log writer receive the logged-in user and the configuration
                // bytes read above.
                xml.SetSouborXml(str_app_all.file_log, str_app_all.maindata, Knihovna.GetVerApp(Application.ProductName),
                             this.str_app_all.str_pasw_uroven.str_pasw.user, str_app_all.logovani);
                // Loads the upload flags. It must come after InitStrAppAll because it opens
                // file_ini.
                UpdateCoNahravat(ref str_app_all);
                // FormClosing sets NEW_FORMAT1 to 1, so this notice appears on every start until
                // the window has been closed once.
                if (int.Parse(iniFile.IniReadValue("App", "NEW_FORMAT1", "0")) == 0)
                {
                    MessageBox.Show(cLanguage.getCultureString("Nova_data1_v_csv"), "version:" + Knihovna.GetVerApp(Application.ProductName));
                }
            }
            catch (Exception error)
            {
                // Any failure during setup is shown, and the menus are reduced to what the current
                // login allows.
                MessageBox.Show(error.Message);
                DisableApp(false,this.str_app_all.str_pasw_uroven.uroven);
            }
            finally
            {
                // Runs on every path, including the early return above, so the menus and the LOGIN
                // record match whatever login is in str_app_all.
                this.EnableTestApp(true, this.str_app_all);
                this.WriteXmlStrLogin();
            }
        }

        #endregion Constuctor + Destructor

        #region ToolMenuClick

        /// <summary>
        /// Opens the upload dialog on the four shared structures, but only after the configuration
        /// and VC file checks pass.
        /// </summary>
        private void nahráváníToolStripMenuItem_Click(object sender, EventArgs e)
        {
            dlgAction p = null;
            try
            {
                // On a failed check, p is still null, so the finally block skips GetFC and
                // str_app_all stays unchanged.
                if (!IsValidateAction(false)) return;

                p = new dlgAction(cLanguage);
                p.SetFC(ref str_komory, ref xml, ref str_app_all, ref str_xml_record);
                if (p.ShowDialog() == DialogResult.Cancel) { return; }
            }
            finally
            {
                if (p != null)
                {
                    // GetFC also runs after Cancel, so whatever the dialog changed in the four
                    // structures is copied back whichever button closed it.
                    p.GetFC(ref str_komory, ref xml, ref str_app_all, ref str_xml_record);
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Stops a running command and saves the language and the NEW_FORMAT1 mark. The empty catch
        /// means an error here never cancels closing.
        /// </summary>
        private void OBNEFEN_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                IniFile iniFile = new IniFile(Moznosti.GetMainNameFile());
                // Stop blocks for about 800 ms of pauses while it calls StopApp three times.
                if (probiha_komunikace) Stop();
                String actLanguage = cLanguage.getCulturedef();
                iniFile.IniWriteValue("Language", "actlanguage", actLanguage);
                iniFile.IniWriteValue("App", "NEW_FORMAT1", "1");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once, when the window first appears, after the constructor has set cLanguage and
        /// max_doba.
        /// </summary>
        private void OBNEFEN_Shown(object sender, EventArgs e)
        {
            if ((max_doba <= DateTime.Now) && zkusebni_verze)
            {
                Knihovna.About(cLanguage.getCultureString("Nelegalni_verze"), MessageBoxButtons.OK,
                 MessageBoxIcon.Asterisk);
                // The return keeps the trial About box from opening for a window that is already
                // closing.
                this.Close(); return;
            }
            if (zkusebni_verze)
            {
                radaToolStripMenuItem_Click(null, null);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void oProgramuToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Same login loop as at start, but with first false: SpustDlgHesel clears the credentials
        /// on Cancel only for the first login, so Cancel here keeps the previous user. The menus,
        /// the log writer's user and a new LOGIN record are then brought up to date.
        /// </summary>
        private void heselToolStripMenuItem_Click(object sender, EventArgs e)
        {
            do
            {
            } while (SpustDlgHesel(ref str_app_all, false, zkusebni_verze) == 0);
            EnableTestApp(false, str_app_all);
            xml.SetSouborXml(str_app_all.file_log, str_app_all.maindata,
                                          Knihovna.GetVerApp(Application.ProductName),
                             this.str_app_all.str_pasw_uroven.str_pasw.user, str_app_all.logovani);
            WriteXmlStrLogin();
        }

        /// <summary>
        /// Settings dialog, told whether the current login is an administrator. After OK, settings
        /// are reloaded from the INI, and the configuration bytes are read again and checked with
        /// messages shown.
        /// </summary>
        private void prostředíToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Moznosti p = null;
            bool spravce = false;
            try
            {
                spravce = TPasw.IsPaswSpravce(this.str_app_all.str_pasw_uroven.str_pasw.pasw, this.str_app_all.str_pasw_uroven.str_pasw.user);
                p = new Moznosti(cLanguage);
                p.SetSpravce(spravce);
                if (p.ShowDialog() == DialogResult.Cancel) return;
                // Also reopens the log writer, in case FILE_LOG now names another file.
                UpdateStrApp(ref str_app_all);
                str_app_all.maindata = ReadCfgDATA(Knihovna.IMPL_CFG_DATA.Length / 2);

                if (str_app_all.maindata == null) { MessageBox.Show("Unexpected error:str_app_all.maindata==null"); return; }
                ValidaceCfgData(str_app_all.maindata, str_app_all.str_app_nahravat.nahravat_cfg, false, new IniFile(str_app_all.file_ini));
            }
            finally
            {
                if (p != null)
                {
                    p.Dispose();
                }
            }
        }

        #endregion ToolMenuClick

        #region LangaugeClick

        /// <summary>
        /// Reads every menu caption again from cLanguage. It runs at start and on each
        /// language-change action, so a new menu item needs its own line here to be translated.
        /// </summary>
        private void setLanguge()
        {
            toolStripMenuItemLanguage.Text = cLanguage.getCultureString("toolStripMenuItemLanguage");
            exitToolStripMenuItem.Text = cLanguage.getCultureString("Konec");
            nastaveníToolStripMenuItem.Text = cLanguage.getCultureString("Nastaveni");
            PovelyMenuItem.Text = cLanguage.getCultureString("Povely");
            heselToolStripMenuItem.Text = cLanguage.getCultureString("Hesel");
            nahráváníToolStripMenuItem.Text = cLanguage.getCultureString("Nahravani");
            konfiguraceToolStripMenuItem.Text = cLanguage.getCultureString("Konfigurace");
            mnMeasure.Text = cLanguage.getCultureString("Mereni_vykonu");
            mnReadout.Text = cLanguage.getCultureString("Odecet");
            mnReInicializacion.Text = cLanguage.getCultureString("Reinicializace");
            mnSetTime.Text = cLanguage.getCultureString("Nastaveni_casu");
            prostředíToolStripMenuItem.Text = cLanguage.getCultureString("Prostredi");
            radaToolStripMenuItem.Text = cLanguage.getCultureString("O_programu");
        }

        /// <summary>
        /// Event from CLanguage. Only an action equal to languageAction[0] reloads the captions;
        /// any other action is ignored.
        /// </summary>
        public void MessageLanguage_action(string action)
        {
            try
            {
                if (action.CompareTo(CLanguage.languageAction[0]) == 0)
                {
                    setLanguge();
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message + " String_Message");
            }
        }

        #endregion LangaugeClick

        #region PrivateMetod

        /// <summary>
        /// Gate for the upload and configuration dialogs. It returns true only when the
        /// configuration check passes (or upload is off) and a VC file is set. ticho hides the
        /// messages but still gives false, and any exception also gives false.
        /// </summary>
        private bool IsValidateAction(bool ticho)
        {
            try
            {
                if (!ValidaceCfgData(str_app_all.maindata, str_app_all.str_app_nahravat.nahravat_cfg, ticho, new IniFile(str_app_all.file_ini))) return false;
                if (str_app_all.file_vc.Length == 0)
                {
                    if (!ticho)
                        MessageBox.Show(cLanguage.getCultureString("Zkontrolujte_zadani_souboru"));
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Result = index * 10 + 10, so 0 gives 10, 1 gives 20 and 3 gives 40. ZobrazResult treats
        /// this value as tenths of a second: it shows it divided by 10 and sleeps it times 100 ms.
        /// </summary>
        private uint RetTimeout(int index_timeout)
        {
            try
            {
                return (uint)((index_timeout * 10) + 10);
            }
            catch (Exception)
            {
            }
            return hodnota_timeout;
        }

        /// <summary>
        /// Checks configuration bytes before upload, and gives true at once when nahravat_cfg is
        /// off. Otherwise it checks the length, then three raw header bytes, then fields decoded by
        /// Knihovna.GetDataByte. Some failures show a message; others only return false.
        /// </summary>
        bool ValidaceCfgData(byte[] data, bool nahravat_cfg, bool ticho, IniFile file)
        {
            if (!nahravat_cfg) return true;
            if (data == null || data.Length != Knihovna.IMPL_CFG_DATA.Length / 2)
            {
                if (!ticho) MessageBox.Show(cLanguage.getCultureString("Chybna_konfiguracni_data"));
                return false;
            }
            // The first three bytes are read before decoding. Allowed values: data[0] from 0 to 3,
            // data[1] exactly 255, data[2] from 1 to 28. For example {2, 255, 28, ...} passes,
            // while {4, ...} or {0, 255, 0, ...} fails.
            byte min_cap = data[0];
            byte min_px = data[1];
            byte maxhod = data[2];

            if (min_cap > 3 || min_px != 255 || maxhod < 1 || maxhod > 28)
            {
                if (!ticho) MessageBox.Show(cLanguage.getCultureString("Chybna_konfiguracni_data"));
                return false;
            }

            Knihovna.MainData mainData = new Knihovna.MainData();
            Knihovna.GetDataByte(data, ref mainData);
            // Allowed range for CFG_WMBPER is 900 to 65535. This message is shown even when ticho
            // is set.
            if (mainData.CFG_WMBPER < 900 || mainData.CFG_WMBPER > 65535)
            {
                MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_CFG_WMBPER"));
                return false;
            }
            // A key given as 32 F characters is refused without any message.
            if (mainData.CFG_AESKEY.CompareTo("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF") == 0)
            {
                return false;
            }
            // Only type values 6, 22 and 255 are accepted; any other value fails without a
            // message.
            if (mainData.CFG_TYPWTR != 6 && mainData.CFG_TYPWTR != 22 && mainData.CFG_TYPWTR != 255)
            {
                return false;
            }

            // Hod_od may be 0 to 23 or exactly 255. For example, 24 up to 254 are refused.
            if (mainData.str_rfcomwindow.Hod_od > 23)
            {
                if (mainData.str_rfcomwindow.Hod_od < 255)
                {
                    MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                    return false;
                }
            }
            // A Hod_od of 255 skips every remaining window check. Otherwise Hod_do must be 0 to
            // 23, both day values 0 to 6, and the first month pair 1 to 12.
            if (mainData.str_rfcomwindow.Hod_od != 255)
            {
                if (mainData.str_rfcomwindow.Hod_do > 23)
                {
                    MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                    return false;
                }
                if (mainData.str_rfcomwindow.Dny_od > 6 || mainData.str_rfcomwindow.Dny_do > 6)
                {
                    MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                    return false;
                }
                if ((mainData.str_rfcomwindow.Mesic_1_od == 0) || (mainData.str_rfcomwindow.Mesic_1_od > 12))
                {
                    MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                    return false;
                }
                if ((mainData.str_rfcomwindow.Mesic_1_do == 0) || (mainData.str_rfcomwindow.Mesic_1_do > 12))
                {
                    MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                    return false;
                }
                // The second month pair allows 1 to 12 or 255. A 0, or 13 up to 254, is refused.
                if ((mainData.str_rfcomwindow.Mesic_2_od == 0) || (mainData.str_rfcomwindow.Mesic_2_od > 12))
                {
                    if (mainData.str_rfcomwindow.Mesic_2_od < 255)
                    {
                        MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                        return false;
                    }
                }
                if ((mainData.str_rfcomwindow.Mesic_2_do == 0) || (mainData.str_rfcomwindow.Mesic_2_do > 12))
                {
                    if (mainData.str_rfcomwindow.Mesic_2_do < 255)
                    {
                        MessageBox.Show(cLanguage.getCultureString("Povoleny_rozsah_RFCOMWINDOW"));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a LOGIN record with the current login, level and time. The data lists and RF
        /// address are emptied because a login carries no meter data. It is called after each
        /// change of login.
        /// </summary>
        private void WriteXmlStrLogin()
        {
            str_xml_record.akce = Knihovna.typ_dlg.LOGIN;
            str_xml_record.list_dat_read = null;
            str_xml_record.list_dat_write = null;
            str_xml_record.RF_adresa = "";
            str_xml_record.status = Knihovna.enum_kody.OK;
            str_xml_record.pasw = this.str_app_all.str_pasw_uroven;
            str_xml_record.cas_datum_vyvolani_akce = DateTime.Now;

            xml.WriteRecordsLogin(str_xml_record, this.str_app_all.logovani);
        }

        /// <summary>
        /// Both DisableApp calls end in SetAppDleUrovne. That method sets only the Konfigurace
        /// item, from the administrator check on the current login, whichever branch is taken.
        /// </summary>
        private void EnableTestApp(bool poprve_po_spusteni, Knihovna.STR_APP_ALL str)
        {
            DisableApp(true,str.str_pasw_uroven.uroven);
            if (str.str_vyroba.str_pasw_uroven.uroven==0 ||
                str.str_vyroba.str_pasw_uroven.str_pasw.user.Length==0 ||
                str.str_vyroba.str_pasw_uroven.str_pasw.pasw.Length==0)
            {
                DisableApp(false, str.str_pasw_uroven.uroven);
            }
        }

        private void DisableApp(bool enable,byte uroven)
        {
            SetAppDleUrovne(uroven);
        }

        /// <summary>
        /// Reads FILE_DATA_CFG from file_ini and converts it to delka bytes. If that throws, the
        /// error is shown and the built-in default string is converted instead, so the caller still
        /// gets bytes rather than an exception.
        /// </summary>
        private byte[] ReadCfgDATA(int delka)
        {
            IniFile ini;
            try
            {
                ini = new IniFile(this.str_app_all.file_ini);
                return Knihovna.getByteFromCfg(ini.IniReadValue("APP", "FILE_DATA_CFG", Knihovna.IMPL_CFG_DATA), delka);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return Knihovna.getByteFromCfg(Knihovna.IMPL_CFG_DATA, Knihovna.IMPL_CFG_DATA.Length / 2);
            }
        }

        private void InitEnable()
        {
            btnEnabledServis(true);
        }

        private void btnEnabledServis(bool enabled)
        {
        }

        /// <summary>
        /// Loads the six WRITTING_* upload flags. Each value is parsed as Int16 and any nonzero
        /// value counts as true, so "1" or "2" turns a flag on and "0" turns it off. A value that
        /// is not a number clears the AES, day, consumption and WMBUS flags. It gives true in every
        /// case.
        /// </summary>
        private bool UpdateCoNahravat(ref Knihovna.STR_APP_ALL strapp)
        {
            try
            {
                IniFile ini = new IniFile(strapp.file_ini);
                strapp.str_app_nahravat.nahravat_aes = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_AES", "0")));
                strapp.str_app_nahravat.nahravat_den = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_DAY", "0")));
                strapp.str_app_nahravat.nahravat_spotrebu = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_SPOTREBA", "0")));
                strapp.str_app_nahravat.nahravat_wmbus = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_WMBUS", "0")));
                strapp.str_app_nahravat.naharavat_typwtr = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_TYPWTR", "0")));
                strapp.str_app_nahravat.nahravat_rfcomwindow = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_RFCOMWINDOW", "0")));
            }
            catch (Exception)
            {
                strapp.str_app_nahravat.nahravat_aes = false; strapp.str_app_nahravat.nahravat_den = false; strapp.str_app_nahravat.nahravat_spotrebu = false;
                strapp.str_app_nahravat.nahravat_wmbus = false;
            }
            return true;
        }

        /// <summary>
        /// Reloads settings from strapp.file_ini, in the order written. If any step throws, the
        /// message is shown and false is returned, and the fields after that step keep their old
        /// values. OpakKom (default 3) becomes the failure limit that ZobrazResult uses.
        /// </summary>
        private bool UpdateStrApp(ref Knihovna.STR_APP_ALL strapp)
        {
            IniFile ini = new IniFile(strapp.file_ini);
            try
            {
                strapp.max_pocet_pruchodu = Convert.ToUInt16(ini.IniReadValue("APP", "OpakKom", "3"));
                strapp.com_rf = ini.IniReadValue("COM", "COM_RF", "COM1");
                this.str_app_all.com_vykon_param = uint.Parse(ini.IniReadValue("COM", "COM_mW", "0"));
                strapp.cust_dir = Moznosti.GetMainCustDir();
                // Ensures cust_dir ends in a backslash so that SERVIS\ and HEXFILE\ can be
                // appended. An empty cust_dir makes Substring throw, which the catch reports.
                if (strapp.cust_dir.Substring(strapp.cust_dir.Length - 1, 1) != "\\")
                {
                    strapp.cust_dir = strapp.cust_dir + "\\";
                }
                strapp.dir_servis = strapp.cust_dir + "SERVIS\\";
                strapp.dir_hex = strapp.cust_dir + "HEXFILE\\";
                // Both folders are created on every reload if missing. SERVIS later receives the
                // readout files written by ZobrazResult.
                if (!Directory.Exists(strapp.dir_hex)) Directory.CreateDirectory(strapp.dir_hex);
                if (!Directory.Exists(strapp.dir_servis)) Directory.CreateDirectory(strapp.dir_servis);

                this.str_app_all.com_timeout = RetTimeout(int.Parse(ini.IniReadValue("COM", "COM_TIMEOUT", "1")));
                this.str_app_all.com_wakeup = uint.Parse(ini.IniReadValue("COM", "WakeUp", "0"));


                // An empty FILE_VC gets the temp-folder default, which is also written to the INI,
                // so the notice appears only once.
                strapp.file_vc = ini.IniReadValue("APP", "FILE_VC", "");
                if (strapp.file_vc.Length == 0)
                {
                    strapp.file_vc = Moznosti.GetTempDir() + impl_resultVC;
                    ini.IniWriteValue("APP", "FILE_VC", strapp.file_vc);
                    MessageBox.Show(cLanguage.getCultureString("Nastaven_soubor_VC") + "\n" + strapp.file_vc);
                }

                strapp.file_log = ini.IniReadValue("APP", "FILE_LOG", "");

                strapp.logovani = true;
                if (strapp.file_log.Length == 0)
                {
                    strapp.file_log = Moznosti.GetTempDir() + impl_log;
                    ini.IniWriteValue("APP", "FILE_LOG", strapp.file_log);
                    MessageBox.Show(cLanguage.getCultureString("Nastaven_logovaci_soubor") + "\n" + strapp.file_log);
                }
                // During construction maindata has not been read yet, because ReadCfgDATA runs
                // after InitStrAppAll. The constructor therefore calls SetSouborXml again after
                // login, with the loaded bytes.
                xml.SetSouborXml(strapp.file_log, str_app_all.maindata, Knihovna.GetVerApp(Application.ProductName),
                                 strapp.str_pasw_uroven.str_pasw.user, strapp.logovani);
                // Path of the plain communication log. Once it is set, SaveFile starts writing to
                // it.
                strapp.str_vyroba.str_zakazka.log_data = ini.IniReadValue("APP", "FILE_LOG_DATA", Knihovna.EnvironmentGetMainNameFile(Environment.SpecialFolder.CommonApplicationData,
                                                                                        Application.ProductName, Knihovna.strFileLog));


                // Decides whether ValidaceCfgData checks anything at all, because with this flag
                // off it gives true at once.
                strapp.str_app_nahravat.nahravat_cfg = Convert.ToBoolean(Int16.Parse(ini.IniReadValue("APP", "WRITTING_CONFIG",
                                                                                                          "0")));


            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets file_ini and file_pasw, which UpdateStrApp and SpustDlgHesel depend on, then loads
        /// settings and clears the production order fields. It returns false only if something here
        /// throws; a failed UpdateStrApp shows its own message.
        /// </summary>
        bool InitStrAppAll(ref Knihovna.STR_APP_ALL str, bool prepsat_total)
        {
            try
            {
                str.file_ini = Moznosti.GetMainNameFile();
                str.file_pasw = Knihovna.EnvironmentGetMainNameFile(Environment.SpecialFolder.CommonApplicationData, Application.ProductName, Knihovna.strFilePasw);

                UpdateStrApp(ref str);
                str.str_vyroba.pocet_pruchodu_cteni = 0;
                if (prepsat_total)
                {
                    str.str_vyroba.str_pasw_uroven.str_pasw.user = "";
                    str.str_vyroba.str_pasw_uroven.str_pasw.pasw = "";
                    str.str_vyroba.str_pasw_uroven.uroven = 0;
                }
                str.str_vyroba.str_zakazka.adress_data = "";
                str.str_vyroba.str_zakazka.jmeno_zakazky = "";
                str.str_vyroba.str_zakazka.log_hash_data = "";
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enables the Konfigurace menu only when IsPaswSpravce accepts the password and user
        /// currently stored in str_app_all.
        /// </summary>
        private void SetAppDleUrovne(byte uroven)
        {
            konfiguraceToolStripMenuItem.Enabled = TPasw.IsPaswSpravce(this.str_app_all.str_pasw_uroven.str_pasw.pasw, this.str_app_all.str_pasw_uroven.str_pasw.user);
        }

        /// <summary>
        /// Shows the login dialog and looks the user up in file_pasw. It returns -1 on Cancel, 0
        /// after a wrong login (with the credentials cleared) and 1 otherwise. The callers loop
        /// while it returns 0.
        /// </summary>
        private int SpustDlgHesel(ref Knihovna.STR_APP_ALL str, bool first, bool zkusebni_verze)
        {
            Form p = null;
            Form v = null;
            int idx_uziv = -1;

            try
            {
                p = new DlgHeslaProsta(cLanguage);
                DlgHeslaProsta.SetFile(str.file_pasw);

                if (p.ShowDialog() == DialogResult.Cancel)
                {
                    if (first)
                    {
                        str.str_pasw_uroven.str_pasw.pasw="";
                        str.str_pasw_uroven.str_pasw.user = "";
                        str.str_pasw_uroven.typ = TPasw.typ_dlg.TYP_ERROR;
                        str.str_pasw_uroven.uroven = 0;
                    }
                    return -1;
                }
                str.str_pasw_uroven.str_pasw.pasw = DlgHeslaProsta.GetPasw();
                str.str_pasw_uroven.str_pasw.user = DlgHeslaProsta.GetUser();


                new TPasw(str.file_pasw);
                // Sets the level and user index through ref and returns the login type, which is
                // also stored in str.
                TPasw.typ_dlg typ_d = TPasw.SearchUser(str.str_pasw_uroven.str_pasw.user, str.str_pasw_uroven.str_pasw.pasw, ref str.str_pasw_uroven.uroven, ref idx_uziv);
                str.str_pasw_uroven.typ = typ_d;
                switch (typ_d)
                {
                    case TPasw.typ_dlg.TYP_ERROR:
                        str.str_pasw_uroven.str_pasw.pasw = "";
                        str.str_pasw_uroven.str_pasw.user = "";
                        str.str_pasw_uroven.uroven = 0;
                        MessageBox.Show(cLanguage.getCultureString("Chybne_zadane_heslo"));
                        return 0;

                    // An administrator login opens the user management dialog. The user is then
                    // looked up again, with the password by ref, so the stored password and level
                    // follow any edits made there.
                    case TPasw.typ_dlg.TYP_SPRAVCE:
                        v = new DlgPasw(cLanguage);
                        DlgPasw.SetFile(str.file_pasw);
                        v.ShowDialog();
                        typ_d = TPasw.SearchUser(str.str_pasw_uroven.str_pasw.user, ref str.str_pasw_uroven.str_pasw.pasw, ref str.str_pasw_uroven.uroven, ref idx_uziv);
                        break;
                }
                // Applies the menu rule for the new login before 1 is returned.
                SetAppDleUrovne(str.str_pasw_uroven.uroven);
            }
            finally
            {
                if (p != null)
                {
                    p.Dispose();
                }
                if (v != null)
                {
                    v.Dispose();
                }
            }
            return 1;
        }

        /// <summary>
        /// Rebuilds the whole title every second from the product, time and date, user,
        /// administrator mark, RF COM port and trial note. Any other text put into Text is replaced
        /// within a second.
        /// </summary>
        private void timer1_1000_Tick(object sender, EventArgs e)
        {
            String cas = DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString();

            this.Text = Application.ProductName + "    " + cas;

            this.Text = this.Text + "  " + cLanguage.getCultureString("Uzivatel") + ":" + str_app_all.str_pasw_uroven.str_pasw.user;
            if (TPasw.IsPaswSpravce(this.str_app_all.str_pasw_uroven.str_pasw.pasw, this.str_app_all.str_pasw_uroven.str_pasw.user))
            {
                this.Text = this.Text + "[" + cLanguage.getCultureString("Spravce") + "]";
            }
            this.Text += " / COM RF:" + str_app_all.com_rf;

            if (zkusebni_verze)
                this.Text += "  " + cLanguage.getCultureString("Zkusebni_verze2");
        }

        /// <summary>
        /// Shows the product name and version. The trial build adds its note and the limit date
        /// from max_doba.
        /// </summary>
        private void radaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Knihovna.About(Application.ProductName + " ver:" + Knihovna.GetVerApp(Application.ProductName) + " \nN.N." + '©' + (zkusebni_verze ? "\n" + cLanguage.getCultureString("Zkusebni_verze") + max_doba.ToLongDateString() : ""), MessageBoxButtons.OK,
                                   MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Reinitialises one device: asks for its address, writes a header line to the
        /// communication log, and sends MOD with "01".
        /// </summary>
        private void mnReInicializacion_Click(object sender, EventArgs e)
        {
            EditBox p1 = null;
            try
            {
                p1 = new EditBox();
                SaveFile(cLanguage.getCultureString("Reinicializace"), false);
                p1.SetEnvironment(typ_dlg_edit.TYP_RF, cLanguage);
                if (p1.ShowDialog() == DialogResult.Cancel) { return; }
                Abort = false;
                listBox1.Visible = true;
                this.AddText(cLanguage.getCultureString("Inicializace_programu"), true);
                string adresa = p1.RetCislo();

                // UInt64.Parse throws on anything that is not a number, and the catch shows it.
                // Addresses above UInt32.MaxValue are refused later, in SpustSetMod.
                this.str_app_all.rf_adresa = UInt64.Parse(adresa);

                // On success the command keeps running, and its result arrives later in
                // ZobrazResult. On failure the progress list is hidden.
                if (!SpustSetMod(this.str_app_all.rf_adresa, "01")) { listBox1.Visible = false; return; }

            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                if (p1 != null)
                {
                    p1.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts signal measurement. The address is stored for the READ that follows a successful
        /// RESET.
        /// </summary>
        private void mnMeasure_Click(object sender, EventArgs e)
        {
            EditBox p1 = null;
            try
            {
                p1 = new EditBox();
                SaveFile("Mereni vykonu...", false);
                p1.SetEnvironment(typ_dlg_edit.TYP_RF, cLanguage);
                if (p1.ShowDialog() == DialogResult.Cancel) { return; }
                Abort = false;
                listBox1.Visible = true;
                this.AddText(cLanguage.getCultureString("Inicializace_programu"), true);
                string adresa = p1.RetCislo();

                // SpustMeasure sends RESET without an address. rf_adresa is used only by the READ
                // that ZobrazResult starts after RESET succeeds.
                this.str_app_all.rf_adresa = UInt64.Parse(adresa);

                if (!SpustMeasure()) { listBox1.Visible = false; return; }

            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                if (p1 != null)
                {
                    p1.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets a device's time: first the address dialog, then the time dialog. An empty text from
        /// ItemTime.RetText stops the command before anything is sent.
        /// </summary>
        private void mnSetTime_Click(object sender, EventArgs e)
        {
            EditBox p1 = null;
            ItemTime p2 = null;
            try
            {
                SaveFile("Nastaveni casu...", false);

                p1 = new EditBox();
                p1.SetEnvironment(typ_dlg_edit.TYP_RF, cLanguage);
                if (p1.ShowDialog() == DialogResult.Cancel) { return; }
                Abort = false;
                p2 = new ItemTime(cLanguage);
                ItemTime.setUTC();
                if (p2.ShowDialog() == DialogResult.Cancel) { return; }
                String data = "";
                if ((data = ItemTime.RetText()) == "")
                {
                    MessageBox.Show(cLanguage.getCultureString("Chyba_zadani_datumu"));
                    return;
                }
                listBox1.Visible = true;
                this.AddText(cLanguage.getCultureString("Inicializace_programu"), true);
                string adresa = p1.RetCislo();

                this.str_app_all.rf_adresa = UInt64.Parse(adresa);

                // data is stored in str_param.param1, and a SET_TIME retry reuses it from there.
                if (!SpustSetTime(this.str_app_all.rf_adresa, data)) { listBox1.Visible = false; return; }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                if (p1 != null)
                {
                    p1.Dispose();
                }
                if (p2 != null)
                {
                    p2.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads one device out with device type PROGRAMING.
        /// </summary>
        private void mnReadout_Click(object sender, EventArgs e)
        {
            EditBox p1 = null;
            try
            {
                p1 = new EditBox();
                SaveFile(cLanguage.getCultureString("Odecet2"), false);
                p1.SetEnvironment(typ_dlg_edit.TYP_RF, cLanguage);
                if (p1.ShowDialog() == DialogResult.Cancel) { return; }
                listBox1.Visible = true;
                this.AddText(cLanguage.getCultureString("Inicializace_programu"), true);
                string adresa = p1.RetCislo();
                Abort = false;
                this.str_app_all.rf_adresa = UInt64.Parse(adresa);

                if (!SpustOdecet(this.str_app_all.rf_adresa, Knihovna.typ_dlg.PROGRAMING)) { listBox1.Visible = false; return; }

            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                if (p1 != null)
                {
                    p1.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds and starts SET_TIME. The address is sent as 8 hex digits: 255 becomes "000000FF"
        /// and 305419896 becomes "12345678". 4294967296 exceeds UInt32.MaxValue and is refused
        /// before anything is sent.
        /// </summary>
        private bool SpustSetTime(ulong adresa_dec, string cas)
        {
            try
            {
                AddText(cLanguage.getCultureString("Inicializace_komunikacnich_dat"), false);
                if (adresa_dec > UInt32.MaxValue)
                {
                    MessageBox.Show(cLanguage.getCultureString("Interval_adres"));
                    AddText(cLanguage.getCultureString("Interval_adres"), false);
                    listBox1.Visible = false;
                    return false;
                }

                if (cas.Length == 0)
                {
                    MessageBox.Show(cLanguage.getCultureString("Error_cas"));
                    AddText(cLanguage.getCultureString("Error_cas"), false);
                    listBox1.Visible = false;
                    return false;
                }

                this.str_param.adresa = string.Format("{0:X8}", adresa_dec);
                this.str_param.command = RedasMeter.eCommand.SET_TIME;
                this.str_param.heslo = "*";
                this.str_param.param1 = cas;
                this.str_param.param2 = "";

                this.str_param.sopen = false;
                btnEnabledServis(false);
                this.Abort = false;

                this.str_param.str_device.typ = (int)Knihovna.typ_dlg.CALLAVIO112_SERVIS;
                this.str_param.str_wkpcfg.proved = true;
                // The power, timeout and wakeup blocks are all turned on here, built from the
                // COM_mW, COM_TIMEOUT and WakeUp settings.
                this.str_param.str_wkpcfg.param = dlgAction.RetParamVykon(str_app_all.com_vykon_param, cLanguage);

                this.str_param.str_timeout.proved = true;
                this.str_param.str_timeout.param = dlgAction.RetParamTimeout(this.str_app_all.com_timeout);
                this.str_param.str_wakeup.proved = true;
                this.str_param.str_wakeup.param = (this.str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);
                // The menus are locked before StartRF. If StartRF fails, the exception goes to the
                // catch, which unlocks them, hides the list and returns false.
                this.EnabledComunication(false);

                if (!this.Redas.StartRF(this.str_app_all.com_rf, this.str_param))
                {
                    EnabledComunication(true);
                    listBox1.Visible = false;
                    throw new Exception("Error:RedasDll open");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                EnabledComunication(true);
                listBox1.Visible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds and starts MOD. The address check and format match SpustSetTime; mod travels in
        /// param1.
        /// </summary>
        private bool SpustSetMod(ulong adresa_dec, string mod)
        {
            try
            {
                AddText(cLanguage.getCultureString("Inicializace_komunikacnich_dat"), false);
                if (adresa_dec > UInt32.MaxValue)
                {
                    MessageBox.Show(cLanguage.getCultureString("Interval_adres"));
                    AddText(cLanguage.getCultureString("Interval_adres"), false);
                    listBox1.Visible = false;
                    return false;
                }

                this.str_param.adresa = string.Format("{0:X8}", adresa_dec);
                this.str_param.command = RedasMeter.eCommand.MOD;
                this.str_param.heslo = "PASWORDTTY";
                this.str_param.param1 = mod;
                this.str_param.param2 = "";

                this.str_param.sopen = false;
                this.Abort = false;

                this.str_param.str_device.typ = (int)Knihovna.typ_dlg.CALLAVIO112_SERVIS;
                this.str_param.str_wkpcfg.proved = true;
                this.str_param.str_wkpcfg.param = dlgAction.RetParamVykon(this.str_app_all.com_vykon_param, cLanguage);

                this.str_param.str_timeout.proved = true;
                this.str_param.str_timeout.param = dlgAction.RetParamTimeout(this.str_app_all.com_timeout);
                this.str_param.str_wakeup.proved = true;
                this.str_param.str_wakeup.param = (this.str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);
                this.EnabledComunication(false);

                if (!this.Redas.StartRF(this.str_app_all.com_rf, this.str_param))
                {
                    EnabledComunication(true);
                    listBox1.Visible = false;
                    throw new Exception("Error:RedasDll open");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                EnabledComunication(true);
                listBox1.Visible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds STATUS with no address, device type CALLAVIO112, no power or timeout block, and
        /// only wakeup. It runs only inside the measurement chain and its retries, when the menus
        /// are already locked, so it does not lock them itself.
        /// </summary>
        private bool SpustStatus()
        {
            try
            {
                AddText(cLanguage.getCultureString("Povel_status"), false);
                this.str_param.adresa = "";
                this.str_param.command = RedasMeter.eCommand.STATUS;
                this.str_param.heslo = "";
                this.str_param.param1 = "";
                this.str_param.param2 = "";
                this.str_param.sopen = false;

                this.str_param.str_device.typ = (int)Knihovna.typ_dlg.CALLAVIO112;

                this.str_param.str_adr.Data = null;
                this.str_param.str_device.no_close = false;
                this.str_param.str_device.no_open = false;
                this.str_param.str_wkpcfg.proved = false;
                this.str_param.str_wkpcfg.param = dlgAction.RetParamVykon(this.str_app_all.com_vykon_param, cLanguage);
                this.str_param.str_timeout.proved = false;
                this.str_param.str_wakeup.proved = true;
                this.str_param.str_wakeup.param = (this.str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);
                if (!this.Redas.StartRF(this.str_app_all.com_rf, this.str_param))
                {
                    EnabledComunication(true);
                    listBox1.Visible = false;
                    throw new Exception("Redas DLL open");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                EnabledComunication(true);
                listBox1.Visible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// First step of the measurement chain, a RESET with no address. It locks the menus itself
        /// because it is started from the menu.
        /// </summary>
        private bool SpustMeasure()
        {
            try
            {
                AddText(cLanguage.getCultureString("Povel_reset"), false);
                EnabledComunication(false);
                this.str_param.adresa = "";
                this.str_param.command = RedasMeter.eCommand.RESET;
                this.str_param.heslo = "";
                this.str_param.param1 = "";
                this.str_param.param2 = "";
                this.str_param.sopen = false;
                this.str_param.str_device.typ = (int)Knihovna.typ_dlg.CALLAVIO112;
                this.str_param.str_adr.Data = null;
                this.str_param.str_device.no_close = false;
                this.str_param.str_device.no_open = false;
                this.str_param.str_wkpcfg.proved = false;
                this.str_param.str_wkpcfg.param = dlgAction.RetParamVykon(this.str_app_all.com_vykon_param, cLanguage);
                this.str_param.str_timeout.proved = false;
                this.str_param.str_wakeup.proved = true;
                this.str_param.str_wakeup.param = (this.str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);
                if (!this.Redas.StartRF(this.str_app_all.com_rf, this.str_param))
                {
                    EnabledComunication(true);
                    listBox1.Visible = false;
                    throw new Exception("Redas DLL open");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                EnabledComunication(true);
                listBox1.Visible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds and starts READ. typ decides how ZobrazResult handles the result: PROGRAMING
        /// comes from the readout menu, SERVIS from the measurement chain.
        /// </summary>
        private bool SpustOdecet(ulong adresa_dec, Knihovna.typ_dlg typ)
        {
            try
            {
                AddText(cLanguage.getCultureString("Inicializace_komunikacnich_dat"), false);
                if (adresa_dec > UInt32.MaxValue)
                {
                    MessageBox.Show(cLanguage.getCultureString("Interval_adres"));
                    AddText(cLanguage.getCultureString("Interval_adres"), false);
                    listBox1.Visible = false;
                    return false;
                }

                // The address goes to the device in hex, while rf_adresa stays decimal and appears
                // that way in the SERVIS file name.
                this.str_param.adresa = string.Format("{0:X8}", adresa_dec);
                this.str_param.command = RedasMeter.eCommand.READ;
                this.str_param.heslo = "";
                this.str_param.param1 = "";

                this.str_param.sopen = false;

                this.str_param.str_device.typ = (int)typ;
                this.str_param.str_wkpcfg.proved = true;
                this.str_param.str_wkpcfg.param = dlgAction.RetParamVykon(this.str_app_all.com_vykon_param, cLanguage);

                this.str_param.str_timeout.proved = true;
                this.str_param.str_timeout.param = dlgAction.RetParamTimeout(this.str_app_all.com_timeout);
                this.str_param.str_wakeup.proved = true;
                this.str_param.str_wakeup.param = (this.str_app_all.com_wakeup == 0 ? Moznosti.normwakeup : Moznosti.longwakeup);

                this.EnabledComunication(false);

                if (!this.Redas.StartRF(this.str_app_all.com_rf, this.str_param))
                {
                    EnabledComunication(true);
                    listBox1.Visible = false;
                    throw new Exception("Error:Redas DLL open");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                EnabledComunication(true);
                listBox1.Visible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// With false: wait cursor, command and settings menus disabled, probiha_komunikace set.
        /// With true: cursor restored and menus enabled, then EnableTestApp resets Konfigurace to
        /// the administrator rule, since the line above has just enabled it for everyone.
        /// </summary>
        private void EnabledComunication(bool enabled)
        {
            if (!enabled)
            {
                this.Cursor = Cursors.WaitCursor;
            }
            else
            {
                if (cursor_bak != null)
                {
                    this.Cursor = cursor_bak;
                }
            }
            mnSetTime.Enabled = enabled;
            mnReadout.Enabled = enabled;
            mnMeasure.Enabled = enabled;
            mnReInicializacion.Enabled = enabled;
            
            nahráváníToolStripMenuItem.Enabled = enabled;
            nastaveníToolStripMenuItem.Enabled = enabled;
            konfiguraceToolStripMenuItem.Enabled = enabled;
            this.probiha_komunikace = !enabled;
            if (enabled) EnableTestApp(false, this.str_app_all);
        }

        /// <summary>
        /// Message event handler from RedasMeter. Invoke hands the text to AddData on the form's
        /// thread, the way Result hands its result to ZobrazResult.
        /// </summary>
        private void String_Message(string data)
        {
            try
            {
                str_message = data;
                this.Invoke(new EventHandler(AddData));
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message + " String_Message", Application.ProductName);
            }
        }

        /// <summary>
        /// Adds the message with a 12-hour "hh:mm:ss" stamp (14:05:09 shows as 02:05:09) and
        /// scrolls to it. The communication log receives the text without the stamp.
        /// </summary>
        public void AddData(object s, System.EventArgs e)
        {
            listBox1.Items.Add(DateTime.Now.ToString("hh:mm:ss") + " - " + str_message);
            this.listBox1.SelectedIndex = listBox1.Items.Count - 1;
            SaveFile(str_message, false);
        }

        /// <summary>
        /// Appends the line to the communication log FILE_LOG_DATA; smazat clears the log first.
        /// Nothing is written while the log's path is not known yet.
        /// </summary>
        private void SaveFile(string str, bool smazat)
        {
            string soubor = this.str_app_all.str_vyroba.str_zakazka.log_data;
            if (String.IsNullOrEmpty(soubor)) return;
            try
            {
                if (smazat) File.WriteAllText(soubor, "");
                if (str.Length > 0) File.AppendAllText(soubor, str + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Result event handler. The result is stored in str_result and handed to ZobrazResult
        /// through Invoke. Invoke waits for ZobrazResult to return, retry sleeps included, so the
        /// raising thread cannot replace str_result while it is being read.
        /// </summary>
        private void Result(RedasMeter.STR_RESULT data)
        {
            try
            {
                str_result = data;
                this.Invoke(new EventHandler(ZobrazResult));
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message + " Result", Application.ProductName);
            }
        }

        /// <summary>
        /// Handles each command result on the form's thread. A success ends the command or starts
        /// the next step of a chain. A failure either resends after a wait, or gives up once the
        /// failure count passes max_pocet_pruchodu.
        /// </summary>
        public void ZobrazResult(object s, System.EventArgs e)
        {
            String nazev_souboru = "";
            // An abort request pending when a result arrives ends the command instead of handling
            // that result.
            if (Abort)
            {
                EnabledComunication(true);
                Stop();
                return;
            }

            String mozne_chyby_usb = "";
            try
            {
                if (str_result.result == true)
                {

                    // Any success resets the count of consecutive failures, so each step of a
                    // chain gets the full number of retries.
                    this.str_app_all.str_vyroba.pocet_pruchodu_cteni = 0;
                    switch (str_result.command)
                    {
                        case RedasMeter.eCommand.STATUS:
                            EnabledComunication(true);
                            // LAST_RSSI is looked up in ResultData, and an empty answer is
                            // replaced by a "not found" text. A minus sign is put in front, so 85
                            // shows as "-85dB".
                            string vykon = Knihovna.getStatusItem("LAST_RSSI", str_result.ResultData);
                            if (vykon.Length == 0) vykon = cLanguage.getCultureString("Polozka_LAST_RSSI_nenalezena");
                            AddText(cLanguage.getCultureString("Vykon") + ":-" + vykon + "dB", false);
                            MessageBox.Show(cLanguage.getCultureString("Vykon") + ":-" + vykon + "dB");
                            break;
                        // Signal measurement is a chain: RESET, then READ as SERVIS, then STATUS
                        // on a CALLAVIO112 read result. The chain ends with the LAST_RSSI value being
                        // shown.
                        case RedasMeter.eCommand.RESET:
                            AddText("Povel 'Reset' proveden", false);
                            // A successful RESET starts the SERVIS READ. The return skips the
                            // shared Stop below, so the chain keeps the link for its next step.
                            if (!SpustOdecet(this.str_app_all.rf_adresa, Knihovna.typ_dlg.SERVIS)) { Stop(); listBox1.Visible = false; return; }
                            return;

                        case RedasMeter.eCommand.READ:
                            // The READ result is handled by the device type it carries. CALLAVIO112
                            // continues with STATUS, and CALLAVIO112_SERVIS saves the readout to a
                            // file. Any other type falls through to the common Stop below.
                            switch (str_result.str_device.typ)
                            {
                                case (int)Knihovna.typ_dlg.CALLAVIO112:
                                    AddText(cLanguage.getCultureString("Odecet_proveden2"), false);
                                    if (!SpustStatus()) { Stop(); listBox1.Visible = false; return; }
                                    return;
                                case (int)Knihovna.typ_dlg.CALLAVIO112_SERVIS:
                                    EnabledComunication(true);
                                    // File name: the decimal rf_adresa, the date as yyyy_MM_dd,
                                    // and the 24-hour time as HH_mm_ss, in dir_servis with .txt.
                                    // For example, address 1234 read at 14:05:09 gives
                                    // 1234_<date>_14_05_09.txt.
                                    nazev_souboru = this.str_app_all.rf_adresa + "_" + DateTime.Now.ToString("yyyy_MM_dd") + "_" +
                                                    DateTime.Now.ToString("HH_mm_ss");
                                    nazev_souboru = this.str_app_all.dir_servis + nazev_souboru + ".txt";
                                    if (!Knihovna.SaveFile(nazev_souboru, str_result.ResultData))
                                    {
                                        AddText(cLanguage.getCultureString("Error_soubor") + nazev_souboru + " " +
                                                cLanguage.getCultureString("Nebyl_ulozen") + "!", false);
                                        MessageBox.Show(cLanguage.getCultureString("Error_soubor") + "\n" + nazev_souboru + "\n" +
                                                        cLanguage.getCultureString("Nebyl_ulozen") + "!");
                                    }
                                    else
                                    {
                                        AddText(cLanguage.getCultureString("Soubor") + nazev_souboru + " " +
                                                cLanguage.getCultureString("Ulozen"), false);
                                        MessageBox.Show(cLanguage.getCultureString("Odecet_proveden") + "\n" +
                                                        cLanguage.getCultureString("Soubor") + "\n" + nazev_souboru + "\n" +
                                                        cLanguage.getCultureString("Ulozen"));
                                    }
                                    break;
                            }
                            break;
                        case RedasMeter.eCommand.MOD:
                            EnabledComunication(true);
                            AddText(cLanguage.getCultureString("Povel_reinicializace"), false);
                            MessageBox.Show(cLanguage.getCultureString("Povel_reinicializace"));
                            break;
                        case RedasMeter.eCommand.SET_TIME:
                            EnabledComunication(true);
                            AddText(cLanguage.getCultureString("Povel_nastaveni_datumu_proveden"), false);
                            MessageBox.Show(cLanguage.getCultureString("Povel_nastaveni_datumu_proveden"));
                            break;
                        default:
                            Stop();
                            break;
                    }
                    // Every finished success ends here. Stop unlocks the menus and hides the list.
                    Stop();
                    listBox1.Visible = false;
                    return;
                }
                else
                {
                    // Counts consecutive failures. With OpakKom 3, failures 1 to 3 are retried and
                    // the 4th makes the count greater than 3, so the command gives up.
                    this.str_app_all.str_vyroba.pocet_pruchodu_cteni = str_app_all.str_vyroba.pocet_pruchodu_cteni + 1;

                    if (this.str_app_all.str_vyroba.pocet_pruchodu_cteni > this.str_app_all.max_pocet_pruchodu)
                    {
                        this.str_app_all.str_vyroba.pocet_pruchodu_cteni = 0;
                        switch (str_result.command)
                        {
                            case RedasMeter.eCommand.CDMA_OPEN:
                            case RedasMeter.eCommand.STATUS:
                            case RedasMeter.eCommand.READ:
                            case RedasMeter.eCommand.RESET:
                            case RedasMeter.eCommand.MOD:
                            case RedasMeter.eCommand.SET_TIME:
                                EnabledComunication(true);
                                AddText(cLanguage.getCultureString("Chyba_opakovani_povelu") + "[" + str_result.command.ToString() + "]", false);
                                MessageBox.Show(cLanguage.getCultureString("Chyba_opakovani_povelu") + "[" + str_result.command.ToString() + "]", Application.ProductName);
                                Stop(); return;
                            default:
                                Stop();
                                break;
                        }

                        Stop();
                        // When both last-result codes are -1, a hint about the USB connection is
                        // added to the error text.
                        if (str_result.intLastResultError == -1 && str_result.intLastResultReturn == -1)
                        {
                            mozne_chyby_usb = cLanguage.getCultureString("Mozne_chyby_usb");
                        }
                        MessageBox.Show(cLanguage.getCultureString("Chyba_komunikace") + mozne_chyby_usb);
                        AddText(cLanguage.getCultureString("Chyba_komunikace") + mozne_chyby_usb, false);
                        return;
                    }
                    switch (str_result.command)
                    {
                        case RedasMeter.eCommand.STATUS:
                            AddText(cLanguage.getCultureString("Chyba_povelu_status"), false);
                            AddText(cLanguage.getCultureString("Cekam") + " -   time-out " + (this.str_app_all.com_timeout / 10).ToString() + "[s]", false);
                            // The wait is shown in seconds as com_timeout / 10 and slept as
                            // com_timeout * 100 + 300 ms. For 20 that shows 2 s and waits 2300 ms.
                            // The sleep is on the form's thread, so the window does not respond
                            // during the wait.
                            System.Threading.Thread.Sleep((int)this.str_app_all.com_timeout * 100 + 300);
                            // The abort flag is read only after the wait; the resend happens only
                            // if no abort was requested.
                            if (!Abort)
                                if (SpustStatus()) return;
                            Stop();
                            return;
                        case RedasMeter.eCommand.RESET:
                            AddText(cLanguage.getCultureString("Chyba_povelu_reset"), false);
                            AddText(cLanguage.getCultureString("Cekam") + " -   time-out " + (this.str_app_all.com_timeout / 10).ToString() + "[s]", false);
                            System.Threading.Thread.Sleep((int)this.str_app_all.com_timeout * 100 + 300);
                            if (!Abort)
                                if (SpustMeasure()) return;
                            Stop();
                            return;
                        // A failed MEASURE is not retried. It is stopped, and the USB setup
                        // message is shown.
                        case RedasMeter.eCommand.MEASURE:
                            Stop();
                            AddText(cLanguage.getCultureString("Pravdepodobne_chybne_nastaven_usb"), false);
                            MessageBox.Show(cLanguage.getCultureString("Pravdepodobne_chybne_nastaven_usb"));
                            return;
                        case RedasMeter.eCommand.READ:
                        case RedasMeter.eCommand.MOD:
                        case RedasMeter.eCommand.SET_TIME:

                            switch (str_result.command)
                            {
                                case RedasMeter.eCommand.MOD:
                                    AddText(cLanguage.getCultureString("Chyba_reinicializace"), false);
                                    AddText(cLanguage.getCultureString("Cekam") + " -   time-out " + (this.str_app_all.com_timeout / 10).ToString() + "[s]", false);
                                    System.Threading.Thread.Sleep((int)this.str_app_all.com_timeout * 100 + 300);
                                    if (Abort) { Stop(); return; }
                                    // A MOD retry always sends "01", the same value the reinit
                                    // menu uses.
                                    if (!SpustSetMod(this.str_app_all.rf_adresa, "01")) { Stop(); return; }
                                    break;
                                case RedasMeter.eCommand.SET_TIME:
                                    AddText(cLanguage.getCultureString("Chyba_nastaveni_datumu"), false);
                                    AddText(cLanguage.getCultureString("Cekam") + " -   time-out " + (this.str_app_all.com_timeout / 10).ToString() + "[s]", false);
                                    System.Threading.Thread.Sleep((int)this.str_app_all.com_timeout * 100 + 300);

                                    if (Abort) { Stop(); return; }

                                    // The time is taken back from str_param.param1, where the last
                                    // SpustSetTime put it.
                                    if (!SpustSetTime(this.str_app_all.rf_adresa, str_param.param1)) { Stop(); return; }
                                    break;
                                case RedasMeter.eCommand.READ:
                                    AddText(cLanguage.getCultureString("Chyba_odectu"), false);
                                    AddText(cLanguage.getCultureString("Cekam") + " -   time-out " + (this.str_app_all.com_timeout / 10).ToString() + "[s]", false);
                                    System.Threading.Thread.Sleep((int)this.str_app_all.com_timeout * 100 + 300);
                                    if (Abort) { Stop(); return; }
                                    // Resends the read with the device type reported in the failed
                                    // result, so the retry keeps the PROGRAMING, SERVIS or CALLAVIO112
                                    // variant it started with.
                                    if (!SpustOdecet(this.str_app_all.rf_adresa, (Knihovna.typ_dlg)this.str_result.str_device.typ)) { Stop(); return; }
                                    break;
                            }

                            // Reached after a successful resend. The new attempt's result arrives
                            // in a later call.
                            if (Abort)
                            { Stop(); return; }
                            return;
                        default:
                            Stop();
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                // An exception while handling a result unlocks the menus, and the error is shown
                // and logged.
                EnabledComunication(true);
                MessageBox.Show(error.Message + " ZobrazResult", Application.ProductName);
                AddText(error.Message + " ZobrazResult", false);
            }
        }

        /// <summary>
        /// With clear set, the list is emptied first, as each command's first line does. Null or
        /// empty text then only clears. Each added line is also written to the communication log.
        /// </summary>
        private void AddText(String text, bool clear)
        {
            if (clear) listBox1.Items.Clear();
            if (text == null || text.Length == 0) return;

            listBox1.Items.Add(text);
            this.listBox1.SelectedIndex = listBox1.Items.Count - 1;
            SaveFile(text, false);
        }

        /// <summary>
        /// Shuts the link down: StopApp is called three times, with 300 ms and 500 ms pauses on the
        /// form's thread. The failure count is reset so the next command starts with full retries.
        /// </summary>
        private void Stop()
        {
            this.Abort = true;
            this.Redas.StopApp();
            this.str_app_all.str_vyroba.pocet_pruchodu_cteni = 0;
            AddText(cLanguage.getCultureString("Probiha_ukoncovani_programu"), false);
            System.Threading.Thread.Sleep(300);
            this.Redas.StopApp();
            System.Threading.Thread.Sleep(500);
            this.Redas.StopApp();
            AddText(cLanguage.getCultureString("Ukonceno"), false);
            EnabledComunication(true);
            // Lowered at the end so that the next command's first result is not treated as
            // aborted.
            this.Abort = false;
            listBox1.Visible = false;
        }

        #endregion PrivateMetod

        private void PovelyMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void nastaveníToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Configuration dialog, gated by IsValidateAction and told whether the login is an
        /// administrator. On Cancel, GetFC still copies the structures back and the check runs
        /// once. On OK the check runs before and again after GetFC.
        /// </summary>
        private void konfiguraceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Configuration p = null;
            bool spravce = false;
            try
            {
                if (!IsValidateAction(false)) return;
                spravce = TPasw.IsPaswSpravce(this.str_app_all.str_pasw_uroven.str_pasw.pasw, this.str_app_all.str_pasw_uroven.str_pasw.user);

                p = new Configuration(cLanguage);
                p.SetSpravce(spravce);
                p.SetFC(ref str_komory, ref xml, ref str_app_all, ref str_xml_record);
                if (p.ShowDialog() == DialogResult.Cancel) { return;}
                ValidaceCfgData(str_app_all.maindata, str_app_all.str_app_nahravat.nahravat_cfg, false, new IniFile(str_app_all.file_ini));
            }
            finally
            {
                if (p != null)
                {
                    p.GetFC(ref str_komory, ref xml, ref str_app_all, ref str_xml_record);
                    ValidaceCfgData(str_app_all.maindata, str_app_all.str_app_nahravat.nahravat_cfg, false, new IniFile(str_app_all.file_ini));
                    p.Dispose();
                }
            }
        }

        private void toolStripMenuItemLanguage_Click(object sender, EventArgs e)
        {
        }
    }
}
