/*
 * Evaluates spreadsheet-style formula text for report printing, spells dates and money amounts out
 * in Russian, and runs the database calls that feed report settings and templates. Comm works on
 * plain strings: it finds one function call with grabFunc, splits its arguments with a_get_param,
 * computes a result and substitutes that text back into the string, repeating until no known call
 * is left. Sql opens the connection it is given or builds one, runs a single command or fills a
 * DataSet/DataTable, and closes it again, all using the shared cmdTimeout. getRepNastr gathers
 * report settings into a nastr/value table that replParam then substitutes into footer and
 * template text. Excl.calcExcel hands a cell expression to doExclFunc.
 */
using System;
namespace WebBudget{
	/// <summary>
	/// Summary description for Lib.
	/// </summary>
	[Serializable]
	public class Lib{
	public Lib(){}
	/// <summary>
	/// timeout for commandText
	/// </summary>
		public static int cmdTimeout = 600000;
		#region Comm
		/// <summary>
		/// Коммон-функции
		/// </summary>
		public class Comm 
		{
		
			/// <summary>
			/// Binds the export aux1 of the native library loaded under the name budget, using
			/// default string marshalling in both directions; rm_decode is its only caller here.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("budget")]
			public static extern string aux1(string str);

			/// <summary>
			/// Декодирует строку str, зашифрованную при помощи коммон-функций dsq и rm_encode
			/// </summary>
			/// <param name="str">Декодируемая строка</param>
			/// <returns>Декодированная строка</returns>
			public static string rm_decode(string str)
			{return aux1(str);}


		
			/// <summary>
			/// INN function getting value from function paremeters,
			/// returns  string with INN and KPP
			/// </summary>
			/// <param name="lcString">inn code</param>
			/// <param name="lcCPPU">kpp code</param>
			/// <returns>converted string with INN and KPP</returns>
			public static string INN(string lcString, string lcCPPU)
			{
				// Leading and trailing spaces are removed first, so a padded all-zero code still
				// matches the checks below. A null lcString throws at Trim.
				string lcIntNngen=lcString.Trim();
				// Both comparisons are evaluated because of the non-short-circuit |; a ten- or
				// twelve-zero code is shown as НЕТ instead of digits.
				if (lcIntNngen=="0000000000" | lcIntNngen=="000000000000")
				{
					lcIntNngen="НЕТ";
				}
				string lcreturn;
				// An empty KPP gives just the code plus a space; a null KPP passes this test and
				// then throws at Trim. Example: INN(" 7700000000 ", "770001001") returns
				// "7700000000 КПП 770001001 ", always with a trailing space.
				if (lcCPPU!="")
				{
					lcreturn=lcIntNngen + " КПП " + lcCPPU.Trim() + " ";
				}
				else
				{
					lcreturn=lcIntNngen + " ";
				}
				return lcreturn;
			}
			
			/// <summary>
			/// возвращает код пользователя
			/// </summary>
			/// <param name="cid">данные пользователя</param>
			/// <returns>код пользователя</returns>
			public static string getUserId(UserID cid)
			{
				// Opens a fresh connection from cid.ConnectionString and passes the name as a
				// parameter, so a null name is sent as an empty string. The connection is closed
				// after the scalar has been read.
				System.Data.SqlClient.SqlCommand cm=new System.Data.SqlClient.SqlCommand();
				cm.CommandTimeout=cmdTimeout;
				cm.Connection=new System.Data.SqlClient.SqlConnection(cid.ConnectionString);
				cm.CommandText="select user_id(@name)";
				cm.Parameters.AddWithValue("@name",cid.Name ?? "");
				cm.CommandType=System.Data.CommandType.Text;
				cm.Connection.Open();
				// A NULL result comes back as DBNull, whose ToString gives an empty string; a
				// missing result row gives null, and ToString then throws.
				string ret=cm.ExecuteScalar().ToString();
				cm.Connection.Close();
				return ret;
			}

			public static string getUserId(string connectionString)
			{
				System.Data.SqlClient.SqlCommand cm=new System.Data.SqlClient.SqlCommand();
				cm.CommandTimeout=cmdTimeout;
				cm.Connection=new System.Data.SqlClient.SqlConnection(connectionString);
				// suser_sname() with no argument names the login of this connection, so the id
				// returned is the one of whoever the connection string authenticates.
				cm.CommandText="select user_id(suser_sname())";
				cm.CommandType=System.Data.CommandType.Text;
				cm.Connection.Open();
				string ret=cm.ExecuteScalar().ToString();
				cm.Connection.Close();
				return ret;
			}

			/// <summary>
			/// substitution for n_or_e_function, value null or empty
			/// </summary>
			/// <param name="s">test value</param>
			/// <returns>test result</returns>
			public static bool n_or_e(string s)
			{
				// Only null and the empty string count as empty; a string of spaces returns false.
				bool ret=true;
				if (s!= null && s!="")
				{
					ret=false;
				}
				return ret;
			}

			/// <summary>
			/// case insensitive replace
			/// </summary>
			/// <param name="source">source</param>
			/// <param name="oldVal">value for replacement</param>
			/// <param name="newVal">replacement value</param>
			/// <returns>changed string source</returns>
			public static string replaceCsIS(string source, string oldVal, string newVal)
			{

				// Searches an upper-cased copy but splices the original, so positions line up only
				// when upper-casing keeps the length. Example: replaceCsIS("x=.t. or .T.", ".T.",
				// "ИСТИНА") replaces both spellings.
				string buf=source;
				int i=buf.ToUpper().IndexOf(oldVal.ToUpper());
				while (i>-1)
				{
					buf=buf.Substring(0,i) + newVal + buf.Substring(i+oldVal.Length);
					// The next search starts after the inserted text, so a newVal that contains
					// oldVal is not matched again and the loop moves forward.
					i=buf.ToUpper().IndexOf(oldVal.ToUpper(), i+newVal.Length);
				}
				return buf.ToString();
			}

			/// <summary>
			/// функция для для проекта Отчетов
			/// собранная по мотивам функции вставки даты в OLE-объекты
			/// </summary>
			/// <param name="dat">дата</param>
			/// <param name="dt_long_year">выводить полностью год</param>
			/// <param name="dt_m_word">имя месяца прописью</param>
			public static string dateprop1(System.DateTime dat, bool dt_long_year, bool dt_m_word)
			{
				// Example for 5 March 2024: (true, true) gives "5 Марта 2024", and (false, false)
				// gives "05.03.24"; each result is followed by a run of spaces.
				string ret="";
				if (dat.ToString()!=null)
				{
					// Genitive month names, indexed by month number minus one.
					string [] months={"Января","Февраля","Марта","Апреля","Мая","Июня","Июля","Августа","Сентября","Октября","Ноября","Декабря"};
					string strYear=dat.Year.ToString().Trim();
					if (strYear!="0" & !dt_long_year)
					{
						// Keeps the last two digits of a four-digit year, e.g. 2024 becomes 24;
						// the fixed offset depends on the year having four digits.
						strYear=strYear.Substring(2,2);
					}
					string strMonth=dat.Month.ToString().Trim();
					if (strMonth!="0")
					{
						if (dt_m_word)
						{
							// Converts month 1..12 to months[0..11]; after this the text is longer
							// than one character, so only the numeric form gets the zero pad
							// below.
							strMonth=months[System.Convert.ToInt32(strMonth)-1];
						}
						if (strMonth.Length==1)
						{
							strMonth="0" + strMonth;
						}
					}
					string strDay=dat.Day.ToString().Trim();
					// The day is zero-padded only in the numeric form; the word form keeps "5"
					// rather than "05".
					if (strDay.Length==1 & !dt_m_word)
					{
						strDay="0" + strDay;
					}
					if (dt_m_word)
					{
						ret=strDay + " " + strMonth + " " + strYear;
					}
					else
					{
						ret=strDay + "."+ strMonth + "." + strYear;
					}
					// The fixed tail of spaces is part of the returned value, so callers get
					// padded text rather than the bare date.
					ret=ret+"             ";
				}
				return ret;
			}
			/// <summary>
			/// summaprop1 functions
			/// </summary>
			/// <param name="summa1">sum value</param>
			/// <param name="nm_propis">is word value - true or digit - false</param>
			/// <param name="nm_padeg">is taking into account the imperfect form - yes all, first hundred</param>
			/// <param name="nm_equ">is calculating kopeyki = or it is string like 123,456-78</param>
			/// <returns>propisnu value</returns>			
			public static string summaprop1(double summa1, bool nm_propis, bool nm_padeg, bool nm_equ)
			{
				// Spells the absolute amount in words or formats it as digits; the sign is applied
				// only in the word branch. Example: 1234.5 in words with nm_padeg true and nm_equ
				// false becomes "Одна тысяча двести тридцать четыре рубля 50 копеек" followed by
				// padding spaces.
				string ret="";
				double s=Math.Abs(summa1);
				// Rows are scale levels from рубль upward; the columns are the singular form, the
				// form used after 2 to 4, and the plural genitive.
				string [,] uslovie={{ "рубль", "рубля", "рублей"}, { "тысяча", "тысячи", "тысяч"}, { "миллион", "миллиона", "миллионов"}, { "миллиард", "миллиарда", "миллиардов"}, { "триллион", "триллиона", "триллионов"}, { "триллиард", "триллиарда", "триллиардов"}};
				// Row index is a digit. The columns hold hundreds, tens, masculine units, feminine
				// units (used for тысяча) and the teen form 10+digit; row 0 has text only in the
				// teen column.
				string [,] slova1={ {"", "", "", "", "десять"}, {  "сто", "десять", "один", "одна", "одиннадцать" }, {  "двести", "двадцать", "два", "две", "двенадцать" }, {  "триста", "тридцать", "три", "три", "тринадцать" }, {  "четыреста", "сорок", "четыре", "четыре", "четырнадцать" }, {  "пятьсот", "пятьдесят", "пять", "пять", "пятнадцать" }, {  "шестьсот", "шестьдесят", "шесть", "шесть", "шестнадцать" }, {  "семьсот", "семьдесят", "семь", "семь" , "семнадцать" }, {  "восемьсот", "восемьдесят", "восемь", "восемь", "восемнадцать" }, {  "девятьсот", "девяносто", "девять", "девять", "девятнадцать" }};
				// Maps the last digit to a 1-based column of uslovie: 1 picks рубль, 2 to 4 pick
				// рубля, and 0 or 5 to 9 pick рублей.
				int[] padez={3, 1, 2, 2, 2, 3, 3, 3, 3, 3};
				string strS="";
				System.Globalization.NumberFormatInfo nfi=new System.Globalization.NumberFormatInfo();
				nfi.NumberDecimalDigits=2;
				// ToString without a format string uses the general format, which ignores
				// NumberDecimalDigits, so 1234.5 prints as "1234.5" and whole numbers print
				// without a point.
				string m1=s.ToString(nfi);
				// Normalises to exactly two digits after the point: "1234" becomes "1234.00" and
				// "1234.5" becomes "1234.50". Longer fractions are left alone, so only their first
				// two digits are used later.
				if (m1.IndexOf(".") ==-1)
				{
					m1=m1 + ".00";
				}
				else if (m1.IndexOf(".")==m1.Length-2)
				{
					m1=m1 + "0";
				}
				m1=m1.Replace(",",".");
				if (nm_propis)
				{
					// Kopecks are the two digits after the point; the integer part is then
					// prefixed with "00".
					string strKop=m1.Substring(m1.IndexOf(".") + 1 ,2);
					m1="00" + m1.Substring(0, m1.IndexOf(".") );
					// The "00" prefix guarantees the digit count rounds down to a whole number of
					// three-digit groups without losing digits: "1234" becomes "001234" with
					// delKol 2, and "12" becomes "0012", cut to "012" with delKol 1.
					int delKol=m1.Length/3;
					m1=m1.Substring(m1.Length-delKol*3, delKol*3);
					// A zero integer part becomes "000" with one group and is spelled as Ноль
					// рублей.
					if  (delKol == 1 & m1=="000")
					{
						strS="Ноль рублей ";
					}
					else
					{
						// Consumes the groups from the highest one down; delKol is the scale level
						// of the current group, with 1 meaning рубли.
						while (delKol>0)
						{
							// k1 is the tens digit and k2 the units digit of the current
							// three-digit group; its first character is the hundreds digit.
							int k1=System.Convert.ToInt32(m1.Substring(1,1));
							int k2=System.Convert.ToInt32(m1.Substring(2,1));
							string buf;
							// Tens digit 1 means a teen number, which is a single word from column
							// 4, e.g. "017" becomes "семнадцать".
							if (k1==1)
							{
								buf=slova1[System.Convert.ToInt32(m1.Substring(0,1)), 0].Trim() + " " + slova1[k2,4].Trim();
							}
							else
							{
								buf=slova1[System.Convert.ToInt32(m1.Substring(0,1)), 0].Trim() + " " + slova1[k1,1].Trim() + " ";
								// Level 2 is тысяча, which takes the feminine forms одна and две,
								// so "001" at that level gives одна.
								if (delKol==2)
								{
									buf=buf + slova1[k2,3];
								}
								else
								{
									buf=buf + slova1[k2,2];
								}
							}
							// A group that spells to nothing, such as "000" inside 1000000, is
							// skipped entirely, but the рубли group always adds its currency word.
							if (buf.Trim() != ""| delKol==1)
							{
								if (k1==1)
								{
									// Teen numbers always take the plural genitive, e.g. 11 gives
									// рублей.
									strS=(strS + buf).Trim() + " " + uslovie[delKol-1, 2] + " ";
								}
								else
								{
									// The scale word follows the last digit through padez, e.g.
									// 234 gives рубля, and the "001" thousands group gives тысяча.
									strS=(strS + buf).Trim() + " " + uslovie[delKol-1, padez[k2]-1] + " ";
								}
								
							}
							// Drops the group just spelled so that the next pass reads the
							// following three digits from the start of m1.
							if (delKol>1)
							{
								m1=m1.Substring(3, (delKol-1)*3);
							}
							else
							{
								m1="";
							}
							delKol=delKol-1;
						}
					}
					// With nm_equ set and zero kopecks, the kopeck part is left out entirely.
					if  (nm_equ & strKop=="00")
					{
					}
					else
					{
						// копеек is used when declension is off, for 10 to 19 kopecks, and for
						// last digits 0 or 5 to 9; otherwise last digit 1 gives копейка and 2 to 4
						// give копейки. Example: "21" gives копейка, "12" gives копеек, and "03"
						// gives копейки.
						if  (!nm_padeg | System.Convert.ToInt32(strKop.Substring(0,1)) ==1 | padez[System.Convert.ToInt32(strKop.Substring(1,1))]==3)						{
							strS=strS + strKop + " копеек";
						}
						else if(System.Convert.ToInt32(strKop.Substring(1,1)) ==1)
						{
							strS=strS + strKop + " копейка";
						}
						else
						{
							strS=strS + strKop + " копейки";
						}
					}
					// The original signed value decides the prefix, because the text above was
					// built from the absolute value.
					if (summa1 < 0) { strS = "минус " + strS; } 
				}
				else
				{
					// Digit form: 1234.5 gives "1234-50", while 1234 with nm_equ gives "1234=".
					if (m1.Substring(m1.Length - 2, 2)=="00" & nm_equ)
					{
						
						strS=m1.Substring(0, m1.Length-3) + "=";
					}
					else
					{
						strS=m1.Substring(0, m1.Length-3) + "-" + m1.Substring(m1.Length-2, 2);
					}
				}
				// Upper-cases the first character, lower-cases the rest (so digit strings are
				// unchanged) and appends a fixed run of spaces.
				ret=strS.Substring(0,1).ToUpper() + strS.Substring(1,strS.Length-1).ToLower()+ "                                                                      "; 
				return ret;
			}

