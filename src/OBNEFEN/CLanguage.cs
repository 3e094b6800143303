/*
 * Keeps the culture used for resource lookups and builds a language menu from it. The constructor
 * scans the executable's folder for subfolders whose names parse as cultures and sets the active
 * culture from the given string. It then fills the supplied menu with one item per culture found,
 * or a single "Default" item when none are found, and checks the item for the active culture.
 * Clicking an item rechecks the menu, switches the active culture and raises MessageEvent;
 * getCultureString reads strings for that culture. The static Display methods only print culture,
 * region and resource details to the console.
 */
using System;
using System.Globalization; 
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;


namespace OBNEFEN
{
	public class CLanguage
	{
		private CultureInfo[] nameLanguagesInDir;
		public static string[] languageAction = { "click" };
		public static string strItemMenuDefault = "Default";
		
		public delegate void StringDelegat(string akce);
		
		public event StringDelegat MessageEvent;

		private ResourceManager resMan;  
		private CultureInfo actCultureInfo;
		
		private String nameFileLanguages = "language";
		
		private ToolStripMenuItem globalmenu;
	
		/// <summary>
		/// The order matters: nameLanguagesInDir must be filled before setMenuLanguage reads it,
		/// and globalmenu must be assigned before setMenuLanguage and setSelected use it.
		/// </summary>
		public CLanguage(ResourceManager rm, string strculture, ToolStripMenuItem globalmenu )  {
			this.resMan = rm;
			this.nameLanguagesInDir = getListLanguages();
			this.actCultureInfo=Thread.CurrentThread.CurrentUICulture;
			// If strculture is not a valid culture name, the exception is swallowed and the
			// thread's current UI culture stays active.
			changeCultureInfo(strculture);
			this.globalmenu = globalmenu;
			this.setMenuLanguage();
			this.setSelected();
			
		}
		
		public string getCulturedef(){
			return actCultureInfo.Name;
		}

		
		/// <summary>
		/// "Default" resets to the thread's UI culture. Any other text is matched against the
		/// DisplayName of the scanned cultures, and no match leaves the culture unchanged. When no
		/// culture folders exist, the menu only holds "Default", so the loop over a null array is
		/// not reached from the menu.
		/// </summary>
		public void setCultureInfo (String dspname){
			if (dspname.CompareTo(strItemMenuDefault)==0){
					actCultureInfo=Thread.CurrentThread.CurrentUICulture; return;
			}
			foreach (CultureInfo cinfo in nameLanguagesInDir){
				if (cinfo.DisplayName.CompareTo(dspname)==0){
					this.setCultureInfo(cinfo);
					break;
				}
			}

		}
		
		/// <summary>
		/// Unchecks every item and checks the one whose text equals the active culture's display
		/// name. If none matches, the first item is checked and applied. For example, with en-US
		/// active but only "de" and "fr" folders present, the item for "de" becomes checked and
		/// active.
		/// </summary>
		public void setSelected(){
			bool findactselected=false;ToolStripMenuItem menu;
			foreach (Object item in this.globalmenu.DropDownItems){
				// The exact type check skips separators and any subclass of ToolStripMenuItem.
				if( item.GetType().Equals(typeof(ToolStripMenuItem))){
					menu = (ToolStripMenuItem)item; 	menu.Checked=false;
					if (this.getCultureInfo().DisplayName.CompareTo(menu.Text)==0) {
						menu.Checked = true; findactselected= true;
						this.setCultureInfo(menu.Text); 
					}
				}
				
			}
			if (findactselected==true || this.globalmenu.DropDownItems.Count==0) return;
			{
				 Object obj = this.globalmenu.DropDownItems[0];
				if( obj.GetType().Equals(typeof(ToolStripMenuItem))){
					menu = (ToolStripMenuItem)obj; 	
					menu.Checked = true; 
					this.setCultureInfo(menu.Text); 
				}
			}
		}

		/// <summary>
		/// Wired to every item by setMenuLanguage.
		/// </summary>
		void mnLanguage_Click(object sender, EventArgs e)
		
		{	ToolStripMenuItem menu;
			if (!sender.GetType().Equals(typeof(ToolStripMenuItem))) return;
				ToolStripMenuItem menuSel = (ToolStripMenuItem)sender;
				foreach (Object item in this.globalmenu.DropDownItems){
					if( item.GetType().Equals(typeof(ToolStripMenuItem))){
						menu = (ToolStripMenuItem)item; 	
						menu.Checked=false;
		            }
			    }
		    menuSel.Checked=true;
		    this.setCultureInfo(menuSel.Text);
		    // Sends "click" only when a handler is subscribed.
		    if (MessageEvent!= null) this.MessageEvent(CLanguage.languageAction[0]);

		}
		
		/// <summary>
		/// Items are appended to whatever the menu already holds and are named menuLanguage0,
		/// menuLanguage1 and so on, in scan order. An exception stops further items from being
		/// added but keeps those already added.
		/// </summary>
		public void setMenuLanguage(){
			try{
				string [] dspNameInfoLanguages = getDspNameCultureInfos();
				{
					ToolStripMenuItem menuSel;
					for (int i=0 ; i < dspNameInfoLanguages.Length ; i++){
						menuSel = new ToolStripMenuItem(dspNameInfoLanguages[i]);
						this.globalmenu.DropDownItems.Add(menuSel);
						menuSel.Name = "menuLanguage" + i;
		                menuSel.Text = dspNameInfoLanguages[i];
		                menuSel.Click +=new System.EventHandler(mnLanguage_Click);
		               
					}

				}
				
				
			}catch (Exception e){}
		}
		
		


