/*
 * Asks for a user name and password and keeps them in static fields, so callers read them with
 * GetUser and GetPasw after the dialog closes. SetFile must be called first with the password file
 * path. OK also asks TPasw for the user list and, when that returns TYP_ERROR, adds the typed pair
 * at MASKA_REZIM_SERVIS.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using OBNEFEN;

namespace main_units
{
    /// <summary>
    /// The login dialog. While the password file holds no user, OK makes the typed pair the
    /// administrator, the first record of the file.
    /// </summary>
    public class DlgHeslaProsta : Form
    {
        /// <summary>
        /// These are static, so they are shared by every instance and outlive the dialog.
        /// </summary>
        private static string file = "";
        private static string user = "";
        private static string pasw = "";

        private TextBox txtUser = new TextBox();
        private TextBox txtPasw = new TextBox();

        public DlgHeslaProsta(CLanguage cLanguage)
        {
            int y = 12;
            Text = cLanguage.getCultureString("Prihlaseni");
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Uzivatel"), txtUser, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Heslo"), txtPasw, ref y);
            txtPasw.PasswordChar = '*';
            Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zrusit"), y).Click += new EventHandler(btnOk_Click);
        }

        public static void SetFile(string soubor)
        {
            file = soubor;
        }

        public static string GetUser()
        {
            return user;
        }

        public static string GetPasw()
        {
            return pasw;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Stored only on OK, so Cancel leaves the previous values.
            user = txtUser.Text;
            pasw = txtPasw.Text;
            ArrayList list_users = new ArrayList(), list_pasw = new ArrayList(), list_uroven = new ArrayList();
            // TPasw is constructed with the file before its static calls, the same order DlgPasw
            // uses.
            new TPasw(file);
            if (TPasw.GetListUsers(ref list_users, ref list_pasw, ref list_uroven) == TPasw.typ_dlg.TYP_ERROR)
                TPasw.WriteAdd(user, pasw, (byte)TPasw.MASKA_REZIM.MASKA_REZIM_SERVIS);
        }
    }
}
