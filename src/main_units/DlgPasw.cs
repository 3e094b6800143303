/*
 * Manages the users in the password file through TPasw's static methods. SetFile must be called
 * with the path before the dialog is shown. On Load, and after each add, change or delete,
 * ZobrazUzivatele rereads the file and lists each user followed by a tab and the level. Picking a
 * line copies the name and level into the fields, which the buttons then act on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using OBNEFEN;

namespace main_units
{
    /// <summary>
    /// The administrator's user management over the password file: list, add, change the
    /// password and level, delete.
    /// </summary>
    public class DlgPasw : Form
    {
        private static string file = "";

        private CLanguage cLanguage;
        private ListBox listUsers = new ListBox();
        private TextBox txtUser = new TextBox();
        private TextBox txtPasw = new TextBox();
        private NumericUpDown numUroven = new NumericUpDown();

        public DlgPasw(CLanguage cLanguage)
        {
            this.cLanguage = cLanguage;
            // The rows start at 160, below the list that spans 10 to 150.
            int y = 160;
            Text = cLanguage.getCultureString("Hesel");
            listUsers.SetBounds(10, 10, 415, 140);
            listUsers.SelectedIndexChanged += new EventHandler(listUsers_SelectedIndexChanged);
            Controls.Add(listUsers);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Uzivatel"), txtUser, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Heslo"), txtPasw, ref y);
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Uroven"), numUroven, ref y);
            txtPasw.PasswordChar = '*';
            // A maximum of 255 keeps the value within the byte casts used by the buttons.
            numUroven.Maximum = 255;
            numUroven.Value = (byte)TPasw.MASKA_REZIM.MASKA_REZIM_SERVIS;
            PridejTlacitko("Pridat", 10, y, btnPridat_Click);
            PridejTlacitko("Zmenit", 95, y, btnZmenit_Click);
            PridejTlacitko("Smazat", 180, y, btnSmazat_Click);
            Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zavrit"), y + 30);
            // SetFile follows the constructor, so the list is filled when the dialog opens.
            Load += delegate { ZobrazUzivatele(); };
        }

        public static void SetFile(string soubor)
        {
            file = soubor;
            new TPasw(soubor);
        }

        private void PridejTlacitko(string text, int x, int y, EventHandler click)
        {
            Button btn = new Button { Text = cLanguage.getCultureString(text), Location = new Point(x, y + 8) };
            btn.Click += click;
            Controls.Add(btn);
        }

        private void ZobrazUzivatele()
        {
            ArrayList list_users = new ArrayList(), list_pasw = new ArrayList(), list_uroven = new ArrayList();
            new TPasw(file);
            TPasw.GetListUsers(ref list_users, ref list_pasw, ref list_uroven);
            listUsers.Items.Clear();
            for (int i = 0; i < list_users.Count; i++)
                listUsers.Items.Add(TPasw.StrBezNul(new string((char[])list_users[i])) + "\t" + list_uroven[i]);
        }

        private void Vysledek(bool ok)
        {
            if (!ok) MessageBox.Show(cLanguage.getCultureString("Operace_se_nezdarila"));
            // The password field is cleared after each operation, whether it succeeded or not, so
            // a following Zmenit changes only the level unless a new password is typed.
            txtPasw.Text = "";
            ZobrazUzivatele();
        }

        private void listUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listUsers.SelectedIndex < 0) return;
            string[] polozka = listUsers.SelectedItem.ToString().Split('\t');
            txtUser.Text = polozka[0];
            // byte.Parse reads back the level written after the tab.
            numUroven.Value = byte.Parse(polozka[1]);
        }

        private void btnPridat_Click(object sender, EventArgs e)
        {
            Vysledek(TPasw.WriteAdd(txtUser.Text, txtPasw.Text, (byte)numUroven.Value));
        }

        private void btnZmenit_Click(object sender, EventArgs e)
        {
            // With the password left empty only the level changes.
            if (txtPasw.Text.Length == 0)
                Vysledek(TPasw.EditWrite(txtUser.Text, (byte)numUroven.Value));
            else
                Vysledek(TPasw.EditWrite(txtUser.Text, txtPasw.Text, (byte)numUroven.Value));
        }

        private void btnSmazat_Click(object sender, EventArgs e)
        {
            // Deletes by whatever name is in txtUser, which need not come from the list.
            Vysledek(TPasw.EraseItem(txtUser.Text));
        }
    }
}
