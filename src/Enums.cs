/*
 * Declares two option enums, video output handling and subtitle language, and attaches a
 * Description attribute text to each value.
 */
using System.ComponentModel;

namespace VideoDownloader;

/// <summary>
/// Default is the zero value, so an unset VideoOutput selects it.
/// </summary>
public enum VideoOutput {
    [Description("Best available quality | Smaller file size, but uses more CPU for playback.")]
    Default,
    [Description("Remux best available quality into MP4 | MP4 file with the same quality, file size and CPU usage.")]
    RemuxVideoToMp4,
    [Description("H.264 and remux into MP4 | MP4 file with better compatibility, but lager file size.")]
    H264Mp4,
}

/// <summary>
/// None is the zero value, so an unset Subtitles saves no subtitles file.
/// </summary>
public enum Subtitles {
    [Description("Do not save subtitles file")]
    None,
    [Description("Save subtitles file for English")]
    English,
    [Description("Save subtitles file for Dutch")]
    Dutch,
    [Description("Save subtitles file for Spanish")]
    Spanish
}
