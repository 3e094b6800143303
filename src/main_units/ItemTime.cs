using System;
using System.Globalization;
using System.Windows.Forms;
using OBNEFEN;

namespace main_units
{
    /// <summary>
    /// Asks for the date and time to set in a meter, filled in with the present time (in UTC
    /// after setUTC).
    /// </summary>
    public class ItemTime : Form
    {
        private const string format = "yyyy-MM-dd HH:mm:ss";
        private static bool utc = false;
        private static string text = "";

        private TextBox txtCas = new TextBox();

        public ItemTime(CLanguage cLanguage)
        {
            int y = 12;
            Text = cLanguage.getCultureString("Nastaveni_casu");
            Knihovna.PridejRadek(this, cLanguage.getCultureString("Datum_cas"), txtCas, ref y);
            Knihovna.PridejTlacitka(this, "OK", cLanguage.getCultureString("Zrusit"), y).Click += new EventHandler(btnOk_Click);
            Load += new EventHandler(ItemTime_Load);
        }

        public static void setUTC()
        {
            utc = true;
        }

        /// <summary>
        /// The typed date and time in the form sent to the meter, "" when it is no valid date
        /// and time.
        /// </summary>
        public static string RetText()
        {
            DateTime cas;
            if (!DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out cas)) return "";
            return cas.ToString(format, CultureInfo.InvariantCulture);
        }

        private void ItemTime_Load(object sender, EventArgs e)
        {
            txtCas.Text = (utc ? DateTime.UtcNow : DateTime.Now).ToString(format, CultureInfo.InvariantCulture);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            text = txtCas.Text.Trim();
        }
    }
}
