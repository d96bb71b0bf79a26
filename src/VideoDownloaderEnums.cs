/*
 * Defines the states a downloadable helper tool moves through and the audio formats offered, each
 * format carrying a display description.
 */
using System.ComponentModel;

namespace VideoDownloader
{
	public enum DependencyToolState
	{
		DownloadNeeded,
		Available,
		NotAvailable
	}

	public enum AudioOutput
	{
		[Description("M4A - Advanced Audio Coding (AAC) | Better quality and smaller file size.")]
		M4A,
		[Description("MP3 - MPEG-2 Audio Layer III | Better compatibility, but lager file size.")]
		MP3
	}
}
