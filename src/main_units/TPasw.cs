/*
 * Keeps users in a flat binary file of 51-byte records: 30 bytes of UTF-8 name, 20 bytes of
 * password and one level byte, with record 0 treated as the administrator. GetListUsers reads the
 * whole file into three parallel lists, and both SearchUser overloads scan them for a matching
 * name; one returns the stored password, the other checks a typed one. The edit and erase methods
 * get the record index from SearchUser, then rewrite raw bytes at offsets of index times 51, and
 * WriteAdd appends a record. The static path is set by the constructor, so an instance must be
 * created before the static file methods are used. Except for GetListUsers, which lets exceptions
 * pass to its callers, the file methods show errors in a message box and return false or
 * TYP_ERROR.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Text;


namespace main_units
{
	/// <summary>
	/// Summary description for TPasw.
	/// </summary>
	public class  TPasw	
	{
	public enum MASKA_REZIM 
	{	
		MASKA_REZIM_SERVIS        = 0x04,
	}	
	public enum typ_dlg
	{
			TYP_SPRAVCE		=0,
			TYP_UZIVATEL    =1,
			TYP_ERROR       =2
	}
	private const int  delka_users		=30;
	private const int  delka_pasw		=20;
	private const int  delka_uroven	    =1;
	/// <summary>
	/// Record layout: name at offset 0, password at 30, level at 50, so 30+20+1 gives 51 bytes per
	/// record.
	/// </summary>
	private const int  delka_celkam		=delka_users+delka_pasw+delka_uroven;
	// A password is stored as "$" and its PBKDF2 hash, salted with the user name.
	private const string znacka_hash	="$";
	/// <summary>
	/// Changing this changes every hash, so records already stored in hashed form would no longer
	/// match.
	/// </summary>
	private const int  pocet_iteraci	=50000;
		
	/// <summary>
	/// Static and shared by all instances, so a later constructor call points every file method at
	/// the new path.
	/// </summary>
	public  static string	file;
			
		public TPasw(string soubor)
		{
		   	file  = soubor;
		}

        /// <summary>
        /// Changes only the level byte of an existing user and leaves the name and password bytes
        /// as they are. Example: index 2 puts the level at 2*51+50 = 152.
        /// </summary>
        public static bool EditWrite(string user, byte uroven)
        {
            string pasw = "";
            byte lUroven = 0;
            int polozka = -1;
            try {
                SearchUser(user, ref pasw, ref lUroven, ref polozka);
                if (polozka == -1) return false;
                // The whole file is read into memory and written back with FileMode.Create, which
                // truncates it first, so the length stays the same and only the changed bytes
                // differ.
                byte[] table = new byte[new FileInfo(file).Length];
                using (var fs = new FileStream(file, FileMode.Open))
                    fs.Read(table, 0, table.Length);
                table[polozka * delka_celkam + delka_celkam - 1] = uroven;
                using (var fs = new FileStream(file, FileMode.Create))
                    fs.Write(table, 0, table.Length);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Stores the hash of the new password and the new level for an existing user; the name
        /// bytes stay unchanged, and an unknown name returns false.
        /// </summary>
        public static bool EditWrite(string user, string pasw, byte uroven)
        {
            int polozka = -1;
            string lPasw = "";
            byte lUroven = 0;
            try
            {
                SearchUser(user, ref lPasw, ref lUroven, ref polozka);
                if (polozka == -1) return false;
                byte[] table = new byte[new FileInfo(file).Length];
                using (var fs = new FileStream(file, FileMode.Open))
                    fs.Read(table, 0, table.Length);
                int polozka_tbl = polozka * delka_celkam + delka_users;
                int pasw_pos = 0;
                // The hash is always 20 characters ("$" plus 19 Base64 characters), so it fills
                // the field exactly; the zero branch below only pads a shorter string.
                pasw = HashPasw(user, pasw);

                // Writes the 20 password bytes from index*51+30 through index*51+49.
                while (polozka_tbl < polozka * delka_celkam + delka_users + delka_pasw)
                {
                    if (pasw_pos >= pasw.Length)
                        table[polozka_tbl] = 0;
                    else
                        table[polozka_tbl] = (byte)pasw[pasw_pos];
                    polozka_tbl++;
                    pasw_pos++;
                }
                table[polozka * delka_celkam + delka_celkam - 1] = uroven;
                using (var fs = new FileStream(file, FileMode.Create))
                    fs.Write(table, 0, table.Length);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Removes a record by rewriting the file without its 51 bytes. Index 0, the administrator,
        /// is never erased, and an unknown name returns false.
        /// </summary>
        public static bool EraseItem(string user)
        {
            int polozka = -1;
            string pasw = "";
            byte lUroven = 0;
            try {
                SearchUser(user, ref pasw, ref lUroven, ref polozka);
                if (polozka == -1 || polozka == 0) return false;
                byte[] oldTable = new byte[new FileInfo(file).Length];
                using (var fs = new FileStream(file, FileMode.Open))
                    fs.Read(oldTable, 0, oldTable.Length);
                byte[] newTable = new byte[oldTable.Length - delka_celkam];
                // The copy skips the 51 bytes that start at index*51. Example: with three records
                // (153 bytes), erasing index 1 moves i from 51 to 102, leaving a 102-byte file
                // with records 0 and 2.
                for (int i = 0, j = 0; ((i < oldTable.Length) && (j < newTable.Length)); i++, j++) {
                    if (polozka * delka_celkam == i) i += delka_celkam;
                    newTable[j] = oldTable[i];
                }
                using (var fs = new FileStream(file, FileMode.Create))
                    fs.Write(newTable, 0, newTable.Length);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a record without checking for an existing name, so a duplicate name is written;
        /// the SearchUser overload without a password returns only the first match.
        /// </summary>
        public static bool WriteAdd(string user, string pasw, byte uroven)
        {
            FileStream fs = null;
            byte[] newTable;
            try {
                newTable = new byte[delka_celkam];

                for (int i = 0; i < newTable.Length; i++) newTable[i] = 0;
                int array_meze = 0;
                byte[] jmeno = Encoding.UTF8.GetBytes(user);
                pasw = HashPasw(user, pasw);
                // Names longer than 30 UTF-8 bytes are cut at 30 bytes. Shorter names keep the
                // zero padding, which StrBezNul strips on reading.
                while ((array_meze < jmeno.Length) && (array_meze < delka_users)) {
                    newTable[array_meze] = jmeno[array_meze];
                    array_meze++;
                }

                // Hash characters are Base64 or "$", all ASCII, so casting each one to a byte
                // loses nothing.
                for (int i = delka_users, k = 0; (k < pasw.Length && (i < delka_users + delka_pasw) && i < newTable.Length - delka_uroven); i++, k++)
                    newTable[i] = (byte)pasw[k];

                newTable[newTable.Length - 1] = uroven;
                // FileMode.Append creates the file if it is missing, so the first record added
                // becomes record 0, the administrator.
                fs = new FileStream(file, FileMode.Append);
                fs.Write(newTable, 0, newTable.Length);
                fs.Flush();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally {
                if (fs != null)
                    fs.Close();
            }
            return true;
        }
        
        /// <summary>
        /// pasw is the typed password or the password as the file holds it: SpustDlgHesel
        /// leaves the stored form after the administrator's login.
        /// </summary>
        public static bool IsPaswSpravce(string pasw, string user)
        {
            ArrayList list_users = new ArrayList(), list_pasw = new ArrayList(), list_uroven = new ArrayList();
            try
            {
                typ_dlg res = GetListUsers(ref list_users, ref list_pasw, ref list_uroven);
                if (res == typ_dlg.TYP_ERROR) return false;
                // Only record 0 is compared, so the result is true only for the administrator's
                // name.
                string us = new string((char[])list_users[0]);
                us = StrBezNul(us);
                if (us != user) return false;
                us = new string((char[])list_pasw[0]);
                us = StrBezNul(us);
                // Comparing with both the raw string and its hash accepts the stored form, a typed
                // password against a hashed record and a typed password against a plain record.
                if (us != pasw && us != HashPasw(user, pasw)) return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        
		/// <summary>
		/// Looks up a name without checking a password and returns the stored password field (hash
		/// or plain), the level and the index: TYP_SPRAVCE for index 0, TYP_UZIVATEL for any other.
		/// When no name matches it returns TYP_ERROR and leaves pasw and polozka as the caller set
		/// them, which is why callers start polozka at -1.
		/// </summary>
		public static typ_dlg SearchUser(string user, ref string pasw, ref byte uroven, ref int polozka)
		{
		    ArrayList	list_users = new ArrayList(),	list_pasw = new ArrayList(), list_uroven = new ArrayList();
		    uroven = 0;
            try
            {
                typ_dlg res = GetListUsers(ref list_users, ref list_pasw, ref list_uroven);
                if (res == typ_dlg.TYP_ERROR)
                {
                    pasw = "";
                    return res;
                }
                for (int i = 0; i < list_users.Count; i++)
                {
                    string us = new string((char[])list_users[i]);
                    us = StrBezNul(us);
                    if (us == user)
                    {
                        us = new string((char[])list_pasw[i]);
                        pasw = StrBezNul(us);
                        uroven = (byte)list_uroven[i];
                        polozka = i;
                        if (i == 0) return typ_dlg.TYP_SPRAVCE;
                        return typ_dlg.TYP_UZIVATEL;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                uroven = 0;
                pasw = "";
                return typ_dlg.TYP_ERROR;
            }
            return typ_dlg.TYP_ERROR;
        }
		/// <summary>
		/// Checks a typed password. A record whose name matches but whose password does not is
		/// passed over and the scan goes on to later records, returning TYP_ERROR if none fits.
		/// </summary>
		public static TPasw.typ_dlg SearchUser(string user,string pasw, ref byte uroven, ref int polozka)
		{
			ArrayList	list_users =new ArrayList(),
						list_pasw  =new ArrayList(),
						list_uroven=new ArrayList();

            uroven = 0;
            try
            {
                typ_dlg res = GetListUsers(ref list_users, ref list_pasw, ref list_uroven);
                if (res == typ_dlg.TYP_ERROR) return res;
                for (int i = 0; i < list_users.Count; i++)
                {
                    string us = new string((char[])list_users[i]);
                    us = StrBezNul(us);
                    if (us == user)
                    {
                        us = new string((char[])list_pasw[i]);
                        us = StrBezNul(us);
                        // A record written before the passwords were hashed holds the password itself.
                        if (us == (us.StartsWith(znacka_hash) ? HashPasw(user, pasw) : pasw))
                        {
                            uroven = (byte)list_uroven[i];
                            polozka = i;
                            if (i == 0) return typ_dlg.TYP_SPRAVCE;
                            return typ_dlg.TYP_UZIVATEL;
                        }
                    }
                }
            }
                
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                uroven = 0;
                return typ_dlg.TYP_ERROR;
            }
            return TPasw.typ_dlg.TYP_ERROR;
		}
		/// <summary>
		/// PBKDF2 with SHA-256 and 50000 iterations, salted with the name padded to 30 characters.
		/// The 15 derived bytes give exactly 20 Base64 characters with no padding; the first 19
		/// follow the "$" marker, making the 20 characters of the password field.
		/// </summary>
		private static string HashPasw(string user, string pasw)
		{
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(pasw, Encoding.UTF8.GetBytes(user.PadRight(delka_users)), pocet_iteraci, HashAlgorithmName.SHA256))
				return znacka_hash + Convert.ToBase64String(kdf.GetBytes(15)).Substring(0, delka_pasw - znacka_hash.Length);
		}
		/// <summary>
		/// Cuts the string at its first NUL character; Remove(i) drops everything from i onward, so
		/// the loop ends there. Example: "ab\0\0" becomes "ab".
		/// </summary>
		public static string StrBezNul(string str)
		{
			for (int i=0;i<str.Length;i++)
				if (str[i]==0) str=str.Remove(i);	
			return str;
		}
		/// <summary>
		/// Fills three parallel lists (name characters, password characters, level byte), clearing
		/// them first so they hold only this file's records. Returns TYP_ERROR for a missing or
		/// empty file, TYP_SPRAVCE for exactly one record and TYP_UZIVATEL for more.
		/// </summary>
		public static typ_dlg GetListUsers(ref ArrayList list_users,ref ArrayList list_pasw,ref ArrayList list_uroven)
		{
		    byte[]	table;
			char[]	name;
			char[]  pasw;
            FileStream	fs = null;
            try
            {
                list_users.Clear();
                list_pasw.Clear();
                list_uroven.Clear();

                if (!File.Exists(file)) return typ_dlg.TYP_ERROR;
                table = new byte[new FileInfo(file).Length];
                fs = new FileStream(file, FileMode.Open);
                fs.Read(table, 0, table.Length);
                if (table.Length == 0) return typ_dlg.TYP_ERROR;

                int polozka = 0, i = 0;
                while (i < table.Length)
                {
                    name = new char[delka_users];
                    pasw = new char[delka_pasw];
                    try
                    {
                        // Strict decoding throws on invalid UTF-8, which sends the name to the
                        // byte-per-character fallback. Zero padding decodes to NUL characters,
                        // which StrBezNul later strips.
                        name = new UTF8Encoding(false, true).GetChars(table, i, delka_users);
                    }
                    catch (ArgumentException)
                    {
                        // A name written before the names were kept in UTF-8 has a byte a character.
                        for (int j = i, k = 0; j < i + delka_users; j++, k++)
                        {
                            name[k] = (char)table[j];
                        }
                    }
                    list_users.Add(name);

                    for (int j = i + delka_users, k = 0; j < i + delka_users + delka_pasw; j++, k++)
                    {
                        // Password bytes are widened one to one, matching the writers, which store
                        // each character as one byte.
                        pasw[k] = (char)table[j];
                    }
                    list_pasw.Add(pasw);

                    list_uroven.Add(table[i + delka_users + delka_pasw]);

                    polozka++;
                    // Records start at multiples of 51, so index 2 starts at byte 102.
                    i = polozka * delka_celkam;
                }
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }

			switch(list_users.Count)
			{
				case 0	:return TPasw.typ_dlg.TYP_ERROR;
				case 1	:return TPasw.typ_dlg.TYP_SPRAVCE;
				default	:return TPasw.typ_dlg.TYP_UZIVATEL;							
			}
		}
	}
}
