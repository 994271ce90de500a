/*
 * Wraps one shared LibVLC player in static state so the whole app plays a single audio stream at a
 * time. The static constructor builds the player once and subscribes to its events; those handlers
 * keep playerState current and push status, title, elapsed time and slider percent to whichever
 * callbacks the UI has set. The expected order is to set the callbacks, call SetMedia, then Play,
 * with Pause, Stop and SetSeek after that. Refresh stops playback and drops every callback.
 */
using System;
using LibVLCSharp.Shared;
using Xamarin.Essentials;

namespace DrabeTor.Modules
{
    public static class AudioManager
    {
        /// <summary>
        /// Play sets INITIALIZE, and the Playing, Paused and Stopped handlers set the others, so
        /// the value follows the player's events rather than the calls made.
        /// </summary>
        private enum PLAYER_STATE
        {
            INITIALIZE,
            PLAY,
            PAUSE,
            STOP
        }
        public static string EVENT_STOPPED = "Stopped";
        private static PLAYER_STATE playerState;
        private static LibVLC libVLC;
        private static Media media;
        private static MediaPlayer mediaPlayer;
        /// <summary>
        /// Cleared by Play, Pause, Stop, SetSeek and Buffering. The first TimeChanged afterwards
        /// sets it again and re-sends "Playing...", so the status returns to playing once buffering
        /// ends.
        /// </summary>
        private static bool timeChangeUpdate = false;

        public delegate void UpdateTitleDelegate(string title);
        private static UpdateTitleDelegate updateTitleDelegate = null;

        public delegate void UpdateStatusDelegate(string status);
        private static UpdateStatusDelegate updateStatusDelegate = null;

        public delegate void UpdateSliderDelegate(int percent);
        private static UpdateSliderDelegate updateSliderDelegate = null;

        public delegate void UpdateTimeDelegate(string time);
        private static UpdateTimeDelegate updateTimeDelegate;

        /// <summary>
        /// The state is forced to STOP here rather than waiting for the Stopped event. prevPercent
        /// is reset so the next slider value is sent even if it matches the last one.
        /// </summary>
        public static void Refresh()
        {
            Stop();
            playerState = PLAYER_STATE.STOP;

            updateTitleDelegate = null;
            updateStatusDelegate = null;
            updateSliderDelegate = null;
            updateTimeDelegate = null;

            prevPercent = 0;
        }

        /// <summary>
        /// Runs once, before the first use of the class. Core.Initialize has to come before the
        /// LibVLC instance is created.
        /// </summary>
        static AudioManager()
        {
            // init VLC
            LibVLCSharp.Shared.Core.Initialize();

            // vlc
            libVLC = new LibVLC();
            mediaPlayer = new MediaPlayer(libVLC);
            mediaPlayer.Stopped += MediaPlayer_Stopped;
            mediaPlayer.Playing += MediaPlayer_Playing;
            mediaPlayer.Paused += MediaPlayer_Paused;
            mediaPlayer.Buffering += MediaPlayer_Buffering;
            mediaPlayer.EndReached += MediaPlayer_EndReached;
            mediaPlayer.TimeChanged += MediaPlayer_TimeChanged;

            Refresh();
        }

        private static void Media_MetaChanged(object sender, MediaMetaChangedEventArgs e)
        {
            if (updateTitleDelegate != null)
            {
                updateTitleDelegate(media.Meta(MetadataType.Title));
            }
        }

        /// <summary>
        /// prevPercent is the last slider value sent. totalDuration is the suffix that Playing
        /// fills, such as " / 03:20", and it turns the time text into "01:05 / 03:20".
        /// </summary>
        private static int prevPercent = 0;
        private static string totalDuration = "";
        private static void MediaPlayer_TimeChanged(object sender, MediaPlayerTimeChangedEventArgs e)
        {
            if (!timeChangeUpdate)
            {
                timeChangeUpdate = true;
                UpdateStatus("Playing...");
            }

            if (updateTimeDelegate != null)
            {
                string time = GetTimeString(mediaPlayer.Time) + totalDuration;
                updateTimeDelegate(time);
            }

            if (updateSliderDelegate != null && mediaPlayer.Length > 0)
            {
                // Worked example: Time 65000 and Length 200000 give 32.5, which rounds up to 33.
                // The clamp keeps the result within 0 to 100.
                int percent = (int)Math.Ceiling(((double)mediaPlayer.Time / mediaPlayer.Length) * 100);
                if (percent < 0) percent = 0;
                else if (percent > 100) percent = 100;

                // The slider callback fires only when the whole percent changes, so there are at
                // most about 101 updates for each track.
                if (prevPercent != percent)
                {
                    // to reduce CPU utilization
                    updateSliderDelegate(percent);
                    prevPercent = percent;
                }
            }
        }

