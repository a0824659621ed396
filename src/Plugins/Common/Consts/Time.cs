/*
 * Integer conversion factors between milliseconds, seconds, minutes, hours and days, each built by
 * multiplying the smaller factors.
 */
namespace Resto.Front.Api.Plugins.Common.Consts
{
    public static  class Time
    {
        public const int SEC_TO_MS = 1000;
        public const int MIN_TO_SEC = 60;
        public const int MIN_TO_MS = SEC_TO_MS * MIN_TO_SEC;
        public const int HOURS_TO_MIN = 60;
        public const int HOURS_TO_SEC = HOURS_TO_MIN * MIN_TO_SEC; 
        public const int HOURS_TO_MS = HOURS_TO_MIN * SEC_TO_MS * MIN_TO_SEC; 
        public const int DAY_TO_HOURS = 24;
        public const int DAY_TO_MIN = DAY_TO_HOURS * HOURS_TO_MIN;
        public const int DAY_TO_SEC = DAY_TO_MIN * MIN_TO_SEC;
        /// <summary>
        /// 60,000 ms per minute times 1,440 minutes gives 86,400,000, which still fits in an int.
        /// </summary>
        public const int DAY_TO_MS = MIN_TO_MS * DAY_TO_MIN;
    }
}
