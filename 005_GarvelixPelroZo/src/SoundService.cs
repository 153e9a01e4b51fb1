/*
 * Maps each alert sound value to a wav file name and plays that file from the folder in SoundPath.
 * SoundPlayer.Play returns without waiting for the sound to finish. SpeechQueue also uses
 * GetSoundFile and SoundPath, but plays its files itself on a separate thread so it knows when
 * each sound ends.
 */
using System.IO;
using System.Media;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Short sound effects for alerting and notifications
	/// </summary>
    internal static class SoundService
    {
        /// <summary>
        /// Null until set; while null, PlaySound(SkyDemonSound) does nothing.
        /// </summary>
        public static string SoundPath;

        public static string GetSoundFile(SkyDemonSound sound)
        {
            switch (sound)
            {
                // None, and any unlisted value, give null. Both PlaySound(sound) and the speech
                // queue treat null as nothing to play.
                case SkyDemonSound.None: return null;
                case SkyDemonSound.ExitAirspaceNormal: return "exitairspace-normal.wav";
                case SkyDemonSound.EnterAirspaceNormal: return "enterairspace-normal.wav";
                case SkyDemonSound.ExitAirspaceDanger: return "exitairspace-danger.wav";
                case SkyDemonSound.EnterAirspaceDanger: return "enterairspace-danger.wav";
                case SkyDemonSound.AlarmUrgent: return "alarm-urgent.wav";
                case SkyDemonSound.AlarmNonUrgent: return "alarm-nonurgent.wav";
                case SkyDemonSound.Information: return "information.wav";
                case SkyDemonSound.Click: return "click.wav";
                default: return null;
            }
        }

        public static void PlaySound(SkyDemonSound sound)
        {
            if (SoundPath == null)
                return;

            string filename = SoundService.GetSoundFile(sound);
            if (filename != null)
                PlaySound(filename);
        }

        public static void PlaySound(string filename)
        {
            // Does not check SoundPath itself; only the enum overload returns early on a null
            // folder. A file that does not exist is skipped without an error.
            string path = Path.Combine(SoundService.SoundPath, filename);
            if (File.Exists(path))
            {
                var player = new SoundPlayer(path);
                player.Play();
            }

        }
    }
}