		private void changeCultureInfo(string strculture){
			try{
				CultureInfo info = new CultureInfo(strculture);
				actCultureInfo=info;
			}
			catch (Exception e){
			}
		}
		
		/// <summary>
		/// ResourceManager falls back through parent cultures to the neutral resources when a
		/// string is missing.
		/// </summary>
		public string getCultureString(string id){
			return resMan.GetString(id,actCultureInfo);
		}
		
		public string getCultureString(string id, CultureInfo culture){
			return resMan.GetString(id, culture);
		}
		public void setCultureInfo(CultureInfo culture){
			
			actCultureInfo=culture;
		}
		public CultureInfo getCultureInfo(){
			return actCultureInfo;
		}
		public string[] getDspNameCultureInfos(){
			if (this.nameLanguagesInDir == null || this.nameLanguagesInDir.Length==0){
				return new string[]{strItemMenuDefault};
			}
			string[] strInfoCulture = new string[this.nameLanguagesInDir.Length];
			for (int i = 0; i < this.nameLanguagesInDir.Length ; i++){
				strInfoCulture[i]= this.nameLanguagesInDir[i].DisplayName;
			}
			return strInfoCulture;
		}
		public CultureInfo[] getListLanguages(){
			string exePath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			string [] name_direcory =  Directory.GetDirectories(exePath);
			return getValidCultureInfo(name_direcory);
		}
		/// <summary>
		/// Returns null rather than an empty array when nothing is found.
		/// CultureInfo.GetCultureInfo throws for folder names that are not cultures, such as "bin",
		/// so those folders are skipped.
		/// </summary>
		private CultureInfo[] getValidCultureInfo(string [] name_dirs){
			if (name_dirs==null || name_dirs.Length ==0) return null;
			List<CultureInfo> validcinfo = new List<CultureInfo>();
			foreach (string name_dir in name_dirs){
				try{
					validcinfo.Add(CultureInfo.GetCultureInfo(Path.GetFileName(name_dir)));
				} catch(Exception){}
			}
			if (validcinfo.Count == 0) return null;
			{
				CultureInfo[] cinfon = new CultureInfo[validcinfo.Count];
				for (int i=0; i < validcinfo.Count; i++){
				    cinfon[i] = validcinfo[i];
				}
				return cinfon;
			}
		}

		/// <summary>
		/// Prints the two-letter language code and display name of each specific culture, then
		/// their count.
		/// </summary>
		public static void DisplayAllCultures()
		
		{
			string mask = "{0} - {1}";
			CultureInfo[] infos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
			foreach (CultureInfo info in infos){
				Console.WriteLine(mask, info.TwoLetterISOLanguageName, info.DisplayName);
			}
			Console.WriteLine("Pocet moznych kultur : {0}",infos.Length);
		}
		public static void DisplayCurrent()
		{
			CultureInfo current = Thread.CurrentThread.CurrentCulture;
			Console.WriteLine(current.DisplayName);
		}
		public static void DisplayCzech(){
			CultureInfo czech = new CultureInfo("cs-CZ");
			Console.WriteLine(czech.DisplayName);
			Console.WriteLine(czech.NativeName);
			Console.WriteLine(czech.Calendar);
			NumberFormatInfo numberinfo = czech.NumberFormat;
			Console.WriteLine("Symbol meny : {0}", numberinfo.CurrencySymbol);
			Console.WriteLine("SYMBOLY NEKONECNA : ");
			Console.WriteLine(numberinfo.PositiveInfinitySymbol);
			Console.WriteLine(numberinfo.NegativeInfinitySymbol);
			DateTimeFormatInfo dateinfo = czech.DateTimeFormat;
			Console.WriteLine("NAZVY DNU TYDNU : ");
			foreach (string day in dateinfo.DayNames){
				Console.Write(day + ", ");
			}
			Console.WriteLine();
			Console.WriteLine("NAZVY MESICU :");
			foreach (string munth in dateinfo.MonthNames){
				Console.Write( munth + ", ");
			}

		}
		
		public static void DisplayMessage(){
			// Reads "Msg1" for the current culture and for en-US, so the two lines can be
			// compared.
			ResourceManager resMgs = new ResourceManager("PrikladyZive74.Messages", typeof(CLanguage).Assembly);
			CultureInfo current = CultureInfo.CurrentCulture;
			CultureInfo en_US = new CultureInfo("en-US");
			string msgcz = resMgs.GetString("Msg1", current);
			string msgen = resMgs.GetString("Msg1", en_US);
			Console.WriteLine(msgcz);
			Console.WriteLine(msgen);
		}
 		
		public static void DisplayDefaultMessage()
		{
			ResourceManager resMgs = new ResourceManager("PrikladyZive74.Messages", typeof(CLanguage).Assembly);
			Console.WriteLine(Thread.CurrentThread.CurrentCulture);
			Console.WriteLine(Thread.CurrentThread.CurrentUICulture);
			
			// Without a culture argument, the lookup uses the thread's CurrentUICulture.
			string msgdef = resMgs.GetString("Msg1");
			Console.WriteLine(msgdef);
		}
		
		public static void UseGeneratedClass()
		{	
			

		}

		public static void ShowCzechRegion()
		{
			RegionInfo czech = new RegionInfo("cz");
			Console.WriteLine("Nazev oblasti : {0}", czech.NativeName);
			Console.WriteLine("Nazev meny : {0}", czech.CurrencyNativeName);
			Console.WriteLine("Pouziva metrickou soustavu : {0}", czech.IsMetric);
		}
	}
}
