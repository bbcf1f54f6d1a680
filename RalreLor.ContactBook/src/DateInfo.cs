/*
 * Turns one stored date into Chinese text: its weekday name, and its lunar month and day from
 * ChineseLunisolarCalendar, with a leap-month mark.
 */
using System;
using System.Globalization;

namespace RalreLor.ContactBook
{
	/// <summary>
	/// 日期信息: 星期与农历
	/// </summary>
	public class DateInfo
	{
		private static string[] WeekdayNames = new string[]{"星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六"};
		private static string[] MonthNames = new string[]{"正", "二", "三", "四", "五", "六", "七", "八", "九", "十", "冬", "腊"};
		private static string[] DayTens = new string[]{"初", "十", "廿"};
		private static string[] DayUnits = new string[]{"十", "一", "二", "三", "四", "五", "六", "七", "八", "九"};

		private DateTime _date;

		public DateInfo(DateTime date)
		{
			_date = date;
		}

		public static DateInfo Now
		{
			get{ return new DateInfo(DateTime.Now); }
		}

		public string Weekday
		{
			get{ return WeekdayNames[(int)_date.DayOfWeek]; }
		}

		// 农历月日, 闰月前加“闰”, 如“闰四月初八”
		public string LunarDate
		{
			get{
				ChineseLunisolarCalendar cal = new ChineseLunisolarCalendar();
				int year = cal.GetYear(_date);
				int month = cal.GetMonth(_date);
				int day = cal.GetDayOfMonth(_date);
				int leap = cal.GetLeapMonth(year);
				string prefix = "";
				// GetMonth counts a leap month as a month of its own, so months from it on are one
				// higher: with GetLeapMonth 7, month 7 gives 闰 and month 6, and month 8 gives
				// month 7.
				if (leap > 0 && month >= leap)
				{
					if (month == leap) prefix = "闰";
					month--;
				}
				// Days 10, 20 and 30 need their own names, because the tables would give 十十, 廿十
				// and an index past the end of DayTens; day 21 gives 廿 + 一.
				string dayName = day == 10 ? "初十" : day == 20 ? "二十" : day == 30 ? "三十" : DayTens[day / 10] + DayUnits[day % 10];
				return prefix + MonthNames[month - 1] + "月" + dayName;
			}
		}
	}
}
