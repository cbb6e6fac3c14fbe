namespace WebBudget
{
    /// <summary>
    /// Вид строки описания таблиц пакета (колонка additional процедуры SIMPLEEOD_GETTABLES):
    /// create - таблица маркера с полями для вставки, insert - только скрипт создания.
    /// </summary>
    public enum StringCommand
    {
        create = 0,
        insert = 1
    }

    /// <summary>
    /// Шаблоны назначения платежа (номер бита настройки NASTR_EOD_NAZNPLAT_TEMPLATE).
    /// </summary>
    public enum kbkTemplate
    {
        RASH_1 = 0,
        RASH_2 = 1,
        RASH_3 = 2,
        RASH_4 = 3,
        RASH_5 = 4,
        DOH_1_1 = 5,
        DOH_1_2 = 6,
        DOH_2 = 7,
        VB_1 = 8,
        VB_2 = 9
    }
}
