/*
 * A one-field input dialog that is set up after construction. SetEnvironment adds the label, field
 * and buttons for the chosen typ, and RetCislo returns the field's text.
 */
using System;
using System.Windows.Forms;
using OBNEFEN;

namespace main_units
{
    public enum typ_dlg_edit
    {
        TYP_RF
    }

    /// <summary>
    /// A dialog with one field. TYP_RF asks for a meter's RF address in decimal.
    /// </summary>
    public class EditBox : Form
    {
        private TextBox txtCislo = new TextBox();
        /// <summary>
        /// Because y is a field, each call to SetEnvironment adds rows below those of an earlier
        /// call.
        /// </summary>
        private int y = 12;

        public void SetEnvironment(typ_dlg_edit typ, CLanguage cLanguage)
        {
            switch (typ)
            {
                case typ_dlg_edit.TYP_RF:
                    Text = cLanguage.getCultureString("Adresa_meridla");
                    Knihovna.PridejRadek(this, cLanguage.getCultureString("RF_adresa_dec"), txtCislo, ref y);
                    Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zrusit"), y);
                    break;
            }
        }

        /// <summary>
        /// The text is returned as typed and unchecked, so the caller must parse it.
        /// </summary>
        public string RetCislo()
        {
            return txtCislo.Text;
        }
    }
}
