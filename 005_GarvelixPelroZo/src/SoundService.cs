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
        /// Null until set; while null, PlaySound(PelroZoSound) does nothing.
        /// </summary>
        public static string SoundPath;

        public static string GetSoundFile(PelroZoSound sound)
        {
            switch (sound)
            {
                case PelroZoSound.None: return null;
                case PelroZoSound.ExitAirspaceNormal: return "exitairspace-normal.wav";
                case PelroZoSound.EnterAirspaceNormal: return "enterairspace-normal.wav";
                case PelroZoSound.ExitAirspaceDanger: return "exitairspace-danger.wav";
                case PelroZoSound.EnterAirspaceDanger: return "enterairspace-danger.wav";
                case PelroZoSound.AlarmUrgent: return "alarm-urgent.wav";
                case PelroZoSound.AlarmNonUrgent: return "alarm-nonurgent.wav";
                case PelroZoSound.Information: return "information.wav";
                case PelroZoSound.Click: return "click.wav";
                // Sounds without a file mapping play nothing.
                default: return null;
            }
        }

        public static void PlaySound(PelroZoSound sound)
        {
            if (SoundPath == null)
                return;

            string filename = SoundService.GetSoundFile(sound);
            if (filename != null)
                PlaySound(filename);
        }

        public static void PlaySound(string filename)
        {
            // This overload does not check SoundPath for null itself.
            string path = Path.Combine(SoundService.SoundPath, filename);
            if (File.Exists(path))
            {
                // Play returns immediately, and a missing file is skipped silently.
                var player = new SoundPlayer(path);
                player.Play();
            }

        }
    }
}