			public static string summaprop(string summa)
			{
				// Row j is the scale level (рубли, тысячи, миллионы, миллиарды), and column n
				// holds the full words for a two-digit value 1..20 at that level. Column 0 holds
				// only the bare plural scale word, used when the last two digits are 00.
				string[ , ] arr0={ {"рублей", 
							"один рубль",
							"два рубля", 
							"три рубля", 
							"четыре рубля",
							"пять рублей",
							"шесть рублей",
							"семь рублей",
							"восемь рублей",
							"девять рублей",
							"десять рублей",
							"одиннадцать рублей",
							"двенадцать рублей",
							"тринадцать рублей",
						    "четырнадцать рублей",
						    "пятнадцать рублей",
						    "шестнадцать рублей",
						    "семнадцать рублей",
						    "восемнадцать рублей",
						    "девятнадцать рублей",
						    "двадцать рублей"
							},
						    {"тысяч", 
							"одна тысяча",
							"две тысячи", 
							"три тысячи", 
							"четыре тысячи",
							"пять тысяч",
							"шесть тысяч",
							"семь тысяч",
							"восемь тысяч",
							"девять тысяч",
							"десять тысяч",
							"одиннадцать тысяч",
							"двенадцать тысяч",
							"тринадцать тысяч",
							"четырнадцать тысяч",
							"пятнадцать тысяч",
							"шестнадцать тысяч",
							"семнадцать тысяч",
							"восемнадцать тысяч",
							"девятнадцать тысяч",
							"двадцать тысяч"
							},
							{"миллионов", 
							"один миллион",
							"два миллиона", 
							"три миллиона", 
							"четыре миллиона",
							"пять миллионов",
							"шесть миллионов",
							"семь миллионов",
							"восемь миллионов",
							"девять миллионов",
							"десять миллионов",
							"одиннадцать миллионов",
							"двенадцать миллионов",
							"тринадцать миллионов",
							"четырнадцать миллионов",
							"пятнадцать миллионов",
							"шестнадцать миллионов",
							"семнадцать миллионов",
							"восемнадцать миллионов",
							"девятнадцать миллионов",
							"двадцать миллионов"
							},
							{"миллиардов", 
							"один миллиард",
							"два миллиарда", 
							"три миллиарда", 
							"четыре миллиарда",
							"пять миллиардов",
							"шесть миллиардов",
							"семь миллиардов",
							"восемь миллиардов",
							"девять миллиардов",
							"десять миллиардов",
							"одиннадцать миллиардов",
							"двенадцать миллиардов",
							"тринадцать миллиардов",
							"четырнадцать миллиардов",
							"пятнадцать миллиардов",
							"шестнадцать миллиардов",
							"семнадцать миллиардов",
							"восемнадцать миллиардов",
							"девятнадцать миллиардов",
							"двадцать миллиардов"
							}};
				// Row 0 holds tens words for 10..90 and row 1 holds hundreds words for 100..900,
				// both indexed by digit minus one.
				string [,] arr={{"десять", 
							"двадцать", 
							"тридцать", 
							"сорок",
							"пятьдесят",
							"шестьдесят",
							"семьдесят",
							"восемьдесят",
							"девяносто"},
				{"сто", 
							"двести", 
							"триста", 
							"четыреста",
							"пятьсот",
							"шестьсот",
							"семьсот",
							"восемьсот",
							"девятьсот"}};
				string rest="";
				string data=summa;
				int j=0;
				// Reads the digit string from the right, three digits per scale level: first the
				// two low digits, then the hundreds digit. Only four levels exist in arr0, so at
				// most twelve digits can be spelled, and any non-digit character throws in
				// Convert.ToInt32.
				while (data.Length>0)
				{
					string block;
					if (data.Length>1)
					{
						// Example for "1234": the first block "34" gives "тридцать четыре рубля",
						// and the hundreds digit 2 then prefixes "двести".
						block=data.Substring(data.Length-2,2);
						data=data.Substring(0,data.Length-2);
						// Values up to 20 are a single column of arr0, so "00" adds only the scale
						// word, e.g. "30" ends as "тридцать рублей".
						if (System.Convert.ToInt32(block)<21)
						{
							rest=arr0[j,System.Convert.ToInt32(block)] + rest;
						}
						else
						{
							// Integer division gives the tens digit, so "34" picks arr[0,2]
							// тридцать plus arr0[j,4] четыре рубля; cel has no point to strip from
							// that integer text.
							rest=arr[0,System.Convert.ToInt32(cel((System.Convert.ToInt32(block)/10).ToString()))-1] + " " + arr0[j,System.Convert.ToInt32(block.Substring(1))] + rest;
						}
					}
					else
					{
						block=data.Substring(data.Length-1,1);
						data=data.Substring(0,data.Length-1);
						rest=arr0[j,System.Convert.ToInt32(block)] + rest;
					}

					// A zero hundreds digit adds nothing; the digit is still consumed so that the
					// next pass starts at the next scale level.
					if (data.Length>0)
					{
						block=data.Substring(data.Length-1,1);
						data=data.Substring(0,data.Length-1);
						if (System.Convert.ToInt32(block)>0)
						{
							rest=arr[1,System.Convert.ToInt32(block)-1] + " " + rest;
						}
					}

					// Moves to the next scale level. A space is put in front only when more digits
					// remain, so the finished text has no leading space; "1234" ends as "одна
					// тысяча двести тридцать четыре рубля".
					j=j+1;
					if (data.Length>0) {rest=" "+ rest;};

				}
				return rest;
			}
			
			/// <summary>
			/// nvl function
			/// </summary>
			/// <param name="s1">check value</param>
			/// <param name="s2">default value for returning</param>
			/// <returns>s2 is s1 is empty or null else s1</returns>
			public static string nvl(string s1, string s2)
			{
				// The value returned is the original s1 with its quotes; the stripped copy is used
				// only for the empty test. Example: nvl("\"\"", "x") gives "x", and nvl("\"a\"",
				// "x") gives "\"a\"". A null s1 throws at Length.
				string s = s1;
				if (s1.Length>1)
				{
					bool bad=false;
					while (s1.Length>1 & !bad)
					{
						if (s1[0]=='"'&s1[s1.Length-1]=='"')
						{
							s1=s1.Substring(1,s1.Length-2);
						}
						else
						{
							bad=true;
						}
					}
				}
				// Only outer pairs of double quotes are peeled off, repeatedly, and only while the
				// first and last characters are both quotes, so a lone quote character is kept.
				if (s1=="")
				{
					s = s2;
				}
				return s;
			}
			/// <summary>
			/// esli function
			/// </summary>
			/// <param name="usl">conditional value</param>
			/// <param name="s1">return if condition is true</param>
			/// <param name="s2">return if condition is false</param>
			/// <returns>depends from usl</returns>
			public static string esli1(bool usl, string s1, string s2)
			{
				string ret;
				if (usl)
				{
					ret=s1;
				}
				else
				{
					ret=s2;
				}
				return ret;
			}

			/// <summary>
			/// создает дополнительные отчеты для РЕК_ЕСЛИ (вложенных если)
			/// </summary>
			/// <param name="str">условие</param>
			/// <returns>резулитат</returns>
			public static string rekEsli(string str)
			{
				// Expects text shaped like ЕСЛИ(condition;then;else); every '@' is removed first.
				// Both branches are resolved, with nested calls recursed into, before the
				// condition picks one.
				string str1=str.Replace("@","");
				// Skips the five characters of "ЕСЛИ(" and drops the final ')'. Example:
				// ЕСЛИ(1>0;"a";"b") leaves 1>0;"a";"b".
				string param=str1.Substring(5,str1.Length-6);
				string usl=param.Substring(0,param.IndexOf(';'));
				param=param.Substring(param.IndexOf(';')+1);
				string str1Usl;
				// A nested ЕСЛИ in the then-branch is cut out whole by grabFunc, so its own
				// semicolons do not end the branch too early.
				if (param.Substring(0,param.IndexOf(';')).IndexOf("ЕСЛИ")>-1)
				{
					str1Usl=rekEsli(grabFunc(param,"ЕСЛИ",'(',')',""));
					// Skips the nested call's text plus the ';' after it, leaving only the
					// else-branch in param.
					param=param.Substring(grabFunc(param,"ЕСЛИ",'(',')',"").Length+1);
				}
				else
				{
					str1Usl=param.Substring(0,param.IndexOf(';'));
					param=param.Substring(param.IndexOf(';')+1);
				}
				string str2Usl;
				// The else-branch is the rest of the text. If it holds ЕСЛИ anywhere, the whole
				// rest is treated as one nested call.
				if (param.IndexOf("ЕСЛИ")>-1)
				{
					str2Usl=rekEsli(param);
					param="";
				}
				else
				{
					str2Usl=param;
					param="";
				}
				// The condition is evaluated only after both branches have been resolved, so a
				// nested call that throws fails the whole call even when its branch would not be
				// chosen.
				bool usl_res=calcUsl(usl);
				str1=esli1(usl_res,str1Usl,str2Usl);
				return str1;
			}
			/// <summary>
			/// проверяет условие (true, false)
			/// </summary>
			/// <param name="usl">выражение</param>
			/// <returns>результат</returns>
			public static bool calcUsl(string usl)
			{
				// Supports at most one "and" joining two parts, with an optional two-way "or"
				// inside the first part: (a or b) and c, a and c, a or b, or a single test. The
				// words are matched as case-sensitive substrings. '>' compares integers and '='
				// compares trimmed text.
				bool ret=false;
				string [] field={""};
				// Every "and" becomes '&' so that a single Split can cut at it; only fieldand[0]
				// and fieldand[1] are read later.
				string ss1=usl.Replace("and","&");
				string [] fieldand=ss1.Split('&');
				if (fieldand[0].IndexOf("or") > -1) 
					{
						// One pair of enclosing parentheses around the or-group is removed, so
						// "(1>0 or 2=3) " becomes "1>0 or 2=3".
						if (fieldand[0].Trim().IndexOf('(')==0 & fieldand[0].Trim().LastIndexOf(')') == fieldand[0].Trim().Length-1)
						{
							fieldand[0] = fieldand[0].Trim().Substring(1,fieldand[0].Trim().Length-2);
						}
						string ss = fieldand[0].Replace("or", "|");
						field = ss.Split('|');
					}
				// Example: "(1>0 or 2=3) and a=a" gives field ["1>0 ", " 2=3"] and fieldand[1] "
				// a=a", so the result is (true | false) & true = true.
				if (fieldand.Length>1)
				{
					bool s1=false;
					bool s2=false;
					bool s3=false;
					// The or-form is taken only when the first and-part held "or"; otherwise field
					// keeps its one empty entry and the plain two-part and is used.
					if (field.Length>1)
					{
						string ss = field[0];
						// Each piece is tested for '>' first, then '='. A piece with neither is
						// compared untrimmed with ИСТИНА and ЛОЖЬ, so surrounding spaces make it
						// match neither literal and leave false.
						if (ss.IndexOf('>')>-1) {s1=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim()) ;}
						else if (ss.IndexOf('=')>-1) {s1=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();}
						else
						{
							switch(ss)
							{
								case "ИСТИНА":
									s1=true;
									break;
								case "ЛОЖЬ":
									s1=false;
									break;
							}
						}
						ss = field[1];
						if (ss.IndexOf('>')>-1)
						{
							s2=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
						}
						else if (ss.IndexOf('=')>-1)
						{
							s2=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
						}
						else
						{
							switch(ss)
							{
								case "ИСТИНА":
									s2=true;
									break;
								case "ЛОЖЬ":
									s2=false;
									break;
							}
						}
						ss = fieldand[1];
						if (ss.IndexOf('>')>-1)
						{
							s3=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
						}
						else if(ss.IndexOf('=')>-1)
						{
							s3=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
						}
						else
						{
							switch(ss)
							{
								case "ИСТИНА":
									s3=true;
									break;
								case "ЛОЖЬ":
									s3=false;
									break;
							}
						}
						// Only the first two or-parts and the first two and-parts are read; any
						// further parts are ignored.
						return (s1 | s2) & s3 ;
					}
					else
					{
						// Plain conjunction: the same per-piece rules applied to both sides of the
						// single "and".
						string ss = fieldand[0];
						if (ss.IndexOf('>')>-1)
						{
							s1=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
						}
						else if(ss.IndexOf('=')>-1)
						{
							s1=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
						}
						else
						{
							switch(ss)
							{
								case "ИСТИНА":
									s1=true;
									break;
								case "ЛОЖЬ":
									s1=false;
									break;
							}
						}
						ss = fieldand[1];
						if (ss.IndexOf('>')>-1)
						{
							s2=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
						}
						else if(ss.IndexOf('=')>-1)
						{
							s2=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
						}
						else
						{
							switch(ss)
							{
								case "ИСТИНА":
									s2=true;
									break;
								case "ЛОЖЬ":
									s2=false;
									break;
							}
						}
						return s1 & s2;
					}
				}
				else
				{
					// Index greater than zero means "or" must appear after the first character.
					// When field has fewer than two parts, both flags stay false.
					if (usl.IndexOf("or")>0)
					{
						bool s1=false;
						bool s2=false;
						if (field.Length>1)
						{
							string ss = field[0];
							if (ss.IndexOf('>')>-1)
							{
								s1=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
							}
							else if(ss.IndexOf('=')>-1)
							{
								s1=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
							}
							else
							{
								switch(ss)
								{
									case "ИСТИНА":
										s1=true;
										break;
									case "ЛОЖЬ":
										s1=false;
										break;
								}
							}
							ss = field[1];
							if (ss.IndexOf('>')>-1)
							{
								s2=System.Convert.ToInt32(ss.Split('>')[0].Trim())>System.Convert.ToInt32(ss.Split('>')[1].Trim());
							}
							else if(ss.IndexOf('=')>-1)
							{
								s2=ss.Split('=')[0].Trim()==ss.Split('=')[1].Trim();
							}
							else
							{
								switch(ss)
								{
									case "ИСТИНА":
										s2=true;
										break;
									case "ЛОЖЬ":
										s2=false;
										break;
								}
							}
						}
						return s1 | s2;
					}
					else
					{
						// Tests run in the order "<>", '<', '>', '='. "<>" is caught first, so a
						// not-equal test is not read as a less-than test; both sides must be
						// integers for every operator except '='.
						if (usl.IndexOf("<>")>-1) {ret=System.Convert.ToInt32(usl.Split('<')[0].Trim())!=System.Convert.ToInt32(usl.Split('>')[1].Trim());}
						else if (usl.IndexOf('<')>-1) {ret=(System.Convert.ToInt32(usl.Split('<')[0].Trim())<System.Convert.ToInt32(usl.Split('<')[1].Trim()));}
						else if (usl.IndexOf('>')>-1) {ret=System.Convert.ToInt32(usl.Split('>')[0].Trim())>System.Convert.ToInt32(usl.Split('>')[1].Trim());}
						else if (usl.IndexOf('=')>-1) {ret=usl.Split('=')[0].Trim() == usl.Split('=')[1].Trim();}
						else
						{
							switch(usl)
							{
								case "ИСТИНА":
									ret=true;
									break;
								case "ЛОЖЬ":
									ret=false;
									break;
							}
						}
					}
				}
				return ret;
			}
			
