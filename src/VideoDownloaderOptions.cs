/*
 * Holds the downloader's inputs (address, password, folder, output and subtitle choices) and two
 * pieces of UI state. Every property setter goes through setProperty, so any assignment, whether
 * from code or a binding, raises PropertyChanged with that property's name and lets bound controls
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace VideoDownloader;

/// <summary>
/// Options of VideoDownloaderWindow and its DataContext: each change is raised so that the controls follow it.
/// </summary>
public class VideoDownloaderOptions : INotifyPropertyChanged
{
	public string VideoUrl
	{
		get { return _videoUrl; }
		set { setProperty(ref _videoUrl, value); }
	}

	public string VideoPassword
	{
		get { return _videoPassword; }
		set { setProperty(ref _videoPassword, value); }
	}

	public string DownloadFolder
	{
		get { return _downloadFolder; }
		set { setProperty(ref _downloadFolder, value); }
	}

	public VideoOutput VideoOutput
	{
		get { return _videoOutput; }
		set { setProperty(ref _videoOutput, value); }
	}

	public AudioOutput AudioOutput
	{
		get { return _audioOutput; }
		set { setProperty(ref _audioOutput, value); }
	}

	public Subtitles Subtitles
	{
		get { return _subtitles; }
		set { setProperty(ref _subtitles, value); }
	}

	public bool IsEnabled
	{
		get { return _isEnabled; }
		set { setProperty(ref _isEnabled, value); }
	}

	public Visibility OptionsVisibility
	{
		get { return _optionsVisibility; }
		set { setProperty(ref _optionsVisibility, value); }
	}

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Stores the value and then always raises PropertyChanged, with no equality check, so
	/// assigning the same value still notifies. CallerMemberName fills propertyName with the
	/// calling property's name, for example "VideoUrl" from the VideoUrl setter.
	/// </summary>
	private void setProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
	{
		field = value;
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	// Variables

	private string _videoUrl;
	private string _videoPassword;
	private string _downloadFolder;
	private VideoOutput _videoOutput;
	private AudioOutput _audioOutput;
	private Subtitles _subtitles;
	private bool _isEnabled;
	/// <summary>
	/// Starts collapsed. The other fields keep their defaults: null strings, false, and each enum's
	/// zero value.
	/// </summary>
	private Visibility _optionsVisibility = Visibility.Collapsed;
}
