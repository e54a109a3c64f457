/*
 * Maps readable constant names to database table names. Because they are const, the strings are
 * compiled into every caller, so renaming a table means rebuilding those callers.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 数据库表名
    /// </summary>
    public class DBTableName
    {
        public const string LoadingChannels = "T_BD_LOADINGCHANNELS";
        public const string AirPriceList = "T_SAL_AIRPRICELIST";
        public const string AirShippingPriceList = "T_BD_AIRCOSTPRICELIST";
        public const string MarinePriceList = "T_SAL_MARINEPRICELIST";
        public const string MarineShippingPriceList = "T_BD_MARINECOSTPRICELIST";
        public const string CabinetWaybill = "T_SAL_CABINETWAYBILL";
        /// <summary>
        /// DeliveryNotice holds the same table name as CabinetWaybill, so both constants point to
        /// one table.
        /// </summary>
        public const string DeliveryNotice = "T_SAL_CABINETWAYBILL";
        public const string ChannelSupplier = "T_BD_CHANNEL_SUPPLIER";
        public const string Company = "T_BD_COMPANY";
        public const string Container = "T_SAL_CONTAINER";
        public const string Customer = "T_BD_CUSTOMER";
        public const string DeliveryExpress = "T_SAL_DELIVERYEXPRESS";
        public const string RECEIVABLE = "T_AR_RECEIVABLE";
        public const string Receipt = "T_AR_RECEIPT";
        public const string Shelf = "T_BD_SHELF";
        public const string Stock = "T_BD_STOCK";
        public const string WAYBILL = "T_SAL_WAYBILL";
        public const string WaybillCost = "T_SAL_WAYBILL_C";
    }
}