			/// <summary>
			/// Функция ЕСЛИ
			/// </summary>
			/// <param name="usl">заданное условие</param>
			/// <param name="s1">значение если истина</param>
			/// <param name="s2">значение если ложь</param>
			public static string esli(string usl, string s1, string s2)
			{
				// Returns s1 or s2 by condition, or "" when the condition matches no supported
				// form. The checks run one after another and a later match overwrites ret.
				string ret="";
				if (usl.Trim()=="ИСТИНА")
				{
					ret=s1;
				}
				if (usl.Trim()=="ЛОЖЬ")
				{
					ret=s2;
				}
				// a_get_param returns a parameter only when the list contains at least that many
				// separators, so the separator is appended before asking for the second side.
				// Example: "5 = 5" gives "5 " and " 5", which are equal once trimmed, so s1 is
				// returned.
				if (usl.IndexOf("=")>-1) 
				{
					string usl1=a_get_param(usl,1,"=");
					string usl2=a_get_param(usl+"=",2,"=");
					if (usl1.Trim()==usl2.Trim())
					{
						ret=s1;
					}
					else
					{
						ret=s2;
					}
				}
				// "<>" compares trimmed text for inequality and takes precedence over the numeric
				// '>' and '<' tests in the else branch.
				if (usl.IndexOf("<>")>-1) 
				{
					string usl1=a_get_param(usl,1,"<>");
					string usl2=a_get_param(usl+"<>",2,"<>");
					if (usl1.Trim()!=usl2.Trim())
					{
						ret=s1;
					}
					else
					{
						ret=s2;
					}
				}
				else
				{
					// '>' and '<' compare as doubles parsed with the current culture, so
					// non-numeric sides throw a FormatException.
					if (usl.IndexOf(">")>-1) 
					{
						string usl1=a_get_param(usl,1,">");
						string usl2=a_get_param(usl+">",2,">");
						if (System.Convert.ToDouble(usl1.Trim())>System.Convert.ToDouble(usl2.Trim()))
						{
							ret = s1;
						}
						else
						{
							ret =s2;
						}
					}
					if (usl.IndexOf("<")>-1) 
					{
						string usl1=a_get_param(usl,1,"<");
						string usl2=a_get_param(usl+"<",2,"<");
						if (System.Convert.ToDouble(usl1.Trim())<System.Convert.ToDouble(usl2.Trim()))
						{
							ret = s1;
						}
						else
						{
							ret =s2;
						}
					}
				}
				return ret;
			}

			/// <summary>
			/// функция txt
			/// </summary>
			/// <param name="arg">аргументы</param>
			private static string txt(string arg)
			{
				// Returns the data part only when the format part is exactly "0" including its
				// quotes; any other argument is returned unchanged.
				string ret = arg;
				string arg_data="";
				string arg_format="";
				if (arg!="")
				{
					arg_data = a_get_param(arg + ";", 1, ";");
					arg_format = a_get_param(arg + ";", 2, ";");
				}
				// The caller in doExclFunc passes only the first ТЕКСТ argument, so there the
				// format part is empty and the argument comes back as written.
				if (arg_format=="\"0\"")
				{
					ret=arg_data;
				}
				return ret;
			}

			/// <summary>
			/// функция СЖПРОБЕЛЫ
			/// </summary>
			/// <param name="str">исходное значение</param>
			/// <returns>sжатое значение</returns>
			private static string szProb(string str)
			{
				string ret = str.Trim();
				return ret;
			}
			/// <summary>
			/// вычисление года
			/// </summary>
			/// <param name="date">дата</param>
			/// <returns>год</returns>
			public static string god(string date)
			{
				string ret = date;
				// The text is parsed with the current culture, so its date order must match that
				// culture; only the year is returned.
				ret = System.Convert.ToDateTime(ret).Year.ToString();
				return ret;
			}

			/// <summary>
			/// функция НЕ
			/// </summary>
			/// <param name="str">условие</param>
			private static string ne(string str)
			{
				// Swaps ИСТИНА and ЛОЖЬ after trimming; any other input yields an empty string.
				string ret="";
				if (str.Trim()=="ИСТИНА")
				{
					ret="ЛОЖЬ";
				}
				if (str.Trim()=="ЛОЖЬ")
				{
					ret="ИСТИНА";
				}
				return ret;
			}

			/// <summary>
			/// функция ИЛИ
			/// </summary>
			/// <param name="s1">первый аргумент</param>
			/// <param name="s2">второй аргумент</param>
			private static string ili(string s1, string s2)
			{
				// Only ЛОЖЬ on both sides yields ЛОЖЬ; any other text, including empty, counts as
				// true.
				string ret="";	
				if (s1.Trim()=="ЛОЖЬ" & s2.Trim()=="ЛОЖЬ")
				{
					ret="ЛОЖЬ";
				}
				else
				{
					ret="ИСТИНА";
				}
				return ret;
			}

			/// <summary>
			/// функция И
			/// </summary>
			/// <param name="s1">первый аргумент</param>
			/// <param name="s2">второй аргумент</param>
			private static string i(string s1, string s2)
			{
				// ЛОЖЬ on either side yields ЛОЖЬ; everything else yields ИСТИНА.
				string ret="";	
				if (s1.Trim()=="ЛОЖЬ" | s2.Trim()=="ЛОЖЬ")
				{
					ret="ЛОЖЬ";
				}
				else
				{
					ret="ИСТИНА";
				}
				return ret;
			}

			/// <summary>
			/// Макс
			/// </summary>
			/// <param name="all">массив аргументов</param>
			private static string max(System.Collections.ArrayList all)
			{
				string ret="";
				// The running maximum starts at -100000, so an empty list, or values all below it,
				// return "-100000". Every element must be a string parsable as a double.
				double max=-100000;
				for (int i=0;i<all.Count;i++)
				{
					if (System.Convert.ToDouble((string)all[i])>max)
					{
						max=System.Convert.ToDouble((string)all[i]);
					}
				}
				ret = max.ToString();
				return ret;
			}

			/// <summary>
			/// функция месяц
			/// </summary>
			/// <param name="date">дата</param>
			private static string mes(string date)
			{
				string ret="";	
				// Reads the second dot-separated part, so the input must be in "dd.mm.yyyy" form;
				// "05.03.2024" gives "3".
				ret = System.Convert.ToInt32(a_get_param(date,2,".")).ToString();
				return ret;
			}

			/// <summary>
			/// функция день
			/// </summary>
			/// <param name="date">дата</param>
			private static string den(string date)
			{
				string ret="";	
				// Reads the first dot-separated part as an integer, so "05.03.2024" gives "5".
				ret = System.Convert.ToInt32(a_get_param(date,1,".")).ToString();
				return ret;
			}

			/// <summary>
			/// функция Целое
			/// возвращает целую часть числа number
			/// </summary>
			/// <param name="number">число</param>
			private static string cel(string number)
			{
				string ret="";	
				// Truncates at the first '.', without rounding and keeping the sign: "-3.7" gives
				// "-3". A comma decimal is not recognised.
				int i = number.IndexOf(".");	
				if (i>-1)
				{
					ret = number.Substring(0,i);
				}
				else
				{
					ret = number;
				}
				return ret;
			}
			/// <summary>
			/// промежуточная функция для обработки скрипта
			/// </summary>
			public static string doExclFunc(string exFunc)
			{
				// Resolves the listed functions one call at a time until none remains, then
				// handles '&' concatenation, arithmetic, and '=', '<>', '>' or '<' comparisons on
				// what is left. The comparison results are the words ИСТИНА and ЛОЖЬ.
				string ret=exFunc;
				string arg1="";
				string arg2="";
				string arg3="";
				// exclFunc returns the 1-based position in arrExclFunc of the first listed name
				// present, not of the leftmost call in the text.
				int i = exclFunc(ret);
				while (i>0)
				{
					// fName is the whole call text, e.g. "ГОД(01.02.2024)". Every identical
					// occurrence of it is later replaced at once by String.Replace.
					string fName=grabFunc(ret, arrExclFunc[i-1], '(', ')', "");
					// A second grabFunc with an empty name takes the first bracketed group of the
					// call, which is then stripped of its outer parentheses.
					string funArgs=grabFunc(fName,"",'(',')',"");
					if (funArgs.Length>1)
					{
						funArgs=funArgs.Substring(1,funArgs.Length-2);
					}
					// Case numbers must stay equal to the 1-based positions in arrExclFunc,
					// because i comes from exclFunc.
					switch(i)
					{
						case 1:
							arg1=a_get_param(funArgs,1,";");
							arg2=a_get_param(funArgs,2,";");
							// The separator is appended before asking for the third argument, so a
							// trailing else-value is found by a_get_param.
							arg3=a_get_param(funArgs + ";",3,";");
							ret = ret.Replace(fName, esli(arg1,arg2,arg3));
							break;
						case 2:
							ret = ret.Replace(fName, szProb(funArgs));
							break;
						case 3:
							// Only arg1 is passed to txt, so ТЕКСТ(x;format) resolves to x as
							// written.
							arg1 = a_get_param(funArgs+";",1,";");
							arg2 = a_get_param(funArgs+";",2,";");
							ret = ret.Replace(fName, txt(arg1));
							break;
						case 4:
							ret = ret.Replace(fName, god(funArgs));
							break;
						case 5:
							ret = ret.Replace(fName, ne(funArgs));
							break;
						case 6:
							arg1=a_get_param(funArgs,1,";");
							arg2=a_get_param(funArgs+";",2,";");
							ret = ret.Replace(fName, ili(arg1,arg2));
							break;
						case 7:
							arg1=a_get_param(funArgs,1,";");
							arg2=a_get_param(funArgs+";",2,";");
							ret = ret.Replace(fName, Comm.i(arg1,arg2));
							break;
						case 8:
							System.Collections.ArrayList al = new System.Collections.ArrayList();
							// The argument count is the number of ';' plus one; appending ';' lets
							// a_get_param return the last one.
							for (int j=0;j<occurs(funArgs,";")+1;j++)
							{
								arg1=a_get_param(funArgs+";",j+1,";");
								al.Add(arg1);
							}
							ret = ret.Replace(fName, max(al));
							break;
						case 9:
							ret = ret.Replace(fName, mes(funArgs));
							break;
						case 10:
							ret = ret.Replace(fName, den(funArgs));
							break;
						case 11:
							ret = ret.Replace(fName, cel(funArgs));
							break;
					}
					// Re-scans the rewritten string, so calls nested in arguments are reached once
					// the text around them has been replaced.
					i=exclFunc(ret);
				}
				string str=ret;
				string val = ret;
				// Concatenation: each '&'-separated piece is trimmed and loses one pair of
				// surrounding quotes before being joined. Example: "\"ab\" & \"cd\"" gives "abcd".
				if (val.IndexOf("&")>-1)
				{
					string tmp="";
					for(int j=0;j<occurs(str, "&")+1;j++)
					{
						int n = val.IndexOf("&");
						if (n>-1)
						{
							string tmp1=val.Substring(0,n).Trim();
							// Only one pair of quotes is removed per piece, and only when the
							// piece both starts and ends with a quote.
							if (tmp1.Length>1 && tmp1[0]=='"' & tmp1[tmp1.Length-1]=='"')
							{
								tmp1=tmp1.Substring(1,tmp1.Length-2);
							}
							tmp+=tmp1;
							// After this loop val holds only the text after the last '&'. The
							// arithmetic and comparison checks below therefore see that tail, or
							// the whole string when no '&' was present.
							val=val.Substring(n+1,val.Length-n-1).Trim();
						}
					}
					if (val.Length>1 && val[0]=='"' & val[val.Length-1]=='"')
					{
						val=val.Substring(1,val.Length-2);
					}
					// The joined pieces become the result; later steps overwrite it only when val
					// contains an operator.
					ret=tmp+val;
				}
				// Any '+' or '-' in val, including a hyphen in text, hands it to arifmetic. That
				// call returns the text with spaces removed when it holds characters other than
				// digits, operators and parentheses.
				if (val.IndexOf("+")>-1)
				{
					ret=arifmetic(val);
				}
				if (val.IndexOf("-")>-1)
				{
					ret=arifmetic(val);
				}
				// The '=' test overrides the arithmetic result above; it splits at the first '='
				// after removing one enclosing pair of parentheses.
				if (val.IndexOf("=")>-1) 
				{
					string vall = val;
					// Assumes val is non-empty, since its first character is read.
					if (vall[0]=='(' & vall[vall.Length-1]==')')
					{
						vall=vall.Substring(1,vall.Length-2);
					}
					string val1=a_get_param(vall,1,"=");
					string val2=a_get_param(vall + "=",2,"=");
					bool bad=false;
					// Only the left side has its quotes removed, by cutting the first and last
					// character while it starts with a quote. The right side is compared as
					// written, spaces included.
					while (val1.Length>1 & !bad)
					{
						if (val1[0]=='"')
						{
							val1=val1.Substring(1,val1.Length-2);
						}
						else
						{
							bad=true;
						}
					}
					// Example: "(\"a\"=a)" leaves "\"a\"" and "a"; the quotes are removed from the
					// left side, so the result is ИСТИНА.
					if (val1==val2)
					{
						ret="ИСТИНА";
					}
					else
					{
						ret="ЛОЖЬ";
					}
				}
				// "<>" is a text comparison and excludes the numeric '>' and '<' tests, which
				// would otherwise also match its characters.
				if (val.IndexOf("<>")>-1) 
				{
					string vall = val;
					if (vall[0]=='(' & vall[vall.Length-1]==')')
					{
						vall=vall.Substring(1,vall.Length-2);
					}
					string val1=a_get_param(vall,1,"<>");
					string val2=a_get_param(vall+"<>",2,"<>");
					bool bad=false;
					while (val1.Length>1 & !bad)
					{
						if (val1[0]=='"')
						{
							val1=val1.Substring(1,val1.Length-2);
						}
						else
						{
							bad=true;
						}
					}
					if (val1!=val2)
					{
						ret="ИСТИНА";
					}
					else
					{
						ret="ЛОЖЬ";
					}
				}
				else
				{
					// '>' and '<' compare both sides as doubles in the current culture after quote
					// removal on the left side.
					if (val.IndexOf(">")>-1) 
					{
						string vall = val;
						if (vall[0]=='(' & vall[vall.Length-1]==')')
						{
							vall=vall.Substring(1,vall.Length-2);
						}
						string val1=a_get_param(vall,1,">");
						string val2=a_get_param(vall + ">",2,">");
						bool bad=false;
						while (val1.Length>1 & !bad)
						{
							if (val1[0]=='"')
							{
								val1=val1.Substring(1,val1.Length-2);
							}
							else
							{
								bad=true;
							}
						}
						// Trimming both sides lets "(5 > 3)" compare the numbers 5 and 3 and give
						// ИСТИНА.
						if (System.Convert.ToDouble(val1.Trim())>System.Convert.ToDouble(val2.Trim()))
						{
							ret="ИСТИНА";
						}
						else
						{
							ret="ЛОЖЬ";
						}
					}
					if (val.IndexOf("<")>-1) 
					{
						string vall = val;
						if (vall[0]=='(' & vall[vall.Length-1]==')')
						{
							vall=vall.Substring(1,vall.Length-2);
						}
						string val1=a_get_param(vall,1,"<");
						string val2=a_get_param(vall+"<",2,"<");
						bool bad=false;
						while (val1.Length>1 & !bad)
						{
							if (val1[0]=='"')
							{
								val1=val1.Substring(1,val1.Length-2);
							}
							else
							{
								bad=true;
							}
						}
						if (System.Convert.ToDouble(val1.Trim())<System.Convert.ToDouble(val2.Trim()))
						{
							ret="ИСТИНА";
						}
						else
						{
							ret="ЛОЖЬ";
						}
					}
				}
				return ret;
			}
			/// <summary>
			/// Order matters: "ЕСЛИ(" and "ИЛИ(" both contain "И(", so ЕСЛИ and ИЛИ must come
			/// before И. The first match wins in exclFunc, and the case numbers in doExclFunc
			/// follow these positions.
			/// </summary>
			public static string[] arrExclFunc = {"ЕСЛИ", "СЖПРОБЕЛЫ","ТЕКСТ","ГОД", "НЕ", "ИЛИ", "И", "МАКС", "МЕСЯЦ", "ДЕНЬ", "ЦЕЛОЕ"};
			/// <summary>
			/// функция exclFunc
			/// определяет индекс коммон-функции из массива arrExclFunc
			/// </summary>
			/// <param name="str">название коммон функции</param>
			public static int exclFunc(string str)
			{
				// Returns -1 when no listed name followed by '(' occurs, which ends the loop in
				// doExclFunc. The bound 11 equals the array length and must change with it.
				int n = -1;
				for(int i=0;i<11;i++)
				{
					// The n==-1 guard keeps the earliest list entry, not the leftmost occurrence
					// in str.
					if (str.IndexOf(arrExclFunc[i]+"(")>-1 && n==-1)
					{
						n=i+1;
					}
				}
				return n;
			}

