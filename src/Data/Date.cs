using System.Globalization;

namespace PRL0HA216V1.Data
{
    /// <summary>
    /// A date of the Persian (Solar Hijri) calendar, the calendar of the device's own texts.
    /// </summary>
    public class Date
    {
        // Kept here so that no culture data is needed.
        private static readonly string[] MonthNames =
        {
            "فروردین", "اردیبهشت", "خرداد", "تیر", "مرداد", "شهریور",
            "مهر", "آبان", "آذر", "دی", "بهمن", "اسفند"
        };

        public int Year;
        public int Month;
        public int Day;

        public Date(int Year, int Month, int Day)
        {
            this.Year = Year;
            this.Month = Month;
            this.Day = Day;
        }

        public static Date Now
        {
            get
            {
                var Calendar = new PersianCalendar();
                var Today = System.DateTime.Today;
                return new Date(Calendar.GetYear(Today), Calendar.GetMonth(Today), Calendar.GetDayOfMonth(Today));
            }
        }

        /// <summary>
        /// yyyy/MM/dd, such as "1405/09/22".
        /// </summary>
        public override string ToString()
        {
            return this.Year.ToString("0000") + "/" + this.Month.ToString("00") + "/" + this.Day.ToString("00");
        }

        /// <summary>
        /// The text shown on the device, such as "22 آذر 1405".
        /// </summary>
        public string ToLongString()
        {
            return this.Day + " " + MonthNames[this.Month - 1] + " " + this.Year;
        }
    }
}
