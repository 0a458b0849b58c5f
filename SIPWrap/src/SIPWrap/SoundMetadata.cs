using System;

namespace SIPWrap;

/// <summary>
///     Contains information about the sound file being played.
/// </summary>
public class SoundMetadata
{
    /// <summary>
    /// Leaves FilePath unset, skipping the path check the other constructor enforces.
    /// </summary>
    public SoundMetadata()
    {
    }

    /// <summary>
    ///     Creates a soundfile with given data.
    /// </summary>
    public SoundMetadata(string filePath, string tag)
    {
        // Null, empty or whitespace-only paths are rejected; the tag is not checked and may be
        // null.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException(nameof(filePath));
        }

        FilePath = filePath;
        Tag = tag;
    }

    /// <summary>
    ///     Actual file path.
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    ///     Tag to describe the sound.
    /// </summary>
    public string Tag { get; set; }
}