			/// <summary>
			/// функция occurs
			/// возвращает количество повторений substr в str
			/// </summary>
			/// <param name="str">строка поиска</param>
			/// <param name="substr">искомая подстрока</param>
			/// <returns>количество</returns>
			public static int occurs(string str, string substr)
			{
				int n=0;
				// Each step skips one character past the start of the match, so overlapping
				// matches are counted: occurs("aaa","aa") is 2.
				for(string val=str;val.IndexOf(substr)>-1;val=val.Substring(val.IndexOf(substr)+1))
				{
					n++;
				}
				return n;
			}

			/// <summary>
			/// получение месяца прописью
			/// </summary>
			/// <param name="month">месяц</param>
			/// <param name="padezh">падежность</param>
			/// <returns>месяц прописью</returns>
			public static string mprop(int month,bool padezh)
			{	
				// Index 0 holds a placeholder so month numbers 1..12 index directly; row 0 is the
				// nominative form and row 1 the genitive form.
				string [][] mass={ new string[13],  new string[13] };
				mass[0] = new string[13] {"пусто", "январь",   "февраль", "март",     "апрель",      "май",   "июнь",
																			  "июль",  "август",   "сентябрь", "октябрь", "ноябрь", "декабрь" };
				mass[1] = new string[13] {"пусто", "января",   "февраля", "марта",     "апреля",      "мая",   "июня",
																			  "июля",  "августа",   "сентября", "октября", "ноября", "декабря" };

				

				// padezh false maps to row 0 and true to row 1, so mprop(3, true) gives "марта". A
				// month outside 0..12 throws.
				return mass[System.Convert.ToInt32(padezh)][month];
			}

			/// <summary>
			/// проверяет данные на ... пустоту
			/// </summary>
			/// <param name="param">набор данных для проверки</param>
			public static bool epusto(string param)
			{
				// Removes every double quote, then trims, so "\"\"" and "\" \"" both count as
				// empty and return true.
				bool result = param.Replace("\"", "").Trim() == "";
				return result;
			}

			/// <summary>
			/// вывод данных в формате датапроп
			/// </summary>
			/// <param name="param">выражение для разбора</param> 
			/// <returns>результат</returns>
			public static string dateprop(string param)
			{
				// Appending ';' lets a_get_param return the second argument, which is the format
				// code.
				string data = a_get_param(param, 1, ";");
				string dPad = a_get_param(param + ";", 2, ";");
				string res = "";

				// An empty date or "\"\"" returns "" without parsing; otherwise the text must
				// parse as a date in the current culture.
				if (data != "" & data!="\"\"")
				{
					//Пробразуем в дату
					System.DateTime dat = System.Convert.ToDateTime(data);

					//Пропись с месяцем прописью
					if (dPad.Trim() == "0") {res = dat.ToLongDateString(); res=res.Substring(0,res.Length-3);}
					
					//Пропись с цифрами
					if (dPad.Trim() == "4") {res = dat.ToShortDateString();}
				}
				
				return res;
			}
			
			/// <summary>
			/// возвращает дату из int параметров
			/// </summary>
			/// <param name="god">год</param>
			/// <param name="month">месяц</param>
			/// <param name="day">день</param>
			/// <returns>дату</returns>
			public static string dateFromInt(string god, string month, string day)
			{
				// Builds day/month/year text and parses it with the current culture, so the
				// meaning of '/' and the field order come from that culture.
				string result = System.Convert.ToDateTime(day + "/" + month + "/" + god).ToShortDateString();
				return result;
			}

			/// <summary>
			/// обрабатывает выражения с ЕПУСТО
			/// </summary>
			/// <param name="s">строка с выражением</param>
			/// <returns>результат</returns>
			public static string replace_ep(string s)
			{
				// Handles only the first ЕПУСТО( call found; callers wanting every call must call
				// again until none is left.
				string ret = s;
				int i = ret.IndexOf("ЕПУСТО(");
				if (i > -1)
				{
					// grabFunc returns the whole call including the name, and the second call
					// keeps only its parenthesised part.
					string ep = grabFunc(ret, "ЕПУСТО", '(', ')', "");
					string gr = grabFunc(ep, "", '(', ')', "");
					// Removes the outer parentheses so that epusto sees only the argument text.
					gr = gr.Substring(1, gr.Length - 2);
					string res;
					if (epusto(gr))
					{
						res = "ИСТИНА";
					}
					else
					{
						res = "ЛОЖЬ";
					}
					// Every identical copy of the call text is replaced with the literal result.
					ret=ret.Replace(ep,res);
				}
				return ret;
			}

			/// <summary>
			/// обрабатывает выражения с ДАТАПРОП
			/// </summary>
			/// <param name="s">строка с выражением</param>
			/// <returns>результат</returns>
			public static string replace_dp(string s)
			{
				// Finds the closing parenthesis by counting depth instead of using grabFunc, and
				// wraps the result in double quotes so later steps read it as a string literal.
				string ret = s;
				int i = ret.IndexOf("ДАТАПРОП(");
				if (i > -1)
				{
					int n = 1;
					// i+9 is just past "ДАТАПРОП(". The loop advances j before looking at a
					// character, so scanning begins one character after that.
					int j = i+9;
					// The loop stops at the matching ')' or at the last character of the string
					// when none matches.
					while (n>0 & j<ret.Length-1)
					{
						j++;
						if (ret[j]=='(')
						{
							n++;
						};
						if (ret[j]==')')
						{
							n--;
						}
					}
					// The argument text lies between the '(' and the ')' at j; dateprop then
					// splits it at ';'.
					string dp = ret.Substring(i + 9, j - i - 9);
					string param=dateprop(dp);
					// The whole call, name through closing parenthesis, is the text to replace.
					dp = ret.Substring(i, j-i+1);
					ret=ret.Replace(dp, "\"" + param + "\"");
				}
				return ret;
			}

			/// <summary>
			/// обрабатывает выражения с СУММАПРОП
			/// </summary>
			/// <param name="s">строка с выражением</param>
			/// <returns>результат</returns>
			public static string replace_sp(string s)
			{
				// Same scan as replace_dp with a ten-character prefix "СУММАПРОП(". The argument
				// must be a plain digit string for summaprop, and the words are returned in double
				// quotes.
				string ret = s;
				int i = ret.IndexOf("СУММАПРОП(");
				if (i > -1)
				{
					int n = 1;
					int j = i + 10;
					while (n > 0 & j < ret.Length - 1)
					{
						j++;
						if (ret[j] == '(')
						{
							n++;
						};
						if (ret[j] == ')')
						{
							n--;
						}
					}
					string dp = ret.Substring(i + 10, j - i - 10);
					string param = summaprop(dp);
					dp = ret.Substring(i, j - i + 1);
					ret = ret.Replace(dp, "\"" + param + "\"");
				}
				return ret;
			}

			/// <summary>
			/// обрабатывает выражения с МЕСЯЦПР
			/// </summary>
			/// <param name="s">строка с выражением</param>
			/// <returns>результат</returns>
			public static string replace_mp(string s)
			{
				// The search uses an upper-cased copy, so lower-case spellings match; the
				// positions found are then applied to the original string.
				string ret = s;
				int i = ret.ToUpper().IndexOf("МЕСЯЦПРОП2(");
				if (i > -1)
				{
					int n = 1;
					// j starts on the '(' of "МЕСЯЦПРОП2(", which is eleven characters long, and
					// is advanced before each test.
					int j = i + 10;
					while (n > 0 & j < ret.Length - 1)
					{
						j++;
						if (ret[j] == '(')
						{
							n++;
						};
						if (ret[j] == ')')
						{
							n--;
						}
					}
					// The first argument is the month number with its quotes peeled pair by pair;
					// an empty literal "\"\"" becomes 0, which maps to mprop's placeholder.
					string mp = ret.Substring(i + 11, j - i - 11);
					string m = a_get_param(mp + ";", 1, ";");
					if (m != "\"\"")
					{
						while (m[0] == '"')
						{
							m = m.Substring(1, m.Length - 2);
						}
					}
					else
					{
						m = "0";

					}
					// A second argument of ИСТИНА selects the genitive form; anything else selects
					// the nominative.
					string p = a_get_param(mp + ";", 2, ";").Trim();
					string param = mprop(System.Convert.ToInt32(m), p == "ИСТИНА");
					mp = ret.Substring(i, j - i + 1);
					ret = ret.Replace(mp, "\"" + param + "\"");
				}
				return ret;
			}

			/// <summary>
			/// обрабатывает выражения с ИНН
			/// </summary>
			/// <param name="s">строка с выражением</param>
			/// <returns>результат</returns>
			public static string replace_inn(string s)
			{
				// Handles the first ИНН( call: its two ';'-separated arguments are passed to INN,
				// and every copy of the call text is replaced by the unquoted result.
				string ret=s;
				int i = ret.IndexOf("ИНН(");
				if (i>-1)
				{
					string innFunc = grabFunc(ret, "ИНН", '(', ')', "");
					// Drops the four characters "ИНН(" and the final ')', leaving the argument
					// list.
					string innStr=innFunc.Substring(4,innFunc.Length-5);
					string p1=a_get_param(innStr,1,";");
					string p2=a_get_param(innStr+";",2,";");
					ret=ret.Replace(innFunc, INN(p1, p2));
				}
				return ret;
			}			

