/**
 * @fileOverview {@link Dollhouse.MovieManager} definition file
 */

using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.Video;

namespace Dollhouse {
    /// <summary>
    /// Owns one VideoPlayer and one RenderTexture per resource path, keyed by that path, and
    /// registers itself on the API. Videos are read from StreamingAssets as .mp4. Previews are read
    /// from Resources/Thumbnails by file name.
    /// </summary>
    public class MovieManager : MonoBehaviour {

        private DollhouseAPI _api;

        /** Video Clips */
        private Transform videoPlayerContainer;

        /** <String,VideoPlayer> (resourcePath, VideoPlayer) */
        private Dictionary<string, VideoPlayer> videoPlayers = new Dictionary<string, VideoPlayer>();
        /// <summary>
        /// Holds the same keys as videoPlayers. Entries are added together in VideoClipRequest and
        /// removed together in CleanUp.
        /// </summary>
        private Dictionary<string, RenderTexture> renderedTextures = new Dictionary<string, RenderTexture>();

        public float clipMaxLength = 3f;
        public float transitionDuration = 0.5f;

        private void Awake() {
            _api = Singleton<DollhouseAPI>.Instance;
            // Registering in Awake lets other objects reach this manager from their Start.
            _api.videoClipsManager = this;

            // All players live under one child, so they are destroyed along with this manager.
            GameObject vpContainer = new GameObject("VideoPlayerContainer");
            vpContainer.transform.SetParent(transform);

            videoPlayerContainer = vpContainer.transform;
        }


        /**
         * request VideoClip 
         * Usually called by external Classes.
         * @param {Dollhouse.Recording} rec - the recording whose video clip is requested
         * @return {Void}
         */
        public void VideoClipRequest(Recording rec) {
            // An already loaded path returns without touching rec.preview, so the earlier preview
            // is kept.
            if (videoPlayers.ContainsKey(rec.resourcePath)) {
                return;
            }

            // The preview loads synchronously, even if the video file later turns out to be
            // missing.
            rec.preview = VideoClipPreviewRequest(rec);
            VideoClipRequest(rec.resourcePath);
        }

        /**
         * @returns {Texture2D} - the preview image
         */
        public Texture2D VideoClipPreviewRequest(Recording rec) {
            Texture2D preview = VideoClipPreviewRequest(rec.resourcePath);
            return preview;
        }
        public Texture2D VideoClipPreviewRequest(string path) {
            // Only the last path segment is used, so "Clips/Intro" looks up "Thumbnails/Intro". A
            // path without '/' is used whole.
            string[] splitpath = path.Split('/');
            string thumbnailpath = "Thumbnails/" + splitpath[splitpath.Length - 1];

            Texture2D t = Resources.Load<Texture2D>(thumbnailpath);

            // A missing thumbnail is logged and returned as null, not thrown.
            if (t == null) {
                Debug.LogError("Preview path is invalid: " + thumbnailpath);
            }

            return t;
        }
        /// <summary>
        /// Uses the same lookup as the synchronous version. The caller reads the texture from the
        /// request once it completes.
        /// </summary>
        public ResourceRequest VideoClipPreviewRequestAsync(string path) {
            string[] splitpath = path.Split('/');
            string thumbnailpath = "Thumbnails/" + splitpath[splitpath.Length - 1];

            return Resources.LoadAsync(thumbnailpath, typeof(Texture2D));
        }

