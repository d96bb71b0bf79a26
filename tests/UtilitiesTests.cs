/*
 * Tests two helpers: IsValidUrl must accept an https address and reject an ftp scheme, free text
 * and an empty string, and DateTime.Next moves forward to the given weekday.
 */
using System;
using Xunit;

namespace VideoDownloader.Tests;

public class UtilitiesTests
{
	[Fact]
	public void IsValidUrlAcceptsOnlyAbsoluteHttpUrls()
	{
		Assert.True(StringUtilities.IsValidUrl("https://www.youtube.com/watch?v=HJJiyaaCN5c"));
		Assert.False(StringUtilities.IsValidUrl("ftp://example.org/video.mp4"));
		Assert.False(StringUtilities.IsValidUrl("not a url"));
		Assert.False(StringUtilities.IsValidUrl(string.Empty));
	}

	[Fact]
	public void NextSundayIsTheComingSundayOrTheGivenSunday()
	{
		Assert.Equal(new DateTime(2024, 12, 1), new DateTime(2024, 11, 27).Next(DayOfWeek.Sunday));
		// A date that is already Sunday returns itself, not the Sunday a week later.
		Assert.Equal(new DateTime(2024, 12, 1), new DateTime(2024, 12, 1).Next(DayOfWeek.Sunday));
	}
}
