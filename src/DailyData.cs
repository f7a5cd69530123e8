/*
 * Declares the columns of one daily report row as abstract properties on a class that derives from
 * Lephone.Data's DbObjectModel, with the class's own type as the generic argument. It holds no
 * logic, and being abstract it cannot be created with new directly. WeeklyData declares the same
 * columns with the same names and types.
 */
using System;
using Lephone.Data.Definition;

namespace AppStoreReporter {
    public abstract class DailyData : DbObjectModel<DailyData> {
        public abstract string Provider { get; set; }
        public abstract string ProviderCountry { get; set; }
        public abstract string VendorIdentifier { get; set; }
        public abstract string UPC { get; set; }
        public abstract string ISRC { get; set; }
        public abstract string Artist { get; set; }
        public abstract string Title { get; set; }
        public abstract string Label { get; set; }
        /// <summary>
        /// ProductTypeIdentifier is held as an int, while the other identifier columns are strings.
        /// </summary>
        public abstract int ProductTypeIdentifier { get; set; }
        public abstract int Units { get; set; }
        public abstract float RoyaltyPrice { get; set; }
        public abstract DateTime BeginDate { get; set; }
        public abstract DateTime EndDate { get; set; }
        public abstract string CustomerCurrency { get; set; }
        public abstract string CountryCode { get; set; }
        public abstract string RoyaltyCurrency { get; set; }
        public abstract string Preorder { get; set; }
        public abstract string SeasonPass { get; set; }
        public abstract string ISAN { get; set; }
        /// <summary>
        /// AppleIdentifier is a long rather than an int, so values above 2,147,483,647 still fit.
        /// </summary>
        public abstract long AppleIdentifier { get; set; }
        public abstract float CustomerPrice { get; set; }
        public abstract string Asset { get; set; }
        public abstract string VendorOfficeCode { get; set; }
        public abstract string Grid { get; set; }
        public abstract string PromoCode { get; set; }
        public abstract string ParentIdentifier { get; set; }
    }
}