        /**
         * Creates the VideoPlayer and RenderTexture for a VideoClip
         * @param {String} resourcePath - resource path of the video resource
         * @param {Boolean} playOnAwake - if this VideoClip should be played on set up, else false by default
         */
        public void VideoClipRequest(string resourcePath, bool playOnAwake = false) {
            // resourcePath carries no extension. ".mp4" is appended for both the existence check
            // and the URL.
            string extension = ".mp4";

            if (videoPlayers.ContainsKey(resourcePath)) {
                Debug.LogError("Cannot request video resource with path: "
                                                + "'" + resourcePath + "', because it's already been loaded.");
                return;
            }

            // Nothing is created for a missing file, so later calls for this path find no entry.
            if (!File.Exists(Application.streamingAssetsPath + "/" + resourcePath + extension)) {
                Debug.LogError("Cannot request video resource with path: "
                                                + "'" + resourcePath + "', because it does not exist.");
                return;
            }

            GameObject vpStorePrefab = new GameObject("VideoPlayer for " + resourcePath, typeof(VideoPlayer));
            vpStorePrefab.transform.SetParent(videoPlayerContainer);

            // Create the RenderTexture to be used for this Video Clip
            RenderTexture rt = new RenderTexture(1280, 960, 0);
            // Every clip renders to 1280x960 with no depth buffer. Stretch fills that size
            // whatever the source shape.
            rt.name = "RenderedTexture for " + resourcePath;

            VideoPlayer vp = vpStorePrefab.GetComponent<VideoPlayer>();
            vp.playOnAwake = playOnAwake;
            vp.targetTexture = rt;
            vp.aspectRatio = VideoAspectRatio.Stretch;
            // Audio is not output, so clips play silent.
            vp.audioOutputMode = VideoAudioOutputMode.None;
            vp.renderMode = VideoRenderMode.RenderTexture;
            vp.url = Application.streamingAssetsPath + "/" + resourcePath + extension;

            // Prepare loads in the background, and IsReady reports when it has finished.
            vp.Prepare();
            vp.errorReceived += VideoPlayerError;
            vp.seekCompleted += SeekComplete;

            // Add throws on a duplicate key, and the ContainsKey check above keeps that from
            // happening.
            videoPlayers.Add(resourcePath, vp);
            renderedTextures.Add(resourcePath, rt);
        }
        private void VideoPlayerError(VideoPlayer vp, string error) {
            Debug.LogError(error, vp);
        }
        private void SeekComplete(VideoPlayer vp) {
        }

        /**
         * Destroys a VideoClip
         * @param {String} resourcePath - resource path of the VideoClip that needs to be destroyed
         */
        public void CleanUp(string resourcePath) {
            // Null or unknown paths are ignored. A RenderTexture made in code is not freed with
            // its player, so it is released and destroyed here.
            if (resourcePath == null || !videoPlayers.ContainsKey(resourcePath)) {
                return;
            }

            /** RT CleanUp */
            RenderTexture rt = renderedTextures[resourcePath];
            rt.Release();
            Destroy(rt);
            renderedTextures.Remove(resourcePath);

            /** VP CleanUp */
            VideoPlayer vp = videoPlayers[resourcePath];
            videoPlayers.Remove(resourcePath);

            // Unity's bool check treats an already destroyed player as missing.
            if (vp) {
                Destroy(vp.gameObject);
            }
        }

        /**
         * Checks if the VideoPlayer is prepared
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {Boolean} - true or false
         */
        public bool IsReady(string resourcePath) {
            if (resourcePath == null || !videoPlayers.ContainsKey(resourcePath)) {
                return false;
            }

            return videoPlayers[resourcePath].isPrepared;
        }

        /**
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {RenderTexture} - the texture associated with the VideoPlayer || {null}
         */
        public Texture GetVideoTexture(string resourcePath) {
            // Null and empty paths return null without logging.
            if (resourcePath == null || resourcePath == string.Empty) {
                return null;
            }
            if (!videoPlayers.ContainsKey(resourcePath)) {
                return null;
            }
            return renderedTextures[resourcePath];
        }

        /**
         * Get the length of the VideoClip
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {float} - (duration in seconds == (frameCount / frameRate)) || {-1 if the resource is not loaded}
         */
        public float GetVideoDuration(string resourcePath) {
            // A null path throws here because Dictionary.ContainsKey rejects null. The same
            // applies in IsPlaying, SetVideoTime, PlayVideoWithTime and GetVideoTime.
            if (!videoPlayers.ContainsKey(resourcePath)) {
                Debug.Log("resource was not loaded: " + resourcePath);
                return -1;
            }

            VideoPlayer vp = videoPlayers[resourcePath];

            // Worked example: 90 frames at 30 fps gives 3 s.
            return (float)vp.frameCount / vp.frameRate;
        }


        /**
         * Checks if currently playing
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {Boolean} - true or false
         */
        public bool IsPlaying(string resourcePath) {
            if (videoPlayers.ContainsKey(resourcePath)) {
                return videoPlayers[resourcePath].isPlaying;
            }

            return false;
        }

