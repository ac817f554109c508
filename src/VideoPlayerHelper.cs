/*
 * Builds the video player for a clip in StreamingAssets: file names a clip inside folder
 * ("VideoClips" when null), drawn into a width x height texture with the given aspect ratio.
 * playWhenPrepared (true when null) lets a Play made before preparation finishes start playback as
 * soon as the clip is prepared.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

public static class VideoPlayerHelper
{
    private const string DEFAULT_FOLDER = "VideoClips";

    public static IVideoPlayerWrapper SetupVideoPlayer(GameObject holder, string file, string folder = DEFAULT_FOLDER,
        int width = 1920, int height = 1080, bool? playWhenPrepared = null,
        VideoAspectRatio aspectRatio = VideoAspectRatio.FitInside)
    {
        string path = Application.streamingAssetsPath + Path.DirectorySeparatorChar + (folder ?? DEFAULT_FOLDER) +
                      Path.DirectorySeparatorChar + file;
        return new UnityVideoPlayerWrapper(holder, path, width, height, aspectRatio, playWhenPrepared ?? true);
    }
}