        /// <summary>
        /// Swaps in new media without starting it, so Play must follow. The old Media's MetaChanged
        /// handler is removed first, so only the new media's title reaches the callback, and the old
        /// Media is released; the player lets go of its own hold when the new one is set.
        /// </summary>
        public static void SetMedia(string audioUrl, bool isOfflineResource = false)
        {
            if (media != null)
            {
                media.MetaChanged -= Media_MetaChanged;
                media.Dispose();
            }

            // Local files are opened as paths. Remote addresses have their spaces escaped first,
            // so "a b.mp3" becomes "a%20b.mp3" before it is read as a URL.
            if (isOfflineResource)
            {
                // Offline file path
                media = new Media(libVLC, audioUrl, FromType.FromPath);
            }
            else
            {
                // fix spaces in file names
                audioUrl = Uri.EscapeUriString(audioUrl);
                media = new Media(libVLC, audioUrl, FromType.FromLocation);
            }

            media.MetaChanged += Media_MetaChanged;

            mediaPlayer.Media = media;

            UpdateStatus("Initializing media...");
        }

        private static void MediaPlayer_Paused(object sender, EventArgs e)
        {
            playerState = PLAYER_STATE.PAUSE;
            UpdateStatus("Paused");
        }

        private static void MediaPlayer_Playing(object sender, EventArgs e)
        {
            playerState = PLAYER_STATE.PLAY;
            UpdateStatus("Playing...");
            // Length is read once playback starts. For example, 200000 ms gives " / 03:20".
            totalDuration = " / " + GetTimeString(mediaPlayer.Length);
        }

        private static void MediaPlayer_Stopped(object sender, EventArgs e)
        {
            playerState = PLAYER_STATE.STOP;
            UpdateStatus(EVENT_STOPPED);
        }

        private static void MediaPlayer_EndReached(object sender, EventArgs e)
        {
            
        }

        private static void MediaPlayer_Buffering(object sender, MediaPlayerBufferingEventArgs e)
        {
            UpdateStatus("Buffering...");
            timeChangeUpdate = false;
        }

        private static void UpdateStatus(String message)
        {
            if (updateStatusDelegate != null)
            { 
                updateStatusDelegate(message);
            }
        }

        public static void Play()
        {
            totalDuration = "";
            // The state stays INITIALIZE until the Playing event arrives, and IsPlaying already
            // reports true in that time. The time text has no total until then, because
            // totalDuration is cleared above.
            playerState = PLAYER_STATE.INITIALIZE;
            mediaPlayer.Play();
            timeChangeUpdate = false;
        }

        public static void Pause()
        {
            mediaPlayer.Pause();
            timeChangeUpdate = false;
        }

        public static void Stop()
        {
            mediaPlayer.Stop();
            timeChangeUpdate = false;
        }

        public static bool IsPlaying()
        {
            // True for INITIALIZE, PLAY and PAUSE, so a paused track also counts as playing.
            return playerState != PLAYER_STATE.STOP;
        }

        public static bool IsPaused()
        {
            return playerState == PLAYER_STATE.PAUSE;
        }

        public static bool IsTimeChangeUpdated()
        {
            return timeChangeUpdate;
        }

        public static void SetTitleUpdateCallback(UpdateTitleDelegate callbackMethod)
        {
            updateTitleDelegate = callbackMethod;
        }

        public static void SetStatusUpdateCallback(UpdateStatusDelegate  callbackMethod)
        {
            updateStatusDelegate = callbackMethod;
        }

        public static void SetTimeUpdateCallback(UpdateTimeDelegate callbackMethod)
        {
            updateTimeDelegate = callbackMethod;
        }

        public static void SetSliderUpdateCallback(UpdateSliderDelegate callbackMethod)
        {
            updateSliderDelegate = callbackMethod;
        }

        /// <summary>
        /// Expects 0 to 100. For example, 25 on a 200000 ms track seeks to 50000 ms. Nothing
        /// happens while the length is not yet known.
        /// </summary>
        public static void SetSeek(double percent)
        {
            if (mediaPlayer.Length > 0)
            {
                double ratio = percent / 100;
                mediaPlayer.Time = (long)(ratio * mediaPlayer.Length);
                timeChangeUpdate = false;
            }
        }

        /// <summary>
        /// 65000 gives "01:05" and 3725000 gives "01:02:05". The hh part shows only the hours
        /// component, so whole days are left out.
        /// </summary>
        public static string GetTimeString(long milliseconds)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(milliseconds);

            string format = @"mm\:ss";
            if (t.Hours > 0)
            {
                format = @"hh\:mm\:ss";
            }
            return t.ToString(format);
        }
    }
}
