/*
 * Runs a window that downloads a command-line download tool into the temp folder on first load,
 * then starts it as a hidden child process to save a video, or just its audio, from a URL into a
 * chosen folder. The constructor fills in a URL from the clipboard and picks a default folder.
 * Window_Loaded keeps the controls disabled until the tool file exists. Each download disables the
 * controls and streams the process output into the log through AddLogLine. ProcessExited then
 * re-enables the controls and appends an Open folder link.
 */
using Microsoft.Win32;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace VideoDownloader;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow {
  private const string CurrentVersion = "2024-01-20";

  private const string CommandLineDownloadToolName = "yt-dlp";
  private const string CommandLineDownloadToolUrl =
    "https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp.exe";

  /// <summary>
  /// Path of the tool in the user's temp folder. Window_Loaded downloads the tool there when the
  /// file is missing, and DownloadVideo runs it from there.
  /// </summary>
  private readonly string _toolPath;

  public MainWindow() {
    // The title, the sample URL and the default folder each depend on which of two Windows user
    // names is logged in.
    Title = UserIsDeSylavioLaptop ? "De Sylavio - Video downloader" : "Video downloader";
    var tempDirectory = Path.GetTempPath();
    _toolPath = $"{tempDirectory}yt-dlp.exe";
    InitializeComponent();
    // Invoke is synchronous, so this empty delegate returns only after the dispatcher has handled
    // queued work above ContextIdle priority.
    Dispatcher.Invoke(() => { /* workaround to make content visible */
    }, DispatcherPriority.ContextIdle);

    VideoUrlTextBox.Text = UserIsIxsavik ? "https://www.youtube.com/watch?v=HJJiyaaCN5c" : string.Empty;
    // A null sender makes the paste handler fill the box silently, without its "no URL" message
    // box.
    PasteVideoUrlButton_Click(null, null);

    // The folder falls back from the user-specific folder to the user profile's Downloads folder,
    // and then to My Videos.
    var downloadFolder = UserIsDeSylavioLaptop ? "D:\\OneDrive\\Documents\\De Sylavio" : string.Empty;
    if (string.IsNullOrEmpty(downloadFolder) || !Directory.Exists(downloadFolder)) {
      downloadFolder = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
      if (!Directory.Exists(downloadFolder))
        downloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
    }

    // For the two known users, a dated subfolder is appended only when the base folder exists.
    // DownloadVideo creates that subfolder later.
    if ((UserIsDeSylavioLaptop || UserIsIxsavik) && Directory.Exists(downloadFolder)) {
      var sunday = DateTime.Today.Next(DayOfWeek.Sunday);
      downloadFolder += $"\\{sunday:yyyy-MM-dd}";
    }

    DownloadFolderTextBox.Text = downloadFolder;
  }

  private static bool UserIsIxsavik => Environment.UserName == "Ixsavik";
  private static bool UserIsDeSylavioLaptop => Environment.UserName == "info";

  /// <summary>
  /// Controls stay disabled until the tool is available. On a failed download they stay disabled
  /// for the rest of the session.
  /// </summary>
  private void Window_Loaded(object sender, RoutedEventArgs e) {
    SetControlsIsEnabled(false);
    if (!File.Exists(_toolPath)) {
      AddLogLine("Download yt-dlp...", true);
      var webClient = new WebClient();
      webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
      webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
      webClient.DownloadFileAsync(new Uri(CommandLineDownloadToolUrl), _toolPath);
    }
    else {
      DisplayAppInfoAndEnableControls();
    }
  }

  private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
    // Passing clear=true wipes the log on every progress event, so only the latest percentage is
    // shown.
    AddLogLine($"Download {CommandLineDownloadToolName}... {e.ProgressPercentage}%", true);
  }

  private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
    (sender as WebClient)?.Dispose();
    if (e.Error != null || e.Cancelled) {
      // The partly written file is deleted, so the next start does not find it and tries the
      // download again.
      File.Delete(_toolPath);
      AddLogLine($"Fout bij downloaden van {CommandLineDownloadToolName}. Controleer de internetverbinding en start dit programma opnieuw.", true);
      return;
    }
    DisplayAppInfoAndEnableControls();
  }

  private void DisplayAppInfoAndEnableControls() {
    AddLogLine($"Video downloader {(UserIsDeSylavioLaptop ? "voor De Sylavio " : string.Empty)}versie {CurrentVersion}",
      true);
    AddLogLine("Stap 1: Plak de video URL (als er al een URL op het prikbord staat is deze automatisch ingevuld).");
    AddLogLine("Stap 2: Pas eventueel de download folder aan.");
    AddLogLine("Stap 3: Klik op een Download knop.");
    AddLogLine("Stap 4: Ga eventueel naar de download folder door op Open te klikken.");
    SetControlsIsEnabled(true);
    // The informational hyperlink is added only for users other than the one checked here.
    if (!UserIsDeSylavioLaptop) {
      var hyperLink = new Hyperlink {
        NavigateUri = new Uri("https://videodownloader.example/software/videodownloader.htm")
      };
      hyperLink.RequestNavigate += (_, e) => {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
      };
      hyperLink.Inlines.Add(new Run { Text = "Informatie en updates" });
      LogTextBlock.Inlines.Add(hyperLink);
    }
  }

  private void DownloadVideoButton_OnClick(object sender, RoutedEventArgs e) {
    DownloadVideo(VideoUrlTextBox.Text, DownloadFolderTextBox.Text, false);
  }

  private void DownloadAudioButton_OnClick(object sender, RoutedEventArgs e) {
    DownloadVideo(VideoUrlTextBox.Text, DownloadFolderTextBox.Text, true);
  }

  private void DownloadVideo(string videoUrl, string downloadFolder, bool audioOnly) {
    videoUrl = Regex.Replace(videoUrl, @"\s+", "");
    VideoUrlTextBox.Text = videoUrl;
    var currentVideoPassword = VideoPasswordTextBox.Text;
    if (!StringUtilities.IsValidUrl(videoUrl)) {
      MessageBox.Show("Vul een geldige video URL in.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
      return;
    }

    SetControlsIsEnabled(false);
    AddLogLine(audioOnly ? "Audio downloaden..." : "Video downloaden...", true);
    Directory.CreateDirectory(DownloadFolderTextBox.Text);
    // In audio-only mode, a -f format selector is added before the output option. The trailing
    // space keeps the arguments separated.
    var audioOnlyParameter = audioOnly ? "-f 140 " : string.Empty;
    // -U asks the tool to update itself first. The -o template puts each file in the folder, named
    // from the title and extension placeholders.
    var arguments = $"-U {audioOnlyParameter}-o \"{downloadFolder}\\%(title)s.%(ext)s\" {videoUrl}";
    // The password field appears only after an earlier run reports a password-protected video, so
    // a retry is needed to send the password.
    if (!string.IsNullOrEmpty(currentVideoPassword))
      arguments += " --video-password " + QuoteArgument(currentVideoPassword);

    // Output is redirected without a console window so it can be shown in the log.
    // EnableRaisingEvents is needed for Exited to fire.
    var process = new Process {
      StartInfo = {
        FileName = _toolPath,
        Arguments = arguments,
        UseShellExecute = false,
        WindowStyle = ProcessWindowStyle.Hidden,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        RedirectStandardInput = true,
        CreateNoWindow = true
      },
      EnableRaisingEvents = true
    };

    process.OutputDataReceived += (_, e) => AddLogLine(e);
    process.ErrorDataReceived += (_, e) => AddLogLine(e);
    process.Exited += ProcessExited;
    // Handlers are attached before Start. The Begin*ReadLine calls are what start the DataReceived
    // events.
    process.Start();
    process.BeginOutputReadLine();
    process.BeginErrorReadLine();
  }

  /// <summary>
  /// Applies Windows argument quoting rules. Backslashes before a quote are doubled and the quote
  /// is escaped, so a\"b becomes "a\\\"b". Trailing backslashes are doubled so they do not escape
  /// the closing quote, so c:\ becomes "c:\\".
  /// </summary>
  private static string QuoteArgument(string value) {
    var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
    escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
    return $"\"{escaped}\"";
  }

  /// <summary>
  /// The folder text box and the password box are not toggled, so they stay editable during a
  /// download.
  /// </summary>
  private void SetControlsIsEnabled(bool isEnabled) {
    VideoUrlTextBox.IsEnabled = isEnabled;
    PasteVideoUrlButton.IsEnabled = isEnabled;
    SelectDownloadFolderButton.IsEnabled = isEnabled;
    OpenDownloadFolderButton.IsEnabled = isEnabled;
    DownloadVideoButton.IsEnabled = isEnabled;
    DownloadAudioButton.IsEnabled = isEnabled;
  }

  private void AddLogLine(DataReceivedEventArgs e) {
    var text = e.Data;
    AddLogLine(text);

    // A password prompt in the tool output reveals the password controls. This runs on a process
    // thread, so the change goes through the Dispatcher.
    if (!string.IsNullOrEmpty(text) &&
        text.Contains("This video is protected by a password")) {
      Dispatcher.Invoke(() => {
        VideoPasswordLabel.Visibility = Visibility.Visible;
        VideoPasswordGrid.Visibility = Visibility.Visible;
      });
    }
  }

  /// <summary>
  /// Can be called from any thread, because every change to the log runs through Dispatcher.Invoke.
  /// Empty lines and the container warning are left out.
  /// </summary>
  private void AddLogLine(string text, bool clear = false) {
    if (clear)
      Dispatcher.Invoke(() => { LogTextBlock.Inlines.Clear(); });

    if (!string.IsNullOrEmpty(text) &&
        !text.Contains("Only some players support this container.")) {
      Dispatcher.Invoke(() => {
        // A line that follows a progress line replaces it, so repeated "% of" lines update one
        // line instead of piling up.
        if (_lastLogLineContainsPercentage)
          LogTextBlock.Inlines.Remove(LogTextBlock.Inlines.LastInline);
        LogTextBlock.Inlines.Add(text + Environment.NewLine);
        LogScrollViewer.ScrollToEnd();
        LogTextBlock.Refresh();
        _lastLogLineContainsPercentage = text.Contains("% of");
      });
    }
  }

  /// <summary>
  /// Read and written only inside Dispatcher.Invoke, so it is always accessed on the UI thread.
  /// </summary>
  private bool _lastLogLineContainsPercentage;

  /// <summary>
  /// Exited fires on a background thread. The UI changes are marshalled back, and the appended link
  /// reuses the Open-folder handler.
  /// </summary>
  private void ProcessExited(object sender, EventArgs e) {
    if (sender is Process process) {
      process.WaitForExit(); // Let the redirected output finish before disposing.
      process.Dispose();
    }
    Dispatcher.Invoke(() => {
      SetControlsIsEnabled(true);
      var hyperlink = new Hyperlink();
      hyperlink.Click += OpenDownloadFolderButton_Click;
      hyperlink.Inlines.Add(new Run { Text = "Open folder" });
      LogTextBlock.Inlines.Add(hyperlink);
      LogTextBlock.Inlines.Add(Environment.NewLine);
    });
  }

  private void SelectDownloadFolderButton_Click(object sender, RoutedEventArgs e) {
    SetControlsIsEnabled(false);
    var folderDialog = new OpenFolderDialog {
      Title = "Select a folder"
    };

    // ShowDialog returns a nullable bool. Only an explicit true, meaning the user confirmed,
    // replaces the folder.
    if (folderDialog.ShowDialog() == true)
      DownloadFolderTextBox.Text = folderDialog.FolderName;
    SetControlsIsEnabled(true);
  }

  private void PasteVideoUrlButton_Click(object sender, RoutedEventArgs e) {
    // The Trim keeps stray whitespace copied around a URL from failing the validity check.
    var text = Clipboard.GetText().Trim();
    if (StringUtilities.IsValidUrl(text))
      VideoUrlTextBox.Text = text;
    else if (sender != null)
      MessageBox.Show("Prikbord bevat geen video URL.", "Video downloader", MessageBoxButton.OK, MessageBoxImage.Information);
  }

  private void OpenDownloadFolderButton_Click(object sender, RoutedEventArgs e) {
    var folder = DownloadFolderTextBox.Text;
    // The folder may not exist yet, because DownloadVideo creates it only when a download starts.
    if (Directory.Exists(folder))
      Process.Start("explorer.exe", folder);
    else
      MessageBox.Show("Folder bestaat nog niet, deze wordt gemaakt als de video wordt gedownload.", "Video downloader", MessageBoxButton.OK,
        MessageBoxImage.Information);
  }
}