			/// <summary>
			/// выборка параметра по номеру из строки параметров, разделенных произвольным разделителем
			/// корректное извлечение параметров (не разделяет двойные кавычки)
			/// </summary>
			/// <param name="cList">строка параметров</param>
			/// <param name="nNumber">номер параметра (параметры нумеруются с 1)</param>
			/// <param name="cSeparator">разделитель</param>
			/// <returns>полученный параметр</returns>
			public static string a_get_param(string cList, int nNumber, string cSeparator)
			{
				// Returns the nNumber-th (1-based) parameter, treating separators inside single
				// quotes, double quotes or balanced parentheses as part of the text. Example: from
				// "ЕСЛИ(a;b;c);x" parameter 1 is "ЕСЛИ(a;b;c)".
				System.Text.StringBuilder ret = new System.Text.StringBuilder("");
				// At least nNumber separators must be present, which is why callers append the
				// separator before asking for the last parameter: a_get_param("a;b",2,";") gives
				// "" but a_get_param("a;b;",2,";") gives "b".
				if ((cList.Length > 0) && (nNumber > 0) && (nNumber <= occurs(cList, cSeparator)))
				{
					string str=cList;
					// Each pass moves str past one parameter; the builder is reset per pass, so
					// only the last one, number nNumber, is returned.
					for (int i = 0; i < nNumber; i++)
					{
						int pos = str.IndexOf(cSeparator);
						if (pos != -1)
						{
							ret = new System.Text.StringBuilder(""); 
							string par; //параметр, разделяемый произвольным разделителем
							int posa, posb, poss;
							// Builds one parameter from pieces. par is the text up to the next
							// separator; when it holds a quote or '(', pos is pushed to later
							// separators until the piece balances. The loop ends once a piece with
							// no quote or bracket has been appended.
							do
							{
								par=str.Substring(0,pos);
								posa=par.IndexOf("'");
								posb=par.IndexOf("\"");
								poss=par.IndexOf("(");
								// A plain piece is appended and str moves past its separator; this
								// also finishes a parameter whose quoted or bracketed part was
								// already taken.
								if (posa==-1 & posb==-1 & poss==-1)
								{
									ret.Append(par);
									str = str.Substring(pos + cSeparator.Length);	
								}
								// Single quotes only: an even count means the quotes close inside
								// par, so text up to the last quote is taken. An odd count widens
								// par to the next separator.
								if (posa>-1 & posb==-1 & poss==-1)
								{
									// Even-count test: a count divided by two equals its rounded
									// half only when the count is even.
									if ((double)occurs(par,"'")/2==System.Math.Round((double)occurs(par,"'")/2))
									{
										ret.Append(str.Substring(0,par.LastIndexOf("'")+1));
										str=str.Substring(par.LastIndexOf("'")+1);						
										pos=str.IndexOf(cSeparator);
									}
									else
									{
										// With an odd count and no later separator, the piece is
										// accepted as it stands and the search stops.
										int nxt=str.Substring(pos+1).IndexOf(cSeparator);
										if (nxt==-1)
										{
											ret.Append(par);
											str=str.Substring(pos + cSeparator.Length);
											break;
										}
										pos=pos+nxt+1;
									}
								}
								// Double quotes only: a piece ending in a quote, or holding an
								// even number of quotes, is taken through its last quote.
								// Otherwise the separator inside the quotes is skipped.
								if (posa==-1 & posb>-1 & poss==-1)
								{
									if (par[par.Length-1]!='"')
									{
										if ((double)occurs(par,"\"")/2==System.Math.Round((double)occurs(par,"\"")/2))
										{
											ret.Append(str.Substring(0,par.LastIndexOf("\"")+1));
											str=str.Substring(par.LastIndexOf("\"")+1);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
									else
									{
										ret.Append(str.Substring(0,par.LastIndexOf("\"")+1));
										str=str.Substring(par.LastIndexOf("\"")+1);						
										pos=str.IndexOf(cSeparator);
									}
								}
								if(posa==-1 & posb==-1 & poss>-1)
								{
									// grabFunc returns "" while the parentheses in par are
									// unbalanced, which widens par. Once they balance, the text
									// through the closing parenthesis is taken, e.g. "ЕСЛИ(a"
									// grows to "ЕСЛИ(a;b;c)".
									string par1=grabFunc(par,"",'(',')',"");
									if (par1!="") 
									{
										ret.Append(str.Substring(0,poss+par1.Length));
										str=str.Substring(poss+par1.Length);						
										pos=str.IndexOf(cSeparator);
									}
									else
										pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
								}
								// With both '(' and a double quote, whichever comes first decides:
								// brackets are matched as above, or the piece is taken when the
								// quotes and brackets both balance.
								if(posa==-1 & posb>-1 & poss>-1)
								{
									if (poss<posb)
									{
										string par1=grabFunc(par,"",'(',')',"");
										if (par1!="") 
										{
											ret.Append(str.Substring(0,poss+par1.Length));
											str=str.Substring(poss+par1.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
									else
									{
										if ((double)occurs(par,"\"")/2==System.Math.Round((double)occurs(par,"\"")/2) & occurs(par,"(")==occurs(par,")"))
										{
											ret.Append(par);
											str=str.Substring(par.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
								}
								// With both '(' and a single quote, the same rule is applied with
								// single quotes.
								if(posa>-1 & posb==-1 & poss>-1)
								{
									if (poss<posa)
									{
										string par1=grabFunc(par,"",'(',')',"");
										if (par1!="") 
										{
											ret.Append(str.Substring(0,poss+par1.Length));
											str=str.Substring(poss+par1.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
									else
									{
										if ((double)occurs(par,"'")/2==System.Math.Round((double)occurs(par,"'")/2) & occurs(par,"(")==occurs(par,")"))
										{
											ret.Append(par);
											str=str.Substring(par.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
								}
								// With both quote kinds and no bracket, the piece is taken only
								// when each kind occurs an even number of times.
								if(posa>-1 & posb>-1 & poss==-1)
								{
									if ((double)occurs(par,"\"")/2==System.Math.Round((double)occurs(par,"\"")/2) & (double)occurs(par,"'")/2==System.Math.Round((double)occurs(par,"'")/2))
									{
										ret.Append(par);
										str=str.Substring(par.Length);						
										pos=str.IndexOf(cSeparator);
									}
									else
										pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
								}
								// With all three kinds, a leading '(' is matched by grabFunc;
								// otherwise the quotes of both kinds and the brackets must all
								// balance.
								if(posa>-1 & posb>-1 & poss>-1)
								{
									if (poss<posa & poss<posb)
									{
										string par1=grabFunc(par,"",'(',')',"");
										if (par1!="") 
										{
											ret.Append(str.Substring(0,poss+par1.Length));
											str=str.Substring(poss+par1.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
									else
									{
										if ((double)occurs(par,"'")/2==System.Math.Round((double)occurs(par,"'")/2) & (double)occurs(par,"\"")/2==System.Math.Round((double)occurs(par,"\"")/2) & occurs(par,"(")==occurs(par,")"))
										{
											ret.Append(par);
											str=str.Substring(par.Length);						
											pos=str.IndexOf(cSeparator);
										}
										else
											pos=pos+str.Substring(pos+1).IndexOf(cSeparator)+1;
									}
								}
							}while (posa!=-1 | posb!=-1 | poss!=-1);
						}
					}
				}
				return ret.ToString();
			} 


			/// <summary>
			/// выборка параметра по номеру из строки параметров, разделенных произвольным разделителем
			/// корректное извлечение параметров (не разделяет двойные кавычки)
			/// </summary>
			/// <param name="cList">строка параметров</param>
			/// <param name="nNumber">номер параметра (параметры нумеруются с 1)</param>
			/// <param name="cSeparator">разделитель</param>
			/// <returns>полученный параметр</returns>
			public static string a_get_param1(string cList, int nNumber, string cSeparator)
			{
				// Returns the nNumber-th (1-based) parameter, growing a piece that holds an
				// opening single quote until the quotes balance. Unlike a_get_param it needs no
				// separator count up front, but a parameter still needs a separator after it to be
				// found.
				string ret = cList;
				string par = "";
				string par1 = "";
				string del = "";

				if (ret.Length == 0)
				{
					par = "";
				}
				else if (nNumber <= 0)
				{
					par = "";
				}
				else
				{
					int pos = 0;
					int post = 0;
					int posa = 0;
					int posb = 0;
					int posc = 0;
					int del_len = cSeparator.Length;
				
					// Each pass consumes one parameter from ret, so after nNumber passes par holds
					// the requested one.
					for (int i = 0; i < nNumber; i++)
					{
						pos = (ret.IndexOf(cSeparator));
						if (pos > -1)
						{
							// post is the first '(' before the separator; pieces without one take
							// the quote path below.
							post = ret.Substring(0, pos).IndexOf("(");
							if (post == -1)
							{

								// No single quote means the text up to the separator is the
								// parameter.
								posa = (ret.Substring(0, pos)).IndexOf("'");
								if (posa == -1)
								{
									par = (ret.Substring(0, pos));
									ret = ret.Substring(pos + del_len);
								}
								else
								{
									bool b = false;
									del = ret.Substring(0, pos);
									// Keeps appending the separator and the next chunk until the
									// single quotes counted from the first quote are even.
									// Advancing by del.Length+1 assumes a one-character separator.
									while (!b)
									{
										string cchk = del.Substring(posa, del.Length - posa);
										int cool = 0;
										for (int j = 0; j < cchk.Length; j++)
										{
											if (cchk[j] == '\'')
												cool++;
										}
										// An even count of single quotes from the first quote
										// onwards means the string literal is closed.
										if ((double)cool/2==System.Math.Round(((float)cool)/2))
										{
											ret = ret.Substring(del.Length + 1, ret.Length - del.Length - 1);
											par = del;
											b = true;
										}
										else
										{
											par1 = ret.Substring(pos + 1, ret.Length - pos - 1);
											posc = par1.IndexOf(cSeparator);
											del = del + cSeparator + par1.Substring(0, posc);
										}
									}
								}
							}
							else
							{
								// Treats the '(' as outside double quotes when the quotes before
								// it balance; grabFunc then takes the bracketed call as a single
								// unit.
								if  (occurs(ret.Substring(0,post),"\"")/2==
									System.Math.Round((double)occurs(ret.Substring(0,post),"\"")/2))
								{
									posa = (ret.Substring(0, pos)).IndexOf("'");
									if (posa == -1)
									{
										// del is the bracketed group from post onwards; the
										// parameter runs from the start through del and up to the
										// next separator after it.
										del=grabFunc(ret.Substring(post),"",'(',')',"");
										par1=ret.Substring(ret.IndexOf(del)+del.Length);
										posa=par1.IndexOf(cSeparator);
										if (posa>-1)
										{
											par=ret.Substring(0,post)+del+par1.Substring(0,posa);
											ret=ret.Substring(post+del.Length+posa+del_len);
										}
									}
									else
									{
										bool b = false;
										del = ret.Substring(0, pos);
										while (!b)
										{
											string cchk = del.Substring(posa, del.Length - posa);
											int cool = 0;
											for (int j = 0; j < cchk.Length; j++)
											{
												if (cchk[j] == '\'')
													cool++;
											}
											if ((double)cool/2==System.Math.Round(((float)cool)/2))
											{
												ret = ret.Substring(del.Length + 1, ret.Length - del.Length - 1);
												par = del;
												b = true;
											}
											else
											{
												par1 = ret.Substring(pos + 1, ret.Length - pos - 1);
												posc = par1.IndexOf(cSeparator);
												del = del + cSeparator + par1.Substring(0, posc);
											}
										}
									}
								}
								else
								{
									// When the '(' sits inside double quotes, a piece without
									// double quotes is taken up to the separator; otherwise the
									// single-quote growing loop is reused.
									posa = (ret.Substring(0, pos)).IndexOf("\"");
									if (posa == -1)
									{
										par = (ret.Substring(0, pos));
										ret = ret.Substring(pos + del_len);
									}
									else
									{
										bool b = false;
										del = ret.Substring(0, pos);
										while (!b)
										{
											string cchk = del.Substring(posa, del.Length - posa);
											int cool = 0;
											for (int j = 0; j < cchk.Length; j++)
											{
												if (cchk[j] == '\'')
													cool++;
											}
											if ((double)cool/2==System.Math.Round(((float)cool)/2))
											{
												ret = ret.Substring(del.Length + 1, ret.Length - del.Length - 1);
												par = del;
												b = true;
											}
											else
											{
												par1 = ret.Substring(pos + 1, ret.Length - pos - 1);
												posc = par1.IndexOf(cSeparator);
												del = del + cSeparator + par1.Substring(0, posc);
											}
										}
									}
								}
							}
						}
						else
						{
							// Asking past the last separator yields an empty parameter.
							par = "";
						}

					}
				}
				return par;
			} 

			/// <summary>
			/// производит предварительное преобразование условного выражения
			/// </summary>
			/// <param name="str">преобразуемая строка</param>
			/// <returns>полученная строка</returns>
			public static string convert(string str)
			{
				// Rewrites IIF expressions into the ЕСЛИ form. Example: IIF(x=1,.T.,.F.) becomes
				// ЕСЛИ(x=1;ИСТИНА;ЛОЖЬ).
				string ret = str;
				// The IIF check is case-sensitive, while the replacements below are not.
				if (str.IndexOf("IIF") > -1)
				{
					ret = str;
					ret=replaceCsIS(ret,".T.","ИСТИНА");
					ret=replaceCsIS(ret,".F.","ЛОЖЬ");
					// Every comma becomes ';', including commas inside quoted text.
					ret=replaceCsIS(ret,",",";");
					ret=replaceCsIS(ret,"IIF","ЕСЛИ");
				}
				return ret;
			}
			/// <summary>
			/// функция выделения необходимой функции из строки
			/// </summary>
			/// <param name="str">исходная строка</param>
			/// <param name="fName">выделяемая функция</param>
			/// <param name="Delim1">первый ограничетель выделяемой функции</param>
			/// <param name="Delim2">второй ограничетель выделяемой функции</param>
			/// <param name="Delim3">третий ограничетель выделяемой функции</param>
			/// <returns>выделенная функция</returns>
			public static string grabFunc(string str, string fName, char Delim1, char Delim2, string Delim3)
			{
				// Returns the text of fName plus its bracketed group through the matching closing
				// delimiter, or "" when fName+Delim1 is absent or never closed. An empty fName
				// selects the first Delim1 group, e.g. "(b)" from "a+(b)".
				string ret="";
				string str1= "";
				string str2="";
				string repl="";
				int pos1=1;
				int i=0;
				int poscl=0;
				// Only the first occurrence of the name followed by its opening delimiter is used.
				int n=str.IndexOf(fName+Delim1);
				if (n>-1)
				{
					// str1 starts just after the opening delimiter, with depth pos1 already set to
					// 1.
					str1=str.Substring(n+fName.Length+1);
					if (Delim1 != Delim2) 
					{
						// Counts nesting until depth returns to zero; because i is incremented
						// after the closing delimiter, it ends one past it. Example: for
						// "x+ЕСЛИ(a;(b);c)&y" the scan stops after "a;(b);c)", with i at 8.
						for(;pos1>0 & i<str1.Length;i++)
						{
							if (str1[i]==Delim1) pos1++;
							if (str1[i]==Delim2) pos1--;
						}
						// The group is closed when the scan stopped before the end or the depth
						// reached zero at the last character; otherwise the text is unbalanced and
						// "" is returned.
						if (i != str1.Length | pos1==0)
						{
							// Length is the name, the opening delimiter and i scanned characters,
							// so the example above yields "ЕСЛИ(a;(b);c)".
							ret = str.Substring(n, i + fName.Length + 1);
						}
						else
						{
							ret = "";
						}
					}
					else
					{
						str2=str1;
						repl = "";
						double cool1=1;
						while (System.Math.Round(cool1/2)==cool1/2)
						{
							poscl=str1.IndexOf(Delim3);
							str2=repl+str1.Substring(0,poscl-1);
							str1 = str1.Substring(poscl - 1);
							cool1 = occurs(str2,"" + Delim1);
							if (System.Math.Round(cool1/2)==cool1/2)
							{
								ret=str2;
							}
							else
							{
								repl=repl+str2;
							}
						}
					}
					return ret;
				}
				else
				{
					return "";
				}
			}

			/// <summary>
			/// сервисная функция для обработки выражений с вложенными коммон-функциями
			/// возвращает преобразованный отчет
			/// </summary>
			/// <param name="str1">обрабатываемый отчет</param>
			/// <returns>результат</returns>
			public static string replInner(string str1)
			{
				// Doubles the double quotes found inside plain arguments of the first listed
				// function, across the whole string, and leaves other text as it is.
				string ret = str1;
				string one = "a";
				int i = 1;
				if (exclFunc(str1) > 0)
				{
					// exclFunc is 1-based, so subtracting one indexes arrExclFunc.
					string fName=arrExclFunc[exclFunc(str1)-1];
					string param=grabFunc(str1,fName,'(',')',"");
					while(one !="")
					{
						// Walks the arguments of the call one by one. Appending ';' lets
						// a_get_param reach the last one, and the loop ends when it returns ""
						// past the end.
						one = a_get_param(param.Substring(fName.Length+1,param.Length-fName.Length-2)+";",i,";");
						if (one != "") 
						{
							one=one.Trim();
							// A quoted argument is cut to the text between its first and last
							// quote; a lone quote becomes empty.
							if (one[0]=='"') 
							{
								if (one.Length > 1) 
								{
									one=one.Substring(1,one.LastIndexOf("\"")-1);
								}
								else
								{
									one="";
								}
							}
							// Only arguments without '&' or '(' are rewritten. Others set one to
							// "a" so the loop carries on instead of ending on an empty value.
							if (one!="" & one.IndexOf("&")==-1 & one.IndexOf("(")==-1)
							{
								string str = one.Replace("\"","\"\"");
								ret=ret.Replace(one,str);
							}
							else
							{
								one="a";
							}
						}
						i=i+1;
					}
				}
				return ret;
			}

			public static string sel(int num,System.Collections.ArrayList arr,string s)
			{
				// num is 1-based; a num past the count gives "", while 0 or less indexes before
				// the start and throws.
				string prm;
				if (arr.Count >= num )
				{
					prm = (string)arr[num-1];
				}
				else
				{
					prm = "";
				}
				return prm;
			}


			/// <summary>
			/// AR_dop arifmetic function
			/// </summary>
			/// <param name="str">string</param>
			/// <param name="i">value</param>
			/// <returns>result</returns>
			private static bool ar_dop(string str,int i)
			{
				// Allows only digits, parentheses, spaces, '/', '*', '+', '-' and ','. A '.' is
				// not in the set, so "1.5+1" fails the check while "1,5+1" passes.
				bool r = false;
				r =r  | 
					(str[i]=='(' | str[i]==')' | str[i]==' ' | str[i]=='/' | str[i]=='*' | str[i]=='+' | str[i]=='-' | str[i]==','  |
					(char.IsDigit(str,i)));
				return r;
			}

			/// <summary>
			/// arifmetic function
			/// </summary>
			/// <param name="data">source string</param>
			/// <returns>calculated result</returns>
			public static string arifmetic(string data)
			{

				// Spaces are removed first. Input failing the character check comes back as this
				// space-free text without being evaluated.
				string str = data.Replace(" ","");
				bool b=true;
				for(int i=0;i<str.Length;i++)
				{
					// Every character must pass ar_dop for b to stay true.
					if(!ar_dop(str,i)){b=false;};
				}
				if (b)
				{
					// Evaluates the first parenthesised group recursively and substitutes its
					// value, so groups are folded away before any operator is handled.
					while (str.IndexOf("(")>-1)
					{
						string gf = grabFunc(str,"",'(',')',"");
						str=str.Replace(gf,arifmetic(gf.Substring(1,gf.Length-2)));
					}

					// Multiplication and division are handled from the rightmost '*' or '/'
					// leftwards, before any '+' or '-'.
					int next=str.LastIndexOf("*");
					int last=str.LastIndexOf("/");
					int mulpos=0;
					int divpos=0;
					if (next>last)
					{
						next=next;
					}
					else
					{
						next=last;
					}
					// Example: "2+3*4" finds '*' at 3 and takes m1 "3" and m2 "4"; it replaces
					// "3*4" with "12", giving "2+12".
					while(next>-1)
					{
						mulpos=next-1;
						bool b1=true;
						// Walks left from the operator to the previous operator, or to the start,
						// to find where the left operand begins.
						while(mulpos>0 & b1)
						{
							if(str[mulpos]=='+' | str[mulpos]=='-' | str[mulpos]=='*' | str[mulpos]=='/')
							{
								b1=false;
							}
							if(b1)
							{
								mulpos--;
							}
						}
						if (!b1){mulpos++;}
						// The left operand lies between mulpos and the operator.
						string m1=str.Substring(mulpos,next-mulpos);
						divpos=next+1;
						b1=true;
						// Walks right to the next operator; the last character is never examined,
						// so an operand that reaches the end stays whole.
						while(divpos<str.Length-1 & b1)
						{
							if(str[divpos]=='+' | str[divpos]=='-' | str[divpos]=='*' | str[divpos]=='/')
							{
								b1=false;
							}
							if(b1)
							{
								divpos++;
							}
						}
						if (!b1){divpos--;}
						// The right operand runs from just after the operator through divpos.
						string m2=str.Substring(next+1,divpos-next);
						string result;
						if (str[next]=='*')
						{
							result=System.Convert.ToString(System.Convert.ToDouble(m1)*System.Convert.ToDouble(m2));
						}
						else
						{
							result=System.Convert.ToString(System.Convert.ToDouble(m1)/System.Convert.ToDouble(m2));
						}
						// String.Replace changes every identical copy of the
						// operand-operator-operand text, not only this one.
						str=str.Replace(str.Substring(mulpos,divpos-mulpos+1),result);
						next=str.LastIndexOf("*");
						last=str.LastIndexOf("/");
						if (next>last)
						{
							next=next;
						}
						else
						{
							next=last;
						}
					}
					// Addition and subtraction start from the rightmost '+' or '-'.
					next=str.LastIndexOf("+");
					last=str.LastIndexOf("-");
					if (next>last)
					{
						next=next;
					}
					else
					{
						next=last;
					}
					// Repeats while a sign remains and either more than one sign is present or the
					// text does not start with a sign, so a lone leading minus such as "-5" ends
					// the loop.
					while(next>-1 & ((occurs(str,"+")+occurs(str,"-")>1) | (str[0]!='+' & str[0]!='-')))
					{
						// Collapses doubled signs: "--" and "++" become '+', and "+-" and "-+"
						// become '-'.
						while(str.IndexOf("--")>-1)
						{
							str = str.Substring(0,str.IndexOf("--")) + "+" + str.Substring(str.IndexOf("--")+2);
						}
						while(str.IndexOf("++")>-1)
						{
							str = str.Substring(0,str.IndexOf("++")) + "+" + str.Substring(str.IndexOf("++")+2);
						}
						while(str.IndexOf("+-")>-1)
						{
							str = str.Substring(0,str.IndexOf("+-")) + "-" + str.Substring(str.IndexOf("+-")+2);
						}
						while(str.IndexOf("-+")>-1)
						{
							str = str.Substring(0,str.IndexOf("-+")) + "-" + str.Substring(str.IndexOf("-+")+2);
						}
						next=str.LastIndexOf("+");
						last=str.LastIndexOf("-");
						if (next>last)
						{
							next=next;
						}
						else
						{
							next=last;
						}
						
						// Walks left past the left operand to the previous number, so m1 holds the
						// operand together with any sign characters in front of it.
						int addpos=next-1;
						bool b1=true;
						bool b2 = true;
						while(addpos>-1 & b2)
						{
							if(str[addpos]=='+' | str[addpos]=='-' | str[addpos]=='*' | str[addpos]=='/')
							{
								b1=false;
							}
							if(!b1 & char.IsDigit(str,addpos))
							{
								b2=false;
							}
							if(b2)
							{
								addpos--;
							}
							else
							{
								addpos++;
							}
						}
						string m1;
						// Reaching the start means the left operand starts at index 0.
						if (addpos==-1)
						{
							addpos=0;
							m1=str.Substring(addpos,next-addpos);
						}
						else
						{
							m1=str.Substring(addpos,next-addpos);
						}
						// Plus signs are removed from m1, and the count of minus signs decides
						// whether the left operand is negative.
						int msign = m1.LastIndexOf("+");
						m1=m1.Replace("+","");
						msign = m1.LastIndexOf("-");
						int mcoef = occurs(m1,"-");
						// An even number of minus signs makes the left operand positive; an odd
						// number makes it negative.
						if (msign>-1)
						{
							if (mcoef/2==System.Math.Round((double)mcoef/2))
							{
								m1=m1.Substring(msign+1);
								addpos=msign+1;
							}
							else
							{
								m1="-" + m1.Substring(msign+1);
								addpos=msign;
							}
						}
						divpos=next+1;
						b1=true;
						b2=true;
						// Walks right past the digits of the right operand up to the next
						// operator, keeping the digits that follow this sign together.
						while(divpos<str.Length-1 & b2)
						{
							if(char.IsDigit(str,divpos))
							{
								b1=false;
							}
							if(!b1 & (str[divpos]=='+' | str[divpos]=='-' | str[divpos]=='*' | str[divpos]=='/' ))
							{
								b2=false;
							}
							if(b2)
							{
								divpos++;
							}
							else
							{
								divpos--;
							}
						}
						if (!b2){divpos--;}

						// Example continued: in "2+12" m1 is "2" and m2 is "12"; the span "2+12"
						// is replaced with "14", and no sign is left.
						string m2=str.Substring(next+1,divpos-next);
						string result;
						if (m1!="")
						{
							if (str[next]=='+')
							{
								result=System.Convert.ToString(System.Convert.ToDouble(m1)+System.Convert.ToDouble(m2));
							}
							else
							{
								result=System.Convert.ToString(System.Convert.ToDouble(m1)-System.Convert.ToDouble(m2));
							}
							if (addpos==-1)
							{
								str=str.Replace(str.Substring(next,divpos-next+1),result);
							}
							else
							{
								// A '+' is put back when the replaced span does not start the
								// string, so the result stays separated from the text on its left.
								if (addpos>0)
								{
									str=str.Replace(str.Substring(addpos,divpos-addpos+1),"+" + result);
								}
								else
								{
									str=str.Replace(str.Substring(addpos,divpos-addpos+1),result);
								}
							}
						}
						next=str.LastIndexOf("+");
						last=str.LastIndexOf("-");
						if (next>last)
						{
							next=next;
						}
						else
						{
							next=last;
						}
					}
				}
				return str;
			}
		}
		#endregion
		#region sql
		/// <summary>
		/// функции для работы с базой
		/// </summary>
		public class Sql
		{			
			

			/// <summary>
			/// создает таблицу ссылок, data.Tables[0] - ссылки объектов
			/// </summary>
			/// <param name="links">массив с ссылками объектов</param>
			/// <param name="cn">соединение с БД</param>
			/// <param name="tablename">имя создаваемой таблицы</param>
			public static void createMTempTable(string [] links, System.Data.SqlClient.SqlConnection cn, string tablename)
			{
				//создание таблицы ссылок
				System.Data.SqlClient.SqlCommand createTempCm=new System.Data.SqlClient.SqlCommand();
				createTempCm.Connection=cn;
				createTempCm.CommandTimeout=cmdTimeout;
				createTempCm.CommandType=System.Data.CommandType.Text;
				// The table name is pasted into the statement text, not passed as a parameter, so
				// it must already be a valid identifier.
				createTempCm.CommandText=string.Format("CREATE TABLE {0}(link int)",tablename);
				// cn must be closed on entry, since Open on an open SqlConnection throws; it is
				// closed again afterwards.
				cn.Open();
				createTempCm.ExecuteNonQuery();
				cn.Close();
			}

			/// <summary>
			/// удаление временной таблицы с объектов
			/// </summary>
			/// <param name="cn">соединение с БД</param>
			/// <param name="tablename">имя создаваемой таблицы</param>
			public static void dropMTempTable(System.Data.SqlClient.SqlConnection cn, string tablename)
			{
				System.Data.SqlClient.SqlCommand createTempCm=new System.Data.SqlClient.SqlCommand();
				createTempCm.Connection=cn;
				createTempCm.CommandTimeout=cmdTimeout;
				createTempCm.CommandType=System.Data.CommandType.Text;
				// Drops the table named by tablename; the same open-then-close rule applies to cn.
				createTempCm.CommandText=string.Format("DROP TABLE {0}",tablename);
				cn.Open();
				createTempCm.ExecuteNonQuery();
				cn.Close();
			}

			/// <summary>
			/// получает реквизиты организации
			/// </summary>
			/// <param name="ds">для заполнения</param>
			/// <param name="cn">подключение</param>
			public static void getRekv(System.Data.DataSet ds, System.Data.SqlClient.SqlConnection cn)
			{
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				cn.Open();
				sda.SelectCommand=new System.Data.SqlClient.SqlCommand();
				// Fills the "rekv" table, from whose first row getRepNastr reads name, inn,
				// code_orfk and code.
				sda.SelectCommand.CommandText="exec G_EOD_PREPARE_TABLES 6,0";
				sda.SelectCommand.Connection=cn;
				sda.SelectCommand.CommandTimeout=cmdTimeout;
				sda.SelectCommand.CommandType=System.Data.CommandType.Text;
				// cn is opened just before the fill and closed after it, so it must be closed on
				// entry.
				sda.Fill(ds,"rekv");
				cn.Close();
			}
			
			/// <summary>
			/// sql scalar function
			/// </summary>
			/// <param name="cn">connection</param>
			/// <param name="sql">sql text</param>
			/// <returns>scalar</returns>
			public static string execSqlScalar(System.Data.SqlClient.SqlConnection cn, string sql)
			{
				// Runs sql as given and returns the first column of the first row as text.
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				cm.CommandText=sql;
				cm.Connection=cn;
				cm.CommandType=System.Data.CommandType.Text;
				cm.CommandTimeout=cmdTimeout;
				cn.Open();
				object o = cm.ExecuteScalar();
				string ret;
				// No result row gives null; a NULL value gives DBNull, whose text is "".
				if (o!=null)
				{
					ret = o.ToString();
				}
				else
				{
					ret=null;
				}
				cn.Close();
				return ret;
			}
			
			/// <summary>
			/// функция возвращает таблицу, полученную по sql
			/// </summary>
			/// <param name="table">таблица для заполнения</param>
			/// <param name="sql">выбираемый sql</param>
			/// <param name="cn">подключение к бд</param>
			public static void execSql(System.Data.DataTable table, System.Data.SqlClient.SqlConnection cn, string sql)
			{
				// Rows are added to the table passed in, so callers see the data through that
				// reference.
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				cn.Open();
				sda.SelectCommand=new System.Data.SqlClient.SqlCommand();
				sda.SelectCommand.CommandText=sql;
				sda.SelectCommand.Connection=cn;
				sda.SelectCommand.CommandTimeout=cmdTimeout;
				sda.SelectCommand.CommandType=System.Data.CommandType.Text;
				sda.Fill(table);
				cn.Close();
			}
			
			/// <summary>
			/// получение имени бибы
			/// </summary>
			/// <param name="cn">соединение с БД</param>
			/// <param name="repNum">ссылка на отчет</param>
			/// <returns>имя sql</returns>
			public static string getSqName(System.Data.SqlClient.SqlConnection cn,string repNum)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				// Looks up the code of the object that the given object_var link belongs to.
				cm.CommandText="select s_objects.code from s_objects,object_var where object_var.object=s_objects.link and object_var.link=@link";
				cm.Parameters.AddWithValue("@link",repNum);
				cm.Connection=cn;
				cm.CommandType=System.Data.CommandType.Text;
				cm.CommandTimeout=cmdTimeout;
				cn.Open();
				string ret = cm.ExecuteScalar().ToString();
				cn.Close();
				// The code text goes through Comm.convert, so IIF expressions come back in the
				// ЕСЛИ form.
				ret = Comm.convert(ret);
				return ret;
			}

			/// <summary>
			/// должна вычислять значения по группировке
			/// </summary>
			/// <param name="table">исходная таблица</param>
			/// <param name="group">разбираемое выражение</param>
			/// <param name="val">знчение</param>
			/// <returns>строка</returns>
			public static string group(System.Data.DataTable table, string group, string val)
			{
				// Sums a column either over all rows or over rows whose group column equals val.
				// Example: rows (A,10), (B,5), (A,2) with val "A" give "12".
				string ret = "";
				string[] prm = {"",""};
				prm[0] = Comm.a_get_param(group,1,";");
				// Drops the first eight and the last two characters of the first parameter,
				// leaving the column name that is summed.
				prm[0]=prm[0].Substring(8,prm[0].Length-10);
				prm[1] = Comm.a_get_param(group + ";",2,";");
				// The keyword ОТЧЕТ is compared case-insensitively and selects the total over all
				// rows.
				if (prm[1].ToUpper() == "ОТЧЕТ")
				{
					System.Data.DataColumn dc = new System.Data.DataColumn();
					table.Columns.Add(dc);
					// Adds a new expression column computing sum over all rows on every call, so
					// the table grows by one column per ОТЧЕТ call.
					table.Columns[table.Columns.Count-1].Expression = "sum("+prm[0]+")";
					// The aggregate has the same value in every row, so row 0 is read; an empty
					// table throws here.
					System.Data.DataRow dr=table.Rows[0];
					ret=dr[table.Columns.Count-1].ToString();
				}
				else
				{
					double sum=0;
					// Each value must convert to double; a DBNull cell becomes "" and throws.
					foreach(System.Data.DataRow dr in table.Rows)
					{
						if (dr[prm[1]].ToString().Trim() == val)
						{
							sum+=System.Convert.ToDouble(dr[prm[0]].ToString());
						}
					}
					ret=sum.ToString();
				}
				return ret;
			}

			/// <summary>
			/// должна вычислять значения по группировке если отсутствует вторая переменная
			/// </summary>
			/// <param name="table">исходная таблица</param>
			/// <param name="group">разбираемое выражение</param>
			/// <returns>строка</returns>
			public static string group(System.Data.DataTable table, string group)
			{
				string ret = "";
				string[] prm = {"",""};
				prm[0] = Comm.a_get_param(group,1,";");
				prm[0]=prm[0].Substring(8,prm[0].Length-10);
				prm[1] = Comm.a_get_param(group + ";",2,";");
				if (prm[1].ToUpper() == "ОТЧЕТ")
				{
					System.Data.DataColumn dc = new System.Data.DataColumn();
					table.Columns.Add(dc);
					table.Columns[table.Columns.Count-1].Expression = "sum("+prm[0]+")";
					System.Data.DataRow dr=table.Rows[0];
					ret=dr[table.Columns.Count-1].ToString();
				}
				else
				{
					double sum=0;
					foreach(System.Data.DataRow dr in table.Rows)
					{
						// Same as the overload above, except that it sums rows whose group column
						// is blank after trimming.
						if (dr[prm[1]].ToString().Trim() == "")
						{
							sum+=System.Convert.ToDouble(dr[prm[0]].ToString());
						}
					}
					ret=sum.ToString();
				}
				return ret;
			}


			/// <summary>
			/// возвращает obj_id по его имени
			/// </summary>
			/// <param name="obj">имя объекта</param>
			/// <param name="cn">подключение</param>
			/// <returns>id объекта</returns>
			public static string getObjId(string obj, System.Data.SqlClient.SqlConnection cn)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				cm.Connection=cn;
				cm.CommandTimeout=cmdTimeout;
				// The object name is sent as a parameter, with null mapped to an empty string.
				cm.CommandText="select dbo.obj_id(@obj)";
				cm.Parameters.AddWithValue("@obj",obj ?? "");
				cm.CommandType=System.Data.CommandType.Text;
				string ret;
				try
				{
					cm.Connection.Open();
					// A missing row gives null and throws at ToString; a NULL value gives "".
					ret = cm.ExecuteScalar().ToString();
					cm.Connection.Close();
				}
				catch(Exception exp)
				{
					throw exp;
				}
				return ret;
			}

			/// <summary>
			/// возвращает значение параметра объекта
			/// </summary>
			/// <param name="cn">соединение к БД</param>
			/// <param name="cObj">объект</param>
			/// <param name="cProp">параметр</param>
			/// <returns>значение параметра</returns>
			public static string get_prop(System.Data.SqlClient.SqlConnection cn, string cObj, string cProp)
			{
				string ret = "";
				System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
				cmd.Connection = cn;
				cmd.CommandTimeout=cmdTimeout;
				cmd.CommandText = "select dbo.get_val(@obj,@prop,0)";
				cmd.Parameters.AddWithValue("@obj",cObj ?? "");
				cmd.Parameters.AddWithValue("@prop",cProp ?? "");
				cmd.CommandType = System.Data.CommandType.Text;
				// Closing first makes the call work whether the connection arrives open or closed;
				// it is left closed afterwards.
				cmd.Connection.Close();
				cmd.Connection.Open();
				object o = cmd.ExecuteScalar();
				// Empty string when no row is returned; a NULL value also becomes "" through
				// DBNull.ToString.
				if (o!=null)
				{
					ret = o.ToString();
				}
				cmd.Connection.Close();
				return ret;
			}

			/// <summary>
			/// возвращает значение параметра объекта
			/// </summary>
			/// <param name="cn">соединение к БД</param>
			/// <param name="cObj">объект</param>
			/// <param name="cProp">параметр</param>
			/// <param name="user_id">код пользователя</param>
			/// <returns>значение параметра</returns>
			public static string get_prop(System.Data.SqlClient.SqlConnection cn, string cObj, string cProp, string user_id)
			{
				string ret = "";
				System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
				cmd.Connection = cn;
				cmd.CommandTimeout=cmdTimeout;
				// Same contract as get_prop, but the value is resolved for a given user id through
				// a stored procedure.
				cmd.CommandText = "exec get_val_1 @obj,@prop,@userId";
				cmd.Parameters.AddWithValue("@obj",cObj ?? "");
				cmd.Parameters.AddWithValue("@prop",cProp ?? "");
				cmd.Parameters.AddWithValue("@userId",user_id);
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.Connection.Close();
				cmd.Connection.Open();
				object o = cmd.ExecuteScalar();
				if (o!=null)
				{
					ret = o.ToString();
				}
				cmd.Connection.Close();
				return ret;
			}


			/// <summary>
			/// получает данные отчета по id отчета
			/// </summary>
			/// <param name="ds">dataset для заполнения</param>
			/// <param name="cn">подключение</param>
			/// <param name="repNum">id объекта бизнес-сервер</param>
			/// <param name="Params">параметры</param>
			public static void getData(System.Data.DataSet ds, System.Data.SqlClient.SqlConnection cn, string repNum, string Params, string tableInto, string replServer, int otborLinks)
			{
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				string strSql1 = "m_exec_query @repNum,@params,@tableInto,@replServer,@otborLinks";
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand(strSql1);
				cm.Parameters.AddWithValue("@repNum",repNum);
				cm.Parameters.AddWithValue("@params",Params ?? "");
				cm.Parameters.AddWithValue("@tableInto",tableInto ?? "");
				cm.Parameters.AddWithValue("@replServer",replServer ?? "");
				cm.Parameters.AddWithValue("@otborLinks",otborLinks);
				cm.Connection=cn;
				cm.CommandTimeout=cmdTimeout;
				cm.CommandType=System.Data.CommandType.Text;
				sda.SelectCommand=cm;
				// Opens the connection only when it is not already open, and closes it after the
				// fill in every case.
				if (cn.State != System.Data.ConnectionState.Open) {cn.Open();}
				sda.Fill(ds,"data");
				// Results land in the "data" table of ds.
				cn.Close();
			}
			/// <summary>
			/// очищает object_var_records
			/// </summary>
			/// <param name="link">ссылка запроса</param>
			/// <param name="cid">userid.UserID</param>
			public static void clearOVR(string link, UserID cid)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				cm.Connection=new System.Data.SqlClient.SqlConnection(cid.ConnectionString);
				cm.CommandTimeout=cmdTimeout;
				// The SET statements run in the same batch just before the delete, which removes
				// every row whose link_up matches.
				cm.CommandText="SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF delete from object_var_records where link_up=@link";
				cm.Parameters.AddWithValue("@link",link);
				cm.CommandType=System.Data.CommandType.Text;
				cm.Connection.Open();
				cm.ExecuteNonQuery();
				cm.Connection.Close();
			}
			/// <summary>
			/// очищает object_var_records
			/// </summary>
			public static void clearOVR(string link, string connString)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				cm.Connection=new System.Data.SqlClient.SqlConnection(connString);
				cm.CommandTimeout=cmdTimeout;
				// Identical to the overload above, but the connection is built from a plain
				// connection string.
				cm.CommandText="SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF delete from object_var_records where link_up=@link";
				cm.Parameters.AddWithValue("@link",link);
				cm.CommandType=System.Data.CommandType.Text;
				cm.Connection.Open();
				cm.ExecuteNonQuery();
				cm.Connection.Close();
			}
			/// <summary>
			/// вставляет данные в object_var_records
			/// </summary>
			/// <param name="link">ссылка отчет/объект</param>
			/// <param name="rec">запись по ссылке</param>
			/// <param name="sc">соединение</param>
			public static void addOVR(string link, string rec, System.Data.SqlClient.SqlConnection sc )
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				cm.Connection=sc;
				cm.CommandTimeout=cmdTimeout;
				cm.CommandText="SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF insert into object_var_records (LINK_UP,RECORD) values (@link,@rec)";
				cm.Parameters.AddWithValue("@link",link);
				cm.Parameters.AddWithValue("@rec",rec);
				cm.CommandType=System.Data.CommandType.Text;
				// Opens only a closed connection; after the insert an open connection is closed,
				// so the connection is closed when the call returns.
				if (sc.State==System.Data.ConnectionState.Closed)
				{
					cm.Connection.Open();
				}
				cm.ExecuteNonQuery();
				if (sc.State == System.Data.ConnectionState.Open) {cm.Connection.Close();}
			}

			/// <summary>
			/// получает данные отчета по id отчета и типу отчета (запрос или сквери)
			/// </summary>
			/// <param name="ds">dataset для заполнения</param>
			/// <param name="cn">подключение</param>
			/// <param name="repNum">id объекта бизнес-сервер</param>
			/// <param name="param">параметры</param>
			/// <param name="squery">тип объекта</param>
			/// <param name="objCode">код объекта</param>
			public static void getData(System.Data.DataSet ds, System.Data.SqlClient.SqlConnection cn, string repNum, string param, bool squery, object objCode)
			{
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				// With AcceptChangesDuringFill false, the filled rows stay in the Added state.
				sda.AcceptChangesDuringFill=false;
				string str="SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON"+
					" SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF ";
				// When objCode is given, the batch first creates #tFormConsDoc and stores the code
				// in it, then drops the table after the query runs.
				if (objCode!=null)
				{
					str+="create table #tFormConsDoc(doc_code varchar(30))"+
						" insert into #tFormConsDoc(doc_code) values(@docCode) ";
				}
				if (squery)
				{
					// param is pasted into the batch text as the rest of the argument list, so it
					// must already be valid T-SQL argument text; repNum travels as a parameter.
					str+=string.Format("exec m_exec_squery @repNum,{0}",param);
				}
				else
				{
					str+=string.Format("exec m_exec_query @repNum,{0}",param);
				}
				if (objCode!=null)
				{
					str+=" drop table #tFormConsDoc";
				}
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand(str);
				cm.Parameters.AddWithValue("@repNum",repNum);
				if (objCode!=null)
				{
					cm.Parameters.AddWithValue("@docCode",objCode.ToString());
				}
				cm.Connection=cn;
				cm.CommandTimeout=cmdTimeout;
				cm.CommandType=System.Data.CommandType.Text;
				sda.SelectCommand=cm;
				// Opens only if not already open, and closes after filling "data".
				if (cn.State != System.Data.ConnectionState.Open) {cn.Open();}
			
				sda.Fill(ds,"data");
				cn.Close();
			}

			/// <summary>
			/// получение данных отчета по ссылкам запроса и объектам и нужной таблице в результате
			/// </summary>
			/// <param name="ds">датасет</param>
			/// <param name="cn">подключение</param>
			/// <param name="repNum">ссылка запроса</param>
			/// <param name="Params">параметры запроса</param>
			/// <param name="tableInto">имя таблица с данными</param>
			/// <param name="replServer">сервер репликации</param>
			/// <param name="otborLinks">ссылка отчета</param>
			public static void getData(System.Data.DataSet ds, System.Data.SqlClient.SqlConnection cn, string repNum, string Params, string tableInto, string replServer, string otborLinks, string treeLinks)
			{
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("m_exec_squery");
				cm.Connection=cn;
				cm.CommandTimeout=cmdTimeout;
				cm.CommandType=System.Data.CommandType.StoredProcedure;
				System.Data.SqlClient.SqlParameter param = new System.Data.SqlClient.SqlParameter();
				param.ParameterName="@nSqueryLink";
				param.SqlDbType=System.Data.SqlDbType.Int;
				param.Direction=System.Data.ParameterDirection.Input;
				// repNum must be an integer string; Convert.ToInt32 throws otherwise.
				param.Value=System.Convert.ToInt32(repNum);
				cm.Parameters.Add(param);
				System.Data.SqlClient.SqlParameter param1 = new System.Data.SqlClient.SqlParameter();
				param1.ParameterName="@cParams";
				param1.SqlDbType=System.Data.SqlDbType.Char;
				// Each Char parameter is sized to its string's length, so a null string throws
				// here rather than being sent as NULL.
				param1.Size=Params.Length;
				param1.Direction=System.Data.ParameterDirection.Input;
				param1.Value=Params;
				cm.Parameters.Add(param1);
				System.Data.SqlClient.SqlParameter param2 = new System.Data.SqlClient.SqlParameter();
				param2.ParameterName="@cTableInto";
				param2.SqlDbType=System.Data.SqlDbType.Char;
				param2.Size=tableInto.Length;
				param2.Direction=System.Data.ParameterDirection.Input;
				param2.Value=tableInto;
				cm.Parameters.Add(param2);
				System.Data.SqlClient.SqlParameter param3 = new System.Data.SqlClient.SqlParameter();
				param3.ParameterName="@cReplServer";
				param3.SqlDbType=System.Data.SqlDbType.Char;
				param3.Size=replServer.Length;
				param3.Direction=System.Data.ParameterDirection.Input;
				param3.Value=replServer;
				cm.Parameters.Add(param3);
				System.Data.SqlClient.SqlParameter param4 = new System.Data.SqlClient.SqlParameter();
				param4.ParameterName="@cOtborLinks";
				param4.SqlDbType=System.Data.SqlDbType.Char;
				param4.Size=otborLinks.Length;
				param4.Direction=System.Data.ParameterDirection.Input;
				param4.Value=otborLinks;
				cm.Parameters.Add(param4);
				System.Data.SqlClient.SqlParameter param5 = new System.Data.SqlClient.SqlParameter();
				param5.ParameterName="@cTreeLinks";
				param5.SqlDbType=System.Data.SqlDbType.Char;
				param5.Size=treeLinks.Length;
				param5.Direction=System.Data.ParameterDirection.Input;
				param5.Value=treeLinks;
				cm.Parameters.Add(param5);
				sda.SelectCommand=cm;
				cn.Open();
				sda.Fill(ds,"data");
				cn.Close();
			}

			/// <summary>
			/// получает datatable с данными самого сквери
			/// параметры и значения что сквери, что запроса отчета 
			/// одинаковы
			/// </summary>
			/// <param name="repNum">ссылка объекта в запросе</param>
			/// <param name="mode">мод</param>
			/// <param name="texts">значения</param>
			/// <param name="checks">значения</param>
			/// <param name="combo">значения</param>
			/// <param name="options">отборы</param>
			/// <param name="otVals">выбранные значения</param>
			/// <param name="treeNames">дерево</param>
			/// <param name="connString">строка подключения</param>
			public static System.Data.DataTable getRepNastr(string repNum, string mode, string texts, string checks, string combo, string options, string otVals, 
				string treeNames, string connString)
			{
				// Builds a two-column table of setting name and value from the form strings, fixed
				// server settings and organisation details, then a footer with those names
				// substituted. Row order matters to replParam.
				System.Data.DataTable dt = new System.Data.DataTable();
				//преобразование link->code
				string rep = repNum;
				// A non-null mode means repNum is an object_var link that must first be turned
				// into its object code.
				if (mode!=null)
				{
					rep = getObjCode(connString, repNum);
				}
				// Texts and checks use '*' for '=' and '$' for ';', and checkboxes turn true/false
				// into 1/0. The three parts are concatenated without a separator, so each must end
				// with its own separator for pairs not to merge.
				string nastr=texts.Replace('*','=').Replace('$',';')+checks.Replace('*','=').Replace('$',';').Replace("false","0").Replace("true","1")+combo.Replace(',',';');
				//загоняем выбранные значения в combo
				string [] vals = options.Split('$');
				int i;
				string testnastr="";
				foreach(string s1 in vals)
				{
					if (s1!="")
					{
						string t1 = s1.Split('*')[0];
						i = System.Convert.ToInt32(s1.Split('*')[1])+1;
						string t2 = i.ToString();
						testnastr+=t1 + "=" + t2 + ";";
					}
				}
				nastr+=testnastr;
				dt.Columns.Add("nastr");
				dt.Columns.Add("value",typeof(System.Object));
				// One array is reused for every row; DataRowCollection.Add copies its values into
				// a new row each time.
				object[] row = new object[2];
				if (otVals==null) {otVals="";};
				if (treeNames == null) {treeNames = "";};
				// Selected filter values are '$'-separated and tree names are '|'-separated; null
				// inputs are treated as empty.
				string [] val2 = otVals.Split('$');
				string [] val3 = treeNames.Split('|');
				string [] val1 = nastr.Split(';');
				// Each "name=value" pair needs an '=', since element [1] is read.
				foreach(string s in val1)
				{
					if (s!="")
					{
						row[0] = s.Split('=')[0];
						string tmp = s.Split('=')[1];
						// Values are typed by trial: an Int32 first, then a DateTime, else the
						// text. "007" therefore becomes the number 7.
						if (!string.IsNullOrEmpty(tmp)) {
							try
							{
								row[1] = System.Convert.ToInt32(tmp);
							}
							catch (Exception)
							{
								try
								{
									row[1]=System.Convert.ToDateTime(tmp);
								}
								catch (Exception)
								{
									row[1] =tmp;
								}
							}
						}
						else {
							row[1] =tmp;
						}
						dt.Rows.Add(row);
					}
				}

				// "name=value" entries become rows as they are; a bare value is stored under the
				// name nOtborLink.
				foreach(string s in val2)
				{
					if (s!="")
					{
						string[] tmp = s.Split('=');
						if (tmp.Length == 0)
						{
							row[0]="nOtborLink";
							row[1]="";
							dt.Rows.Add(row);
						}
						else if (tmp.Length == 1)
						{
							row[0]="nOtborLink";
							row[1]=tmp[0];
							dt.Rows.Add(row);
						}
						else
						{
							row[0]=tmp[0];
							row[1]=tmp[1];
							dt.Rows.Add(row);
						}
					}
				}

				// Tree selections follow the same rule as the filter values above.
				foreach(string s in val3)
				{
					if (s!="")
					{
						string[] tmp = s.Split('=');
						if (tmp.Length == 0)
						{
							row[0]="nOtborLink";
							row[1]="";
							dt.Rows.Add(row);
						}
						else if (tmp.Length == 1)
						{
							row[0]="nOtborLink";
							row[1]=tmp[0];
							dt.Rows.Add(row);
						}
						else
						{
							row[0]=tmp[0];
							row[1]=tmp[1];
							dt.Rows.Add(row);
						}
					}
				}

				//загоняем в datatable
				row[0]="User_FIO";
				// Each get_prop call gets a new SqlConnection, which get_prop opens and closes
				// itself.
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_USER_MAKER","CHAR_VALUE");
				dt.Rows.Add(row);
				// Zam_Boss_FIO, Zam_Chef_FIO and Zam_Buh_FIO are added before Boss_FIO, Chef_FIO
				// and Buh_FIO. replParam substitutes in row order, so the longer names are
				// replaced before the shorter names they contain.
				row[0]="Zam_Boss_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_ZAM_BOSS_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Zam_Chef_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_ZAM_CHEF_DEP_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Zam_Buh_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_ZAM_BUH_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Zam_Buh_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_ZAM_BUH_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="User_Dol";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_USER_DOL","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="User_Phone";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_USER_PHONE","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Rash_Date";
				// The stored date goes through CustomDateTime.ConvertToDMYP; a non-empty result is
				// parsed into a DateTime, and an empty one is stored as empty text.
				string tmpTD = CustomDateTime.ConvertToDMYP(get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_RASH_DATE","DATE_VALUE"),CustomDateTime.DF.YMD);
				if (!string.IsNullOrEmpty(tmpTD)) {
					row[1] = System.Convert.ToDateTime(tmpTD);
				}
				else
				{
					row[1] = tmpTD;
				}
				dt.Rows.Add(row);
				row[0]="Chef_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_CHEF_DEP_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Boss_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_BOSS_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Buh_FIO";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_BUH_NAME","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Chef_Dol";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_CHEF_DEP_DOL","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Buh_Dol";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_BUH_DOL","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Struct_Podraz";
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),"NASTR_REPORT_STRUCT_PODRAZ","CHAR_VALUE");
				dt.Rows.Add(row);
				row[0]="Today2";
				// Today2 is added before Today for the same reason, so "Today2" in a template is
				// not replaced as "Today" followed by "2". For 5 March 2024 the values are "5
				// Марта 2024" and "05.03.24", each with trailing spaces.
				row[1]= Comm.dateprop1(System.DateTime.Now,true,true);
				dt.Rows.Add(row);
				row[0]="Today";
				row[1]= Comm.dateprop1(System.DateTime.Now,false,false);
				dt.Rows.Add(row);
				row[0]="Budget_Level";
				// Budget_Level is read per user, with the user id resolved from the login of
				// connString.
				row[1]= get_prop(new System.Data.SqlClient.SqlConnection(connString),rep,"NASTR_PRINT_LEVEL_BUDGET",Comm.getUserId(connString));
				dt.Rows.Add(row);
				//реквизиты организации
				System.Data.DataSet rd = new System.Data.DataSet();
				// Organisation rows are added only when the "rekv" query returns at least one row.
				getRekv(rd,new System.Data.SqlClient.SqlConnection(connString));
				if (rd.Tables["rekv"].Rows.Count>0)
				{
					row[0]="User_Name";
					row[1]=rd.Tables["rekv"].Rows[0]["name"];
					dt.Rows.Add(row);
					row[0]="User_INN";
					row[1]=rd.Tables["rekv"].Rows[0]["inn"];
					dt.Rows.Add(row);
					row[0]="User_COFK";
					row[1]=rd.Tables["rekv"].Rows[0]["code_orfk"];
					dt.Rows.Add(row);
					row[0]="User_CBP";
					row[1]=rd.Tables["rekv"].Rows[0]["code"];
					dt.Rows.Add(row);
				}
				string footer;
				// The footer is taken after every other row is in place, so it can refer to any of
				// the names added above.
				footer = get_prop(new System.Data.SqlClient.SqlConnection(connString),rep,"NASTR_XL_FOOTER");
				// replParam swaps each setting name in the footer text for its value.
				footer = replParam(footer,dt);
				row[0]="Footer";
				row[1]=footer;
				dt.Rows.Add(row);
				return dt;
			}


			/// <summary>
			/// шаблон печати
			/// </summary>
			public static string CalcTemplName(string repNum, string mode, string cShablon, System.Data.DataTable dt, string connString)
			{
				// Chooses the print template in this order: user template, general template, an
				// explicit cShablon, then a formula stored with the query. Returns null and logs
				// an error when nothing is found.
				string rep = repNum;
				if (mode != null)
				{
					rep = getObjCode(connString, repNum);
				}
				System.Data.SqlClient.SqlConnection sqlc = new System.Data.SqlClient.SqlConnection(connString);
				// One SqlConnection serves several get_prop calls, because each call closes and
				// reopens it.
				string templName = get_prop(sqlc,rep,"NASTR_XL_USER_SHABLON");
				if (templName == "") {templName = get_prop(sqlc,rep,"NASTR_XL_SHABLON");};
				// A non-null cShablon overrides both stored settings.
				if (cShablon != null) {templName = cShablon;};
				string templ;
				if (templName == "")
				{
					if (mode != null) 
					{
						// The formula fallback is used only with mode set, and it is looked up by
						// the original link repNum.
						templName=getTemplName(sqlc,repNum);
						if (templName=="")
						{
							Logger.Error("Не указан шаблон печати документа:" + rep + "(" + rep + ")");
							return null;
						}
						else
						{
							// Setting names in the formula are replaced with their values and '@'
							// markers are removed.
							templ = replParam(templName,dt).Replace("@","");
							// ';' separators are turned into ',' before the text is passed to
							// CalcFormula.CalculateString.
							templ = Allabex.Core.Repmaker.Compiler.CalcFormula.CalculateString(null, templ.Replace(';',','));
							// ".xlt" is appended unless the name already contains it, in any case.
							if (templ.ToLower().IndexOf(".xlt") == -1) {templ = templ + ".xlt";}
						}
					}
					else
					{
						Logger.Error("Не указан шаблон печати документа:" + rep + "(" + rep + ")");
						return null;
					}
				}
				else
				{
					templ=templName;
					if (templ.ToLower().IndexOf(".xlt") == -1) {templ = templ + ".xlt";}
				}
				return templ;
			}


			/// <summary>
			/// преобразование link->code
			/// </summary>
			private static string getObjCode(string connString, string repNum)
			{
				// Uses its own connection and UserID.CmdTimeout instead of cmdTimeout; the finally
				// block closes the connection even when the query throws.
				System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(connString);
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("select code from s_objects where link=(select object from object_var where link=@link)", cn);
				cm.Parameters.AddWithValue("@link",repNum);
				cm.CommandTimeout=System.Convert.ToInt32(UserID.CmdTimeout);
				cm.CommandType=System.Data.CommandType.Text;
				cn.Open();
				try
				{
					// A missing row gives null and throws at ToString.
					return ((object)cm.ExecuteScalar()).ToString();
				}
				finally
				{
					cn.Close();
				}
			}

			/// <summary>
			/// замена параметров для вывода
			/// </summary>
			public static string replParam(string str, System.Data.DataTable dt)
			{
				// Replaces every setting name in str with its value, case-insensitively, following
				// the row order of dt.
				string str1="";
				//замена
				str1=str;
				foreach(System.Data.DataRow dr in dt.Rows)
				{
					// Rows whose name and value are equal, ignoring case and spaces, are skipped,
					// since replacing them would change nothing.
					if (dr["nastr"].ToString().Trim().ToUpper() != dr["value"].ToString().Trim().ToUpper())
					{
						// Names are matched as plain substrings, so a name that is part of a
						// longer one must appear after that longer name in dt.
						str1 = Comm.replaceCsIS(str1, dr["nastr"].ToString().Trim(),dr["value"].ToString().Trim());
					}
				}
				return str1;
			}
	
			/// <summary>
			/// функция возвращает шаблон печати отчета
			/// </summary>
			/// <param name="cn">соединение с БД</param>
			/// <param name="repNum">ссылка на отчет</param>
			/// <returns>имя шаблона</returns>
			public static string getTemplName(System.Data.SqlClient.SqlConnection cn,string repNum)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();	
				// The two property ids come from getObjId and are pasted into the text as numbers,
				// while the link travels as a parameter. The first matching value is returned.
				cm.CommandText=string.Format("select value from object_var_values where (property={0}or property={1})and link_up=@link",getObjId("SQUERY_REPORT", cn),getObjId("QUERY_REPORT", cn));
				cm.Parameters.AddWithValue("@link",repNum);
				cm.CommandTimeout=cmdTimeout;
				cm.Connection=cn;
				cm.CommandType=System.Data.CommandType.Text;
				cn.Open();
				string ret = cm.ExecuteScalar().ToString();
				cn.Close();
				// The template formula goes through Comm.convert, so IIF syntax becomes ЕСЛИ
				// before it is evaluated.
				ret = Comm.convert(ret);
				return ret;
			}
			/// <summary>
			/// получает имя поля для сортировки
			/// </summary>
			/// <param name="cn">подключение</param>
			/// <param name="repNum">ссылка объекта бизнес-сервера</param>
			/// <returns>имя поля</returns>
			public static string getSort(System.Data.SqlClient.SqlConnection cn,string repNum)
			{
				string ret = null;
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();
				// getObjId returns text or throws, and the property id is then pasted into the
				// query.
				string obj = getObjId("SQUERY_ORDER_FIELDS", cn);
				if (obj!=null)
				{
					cm.CommandText=string.Format("select value from object_var_values where property={0} and link_up=@link",obj);
					cm.Parameters.AddWithValue("@link",repNum);
					cm.Connection=cn;
					cm.CommandType=System.Data.CommandType.Text;
					cm.CommandTimeout=cmdTimeout;
					cn.Open();
					// A missing row gives null and throws at ToString.
					ret = cm.ExecuteScalar().ToString();
					cn.Close();
				}
				return ret;
			}

			/// <summary>
			/// функция возвращает имя файла-шаблона по его имени из объекта XL_REPORT
			/// </summary>
			/// <param name="cn">соединение с БД</param>
			/// <param name="templName">имя шаблона</param>
			/// <returns>ссылка на объект XL_REPORT</returns>
			public static string getTemplLink(System.Data.SqlClient.SqlConnection cn,string templName)
			{
				System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand();	
				// Finds the XL_REPORT object whose name equals the trimmed template name and
				// returns its link.
				cm.CommandText="select link from object_var where object=dbo.OBJ_ID('XL_REPORT') and name=@name";
				cm.Parameters.AddWithValue("@name",templName.Trim());
				cm.Connection=cn;
				cm.CommandTimeout=cmdTimeout;
				cm.CommandType=System.Data.CommandType.Text;
				cn.Open();
				string ret = cm.ExecuteScalar().ToString();
				cn.Close();
				return ret;
			}

			/// <summary>
			/// получает шаблон excel для печати из объекта XL_REPORT БД
			/// </summary>
			/// <param name="ds">результат</param>
			/// <param name="cn">подключение</param>
			/// <param name="templLink">ссылка на объект XL_REPORT</param>
			public static void getTempl(System.Data.DataSet ds, System.Data.SqlClient.SqlConnection cn,string templLink)
			{
				System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter();
				cn.Open();
				sda.SelectCommand=new System.Data.SqlClient.SqlCommand();
				// Ordering by property and then orders keeps each property's rows together in
				// their orders sequence.
				sda.SelectCommand.CommandText="select property,value,orders from object_var_values where link_up=@link order by property,orders";
				sda.SelectCommand.Parameters.AddWithValue("@link",templLink.Trim());
				sda.SelectCommand.CommandTimeout=cmdTimeout;
				sda.SelectCommand.Connection=cn;
				sda.SelectCommand.CommandType=System.Data.CommandType.Text;
				sda.Fill(ds,"template");
				cn.Close();
			}
		}
		#endregion
		#region excel
		/// <summary>
		/// Работа с объектом Excel
		/// </summary>
		public class Excl
		{
			public Excl()
			{
			}
			
			/// <summary>
			/// вычисление параметров хранимых в файле excel
			/// </summary>
			/// <param name="param">параметры</param>
			/// <returns>результат вычислений</returns>
			public static string calcExcel(string param)
			{
				// The cell expression is resolved by Comm.doExclFunc, so it supports the same
				// functions, concatenation and comparisons.
				string ret = Comm.doExclFunc(param);
				return ret;
			}

			public void closeExcel()
			{
			}
		}
		#endregion
	}

}