        /**
         * Pause the VideoClip
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {Boolean} - success true or failure false
         */
        public bool PauseVideoClip(string resourcePath) {
            if (resourcePath != null && resourcePath != string.Empty && videoPlayers.ContainsKey(resourcePath)) {
                /** VP pause */
                videoPlayers[resourcePath].Pause();
                return true;
            } else {
                Debug.LogError("Unable to pause Video Path: " + resourcePath);
                return false;
            }
        }

        /**
         * Play the VideoClip
         * @param {String} resourcePath - resource path of the VideoClip
         * @param {Boolean} isLooping - If the video should loop or not
         * @returns {Boolean} - success true or failure false
         */
        public bool PlayVideoClip(string resourcePath, bool isLooping = false) {
            if (resourcePath != null && resourcePath != string.Empty && videoPlayers.ContainsKey(resourcePath)) {
                VideoPlayer vp = videoPlayers[resourcePath];
                // A destroyed player compares equal to null, so a stale entry returns false
                // without logging.
                if (vp == null) {
                    return false;
                }

                /** VP play */
                vp.isLooping = isLooping;
                vp.Play();

                return true;
            } else {
                Debug.LogError("Video with resource path: "
                                                + "'" + resourcePath + "' cannot be played because it has not been Prepared.");
                return false;
            }
        }

        /**
         * Stop the VideoClip
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {Boolean} - success true or failure false
         */
        public bool StopVideoClip(string resourcePath) {
            if (resourcePath != null && resourcePath != string.Empty && videoPlayers.ContainsKey(resourcePath)) {
                VideoPlayer vp = videoPlayers[resourcePath];
                if (vp == null) {
                    return false;
                }

                /** VP stop */
                vp.Stop();

                return true;
            } else {
                Debug.LogError("Video with resource path: "
                                                + "'" + resourcePath + "' cannot be stopped because it has not been Prepared.");
                return false;
            }
        }

        /**
         * Set the time of the VideoClip (Manipulate the starting position of the video)
         * @param {String} resourcePath - resource path of the VideoClip
         * @param {Number} time  - presented time in seconds
         * @returns {Boolean} - success true or failure false
         */
        public bool SetVideoTime(string resourcePath, float time) {
            if (videoPlayers.ContainsKey(resourcePath)) {
                videoPlayers[resourcePath].time = time;
                return true;
            } else {
                return false;
            }
        }

        /**
         * Override for play, play the VideoClip with some changes in the time setting of the video
         * @param {String} resourcePath - resource path of the VideoClip
         * @param {MovieCutPositions} cutPos - If the video should play the start 3 sec, middle 3 sec, or end 3 sec
         * @param {Boolean} isLooping - If the video should loop or not
         * @returns {Boolean} - success true or failure false
         */
        public bool PlayVideoWithTime(string resourcePath, MovieCutPositions cutPos, bool isLooping = false) {
            // Sets the start of a clipMaxLength window. For a 10 s video with clipMaxLength 3,
            // BACK starts at 7 s, MIDDLE at 3.5 s and FRONT at 0. A video shorter than
            // clipMaxLength gives a negative start.
            if (videoPlayers.ContainsKey(resourcePath)) {
                float time = 0;
                float videoDuration = GetVideoDuration(resourcePath);
                switch (cutPos) {
                    case MovieCutPositions.BACK:
                        time = videoDuration - clipMaxLength;
                        break;
                    case MovieCutPositions.MIDDLE:
                        time = (videoDuration - clipMaxLength) / 2;
                        break;
                    default: //Same as MovieCutPosition.FRONT
                        time = 0;
                        break;
                }

                videoPlayers[resourcePath].isLooping = isLooping;
                videoPlayers[resourcePath].Play();
                // Only the start point is set, so playback continues past clipMaxLength unless the
                // caller stops it.
                videoPlayers[resourcePath].time = time;
                return true;
            }

            return false;
        }

        /**
         * Get the current play time
         * @param {String} resourcePath - resource path of the VideoClip
         * @returns {Number} time(seconds)
         */
        public float GetVideoTime(string resourcePath) {
            if (videoPlayers.ContainsKey(resourcePath)) {
                return (float)videoPlayers[resourcePath].time;
            }
            // -1 marks an unloaded path, as in GetVideoDuration.
            return -1;
        }
    }

}
