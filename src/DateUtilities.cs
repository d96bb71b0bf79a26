using System;

namespace VideoDownloader
{
	public static class DateUtilities
	{
		/// <summary>
		/// Next occurrence of the day of week.
		/// </summary>
		/// <param name="from">Date from where the search for the next day of week should start.</param>
		/// <param name="dayOfWeek">Day of week to search.</param>
		/// <returns>From parameter if day of week matched; otherwise next occurence of day of week.</returns>
		/// <example>FirstSundayOfNextMonth = now.AddMonths(1).FirstDayOfMonth().Next(DayOfWeek.Sunday);</example>
		/// <remarks>StackOverflow: https://stackoverflow.com/questions/6558535/find-the-date-for-the-first-monday-of-the-given-month</remarks>
		/// <remarks>Nuget package for extensive date functions: https://www.nuget.org/packages/NodaTime and https://nodatime.org/3.1.x/userguide/range-arithmetic#repeat-a-pattern-skipping-nonmatching-items</remarks>
		public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek)
		{
			// Example: from a Friday (5) to Sunday (0), target becomes 7 and two days are added.
			// If the weekday already matches, zero days are added and the time of day is kept.
			int start = (int)from.DayOfWeek;
			int target = (int)dayOfWeek;
			if (target < start)
				target += 7;
			return from.AddDays(target - start);
		}
	}
}
