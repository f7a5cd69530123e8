/*
 * Declares the columns of one weekly report row as abstract properties on a class that derives
 * from Lephone.Data's DbObjectModel, with its own type as the generic argument. The names and
 * types match DailyData column for column, and the abstract class cannot be created with new
 * directly.
 */
using System;
using Lephone.Data;
using Lephone.Data.Definition;

namespace AppStoreReporter {
    public abstract class WeeklyData : DbObjectModel<WeeklyData> {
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
