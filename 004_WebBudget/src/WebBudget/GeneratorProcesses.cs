/*
 * Defines serializable data holders for table and column metadata, text-file descriptors with
 * marker records, a text/value pair for controls, and a text-box control built from a DataRow.
 * EodTxtFileDescriptor derives its path parts from a FileInfo. MarkerDescriptor keeps parallel
 * columns and data arrays. ListUtils adds a Find that takes a string argument, so a static
 * predicate such as MarkerDescriptor.MarkerNameIs can select a marker by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;


namespace WebBudget
{
	#region Дескрипторы сущностей

	[Serializable()]
	public class ColumnDescriptor
	{
	  public int order;
		public string type;
		public string length;
		public string desc;
		public string name;
	}
  [Serializable()]
  public class TableDescriptor
  {
    public string name;
    public string new_name;
    public string desc;
	  public string dict;
    public string sqlSelTable;
    public string sqlCreateTable;
    /// <summary>
    /// Created with the object, so a new TableDescriptor starts with an empty list rather than
    /// null.
    /// </summary>
    public List<ColumnDescriptor> columnsDescriptors = new List<ColumnDescriptor>();
	}
  /// <summary>
  /// Класс-дескриптор txt-файла для заполнения данных ЕОД
  /// </summary>	
	[Serializable()]
  public class EodTxtFileDescriptor
  {
    protected FileInfo m_fileInfo;

    /// <summary>
    /// Путь с файлом
    /// </summary>
    public string fileNameWithPath
    {
      get { return m_fileInfo.FullName; }
      // Assigning to this property has no effect. Its value always comes from m_fileInfo.
      set { return; }
    }
    /// <summary>
    /// Имя файла
    /// </summary>
    public string fileName
    {
      get { return m_fileInfo.Name; }
      set { return; }
    }
    /// <summary>
    /// Путь к файлу
    /// </summary>
    public string filePath
    {
      get { return m_fileInfo.DirectoryName; }
      set { return; }
    }
    public string fileEodType
    {
      // Takes the two characters after the dot of the extension, for example "data.k1x" gives
      // "k1". An extension shorter than two characters after the dot throws.
      get { return m_fileInfo.Extension.Substring(1,2); }
      set { return; }
    }
    public StringCollection createString;
    /// <summary>
    /// The constructor does not initialize markers, so it is null until it is assigned.
    /// </summary>
    public List<MarkerDescriptor> markers;
    /// <summary>
    /// Конструктор дескриптора файла
    /// </summary>
    public EodTxtFileDescriptor(String path)
    {
      m_fileInfo = new FileInfo(path);
      createString = new StringCollection();
    }
  }

  [Serializable()]
  public class MarkerDescriptor
  {
    public String marker;
    public String prevmarker;
    public StringCollection insertString;
    public String[] columns;
    public String[] data;

    public MarkerDescriptor()
    {
      insertString = new StringCollection();
    }

    /// <summary>
    /// Spaces and square brackets are trimmed from both names, so "[Name]" matches "Name". data
    /// must be parallel to columns. Returns null when no column matches.
    /// </summary>
    public string ValueByColumnName(string columnName)
    {
      for (int i = 0; i < this.columns.Length; i++)
      {
        if ( columns[i].Trim(" []".ToCharArray()) == columnName.Trim(" []".ToCharArray()))
            return data[i];
      }
      return null;
    }

    /// <summary>
    /// Its signature fits ListUtils.SearchPredicate, so markers.Find(MarkerDescriptor.MarkerNameIs,
    /// "x") returns the first marker named "x".
    /// </summary>
    public static bool MarkerNameIs(MarkerDescriptor md, string markerName)
    {
      return (md.marker == markerName);
    }


  }
	#endregion

	#region Генерация
	[Serializable()]
  public static class ListUtils
  {
    public delegate bool SearchPredicate<T>(T t, string str);

    /// <summary>
    /// The two-argument call resolves to this extension, not to
    /// List&lt;T&gt;.Find(Predicate&lt;T&gt;). It scans in list order.
    /// </summary>
    public static T Find<T>(this List<T> list, SearchPredicate<T> match, string str)
    {
      foreach (T t in list)
      {
         // Match the searched-for value here and return the object it appears in
        if (match(t, str))
          return t;
      }
      // No match returns default(T), which is null for classes.
      return default(T);
    }
  }
  /// <summary>
  /// Класс-контейнер для контрола
  /// </summary>
  [Serializable()]
  public class ControlContent
  {
    private object m_value;
    public object Value
    {
      get { return m_value; }
      set { m_value = value; }
    }
    private string m_text;
    public string Text
    {
      get { return m_text; }
      set { m_text = value; }
    }

    public ControlContent()
    {
    }
    public ControlContent(string text, object value)
    {
      this.m_value = value;
      this.m_text = text;
    }
  }

  /// <summary>
  /// Стандартная строка ввода
  /// </summary>
  [Serializable()]
  public class WTextBox : ControlTemplate
  {
    /// <summary>
    /// Passes the DataRow to the ControlTemplate constructor and adds nothing of its own.
    /// </summary>
    public WTextBox(DataRow dataRow)
      : base(dataRow)
    {
    }
  }
	#endregion
}
