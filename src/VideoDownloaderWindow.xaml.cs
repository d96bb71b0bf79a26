/*
 * Drives the main window of a desktop tool that fetches helper executables into the temp folder
 * and then runs yt-dlp to download video or audio. On load, each dependency tool is checked for
 * presence, size and age. Missing tools are downloaded one after another through a single
 * WebClient, whose completion handler starts the next download and, once none is pending, enables
 * the controls. A download click validates the URL, builds the command line from the bound options
 * and starts a hidden process. That process's output lines are rewritten, filtered and appended to
 * the log. The options object is the data context, and its IsEnabled flag gates the controls
 * between these phases.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace VideoDownloader;

/// <summary>
/// Interaction logic for VideoDownloaderWindow.xaml
/// </summary>
public partial class VideoDownloaderWindow : Window
{
	#region Public functions and properties

	public VideoDownloaderWindow()
	{
		// GetTempPath ends with a directory separator, so the tool paths below are built by plain
		// concatenation.
		_tempPath = Path.GetTempPath();
		// Order matters: entries 0 and 1 are read as yt-dlp and FFmpeg just below, and pending
		// tools are downloaded in list order. ExpiresAfterDays of 0 means the file never ages out.
		// When DownloadPath differs from ExePath, the download is a zip whose .exe entries are
		// extracted into the temp folder.
		_dependencyTools = new()
		{
			new DependencyTool {DisplayName = "yt-dlp", DownloadUrl = "https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp.exe", DownloadPath = $"{_tempPath}yt-dlp.exe", ExePath = $"{_tempPath}yt-dlp.exe", ExpiresAfterDays = 0, IsRequired = true },
			new DependencyTool {DisplayName = "FFmpeg", DownloadUrl = "https://github.com/yt-dlp/FFmpeg-Builds/releases/download/latest/ffmpeg-master-latest-win64-gpl.zip", DownloadPath = $"{_tempPath}ffmpeg.zip", ExePath = $"{_tempPath}ffmpeg.exe", ExpiresAfterDays = 60, IsRequired = false },
			new DependencyTool {DisplayName = "PhantomJS", DownloadUrl = "https://bitbucket.org/ariya/phantomjs/downloads/phantomjs-2.1.1-windows.zip", DownloadPath = $"{_tempPath}phantomjs.zip", ExePath = $"{_tempPath}phantomjs.exe", ExpiresAfterDays = 0, IsRequired = false },
		};
		_ytdlpExePath = _dependencyTools[0].ExePath;
		_ffmpegExePath = _dependencyTools[1].ExePath;

		// The title and the defaults below vary with the Windows user name, tested by the two user
		// properties.
		Title = UserIsLanveTroLaptop ? @"LanveTro - Video downloader" : "Video downloader";
		InitializeComponent();
		_options = new VideoDownloaderOptions
		{
			VideoUrl = UserIsIxsavik ? "https://www.youtube.com/watch?v=HJJiyaaCN5c" : string.Empty,
			VideoOutput = UserIsLanveTroLaptop ? VideoOutput.H264Mp4 : VideoOutput.RemuxVideoToMp4
		};
		// A null sender makes the paste handler fill the URL from the clipboard silently, with no
		// message when the clipboard holds no URL. It runs before DataContext is set, so the value
		// is already in place when binding starts.
		pasteVideoUrlButtonOnClick(null, null);
		DataContext = _options;

		// Invoking an empty delegate at ContextIdle priority waits until pending dispatcher work
		// of higher priority has run.
		Dispatcher.Invoke(() =>
		{
		}, DispatcherPriority.ContextIdle);

		// Fallback chain: the preferred folder, then the profile's Downloads folder, then
		// C:\Downloads, then My Videos, taking the first that exists; the last one is used without
		// checking.
		string downloadFolder = UserIsLanveTroLaptop ? @"D:\OneDrive\Documents\LanveTro" : string.Empty;
		if (string.IsNullOrEmpty(downloadFolder) || !Directory.Exists(downloadFolder))
		{
			downloadFolder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}\Downloads";
			if (!Directory.Exists(downloadFolder))
			{
				downloadFolder = @"C:\Downloads";
				if (!Directory.Exists(downloadFolder))
				{
					downloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
				}
			}
		}
		// For the two checked users, downloads go into a subfolder named yyyy-MM-dd after the next
		// Sunday, or today when today is Sunday. The subfolder need not exist yet, because
		// downloadVideo creates it.
		if (UserIsLanveTroLaptop || UserIsIxsavik)
		{
			if (Directory.Exists(downloadFolder))
			{
				var nextSunday = DateTime.Today.Next(DayOfWeek.Sunday);
				downloadFolder = $@"{downloadFolder}\{nextSunday:yyyy-MM-dd}";
			}
		}
		_options.DownloadFolder = downloadFolder;
	}

	#endregion

	#region Private functions and properties

	public const string CurrentVersion = "2024-11-27";

	private static bool UserIsIxsavik
	{
		get { return Environment.UserName == "Ixsavik"; }
	}

	private static bool UserIsLanveTroLaptop
	{
		get { return Environment.UserName == "info"; }
	}

	// Event handlers

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// Controls stay disabled until displayAppInfoAndEnableControls runs, either directly below
		// or after the last dependency download completes.
		_options.IsEnabled = false;
		ProgressBar.Visibility = Visibility.Visible;

		// An FFmpeg archive without ffprobe leaves ffprobe.exe missing or empty. Deleting
		// ffmpeg.exe then makes the loop below mark FFmpeg as needing download, so the archive is
		// fetched and extracted again.
		string ffprobeExePath = _ffmpegExePath.Replace("ffmpeg.exe", "ffprobe.exe");
		if (!File.Exists(ffprobeExePath) || new FileInfo(ffprobeExePath).Length < 10) // 0 = Downloaded ffmpeg-master-latest-win64-gpl.zip contains no ffprobe.exe
		{
			if (File.Exists(_ffmpegExePath))
			{
				File.Delete(_ffmpegExePath);
			}
		}

		foreach (var d in _dependencyTools)
		{
			// Every tool starts as DownloadNeeded and becomes Available only if its file exists,
			// is at least 10 bytes long, and is not older than ExpiresAfterDays by last-write
			// time. Example: with 60 expiry days, a 61-day-old ffmpeg.exe is deleted and
			// downloaded again, while yt-dlp with 0 never expires.
			d.State = DependencyToolState.DownloadNeeded;
			if (File.Exists(d.ExePath))
			{
				if (new FileInfo(d.ExePath).Length < 10 || d.ExpiresAfterDays > 0 && DateTime.Now.Subtract(File.GetLastWriteTime(d.ExePath)).TotalDays > d.ExpiresAfterDays)
				{
					File.Delete(d.ExePath);
				}
				else
				{
					d.State = DependencyToolState.Available;
				}
			}
			// Available tools show 100% in the progress list, and all others start at 0.
			d.DownloadProgressPercentage = d.State == DependencyToolState.Available ? 100 : 0;
		}

		if (_dependencyTools.Any(d => d.State == DependencyToolState.DownloadNeeded))
		{
			// One WebClient serves all downloads in sequence: each completion starts the next, and
			// the completion that finds nothing pending disposes it.
			WebClient webClient = new();
			webClient.DownloadProgressChanged += webClientDownloadProgressChanged;
			webClient.DownloadFileCompleted += webClientDownloadFileCompleted;
			startNextDownloadIfNeeded(webClient);
		}
		else
		{
			displayAppInfoAndEnableControls();
		}
	}

	private void webClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		// Events without a DependencyTool as user state are ignored.
		if (e.UserState is not DependencyTool dependencyTool)
		{
			return;
		}

		dependencyTool.DownloadProgressPercentage = e.ProgressPercentage;
		ProgressBar.Value = dependencyTool.DownloadProgressPercentage;
		// The whole status text is rebuilt on each progress event, listing every tool's percentage
		// or "Not available".
		Dispatcher.Invoke(() =>
		{
			LogTextBlock.Inlines.Clear();
			LogTextBlock.Inlines.Add($"Video downloader version {CurrentVersion}{Environment.NewLine}");
			LogTextBlock.Inlines.Add($"Please wait while downloading dependencies...{Environment.NewLine}");
			foreach (var d in _dependencyTools)
			{
				string downloadProgress = d.State == DependencyToolState.NotAvailable ? "Not available" : $"{d.DownloadProgressPercentage}%";
				LogTextBlock.Inlines.Add($"- {d.DisplayName}: {downloadProgress}{Environment.NewLine}");
			}
			LogTextBlock.Refresh();
		});
	}

	private void webClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
	{
		if (e.UserState is not DependencyTool dependencyTool)
		{
			return;
		}

		// A failed or cancelled download may leave a partial file; deleting it makes the check
		// below mark the tool NotAvailable.
		if (e.Error != null || e.Cancelled)
		{
			File.Delete(dependencyTool.DownloadPath);
		}
		// Success needs 100% reported progress and a file of at least 10 bytes. A NotAvailable
		// tool is not retried until the load routine runs again.
		dependencyTool.State = dependencyTool.DownloadProgressPercentage == 100 && File.Exists(dependencyTool.DownloadPath) && new FileInfo(dependencyTool.DownloadPath).Length >= 10
			? DependencyToolState.Available : DependencyToolState.NotAvailable;
		// Archive downloads have their .exe entries extracted into the temp folder, and then the
		// zip is removed.
		if (dependencyTool.State == DependencyToolState.Available && dependencyTool.DownloadPath != dependencyTool.ExePath)
		{
			unzipFiles(dependencyTool.DownloadPath, _tempPath, ".exe");
			File.Delete(dependencyTool.DownloadPath);
		}
		// When no tool is still pending, this call does nothing, and the check below finishes up.
		if (sender is WebClient webClient)
		{
			startNextDownloadIfNeeded(webClient);
		}

		// Once every tool has settled, the client is disposed and the window either enables itself
		// or reports the failure.
		if (_dependencyTools.All(d => d.State != DependencyToolState.DownloadNeeded))
		{
			(sender as WebClient)?.Dispose();
			displayAppInfoAndEnableControls();
		}
	}

	private void startNextDownloadIfNeeded(WebClient webClient)
	{
		// Picks the first pending tool in list order. The tool is passed as user state, so both
		// WebClient handlers know which tool an event belongs to.
		var dependencyTool = _dependencyTools.FirstOrDefault(d => d.State == DependencyToolState.DownloadNeeded);
		if (dependencyTool != null && webClient != null)
		{
			webClient.DownloadFileAsync(new Uri(dependencyTool.DownloadUrl), dependencyTool.DownloadPath, dependencyTool);
		}
	}

	private static void unzipFiles(string zipFile, string outputPath, string fileExtensionFilter)
	{
		// A trailing separator is added so that the prefix check below cannot match a sibling
		// folder with a longer name, such as C:\Temp2 against C:\Temp.
		string fullFilePath = Path.GetFullPath(outputPath);
		if (!fullFilePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
		{
			fullFilePath += Path.DirectorySeparatorChar;
		}

		using (ZipArchive archive = ZipFile.OpenRead(zipFile))
		{
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				// Entries are filtered by extension on their full name but written under their
				// bare file name, which flattens folders inside the archive; a later entry with
				// the same name replaces an earlier one.
				if (entry.FullName.EndsWith(fileExtensionFilter, StringComparison.OrdinalIgnoreCase))
				{
					string destinationPath = Path.GetFullPath(Path.Combine(fullFilePath, entry.Name));
					// Destinations that resolve outside the output folder are skipped.
					if (destinationPath.StartsWith(fullFilePath, StringComparison.Ordinal))
					{
						// ExtractToFile without the overwrite flag throws on an existing file, so
						// any older copy is deleted first.
						if (File.Exists(destinationPath))
						{
							File.Delete(destinationPath);
						}
						entry.ExtractToFile(destinationPath);
					}
				}
			}
		}
	}

	private void displayAppInfoAndEnableControls()
	{
		addLogLine($"Video downloader version {CurrentVersion}", true);

		// A missing required tool leaves the controls disabled and the progress bar visible. A
		// missing optional tool only adds a warning; only the first such tool is named, and then
		// the window is enabled.
		var dependencyTool = _dependencyTools.FirstOrDefault(d => d.State == DependencyToolState.NotAvailable && d.IsRequired);
		if (dependencyTool != null)
		{
			addLogLine($"Error downloading {dependencyTool.DisplayName}.{Environment.NewLine}Please check your internet connection and restart this tool.");
		}
		else
		{
			var missingButNonRequiredDependencyTool = _dependencyTools.FirstOrDefault(d => d.State == DependencyToolState.NotAvailable);
			if (missingButNonRequiredDependencyTool != null)
			{
				addLogLine($"{Environment.NewLine}{missingButNonRequiredDependencyTool.DisplayName} is missing and cannot be downloaded.{Environment.NewLine}That is why some videos cannot be downloaded or only in lower quality.{Environment.NewLine}Please try again or report this problem. See website for contact details.");
			}

			_options.IsEnabled = true;
			ProgressBar.Visibility = Visibility.Hidden;
		}

		// The information link is appended after the messages, except when UserIsLanveTroLaptop is
		// true.
		if (!UserIsLanveTroLaptop)
		{
			Hyperlink hyperlink = new Hyperlink { NavigateUri = new Uri(@"https://tools.example/software/videodownloader.htm") };
			hyperlink.RequestNavigate += (_, e) =>
			{
				// UseShellExecute lets the shell open the link in the default browser.
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
				e.Handled = true;
			};
			hyperlink.Inlines.Add(new Run() { Text = "Information and updates" });
			LogTextBlock.Inlines.Add(hyperlink);
		}
	}

	private void downloadVideoButtonOnClick(object sender, RoutedEventArgs e)
	{
		downloadVideo(false);
	}

	private void downloadAudioButtonOnClick(object sender, RoutedEventArgs e)
	{
		downloadVideo(true);
	}

	private void downloadVideo(bool audioOnly)
	{
		// Trim whitespace
		_options.VideoUrl = Regex.Replace(_options.VideoUrl, @"\s+", ""); // If URL contains spaces, download fails, even when these not explicitly added by this tool.
		_options.VideoPassword = _options.VideoPassword?.Trim();

		if (!StringUtilities.IsValidUrl(_options.VideoUrl))
		{
			MessageBox.Show("Please enter a valid video URL.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
			return;
		}
		// If yt-dlp is missing, for example after addLogLine deleted a broken copy, the load
		// routine runs again to download it and this click is abandoned.
		if (!File.Exists(_ytdlpExePath))
		{
			MessageBox.Show("Missing components will be downloaded first. Then restart the video download.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
			Window_Loaded(null, null);
			return;
		}

		_options.IsEnabled = false;
		ProgressBar.Value = 0;
		addLogLine(audioOnly ? "Download audio..." : "Download video...", true);

		// Creates the folder, including a dated subfolder, when needed; a folder that already
		// exists is left as it is.
		Directory.CreateDirectory(_options.DownloadFolder);

		string args = getCommandLineToolArguments(_options, audioOnly);

		// Output and error are redirected and read asynchronously, line by line, into the log.
		// EnableRaisingEvents is required for Exited to fire.
		Process process = new()
		{
			StartInfo = { FileName = _ytdlpExePath, Arguments = args, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, CreateNoWindow = true },
			EnableRaisingEvents = true
		};
		process.OutputDataReceived += (_, e) => addLogLine(e);
		process.ErrorDataReceived += (_, e) => addLogLine(e);
		process.Exited += processExited;
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	private static string getCommandLineToolArguments(VideoDownloaderOptions options, bool audioOnly)
	{
		// Each fragment is either empty or ends with a space, so the fragments concatenate
		// directly. Video format and subtitle options apply only when audioOnly is false, and
		// audio options only when it is true.
		string remuxVideo = string.Empty;
		string audioFormat = string.Empty;
		string subtitleLanguage = string.Empty;

		if (!audioOnly)
		{
			switch (options.VideoOutput)
			{
				case VideoOutput.RemuxVideoToMp4:
					remuxVideo = "--remux-video mp4 ";
					break;
				case VideoOutput.H264Mp4:
					remuxVideo = "--format-sort vcodec:h264,res,acodec:m4a --remux-video mp4 ";
					break;
			}
			switch (options.Subtitles)
			{
				case Subtitles.English:
					subtitleLanguage = "--write-subs --write-auto-sub --sub-lang \"en.*\" ";
					break;
				case Subtitles.Dutch:
					subtitleLanguage = "--write-subs --write-auto-sub --sub-lang \"nl.*\" ";
					break;
				case Subtitles.Spanish:
					subtitleLanguage = "--write-subs --write-auto-sub --sub-lang \"es.*\" ";
					break;
			}
		}
		else
		{
			switch (options.AudioOutput)
			{
				case AudioOutput.M4A:
					audioFormat = "--format 140 ";
					break;
				case AudioOutput.MP3:
					audioFormat = "--format \"ba\" --extract-audio --audio-format mp3 ";
					break;
			}
		}

		string passwordArgs = string.Empty;
		if (!string.IsNullOrEmpty(options.VideoPassword))
		{
			// The password is quoted and escaped; the folder and URL are inserted as they are.
			passwordArgs = $@"--video-password {quoteArgument(options.VideoPassword)} ";
		}
		// Example: RemuxVideoToMp4, English subtitles and no password give --update --remux-video
		// mp4 --write-subs --write-auto-sub --sub-lang "en.*" --output "folder\%(title)s.%(ext)s"
		// url. yt-dlp's update messages are dropped later in addLogLine.
		return $@"--update {remuxVideo}{audioFormat}{subtitleLanguage}{passwordArgs}--output ""{options.DownloadFolder}\%(title)s.%(ext)s"" {options.VideoUrl}";
	}

	private static string quoteArgument(string value)
	{
		// Windows command-line quoting: backslashes before a quote are doubled and the quote is
		// escaped, and trailing backslashes are doubled so they cannot escape the closing quote.
		// Example: ab"c becomes "ab\"c", and pw\ becomes "pw\\".
		string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
		escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
		return $"\"{escaped}\"";
	}

	private void addLogLine(DataReceivedEventArgs e)
	{
		// Logs the line first, then checks the raw text for password errors. If one is found, it
		// opens the options panel on the UI thread, only when the panel is not already visible, so
		// the password can be entered.
		var text = e.Data;
		addLogLine(text);
		if (!string.IsNullOrEmpty(text))
		{
			if (text.Contains("This video is protected by a password") || text.Contains("Wrong password"))
			{
				Dispatcher.Invoke(() =>
				{
					if (_options.OptionsVisibility != Visibility.Visible)
					{
						optionsButtonOnClick(null, null);
					}
				});
			}
		}
	}

	private readonly Lock _lockAddLog = new(); // Ensure that only one thread can add a log line at a given time.

	private void addLogLine(string text, bool clear = false)
	{
		lock (_lockAddLog)
		{
			// Known yt-dlp messages are replaced with user-facing text before filtering. A broken
			// yt-dlp executable is deleted so that the next download click fetches it again.
			if (!string.IsNullOrEmpty(text))
			{
				if (text.Contains("This video is protected by a password, use the --video-password option")) { text = "This video is protected by a password. Set the video password and try again."; }
				if (text.Contains("Wrong password")) { text = "Wrong password. Set the video password and try again."; }
				if (text.Contains("HTTP Error 404: Not Found") || text.Contains("Video unavailable")) { text = "Invalid video URL or video unavailable."; }
				if (text.Contains("HTTPSConnection") && text.Contains("Failed to resolve")) { text = "Invalid video URL or no internet connection."; }
				if (text.Contains("Failed to extract any player response; please report this issue on")) { text = "Error downloading. Check your internet connection."; }
				if (text.Contains("Could not load PyInstaller's embedded PKG archive from the executable"))
				{
					clear = true;
					text = "Something went wrong. Please try again or report this problem. See website for contact details.";
					File.Delete(_ytdlpExePath);
				}
			}

			if (clear)
			{
				Dispatcher.Invoke(() => { LogTextBlock.Inlines.Clear(); });
			}

			// Empty lines and routine status messages are dropped, but only after any requested
			// clear has already happened.
			if (string.IsNullOrEmpty(text) || text.StartsWith("Latest version: stable") || text.StartsWith("yt-dlp is up to date") || text.StartsWith("Deleting original file") || text.Contains("Only some players support this container.") || text.Contains("Not remuxing media file") || text.Contains("Not converting audio"))
			{
				return;
			}

			// Write to log
			text = text
				.Replace($@"{_options.DownloadFolder}{Path.DirectorySeparatorChar}", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[youtube] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[download] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[FixupM4a] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[Merger] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[generic] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[info] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[VideoRemuxer] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[WinError 32] ", string.Empty, StringComparison.OrdinalIgnoreCase)
				.Replace("[ExtractAudio] ", string.Empty, StringComparison.OrdinalIgnoreCase);
			// Tool prefixes and the download folder path have been stripped above. A line that the
			// previous call flagged as transient is replaced, so progress updates overwrite each
			// other instead of piling up.
			Dispatcher.Invoke(() =>
			{
				if (_doNotKeepLastLogLine)
				{
					LogTextBlock.Inlines.Remove(LogTextBlock.Inlines.LastInline);
				}

				LogTextBlock.Inlines.Add(text + Environment.NewLine);
				LogScrollViewer.ScrollToEnd();
				LogTextBlock.Refresh();

				// The first decimal number followed by % drives the progress bar; for example,
				// "45.3% of 10.00MiB" gives 45.3. A value without a decimal point, such as 100%,
				// does not match, and 0.0 hides the bar.
				if (double.TryParse(Regex.Match(text, @"(?<num>\d*\.\d+)(?:\%)").Groups["num"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var percentage))
				{
					ProgressBar.Value = percentage;
					ProgressBar.Visibility = percentage > 0 ? Visibility.Visible : Visibility.Hidden;
				}
			});

			// Determine if next line must remove the last log line
			_doNotKeepLastLogLine = text.Contains("% of") || text.Contains("Downloading ") || text.Contains("No internet connection.");
		}
	}

	private void processExited(object sender, EventArgs e)
	{
		if (sender is Process process)
		{
			process.WaitForExit(); // Let the redirected output finish before disposing.
			process.Dispose();
		}
		// Exited is raised off the UI thread, so the controls are re-enabled through the
		// dispatcher. The Open folder link is added whatever the process outcome.
		Dispatcher.Invoke(() =>
		{
			_options.IsEnabled = true;
			ProgressBar.Visibility = Visibility.Hidden;

			var hyperlink = new Hyperlink();
			hyperlink.Click += openDownloadFolderButtonOnClick;
			hyperlink.Inlines.Add(new Run() { Text = "Open folder" });
			LogTextBlock.Inlines.Add(hyperlink);
			LogTextBlock.Inlines.Add(Environment.NewLine);
		});
	}

	private void pasteVideoUrlButtonOnClick(object sender, RoutedEventArgs e)
	{
		string clipboardContent = Clipboard.GetText().Trim();
		if(StringUtilities.IsValidUrl(clipboardContent))
		{
			_options.VideoUrl = clipboardContent;
		}
		else
		{
			// A null sender marks the silent call from the constructor; only a button click
			// reports a clipboard without a URL.
			if (sender != null)
			{
				MessageBox.Show("Clipboard does not contain video URL.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
	}

	private void optionsButtonOnClick(object sender, RoutedEventArgs e)
	{
		// MinHeight is reset first so that the window can shrink by 128 before the new minimum
		// applies: 378 with options shown and 250 with them hidden.
		MinHeight = 0;
		bool show = _options.OptionsVisibility == Visibility.Collapsed;
		Height = show ? Height + 128 : Height - 128;
		_options.OptionsVisibility = show ? Visibility.Visible : Visibility.Collapsed;
		MinHeight = show ? 378 : 250;
	}

	private void selectDownloadFolderButtonOnClick(object sender, RoutedEventArgs e)
	{
		// Controls are disabled while the modal dialog is open; cancelling keeps the current
		// folder.
		_options.IsEnabled = false;
		OpenFolderDialog folderDialog = new() { Title = "Select a folder" };
		if (folderDialog.ShowDialog() == true)
		{
			_options.DownloadFolder = folderDialog.FolderName;
		}
		_options.IsEnabled = true;
	}

	private void openDownloadFolderButtonOnClick(object sender, RoutedEventArgs e)
	{
		string downloadFolder = _options.DownloadFolder;
		if (Directory.Exists(downloadFolder))
		{
			Process.Start("explorer.exe", new[] { downloadFolder });
		}
		else
		{
			MessageBox.Show("Folder does not exist yet, it will be created when the video download starts.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}

	// Variables

	private readonly List<DependencyTool> _dependencyTools;
	private readonly string _ytdlpExePath;
	private readonly string _ffmpegExePath;
	private readonly string _tempPath;
	private readonly VideoDownloaderOptions _options;
	/// <summary>
	/// Set after each logged line that looks like progress or a download step, telling the next
	/// call to replace the last line instead of appending.
	/// </summary>
	private bool _doNotKeepLastLogLine;
	#endregion
}

/// <summary>
/// One helper tool's download source, target paths and live state. A DownloadPath equal to ExePath
/// means a plain executable; otherwise it is a zip to extract.
/// </summary>
public class DependencyTool
{
	public string DisplayName { get; set; }
	public string DownloadUrl { get; set; }
	public string ExePath { get; set; }
	public string DownloadPath { get; set; }
	public int DownloadProgressPercentage { get; set; }
	public DependencyToolState State { get; set; }
	/// <summary>
	/// 0 disables expiry; otherwise the file is downloaded again when its last write is older than
	/// this many days.
	/// </summary>
	public int ExpiresAfterDays { get; set; }
	/// <summary>
	/// Only a missing required tool keeps the window disabled after dependency loading.
	/// </summary>
	public bool IsRequired { get; set; }
}
