/*
 * Writes two kinds of XML file: a one-off result report built from a TreeView, and an ongoing log
 * that grows one entry per call. The two static methods take the tree's root nodes from index 1
 * on, split each node's status text at its first colon, and write an OK group followed by an ERROR
 * group. An instance keeps only the path of the log file. Calling SetSouborXml with five arguments
 * either creates the file's MODUL_LOG skeleton or updates the last-user stamp in an existing file.
 * After that, each write reloads the file, checks its "ver" attribute, appends to the LOGIN or
 * RECORDS section, and saves the whole document again.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using main_units;

namespace Ralrefen
{
    public class vyrobaXml
    {
        /// <summary>
        /// Path of the log file used by every instance method. No XmlDocument is cached between
        /// calls, so each method loads this file fresh and saves it back.
        /// </summary>
        private string soubor_xml;
        /// <summary>
        /// Value written as the "ver" attribute of MODUL_LOG when a new log is created. Validate
        /// reads that attribute back and rejects the file if it is missing.
        /// </summary>
        private string akt_verse;

        /// <summary>
        /// Only stores the path. The file is neither read nor created until the five-argument
        /// SetSouborXml or a write method runs.
        /// </summary>
        public vyrobaXml(string soubor)
        {
            soubor_xml = soubor;
            akt_verse = "1.2";
        }

        /// <summary>
        /// Replaces the path only. Unlike the five-argument overload, it does not create the file
        /// or update the HEAD stamp, so later writes fail validation if no valid log exists at the
        /// new path.
        /// </summary>
        public void SetSouborXml(string soubor)
        {
            soubor_xml = soubor;
        }

       /// <summary>
       /// Writes Result(modul) containing an OK group and then an ERROR group, each holding VC
       /// elements with an id taken from the node text and a Status child. The status of root node
       /// i is read from the text of its third child (Nodes[2]). Returns false on an empty tree, on
       /// a status without a colon, or after showing an exception message.
       /// </summary>
       public static bool SaveFileResultAdresa(TreeView tree, string file, string modul) // ulozeni xml souboru pro adresy
        {
            string err;
            int x;
            XmlTextWriter writer = null;

            try
            {

                // An empty tree returns false before the target file is deleted or created.
                if (tree.Nodes.Count <= 0) return false;


                if (File.Exists(file) || file == "")
                {
                    File.Delete(file);
                }
                writer = new XmlTextWriter(file, Encoding.UTF8);

                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Result");
                writer.WriteAttributeString("modul", modul);
                // First pass: only nodes whose status equals the text of enum_kody.OK. The same
                // nodes are scanned again below, so each node lands in exactly one of the two
                // groups.
                writer.WriteStartElement((Knihovna.enum_kody.OK).ToString()); // napsat vsechny kody co prosly
                int i;
                // The loop starts at 1, so root node 0 never appears in the output.
                for (i = 1; i < tree.Nodes.Count; i++)
                {
                    if ((x = tree.Nodes[i].Nodes[2].Text.IndexOf(":", 0)) == -1) return false;
                    // Takes everything after the first colon. For example, "Stav:OK" has x = 4 and
                    // length 7, giving Substring(5, 2) = "OK". A text of "Stav: OK" yields " OK",
                    // which does not equal OK and therefore goes to the ERROR group.
                    err = tree.Nodes[i].Nodes[2].Text.Substring(x + 1, tree.Nodes[i].Nodes[2].Text.Length - x - 1);
                    if (err == (Knihovna.enum_kody.OK).ToString())
                    {
                        writer.WriteStartElement("VC");
                        writer.WriteAttributeString("id", tree.Nodes[i].Text);
                        writer.WriteStartElement("Status");
                        writer.WriteString(err);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                // Second pass over the same nodes. Any status other than OK, including an empty
                // one from a text that ends in a colon, is written here.
                writer.WriteStartElement((Knihovna.enum_kody.ERROR).ToString());// napsat vse co neprosly
                for (i = 1; i < tree.Nodes.Count; i++)
                {
                    // A missing colon found here returns false after the OK group has already been
                    // written, so the file on disk stays incomplete.
                    if ((x = tree.Nodes[i].Nodes[2].Text.IndexOf(":", 0)) == -1) return false;
                    err = tree.Nodes[i].Nodes[2].Text.Substring(x + 1, tree.Nodes[i].Nodes[2].Text.Length - x - 1);
                    if (err != (Knihovna.enum_kody.OK).ToString())
                    {
                        writer.WriteStartElement("VC");
                        writer.WriteAttributeString("id", tree.Nodes[i].Text);
                        writer.WriteStartElement("Status");
                        writer.WriteString(err);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                // Also on a status without a colon or an error, so that the file is not left open.
                if (writer != null) writer.Close();
            }
            return true;
        }

        /// <summary>
        /// Same report layout as SaveFileResultAdresa, plus a leading Ref_kus element. Root node 1
        /// supplies the reference status from its third child. The listed items start at root node
        /// 2 and take their status from their fifth child (Nodes[4]). Node 0 is skipped and node 1
        /// appears only under Ref_kus. The tree therefore needs at least two root nodes; with
        /// fewer, the index access throws and the catch returns false.
        /// </summary>
        public static bool SaveFileResult(TreeView tree, string file, string modul) // ulozeni xml souboru 
        {
            string err;
            int x;
            XmlTextWriter writer = null;

            try
            {

                if (tree.Nodes.Count <= 0) return false;


                if (File.Exists(file) || file=="")
                {
                    File.Delete(file);
                }
                writer = new XmlTextWriter(file, Encoding.UTF8);

                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Result");
                writer.WriteAttributeString("modul", modul);
                writer.WriteStartElement("Ref_kus");
                    writer.WriteStartElement("Status");
                    // The reference status is written without comparing it to OK. A missing colon
                    // here returns false while Result and Ref_kus/Status are still open.
                    if ((x = tree.Nodes[1].Nodes[2].Text.IndexOf(":", 0)) == -1) return false;
                    err = tree.Nodes[1].Nodes[2].Text.Substring(x + 1, tree.Nodes[1].Nodes[2].Text.Length - x - 1);
                    writer.WriteString(err);
                    writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement((Knihovna.enum_kody.OK).ToString()); // napsat vsechny kody co prosly
                int i;
                // Items from index 2 onward are tested against OK exactly as in the address
                // variant, but they read child 4 instead of child 2.
                for (i = 2; i < tree.Nodes.Count; i++)
                {
                    if ((x = tree.Nodes[i].Nodes[4].Text.IndexOf(":", 0)) == -1) return false;
                    err = tree.Nodes[i].Nodes[4].Text.Substring(x + 1, tree.Nodes[i].Nodes[4].Text.Length - x - 1);
                    if (err == (Knihovna.enum_kody.OK).ToString())
                    {
                        writer.WriteStartElement("VC");
                        writer.WriteAttributeString("id", tree.Nodes[i].Text);
                        writer.WriteStartElement("Status");
                        writer.WriteString(err);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteStartElement((Knihovna.enum_kody.ERROR).ToString());// napsat vse co neprosly
                for (i = 2; i < tree.Nodes.Count; i++)
                {
                    if ((x = tree.Nodes[i].Nodes[4].Text.IndexOf(":", 0)) == -1) return false;
                    err = tree.Nodes[i].Nodes[4].Text.Substring(x + 1, tree.Nodes[i].Nodes[4].Text.Length - x - 1);
                    if (err != (Knihovna.enum_kody.OK).ToString())
                    {
                        writer.WriteStartElement("VC");
                        writer.WriteAttributeString("id", tree.Nodes[i].Text);
                        writer.WriteStartElement("Status");
                        writer.WriteString(err);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                // Also on a status without a colon or an error, so that the file is not left open.
                if (writer != null) writer.Close();
            }
            return true;
        }

        /// <summary>
        /// nastavi soubor a vytvori jeho pripadnou strukturu
        /// </summary>
        /// <param name="soubor">soubor xml</param>
        public void SetSouborXml(string soubor,byte [] data_cfg,string device,string user,bool logovat)
        {
            // With logging off, nothing happens at all. Even soubor_xml stays unchanged, so later
            // calls use the previous path.
            if (logovat == false) return;

            soubor_xml = soubor;

            // A missing file gets the full skeleton from SetNewLog. An existing file only has
            // HEAD/last_user rewritten by EditHead; its records are kept.
            if (!File.Exists(soubor_xml))
            {
                SetNewLog(device,user);
                return;
            }

            EditHead(user);

        }


        /// <summary>
        /// Loads the log into the caller's doc and appends a user element under MODUL_LOG/LOGIN
        /// with name and time attributes. It does not save; WriteRecordsLogin saves the same doc
        /// afterwards, so both calls must share one XmlDocument.
        /// </summary>
        private bool WriteLogin(Knihovna.STR_XML_RECORD record, XmlDocument doc)
        {
            XmlNode node,children;
            XmlAttribute att;

            try
            {
                doc.Load(soubor_xml);

                // A file without a LOGIN element gives null here. AppendChild below then throws,
                // and the catch turns that into false.
                children = doc.SelectSingleNode("MODUL_LOG/LOGIN");
                node = doc.CreateNode(XmlNodeType.Element, "user", null); // novy uzel

                att = doc.CreateAttribute("name");
                // A password level of 0 is logged with the OK/ERROR enum's ERROR text in place of
                // a user name.
                if (record.pasw.uroven == 0)
                    att.Value = (Knihovna.enum_kody.ERROR).ToString();
                else
                    att.Value = record.pasw.str_pasw.user;
                node.Attributes.Append(att);


                att = doc.CreateAttribute("time");
                // Formatted with the current culture, unlike the fixed pattern used for record
                // timestamps in SetRecords.
                att.Value = DateTime.Now.ToString();
                node.Attributes.Append(att);

                children.AppendChild(node);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends one login entry. Any action other than LOGIN returns false without saving, so
        /// the file is untouched.
        /// </summary>
        public bool WriteRecordsLogin(Knihovna.STR_XML_RECORD record, bool logovat)
        {
            XmlDocument doc = new XmlDocument();

            // Logging off counts as success, so callers cannot tell a skipped write from a real
            // one.
            if (logovat == false) return true;

            try
            {
                // Validate loads the file once just to check "ver"; WriteLogin then loads it a
                // second time into doc.
                if (Validate().Length == 0) return false;

                switch (record.akce)
                {
                case Knihovna.typ_dlg.LOGIN:
                    if (WriteLogin(record, doc) == false) return false;
                        break;
                    default:
                        return false;
                }

                // Saving the whole document rewrites the file with the appended login included.
                doc.Save(soubor_xml);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// zapsat  zaznam uc celniku nebo uc kodu
        /// </summary>
        /// <param name="record">data jednoho zaznamu</param>
        ///  <param name="logovat">zapisovat </param>
        /// <returns>true/false</returns>
        public bool WriteRecords(Knihovna.STR_XML_RECORD record,bool logovat,Knihovna.typ_dlg typ)
        {
            XmlDocument doc = new XmlDocument();

            // Disabled logging returns true without touching the file, as in WriteRecordsLogin.
            if (logovat == false) return true;

            try
            {
                if (Validate().Length == 0) return false;

                 doc.Load(soubor_xml);
                
                XmlNode node, child;
                string query; // dotaz

                // XPath for the address group. For example, RF_adresa "A1" gives
                // //RECORDS/RF_adress[@rf='A1'], which matches at any depth below any RECORDS
                // element.
                query = "//RECORDS/RF_adress"+ "[" + "@rf" + "='" + record.RF_adresa + "']";
            
                XmlNodeList xRodic = doc.SelectNodes(query); // vybrani rf adres
                // Records are grouped per RF address: an existing group is reused, and only its
                // first match receives the new entry.
                if (xRodic.Count > 0)
                {
                    node = xRodic.Item(0);
                }
                else
                {
                    // The parent for a new group is looked up by an absolute path, so it must be
                    // the RECORDS element that SetNewLog creates.
                    child = doc.SelectSingleNode("MODUL_LOG/RECORDS");
                    if ((node = SetRecords(record.RF_adresa, doc)) == null)
                    {
                        MessageBox.Show("Error writing RECORDS[vyrobaxmlTORBEREN.cs]");
                        return false;
                    }

                    // The new group is attached before it is filled. If SetRecords fails, nothing
                    // is saved, so the empty group never reaches disk.
                    child.AppendChild(node);

                }


                if (!SetRecords(record, doc, node))
                {
                    MessageBox.Show("Error writing RECORDS[vyrobaxmlTORBEREN.cs]");
                    return false;
                }

                
                // The file is saved only after the whole record has been built.
                doc.Save(soubor_xml);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds write_data with a CDATA child holding data_reconfig as uppercase hex. Null or
        /// empty data leaves the CDATA node empty, but it is still attached.
        /// </summary>
        XmlNode CreateWriteRecongigData(Knihovna.STR_XML_RECORD record,XmlDocument doc)
        {
            XmlNode node,tmp;
            string data="";
            
            try
            {
                node = doc.CreateNode(XmlNodeType.Element, "write_data", null);
                tmp = doc.CreateNode(XmlNodeType.CDATA, "data", null);
                if (record.data_reconfig != null && record.data_reconfig.Length > 0)
                {
                    for (int i = 0; i < record.data_reconfig.Length; i++)
                    {
                        // A CRLF is added before every 16th byte, including the first. For
                        // example, 20 bytes produce CRLF, 32 hex characters, CRLF, then 8 hex
                        // characters; bytes {0x0A, 0xFF} alone give CRLF followed by "0AFF".
                        if (i % 16 == 0) data += "\r\n";
                        data += String.Format("{0:X2}", record.data_reconfig[i]);
                    }
                    tmp.InnerText = data;
                }
                node.AppendChild(tmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }


            return node;
        }

        /// <summary>
        /// Builds write_data whose CDATA text is list_dat_write joined line by line. The element
        /// name is the same as in CreateWriteRecongigData; the content differs.
        /// </summary>
        XmlNode CreateWriteRfData(Knihovna.STR_XML_RECORD record,XmlDocument doc)
        {
            XmlNode node,tmp;
            string data="";

           try
           {

                node = doc.CreateNode(XmlNodeType.Element, "write_data", null);
            
                tmp = doc.CreateNode(XmlNodeType.CDATA, "data", null);


                if (record.list_dat_write != null && record.list_dat_write.Count > 0)
                {
                    for (int i = 0; i < record.list_dat_write.Count; i++)
                    {
                        // Every entry, including the last, is followed by CRLF. For example,
                        // {"a","b"} becomes "a\r\nb\r\n".
                        data = data + record.list_dat_write[i] + "\r\n";
                    }
                    tmp.InnerText = data;
                }
                node.AppendChild(tmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }


            return node;

        }

        /// <summary>
        /// Builds Results from record.result. Recorded_SN and Consumption are always present; the
        /// other two children appear only for steps the record actually requested.
        /// </summary>
        XmlNode CreateResults(Knihovna.STR_XML_RECORD record, XmlDocument doc)
        {
            XmlNode node,tmp;


           try
           {

                node = doc.CreateNode(XmlNodeType.Element, "Results", null);

                tmp = doc.CreateNode(XmlNodeType.Element, "Recorded_SN", null);
                tmp.InnerText = record.result.rewn.ToString();
                node.AppendChild(tmp);

                tmp = doc.CreateNode(XmlNodeType.Element, "Consumption", null);
                tmp.InnerText = record.result.setcon.ToString();
                node.AppendChild(tmp);

                // Recorded_data and Re-initialization are each gated by the same flag that
                // CreateParametersData writes, so Parameters and Results stay in step.
                if (record.nahrat_cfg)
                {
                    tmp = doc.CreateNode(XmlNodeType.Element, "Recorded_data", null);
                    tmp.InnerText = record.result.cfg.ToString();
                    node.AppendChild(tmp);
                }

                if (record.reinicializace)
                {
                    tmp = doc.CreateNode(XmlNodeType.Element, "Re-initialization", null);
                    tmp.InnerText = record.result.reinicializace.ToString();
                    node.AppendChild(tmp);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }


            return node;
        }

        /// <summary>
        /// Builds Parameters describing the request: serial number, consumption, whether
        /// configuration was uploaded, and whether re-initialization was requested.
        /// </summary>
        XmlNode CreateParametersData(Knihovna.STR_XML_RECORD record,XmlDocument doc)
        {
            XmlNode node;
            XmlNode tmp;

            try
            {
                node = doc.CreateNode(XmlNodeType.Element, "Parameters", null);

                tmp = doc.CreateNode(XmlNodeType.Element, "Serial_number", null);
                tmp.InnerText = record.VC;
                node.AppendChild(tmp);

                tmp = doc.CreateNode(XmlNodeType.Element, "Consumption", null);
                // The unit suffix is appended to whatever text spotreba gives, so a value of 12 is
                // stored as "12m3".
                tmp.InnerText = record.spotreba+"m3";
                node.AppendChild(tmp);

                tmp = doc.CreateNode(XmlNodeType.Element, "Upload_configuration", null);
                tmp.InnerText = record.nahrat_cfg.ToString();
                node.AppendChild(tmp);
                // Data is nested inside Upload_configuration, next to its "True" text, giving an
                // element that holds both text and a child element.
                if (record.nahrat_cfg)
                {
                    XmlNode children = doc.CreateNode(XmlNodeType.Element, "Data", null);
                    children.InnerText = record.data_cfg;
                    tmp.AppendChild(children);
                }



                tmp = doc.CreateNode(XmlNodeType.Element, "Re-initialization", null);
                tmp.InnerText = record.reinicializace.ToString();
                node.AppendChild(tmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            
            return node;
        }


       /// <summary>
       /// Same as CreateWriteRfData but reads list_dat_read and names the element read_data. Every
       /// line ends with CRLF, and an empty list gives an empty CDATA node.
       /// </summary>
       XmlNode CreateReadRfData(Knihovna.STR_XML_RECORD record,XmlDocument doc)
       {
           XmlNode node,tmp;
           string data="";

          try
          {

            node = doc.CreateNode(XmlNodeType.Element, "read_data", null);

            tmp = doc.CreateNode(XmlNodeType.CDATA, "data", null);


            if (record.list_dat_read != null && record.list_dat_read.Count > 0)
            {
                for (int i = 0; i < record.list_dat_read.Count; i++)
                {
                    data = data + record.list_dat_read[i] + "\r\n";
                }
                tmp.InnerText = data;
            }
            node.AppendChild(tmp);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            return null;
        }


        return node;
       }

        /// <summary>
        /// Appends one record under the address group koren. Action, Parameters, Results, notes,
        /// data and status are all attached to the user element, not directly to record. Any
        /// exception is shown and returns false; record may then already be attached to koren, but
        /// WriteRecords does not save in that case.
        /// </summary>
        private bool SetRecords(Knihovna.STR_XML_RECORD record,XmlDocument doc, XmlNode koren)
        {

            XmlNode uzel,child;
            XmlAttribute att;

            try
            {

                uzel = doc.CreateNode(XmlNodeType.Element, "record", null);

                att = doc.CreateAttribute("datatime");
                // Fixed, culture-independent pattern: four-digit year, then month and day
                // separated by underscores, then a 24-hour time.
                att.Value = record.cas_datum_vyvolani_akce.ToString("yyyy_MM_dd HH:mm:ss");
                uzel.Attributes.Append(att);

                koren.AppendChild(uzel);

                // From here child holds the record element and uzel holds the user element, and
                // the remaining children go under uzel.
                child=uzel;
                uzel = doc.CreateNode(XmlNodeType.Element, "user", null);
                // pridat jmeno uzivatele
                att = doc.CreateAttribute("name");
                att.Value = record.pasw.str_pasw.user;
                uzel.Attributes.Append(att);

                child.AppendChild(uzel);


                child = doc.CreateNode(XmlNodeType.Element, "action", null);
                child.InnerText = record.akce.ToString();
                uzel.AppendChild(child);

                // Pure reconfiguration writes carry no Parameters or Results. Every other action
                // gets both, followed by any action-specific note and data below.
                if (record.akce != Knihovna.typ_dlg.ONLY_REKONFIGURACE_WRITE)
                {
                    child = CreateParametersData(record, doc);
                    if (child != null) uzel.AppendChild(child);

                    child = CreateResults(record, doc);
                    if (child != null) uzel.AppendChild(child);
                }

                // Each of the following blocks tests one action value. Actions not listed get no
                // note or data, only Parameters, Results and status.
                if (record.akce == Knihovna.typ_dlg.READ_RF_READ)
                {
                    
                    child = doc.CreateNode(XmlNodeType.Element, "note", null);
                    child.InnerText = "Reading";
                    uzel.AppendChild(child);

                    child = CreateReadRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);
                }


                if (record.akce == Knihovna.typ_dlg.REKONFIGURACE)
                {

                    child = doc.CreateNode(XmlNodeType.Element, "note", null);
                    child.InnerText = "Reconfiguration data";
                    uzel.AppendChild(child);

                    child = CreateReadRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);

                    child = CreateWriteRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);
                }

                if (record.akce == Knihovna.typ_dlg.READ_CONFIG)
                {
                    child = doc.CreateNode(XmlNodeType.Element, "note", null);
                    child.InnerText = "Reading configuration";
                    uzel.AppendChild(child);

                    child = CreateReadRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);
                }

                // Recovery logs both the read and the written line lists, as reconfiguration does.
                if (record.akce == Knihovna.typ_dlg.RECOVERY)
                {
                    child = doc.CreateNode(XmlNodeType.Element, "note", null);
                    child.InnerText = "Recovery feature, the use of a file called 'RF_adresa.hex'";
                    uzel.AppendChild(child);

                    child = CreateReadRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);

                    child = CreateWriteRfData(record, doc);
                    if (child != null) uzel.AppendChild(child);

                }

                if (record.akce == Knihovna.typ_dlg.ONLY_REKONFIGURACE_WRITE)
                {
                    child = doc.CreateNode(XmlNodeType.Element, "note", null);
                    child.InnerText = "Writing reconfiguration";
                    uzel.AppendChild(child);

                    child = CreateWriteRecongigData(record, doc);
                    if (child != null) uzel.AppendChild(child);
                }

                // napsat chybu

                child = doc.CreateNode(XmlNodeType.Element, "status", null);
                // Status is written last for every action, so it always ends the user element.
                child.InnerText = record.status.ToString();
                uzel.AppendChild(child);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Vytvori uzel RF_adresa
        /// </summary>
        /// <param name="rf_adress">rf_adresa</param>
        /// <param name="doc">soubor xml</param>
        /// <returns>uzel</returns>
        private XmlNode SetRecords(string rf_adress,XmlDocument doc)
        {
            XmlNode node;
            try
            {
                // Creates a detached RF_adress group node with the address in its rf attribute,
                // which WriteRecords' XPath query matches later. The caller must append it; this
                // method returns null only if creation throws.
                node = doc.CreateNode(XmlNodeType.Element, "RF_adress", null);

                XmlAttribute attribute = doc.CreateAttribute("rf");
                attribute.Value = rf_adress;
                node.Attributes.Append(attribute);
            }
            catch
            {
                return null;
            }

            return node;
        }

        /// <summary>
        /// zapise login uzivatele a cas do souboru
        /// </summary>
        /// <param name="user">uzivatel</param>
        /// <returns>true/false</returns>
        private bool EditHead(string user)
        {
            XmlDocument doc=new XmlDocument();
            try
            {
                // EditHead fails quietly with false on an invalid file, after Validate has already
                // shown its message.
                if (Validate().Length == 0) return false;

                doc.Load(soubor_xml);

                // Only the last_user stamp is overwritten. HEAD/CreateDate from creation is left
                // as it is. A file without these paths throws on the null node, and the catch
                // handles it.
                XmlNode node = doc.SelectSingleNode("MODUL_LOG/HEAD/last_user/user");
                node.InnerText = user;
                node = doc.SelectSingleNode("MODUL_LOG/HEAD/last_user/CreateDate");
                node.InnerText = DateTime.Now.ToString();

                doc.Save(soubor_xml);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// overeni struktury souboru
        /// </summary>
        /// <returns>verze xml</returns>
        public string Validate()
        {
            // Returns the version stored in the log, or "" on any failure. Callers treat a zero
            // length as invalid. Only the first attribute of MODUL_LOG is checked, so "ver" must
            // come first, as SetNewLog writes it.
            XmlDocument doc=new XmlDocument();
            XmlNode node;
            string ver="";

            try
            {
                doc.Load(soubor_xml);

                node = doc.SelectSingleNode("MODUL_LOG");
                XmlAttribute att = node.Attributes[0];
                if (att.Name == "ver")
                    ver = att.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }

            // A loaded file without a usable "ver" reaches this line and shows the format message.
            // A load failure has already returned from the catch with its own message.
            if (ver.Length == 0) MessageBox.Show("Soubor log neodpovídá formátu!");

            return ver;
        }

        /// <summary>
        /// Writes a fresh log skeleton. HEAD records the device, an empty files element, the
        /// creation time, the program's version and name, and the last user; LOGIN and RECORDS are
        /// left empty for the write methods to fill.
        /// </summary>
        private bool SetNewLog(string device,string user)
        {
            XmlTextWriter writer = null;
            
            try
            {
                // XmlTextWriter creates the file, or truncates an existing one. This method is
                // only called when the file does not exist yet.
                writer = new XmlTextWriter(soubor_xml, Encoding.UTF8);

                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("MODUL_LOG");
                writer.WriteAttributeString("ver", akt_verse);

                    writer.WriteStartElement("HEAD");

                        writer.WriteStartElement("device");
                        writer.WriteString(device);
                        writer.WriteEndElement();
                        writer.WriteStartElement("files");
                        writer.WriteEndElement();
                        writer.WriteStartElement("CreateDate");
                        writer.WriteString(DateTime.Now.ToString());
                        writer.WriteEndElement();
                        writer.WriteStartElement("EXE");
                        writer.WriteStartElement("ver");
                        writer.WriteString(Knihovna.GetVerApp(Application.ProductName));
                        writer.WriteEndElement();
                        writer.WriteStartElement("name");
                        writer.WriteString(Application.ProductName);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        // last_user/user and last_user/CreateDate are the exact paths that
                        // EditHead later overwrites.
                        writer.WriteStartElement("last_user");
                        writer.WriteStartElement("user");
                        writer.WriteString(user);
                        writer.WriteEndElement();
                        writer.WriteStartElement("CreateDate");
                        writer.WriteString(DateTime.Now.ToString());
                        writer.WriteEndElement();

                        writer.WriteEndElement();

                    writer.WriteEndElement(); // konec head

                    // Empty containers are created here because WriteLogin and WriteRecords look
                    // them up by absolute path and only append into them.
                    writer.WriteStartElement("LOGIN");
                    writer.WriteEndElement();

                    writer.WriteStartElement("RECORDS");
                    writer.WriteEndElement();


                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                if (writer != null) writer.Close();
            }
            return true;
        }
    }
}
