using System;
using System.Data;

using WebBudget;
/// <summary>
/// Builds resultNastr, one row per form element, from the report settings tables Squery_objects,
/// Squery_object_values and Squery_variants.
/// </summary>
[Serializable]
public class ReportClass
{

	/* Создание схемы для отчетной формы по данным из схем базы */
	/* {Обязательно} Проверять наличие ошибок в запросе перед использованием метода */

	/// <summary>
	/// Схема настроек отчета (готовый результирующий формат))
	/// </summary>
	public DataTable resultNastr;

	/// <summary>
	/// Must equal the number of columns added in initResultNastr, because rows are added as object
	/// arrays of this length.
	/// </summary>
	private int resultNastrFieldCount = 12; //Количество полей в resultNastr

	/// <summary>
	/// Конструктор по умолчанию
	/// </summary>
	/// <param name="reportNastr">Данные запроса настроек отчета</param>	
	public ReportClass(DataSet reportNastr)
	{
		/* Инициализируем объект, запишем в него необходимые таблицы,
		 * структура должна быть идентична DataTable resultNastr */
		initResultNastr();

		/* !!!!Анализ и преобразование запросов отчетов.!!!! */
		addTitle(reportNastr);//название отчета
		addVariant(reportNastr);////Вариант отчета
		addCommonControl(reportNastr);//Добавляет стандартную группу отборов из "таблицы настроек"
		addOtbors(reportNastr);//Добавляет произвольные настраиваемые отборы из "таблицы настроек"
		addTree(reportNastr);//Добавляет произвольные настроечные поля в схему отчетной формы из "таблицы настроек"
		addGroup(reportNastr);//Добавляет группы в отчетную форму
		addButton(reportNastr);//Добавляет кнопки в отчетную форму
	}

	private void initResultNastr()
	{
		resultNastr = new DataTable("ReportNastr");
		resultNastr.Columns.Add("obj_code");
		resultNastr.Columns.Add("asp_type");
		resultNastr.Columns.Add("title");
		resultNastr.Columns.Add("data");
		resultNastr.Columns.Add("attributes");
		resultNastr.Columns.Add("label_attributes");
		resultNastr.Columns.Add("dictionary");
		resultNastr.Columns.Add("dictionary_links");
		resultNastr.Columns.Add("dictionary_add_parameters");
		resultNastr.Columns.Add("label_attributes_2");
		resultNastr.Columns.Add("orders");
		resultNastr.Columns.Add("nastrSave");
	}



	private void addButton(DataSet reportNastr)
	{
		throw new Exception("The method or operation is not implemented.");
	}

	private void addGroup(DataSet reportNastr)
	{
		throw new Exception("The method or operation is not implemented.");
	}

	private void addTree(DataSet reportNastr)
	{
		throw new Exception("The method or operation is not implemented.");
	}

	private void addOtbors(DataSet reportNastr)
	{
		throw new Exception("The method or operation is not implemented.");
	}

	private void addCommonControl(DataSet reportNastr)
	{
		throw new Exception("The method or operation is not implemented.");
	}



	private void addVariant(DataSet reportNastr)
	{
		// используем ли варианты
		DataRow[] rowsQueryVariant = reportNastr.Tables["Squery_object_values"].Select("class_code='SQUERY_USE_VARIANT'");
		DataRow[] rowsSqueryVariants;
		// Variants are used only when the first SQUERY_USE_VARIANT row exists, is not null, and is
		// not "0" after trimming.
		if( rowsQueryVariant.Length == 0 ||
			rowsQueryVariant[0]["value"] == System.DBNull.Value ||
			rowsQueryVariant[0]["value"].ToString().Trim() == "0" )
			return;

		// получаем варианты
		rowsSqueryVariants = reportNastr.Tables["Squery_variants"].Select("class_code='SQUERY_USER_VARIANT'");

		if( rowsSqueryVariants.Length == 0 )
		{
			Logger.Error("В списке настроек отчета указано использовать варианты, но список вариантов пуст");
			return;
		}
		string dictionary = "";
		string dictionaryLink = "";

		// A row with a null name or link is logged and skipped as a whole, so names and links keep
		// the same count and order.
		foreach( DataRow dr in rowsSqueryVariants )
		{
			if( dr["name"] == System.DBNull.Value || dr["link"] == System.DBNull.Value )
			{
				Logger.Error("В списке вариантов название или линк равны DBNull");
				continue;
			}

			dictionary += dr["name"]+"#";
			dictionaryLink += dr["link"]+"#";
		}
		// Drops the trailing separator, e.g. names A and B give "A#B".
		dictionary = dictionary.Substring(0, dictionary.Length-1);
		dictionaryLink = dictionaryLink.Substring(0, dictionaryLink.Length-1);

		// формируем список вариантов
		resultNastr.Rows.Add(new object[resultNastrFieldCount]);

		resultNastr.Rows[resultNastr.Rows.Count-1]["asp_type"]="dropdownlist";
		resultNastr.Rows[resultNastr.Rows.Count-1]["title"]="Вариант настроек отчета";
		resultNastr.Rows[resultNastr.Rows.Count-1]["dictionary"]=dictionary;
		resultNastr.Rows[resultNastr.Rows.Count-1]["dictionary_links"]=dictionaryLink;
	}

	private void addTitle(DataSet reportNastr)
	{
		// добавляем название отчета
		DataRow[] rowsReportTitle = reportNastr.Tables["Squery_objects"].Select("class_code='SQUERY_CLASS'");
		// Only the first SQUERY_CLASS row is read. Without a name, nothing is added and the error
		// is logged.
		if( rowsReportTitle.Length == 0 ||
			rowsReportTitle[0]["name"] == System.DBNull.Value )
		{
			Logger.Error("В списке настроек отчета отсутствует название отчета");
			return;
		}

		// название отчета
		string title = rowsReportTitle[0]["name"].ToString();
		resultNastr.Rows.Add(new object[resultNastrFieldCount]);
			
		resultNastr.Rows[resultNastr.Rows.Count-1]["asp_type"]="label";
		resultNastr.Rows[resultNastr.Rows.Count-1]["title"]=title;
	}


}
