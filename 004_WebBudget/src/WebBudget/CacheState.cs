namespace WebBudget
{
	/// <summary>
	/// Определения состояния кэша
	/// </summary>
    public class CacheState
	{
		#region Dictionaries
		/// <summary>
		/// Признак кэширования словарей
		/// </summary>
		public static bool IsDictionariesCaching
		{
			// Each flag is read from UserID.Current on every access and is never stored in this
			// class.
			get {return UserID.Current.IsDictsCaching;}
		}
		#endregion

		#region Shemas
		/// <summary>
		/// Признак кэширования схем
		/// </summary>
		public static bool IsSchemasCaching
		{
			get 
			{
				return UserID.Current.IsSchemasCaching;
			}
		}
		#endregion

		#region ToolBars
		/// <summary>
		/// Признак кэширования панелей кнопок
		/// </summary>
		public static bool IsToolBarsCaching
		{
			get 
			{
				return UserID.Current.IsToolBarsCaching;
			}
		}
		#endregion
	}
}
