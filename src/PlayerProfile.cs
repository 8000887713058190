/*
 * Static accessors over PlayerPrefs for the audio settings, the game-service sign-in setting and
 * the selected boosters, stored as one comma-separated string of ids. Each setter writes and calls
 * Save only when the stored value differs, so assigning the same value again causes no write. The
 * booster helpers read that string, edit it and write it back through SelectedBoosters, and
 * GetSelectedBoostersList resolves the ids through BoosterVault.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
    public class PlayerProfile
    {
        // ---------------------------------------------------------
        // Public properties

        const string MusicEnabledKey = "MusicEnabled";
        /// <summary>
        /// Booleans are stored as ints: only a stored 1 reads as true.
        /// </summary>
        const int MusicEnabledDefault = 1;

        const string SoundFxEnabledKey = "SoundFxEnabled";
        const int SoundFxEnabledDefault = 1;

        const string AutoSignInGameServicesKey = "AutoSignInGameServices";
        const int AutoSignInGameServicesDefault = 0;

        const string SelectedBoostersKey = "SelectedBoosters";
        const string SelectedBoostersDefault = "";


        public static string SelectedBoosters
        {
            set
            {
                if (value != SelectedBoosters)
                {
                    PlayerPrefs.SetString(SelectedBoostersKey, value);
                    Save();
                }
            }

            get
            {
                return PlayerPrefs.GetString(SelectedBoostersKey, string.Empty);
            }
        }

        public static void ResetSelectedBoosters()
        {
            string selectedBooster = SelectedBoosters;
            if (!string.IsNullOrEmpty(selectedBooster))
            {
                PlayerPrefs.SetString(SelectedBoostersKey, string.Empty);
                Save();
            }
        }

        public static List<BoosterBase> GetSelectedBoostersList()
        {
            string boosters = SelectedBoosters;
            if (string.IsNullOrEmpty(boosters))
            {
                // Returns null rather than an empty list when nothing is selected, so callers must
                // handle null.
                return null;
            }

            // Ids the vault does not resolve are skipped, so the list can be shorter than the
            // stored string.
            string[] boosterIds = boosters.Split(',');
            List<BoosterBase> list = new List<BoosterBase>();
            foreach (string id in boosterIds)
            {
                BoosterBase b = BoosterVault.Instance.GetBoosterById(id);
                if (b != null)
                {
                    list.Add(b);
                }
            }
            return list;
        }

        public static void AddSelectedBoosterId(string boosterId)
        {
            if (string.IsNullOrEmpty(boosterId))
            {
                return;
            }

            string currentBoosters = SelectedBoosters;
            if (string.IsNullOrEmpty(currentBoosters))
            {
                // The first id is stored alone ("b1"). Adding "b2" then gives "b1,b2", and adding
                // "b1" again leaves the string as it is.
                currentBoosters = string.Copy(boosterId);
            }
            else if (System.Array.IndexOf(currentBoosters.Split(','), boosterId) < 0)
            {
                // Appended only if the id is not already one of the stored ids.
                currentBoosters = currentBoosters + "," + boosterId;
            }

            SelectedBoosters = currentBoosters;
        }

        public static void RemoveSelectedBoosterId(string boosterId)
        {
            if (string.IsNullOrEmpty(boosterId))
            {
                return;
            }

            string boosters = SelectedBoosters;
            // Contains is only a substring test for an early exit. The exact match happens in the
            // loop below, so "b12" is never removed when "b1" is asked for.
            if (string.IsNullOrEmpty(boosters) || !boosters.Contains(boosterId))
            {
                return;
            }

            string newBoosters = string.Empty;
            int count = 0;
            string[] ids = boosters.Split(',');
            foreach (var id in ids)
            {
                if (boosterId.Equals(id))
                {
                    continue;
                }

                // count is the number of ids kept so far, so commas go only between kept ids.
                // Removing "b2" from "b1,b2,b3" gives "b1,b3", removing the only id gives an empty
                // string, and every copy of a matching id is dropped.
                if (count > 0)
                {
                    newBoosters = newBoosters + "," + id;
                }
                else
                {
                    newBoosters += id;
                }

                count++;
            }

            SelectedBoosters = newBoosters;
        }

        /// <summary>
        /// Setting for the background music.
        /// </summary>
        public static bool MusicEnabled
        {
            set
            {
                if (value != MusicEnabled)
                {
                    PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
                    Save();
                }
            }

            get
            {
                return PlayerPrefs.GetInt(MusicEnabledKey, MusicEnabledDefault) == 1;
            }
        }


        /// <summary>
        /// Setting for the sound fx.
        /// </summary>
        public static bool SoundFxEnabled
        {
            set
            {
                if (value != SoundFxEnabled)
                {
                    PlayerPrefs.SetInt(SoundFxEnabledKey, value ? 1 : 0);
                    Save();
                }
            }

            get
            {
                return PlayerPrefs.GetInt(SoundFxEnabledKey, SoundFxEnabledDefault) == 1;
            }
        }


        /// <summary>
        /// Setting for the automatic sign-in to game services.
        /// </summary>
        public static bool AutoSignInGameServices
        {
            set
            {
                if (value != AutoSignInGameServices)
                {
                    PlayerPrefs.SetInt(AutoSignInGameServicesKey, value ? 1 : 0);
                    Save();
                }
            }

            get
            {
                // Sign-in is off until it is set, while music and sound default to on.
                return PlayerPrefs.GetInt(AutoSignInGameServicesKey, AutoSignInGameServicesDefault) == 1;
            }
        }

        /// <summary>
        /// Save players prefs.
        /// </summary>
		public static void Save()
        {
            // Flushes PlayerPrefs to disk; every setter here calls it after a change.
            PlayerPrefs.Save();
        }

    }

}
