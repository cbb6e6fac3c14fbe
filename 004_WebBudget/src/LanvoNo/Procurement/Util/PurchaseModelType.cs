namespace AllabexProcurementUtil
{
    /// <summary>
    /// Модель закупки: режим выборки заявок по лотам (@nMode процедуры GZW_E_SELECT_USER_LOTS),
    /// код способа размещения заказа (LanvoNo.Procurement.Data.ProcurementMethod).
    /// </summary>
    public static class PurchaseModelType
    {
        public const int Electronic_Аукцион = 5;
    }
}
